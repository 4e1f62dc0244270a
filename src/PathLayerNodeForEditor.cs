/*
 * Scene marker whose begin and end points lie layerXOffset units left and right of it in local
 * space, returned as world x and y.
 */
using UnityEngine;

public class PathLayerNodeForEditor : MonoBehaviour {
	static	public	float	layerXOffset = 100;
	
	public ePathLayerID layerIndex;
	
	public Vector2	GetBegPoint() {
		Vector3 v = transform.TransformPoint( new Vector3( -layerXOffset, 0 ,0) );
		return new Vector2( v.x, v.y );
	}
	
	public Vector2 	GetEndPoint() {
		Vector3 v = transform.TransformPoint( new Vector3( layerXOffset, 0 ,0) );
		return new Vector2( v.x, v.y );
	}
}
