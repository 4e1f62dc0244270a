/*
 * Describes the ground as a sorted run of PathTimelineNode segments along x and answers height,
 * line-crossing and layer queries against it. Update keeps an active window of node indices around
 * the camera, which GetHeightByX searches, and ResetToX rebuilds that window for a given x. The
 * two PathLayerNode lists hold separate straight segments read by GetLayerHeight. Node keys are
 * stored relative to the node's left edge and to baseHeight.
 */
using UnityEngine;

[System.Serializable]
public class PathLayerNode {
	public Vector2		begPos;
	public Vector2		endPos;
}

public class PathTimeline : MonoBehaviour {
	private class PathBound {
		public float	xMin;
		public float	xMax;
		private	float	y;
		
		public PathBound( float left, float right, float y ) {
			xMin 	= Mathf.Min( left, right );
			xMax 	= Mathf.Max( left, right );
			this.y	= y;
		}
		
		/// <summary>
		/// Returns false when both ends at height y are on or behind the plane; otherwise it moves
		/// the end that is behind to where the distance crosses zero along x. The xMax formula
		/// needs the xMin from before clipping, hence oldXMin.
		/// </summary>
		public bool	ClipByPlane( Plane plane ) {
			float lL	= plane.GetDistanceToPoint( new Vector3(xMin, y, 0) );
			float lR	= plane.GetDistanceToPoint( new Vector3(xMax, y, 0) );
			float lW	= lR-lL;
			if ( lL <= 0 && lR <= 0 ) {
				return false;
			}
			float oldXMin = xMin;
			if ( lL < 0 ) {
				xMin -= (xMax-xMin)*lL/lW;
			}
			if ( lR < 0 ) {
				xMax += (oldXMin-xMax)*lR/lW;
			}
			return true;
		}
	}
	private class Transform2D {
		public Vector2	offset;
		float 			cosA;
		float			sinA;
		float			scale;
		
		/// <summary>
		/// Maps p1 to (0, 0) and p2 to (0, 1), so the segment becomes the unit y axis and a mapped
		/// point's x is its signed side of the line, scaled by 1/|p2-p1|.
		/// </summary>
		public Transform2D( Vector2 p1, Vector2 p2 ) {
			offset = -p1;
			Vector2 p = p2-p1;
			scale = 1 / p.magnitude ;
			cosA = p.normalized.y;
			sinA = p.normalized.x;
		}
		
		public Vector2 MulVector( Vector2 v ) {
			Vector2 t = v + offset;
			Vector2 p =  new Vector2( t.x * cosA - t.y * sinA, t.x * sinA + t.y * cosA );
			return scale * p;
		}
	}
	
	public PlayerController 	player;
	public Camera   	cam;
	
	public float		baseHeight;
	
	public GameObject			colliderContainer;
	
	public PathTimelineNode[]	nodes;
	public PathLayerNode[]		layer1Nodes;
	public PathLayerNode[]		layer2Nodes;
	
	public Color				commonColor = Color.green;
	public Color				dangerColor = Color.red;
	
	private float 				lastQuerryX = -1000;
	
	private static PathTimeline singleton = null;
	public static PathTimeline	instance {
		get {
			if (singleton==null) {
				singleton = FindObjectOfType(typeof(PathTimeline)) as PathTimeline;
				if ( singleton == null ) {
					Debug.LogError("There needs to be one active PathTimeline script on a GameObject in your scene.");
				}
			}
			return singleton;
		}
	}
	
	// Use this for initialization
	void Start () {
		Restart();
	}
	
	void Restart() {
		leftNodeIdx = -1;
		rightNodeIdx = -1;
	}
	
#region RestartToX
	
	public void ResetToX( float x ) {
		// The left index steps back one node so that a node starting just before the left border,
		// which may still extend past it, stays in the window.
		leftNodeIdx = FindNodeFromX( x + leftBoundOffset, 0, nodes.Length - 1 );
		if ( leftNodeIdx > 0 ) {
			leftNodeIdx --;
		}
		rightNodeIdx = FindNodeFromX( x + rightBoundOffset, 0, nodes.Length - 1 );
	}		
#endregion
	
	// Update is called once per frame
	void Update () {
		UpdateActiveZone(cam.transform.position.x);
	}
	
