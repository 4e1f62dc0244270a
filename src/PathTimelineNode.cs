/*
 * Ground segment whose height is a constant (wall), a negated constant (pit) or a line through its
 * keys (jaggy), with x measured from the segment's left edge; other types give 0.
 */
using UnityEngine;

[System.Serializable]
public class PathTimelineNode {
	public EPathNodeType		eType;
	public Vector2[]			keys;
	public float				left;
	public float				width;
	
	public int GetKeyFromX( float x ) {
		int first = 0, last = keys.Length-1;
		if ( last < first ) return -1;
		while ( first < last - 1 ) {
			int		m 	= (first + last) / 2;
			float	mV	= keys[m].x;
			
			if ( mV > x ) {
				last = m;
			} else {
				first = m;
			}
		}
		// Gives the last key at or before x, or key 0 when x lies before every key.
		if ( keys[last].x <= x ) return last;
		return first;
	}
	
	public float	GetHeight( float x ) {
		if ( keys.Length == 0 )
			return 0;
		float h = 0;
		switch(eType) {
		case EPathNodeType.wall:
			h = keys[0].y;
			break;
		case EPathNodeType.pit:
			h = -keys[0].y;
			break;
		case EPathNodeType.jaggy:
			int key = GetKeyFromX(x);
			if ( key < 0 ) {
				h = 0;
			} else if ( key == keys.Length - 1 ) {
				h = keys[key].y;
			} else {
				Vector2 first = keys[key];
				Vector2 second = keys[key+1];
				float width = second.x - first.x;
				if ( width < 0.1f ) {
					h = second.y;
				} else {
					// Example: keys (0, 0) and (10, 20) at x = 5 give 10; before the first key,
					// the first segment's slope is extended.
					h = first.y + (second.y-first.y)*(x-first.x)/width;
				}
			}
			break;
		}
		return h;
	}
}
