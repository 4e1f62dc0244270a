/*
 * Holds a list of 2D points that must be sorted by ascending x, registers itself as the static
 * instance, and turns off its own Update. Lookups return the first point at or past a given x, or
 * -1000 along x (or -1 for an index) when there is none.
 */
using UnityEngine;

public class FlyHelpPoints : MonoBehaviour {
    public Vector2[] points;
    
    private static FlyHelpPoints _singleton = null;
    
    public static FlyHelpPoints instance {
        get { return _singleton; }
    }
    
    void Awake() {
        enabled = false;
        _singleton = this;
    }
    
    public int GetNextPointIndex(float x) {
	    if(points == null || points.Length == 0) {
	        return -1;
		}
	    // A binary search narrows to two neighbouring indices, then a linear pass returns the
	    // first with x >= the target. Example: xs 0, 10, 20, 30 and x = 15 narrow to left=1,
	    // right=2, and the pass returns 2.
	    int left = 0;
	    int right = points.Length - 1;
	    while(right > left+1) {
	        int middle = (left+right)/2;
	        if(points[middle].x >= x) {
	            right = middle;
			} else {
	            left = middle;
			}
		}
	    for(;left <= right; left++) {
	        if(points[left].x >= x) {
	            return left;
			}
		}
	    return -1;
	}

    public Vector2 GetNextPoint(float x) {
        int i = GetNextPointIndex(x);
        if (i < 0) {
            return -1000f*Vector2.right;
        }
        return points[i];
    }
    
    public int NextPointIndex(float x) {
        if (!_singleton) {
            return -1;
        }
        return _singleton.GetNextPointIndex(x);
    }
    
    public static Vector2 GetPointByIndex(int idx) {
        if (_singleton != null && idx >= 0 && idx < _singleton.points.Length) {
            return _singleton.points[idx];
        }
        return -1000f*Vector2.right;
    }
    
}
