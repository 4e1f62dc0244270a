/*
 * Moves an object along a track of straight offsets, each covered in its timeToNext seconds,
 * starting from the object's position at Awake. The component's enabled flag is its running state:
 * StartExecute enables it and starts the looping sound, and StopExecute disables it and stops the
 * sound. Update advances time only while the component is enabled. A loop track returns to the
 * start position after its last point, while a once track stops there.
 */
using UnityEngine;

public class MovingTrackTimeline : TriggeredBehaviour {
	public enum	eTrackType {
		loop,
		once
	}
	[System.Serializable]
	public class TrackPoint {
		public float	timeToNext;
		public Vector2	offset = Vector2.zero;
	}
	
	public bool 		startAutomatically	= false;
	public float		startTime 			= 0;
	public TrackPoint[] track;
	
	public eTrackType	trackType;
	
	public AudioClip	soundClip;
	public float		turnOffDistance = 600;
	
	Transform	refTransform;
	
	Vector3 startPosition = Vector3.zero;
	
	Vector2 beginOffset = Vector2.zero;
	float 	currentTime;
	int		currentTrack;
	
	void Awake() {
		refTransform	= transform;
		startPosition	= refTransform.position;
		if ( startAutomatically ) {
			// Enabled during Awake: StartExecute starts, with its sound, only a disabled track.
			enabled = false;
			StartExecute();
		} else {
			enabled = false;
		}
		ResetTrackToBegin();
	}
	
	void GotoNextTrackPoint() {
		// Leftover time carries into the next segment, and the finished segment's full offset is
		// added to the base.
		currentTime -= track[currentTrack].timeToNext;
		beginOffset += track[currentTrack].offset;
		++currentTrack;
		if (currentTrack >= track.Length) {
			switch (trackType) {
			case eTrackType.loop:
				currentTrack = 0;
				beginOffset = new Vector2( startPosition.x, startPosition.y );
				break;
			case eTrackType.once:
				StopExecute();
				break;
			}
		}
	}
	
	void Update() {
		if ( !startAutomatically ) {
			// Tracks that were not started automatically stop once they fall turnOffDistance
			// behind the camera's left bound.
			float trOffDist = ScrollingCamera.leftCameraBound - turnOffDistance;
			if ( refTransform.position.x <= trOffDist ) {
				StopExecute();
			}
		}
		currentTime += Time.deltaTime;
		
		SetObjectAccordingToTime();
	}
	
	void SetObjectAccordingToTime() {
		while ( currentTrack < track.Length && currentTime >= track[currentTrack].timeToNext ) {
			GotoNextTrackPoint();
		}
		Vector2 pos = beginOffset;
		if ( currentTrack < track.Length ) {
			// Example: start at (5, 5) with one point of timeToNext 2 and offset (10, 0); at time
			// 1 normT is 0.5 and the object sits at (10, 5).
			float normT = Mathf.Clamp01( currentTime / track[currentTrack].timeToNext );
			pos += normT * track[currentTrack].offset;
		}
		GUtils.SetTransform2D( refTransform, pos.x, pos.y );
	}
	
	public override void StartExecute() {
		if (enabled==false) {
			if (soundClip != null)
				SoundEnvironment.Launch3DSound( soundClip, 1.0f, transform.position, 0.0f, true );
			enabled			= true;
		}
		ResetTrackToBegin();
	}
	
	public void StopExecute() {
		if ( enabled == true ) {
			if (soundClip != null)
				SoundEnvironment.Stop3DSound( soundClip, true );
			enabled		= false;
		}
	}
	
	/// <summary>
	/// The x argument is ignored; the track stops and returns to its start pose.
	/// </summary>
	public override void RestartToX( float x ) {
		StopExecute();
		ResetTrackToBegin();
	}
	
	void ResetTrackToBegin() {
		currentTime 	= startTime;
		currentTrack 	= 0;
		beginOffset 	= new Vector2( startPosition.x, startPosition.y );
		SetObjectAccordingToTime();
	}
}