	void	Awake() {
		singleton = this;
	}
	
	public float updateStep = 1.0f;
	public float leftBoundOffset = -100;
	public float rightBoundOffset = 100;
	int rightNodeIdx = 0;
	int leftNodeIdx = 0;
	float oldX = 0;
	private void UpdateActiveZone(float curX) {
		// Moves smaller than updateStep in either direction change nothing, and oldX stays at the
		// last x that was processed.
		if ( curX - oldX < updateStep && curX - oldX > -updateStep ) {
			return;
		}
		
		float leftBordX = curX + leftBoundOffset;
		float rightBordX = curX + rightBoundOffset;
		
		// Only rightward motion moves the window: rightNodeIdx grows over nodes starting before
		// the right border, and leftNodeIdx becomes the last of the leading nodes that end before
		// the left border.
		if ( curX - oldX > 0 ) {
			for ( int i = rightNodeIdx + 1; i < nodes.Length; i++ ) {
				if ( nodes[i].left >= rightBordX )
					break;
				rightNodeIdx = i;
			}
			
			for ( int i = leftNodeIdx; i < rightNodeIdx; i++ ) {
				if ( i < 0 )
					continue;
				if ( nodes[i].left + nodes[i].width >= leftBordX )
					break;
				leftNodeIdx = i;
			}
		}
		
		oldX = curX;
	}
	
	public float GetCurX() {
		return oldX;
	}
	
	public float GetHeightByXRange(float x, int nFirst, int nLast)
	{
		// find node by X-bound
		float res = baseHeight;
		// With fewer than two indices in the range, the result is just baseHeight.
		if (nLast > nFirst && nodes.Length > 0) {
			int first = nFirst, last = nLast;
			while ( first < last - 1 ) {
				int		m 	= (first + last) / 2;
				float	mV	= nodes[m].left;
				
				if ( mV > x ) {
					last = m;
				} else {
					first = m;
				}
			}
			
			int node = -1;
			if ( nodes[last].left <= x ) {
				node = last;
			} else if(first >= 0) {
				node = first;
			} else if(last > 0) {
				node = last-1;
			}
			
			if (node >= 0) {
				PathTimelineNode pathNode = nodes[node];
				if (x <= pathNode.left + pathNode.width) {
					res = baseHeight + pathNode.GetHeight(x - pathNode.left);
				}
				else {
					if (pathNode.keys.Length > 0)
						res = baseHeight + pathNode.keys[pathNode.keys.Length - 1].y;
				}
				
				// Where the previous node still covers x, the higher of the two heights wins.
				if (node > 0) {
					PathTimelineNode prevPathNode = nodes[node-1];
					if (x <= prevPathNode.left + prevPathNode.width) {
						float prevHeight = baseHeight + prevPathNode.GetHeight(x - prevPathNode.left);
						if (prevHeight > res)
							res = prevHeight;
					}
				}
			}
		}
		return res;
	}
	
	float lastQuerryHeight;
	public float GetHeightByX(float x) {
		// The cache is keyed on x alone, so repeated queries at the same x skip the search.
		if ( x == lastQuerryX ) {
			return lastQuerryHeight;
		}
		lastQuerryX = x;
		lastQuerryHeight = GetHeightByXRange( x, leftNodeIdx, rightNodeIdx );
		return lastQuerryHeight;
	}
	
	public float GetHeightByXWithMinHeight( float x, float minY ) {
		float curHeight = GetHeightByX( x );
		if ( curHeight > minY ) {
			return curHeight;
		}
		int node = FindNodeFromX( x, 0, nodes.Length - 1 );
		if ( node < 0 ) {
			node = 0;
		}
		// Moves to the first node starting at or after x, then returns the first of its keys, in
		// stored order, that lies above minY; returns 100 when none qualifies.
		while ( node < nodes.Length - 1 && nodes[ node ].left < x )
			++node;
		if ( nodes[ node ].left >= x && nodes[ node ].keys != null ) {
			for ( int i = 0; i < nodes[ node ].keys.Length; i++ ) {
				if ( baseHeight + nodes[ node ].keys[ i ].y > minY ) {
					return baseHeight + nodes[ node ].keys[ i ].y;
				}
			}
		}
		return 100;
		
	}

