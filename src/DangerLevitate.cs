/*
 * Implements an obstacle danger that moves along trackPoints relative to its start position while
 * waiting. Each point's pos is an offset added to the end of the previous segment. reachTime is
 * the travel time of the segment leading to that point, and pauseTime is a hold on arrival. Clamp
 * tracks stop at the last point, and loop tracks wrap to point 0. Trigger contact from the target
 * switches it to attack, which hits the player once. Reset returns it to its start position.
 */
using System;
using UnityEngine;

public class DangerLevitate : DangerObject {
	public enum eTrackType
	{
		clamp,
		loop
	}
	
	[Serializable]
	public class TrackPoint
	{
		public Vector2 pos = Vector2.zero;
		public float reachTime;
		public float pauseTime;
	}
	
	public	PlayerDeathType targetDeathType;
	public 	TrackPoint[] trackPoints;
	public	eTrackType trackType;
	
	/// <summary>
	/// Captured in DangerAwake; every track position is added to it.
	/// </summary>
	private	Vector3 startPoint = Vector3.zero;
	private float trackTime;
	private float trackPauseTimeLeft;
	private int currentTrackPoint = -1;
	private static float leftBound = -800;
	/// <summary>
	/// Running sum of the offsets of the points reached so far.
	/// </summary>
	private Vector2 currentSegmentStartPoint = Vector2.zero;
	/// <summary>
	/// Lets an attack hit the player once; reset on each attack entry.
	/// </summary>
	private bool targetIsAlive = true;
	
	private void TrackStart()
	{
		currentTrackPoint = 0;
		trackTime = 0f;
		if ( trackPoints.Length > currentTrackPoint ) {
			trackPauseTimeLeft = trackPoints[currentTrackPoint].pauseTime;
			// Point 0's pos is the initial offset, and its pause delays the first move.
			currentSegmentStartPoint = trackPoints[currentTrackPoint].pos;
		} else {
			trackPauseTimeLeft = 0;
			currentSegmentStartPoint = Vector2.zero;	
		}			
	}
	
	// Return -1 if there are no next point
	private int NextPointIndex(int curIndex)
	{
		int nextPointIndex = curIndex + 1;
		if ( nextPointIndex >= trackPoints.Length) {
			switch ( trackType ) {
			case eTrackType.clamp:
				nextPointIndex = -1;
				break;
			case eTrackType.loop:
				nextPointIndex = 0;
				break;
			}
		}
		return nextPointIndex;
	}
	
	private void TrackUpdate()
	{
		if ( trackPauseTimeLeft > 0f ) {
			trackPauseTimeLeft -= Time.deltaTime;
			if ( trackPauseTimeLeft <= 0f ) {
				// Frame time left over after the pause ends is carried into travel.
				trackTime -= trackPauseTimeLeft;
				trackPauseTimeLeft = 0f;
			}
		} else {
			trackTime += Time.deltaTime;
		}
		
		if ( trackPoints.Length > 0) {
			Vector2 currentPosition = currentSegmentStartPoint;
			if ( trackPoints.Length > 1 ) {
				int	nextPointIndex = NextPointIndex(currentTrackPoint);
				// A long frame can pass several points in one update.
				while ( nextPointIndex >= 0 && trackTime >= trackPoints[nextPointIndex].reachTime ) {
					TrackChangeCurrentPoint(nextPointIndex);
					nextPointIndex = NextPointIndex(nextPointIndex);
				}
				// Clamp tracks past their last point stay at the accumulated end.
				if ( nextPointIndex < 0 ) {
					currentPosition = currentSegmentStartPoint;
				} else if ( trackPoints[nextPointIndex].reachTime > 0.01f) {
					// Linear travel: start (0,0), next pos (100,0), reachTime 2 and trackTime 0.5
					// gives (25,0).
					currentPosition = currentSegmentStartPoint + trackPoints[nextPointIndex].pos * Mathf.Clamp01(trackTime/trackPoints[nextPointIndex].reachTime);
				} else {
					// Near-zero reachTime jumps straight to the point, avoiding division by it.
					currentPosition = currentSegmentStartPoint + trackPoints[nextPointIndex].pos;
				}
			}
			MoveToPos( startPoint + new Vector3(currentPosition.x, currentPosition.y, 0f));
		}
	}
	
	private void TrackChangeCurrentPoint(int nextPointIndex)
	{
		trackTime -= trackPoints[nextPointIndex].reachTime;
		trackTime -= trackPoints[nextPointIndex].pauseTime;
		currentSegmentStartPoint += trackPoints[nextPointIndex].pos;
		if ( trackTime < 0f ) {
			// Example: trackTime 2.3, reachTime 2 and pause 1 gives -0.7, which becomes a 0.7
			// pause with trackTime 0.
			trackPauseTimeLeft -= trackTime;
			trackTime = 0f;
		}
		currentTrackPoint = nextPointIndex;
	}
	
	#region implemented abstract members of DangerObject
	
	public override void DangerAwake ()
	{
		startPoint = transform.position;
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
	}
	
	public override void DangerUpdate ()
	{
		if ( dangerState == eDangerObjectState.unused) {
			return;
		}
		switch( dangerState ) {
		case eDangerObjectState.attack:
			// Hits the player once, then releases the zone.
			if ( targetIsAlive ) {
				targetController.OnEnterToDangerZone(this, targetDeathType, eEnemyAttackStyle.nonBreakable);
				targetController.OnExitFromDangerZone(this);
				targetIsAlive = false;
			}
			break;
		case eDangerObjectState.wait:
			TrackUpdate();
			break;
		}
		base.DangerUpdate ();		
	}
	
	public override eDangerType GetDangerType ()
	{
		return eDangerType.obstacle;
	}

	#endregion
	#region ITargetInteraction implementation
	public override float GetDangerLeft ()
	{
		return transform.position.x + leftBound;
	}

	public override void OnPlayerEnter (PlayerController playerController)
	{
		targetController = playerController;
		SetObjectState(eDangerObjectState.wait);
	}
	#endregion

	public override void OnEnterToState (eDangerObjectState state)
	{
		switch ( state ) {
		case eDangerObjectState.inactive:
			refAnim.Play("idle");
			refAnim.Sample();
			refAnim.Stop();
			break;
		case eDangerObjectState.wait:
			refAnim.Play("idle");
			TrackStart();
			break;
		case eDangerObjectState.attack:
			refAnim.CrossFade("attack", 0.2f);
			targetIsAlive = true;
			break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if ( dangerState == eDangerObjectState.wait ) {
			if ( targetController != null && targetController.HaveCollider(other) ) {
				SetObjectState(eDangerObjectState.attack);
			} else {
				Debug.LogWarning("Other collider "+other+" entered instead target "+targetController);
			}
		}
	}
	
	public override void OnResetDanger ()
	{
		transform.position = startPoint;
		SetObjectState(eDangerObjectState.inactive);
	}

	public override bool OnPlayerReenter ()
	{
		if ( targetController == null ) {
			return false;
		}
		// Only while the player is still left of the start: the obstacle snaps back and resumes
		// waiting if the player is already past its entry. Returns false otherwise or with no
		// target.
		if ( targetController.Position.x < startPoint.x ) {
			MoveToPos( startPoint );
			if ( targetController.Position.x >= GetDangerLeft() ) {
				SetObjectState( eDangerObjectState.wait );
			}
			return true;
		}
		return false;
	}
}
