using UnityEngine;

public class RestartObject : MonoBehaviour {
	/// <summary>
	/// Links restartable objects into a chain; it is not serialized, so it is built at runtime.
	/// </summary>
	[System.NonSerialized]
	public RestartObject	next;
	
	
	public void SetNext( RestartObject val ) {
		next = val;
	}
	
	public RestartObject GetNext() {
		return next;
	}
	
	public virtual bool RestartToX( float x ) {	// true if this object doen't want to restart itself
		return true;
	}
}