	// return index of last node starting at or before x, or -1
	private int FindNodeFromX( float x, int firstNode, int lastNode ) {
		int first = firstNode, last = lastNode;
		
		if ( last < first ) return -1;
		while ( first < last - 1 ) {
			int		m 	= (first + last) / 2;
			float	mV	= nodes[m].left;
			
			if ( mV > x ) {
				last = m;
			} else {
				first = m;
			}
		}
		// Walks last down to the node starting at or before x, ending at firstNode-1 when none
		// does. Example: for lefts 0, 50, 100 and x = 60, the result is 1.
		for ( ;last>=first;--last ) {
			float	mV	= nodes[last].left;
			if ( mV <= x ) {
				break;
			}
		}
		return last;
	}
	
	public	float	LineIntersect(Vector2 p1, Vector2 p2) {
		float	x1 = Mathf.Min( p1.x, p2.x );
		float	x2 = Mathf.Max( p1.x, p2.x );
		
		int node1 = FindNodeFromX( x1, 0, nodes.Length - 1 );
		int node2 = FindNodeFromX( x2, 0, nodes.Length - 1 );
		if ( node2 < 0 ) {
			return 0;
		}
		if ( node1 < 0 ) {
			node1 = 0;
		}
		
		Transform2D t = new Transform2D( p1, p2 );
		// Keys are offset by baseHeight in y and, in the loop below, by each node's left in x, so
		// they are compared in world space.
		t.offset.y += baseHeight;
		float tX = t.offset.x;
		
		Vector2 keyP1 = Vector2.zero;
		Vector2 keyP2 = Vector2.zero;

		int	n;
		for ( n = node1; n <= node2; ++n ) {
			t.offset.x = tX + nodes[n].left; 
			int key;
			// simple linear intersect test
			for ( key = 0; key<nodes[ n ].keys.Length-1; ++key ) {
				keyP1 = t.MulVector( nodes[ n ].keys[key] );
				keyP2 = t.MulVector( nodes[ n ].keys[key+1] );
				// A sign change in mapped x means this key segment crosses the line through p1 and
				// p2.
				if ( keyP1.x*keyP2.x < 0 ) {
					break;		// found intersection
				}
			}
			if ( key < nodes[ n ].keys.Length - 1 ) {
				break;
			}
		}
		if ( n > node2 ) {
			return 0;
		}
		
		float dX = keyP2.x-keyP1.x; 
		if ( dX < 0.001f && dX > -0.001f ) {
			return keyP1.y;
		}
		// Interpolates mapped y where mapped x is zero, which gives the crossing's position along
		// p1→p2, 0 at p1 and 1 at p2; 0 is also returned when nothing crosses.
		return keyP1.y-(keyP1.x/dX)*(keyP2.y-keyP1.y);
	}
    
    public float GetLayerHeight( ePathLayerID layerNum, float x ) {
    	PathLayerNode[] 	list = null;
    	switch( layerNum ) {
    	case ePathLayerID.maxFlyHight:
    		list = layer1Nodes;
    		break;
    	case ePathLayerID.disableGrass:
    		list = layer2Nodes;
    		break;
    	}
    	
    	// -10000 means no layer value at x, both for a missing list and for an x outside every
    	// segment.
    	if ( list == null || list.Length == 0 ) {
    		return -10000;
    	}
    	int first=0, last = list.Length-1, m;
    	while ( first < last - 1 ) {
			m = (first + last) / 2;
			if ( list[m].begPos.x < x ) {
				first = m;
			} else {
				last = m;
			}
		}
		
		for ( m = first; m<=last; ++m ) {
			if ( x >= list[m].begPos.x && x <= list[m].endPos.x ) {
				break;
			}
		}
		if ( m > last ) {
			return -10000;
		}
		
		float	dX = x - list[m].begPos.x;
		float	w = list[m].endPos.x - list[m].begPos.x;
		if ( w < 0.1f ) {
			return list[m].begPos.y;
		}
		
		// Linear interpolation: begin (0, 10), end (20, 30) and x = 5 give 10 + 1 * 5 = 15.
		w = (list[m].endPos.y - list[m].begPos.y) / w;
		return list[m].begPos.y + w * dX;
    }
}
