/*
 * Spawns and destroys prefab instances as the camera scrolls, using the same grid scheme as the
 * static mesh combiner but with live GameObjects. Update converts camera x to a cell (x * 0.01,
 * floored). On a cell change it destroys visible entries whose rGrid has passed, then walks
 * forward from nextVisibleIndex and spawns instances whose lGrid has been reached. Spawned entries
 * go into an ordered list keyed by GetOrder, which returns rGrid.
 */
using UnityEngine;

[System.Serializable]
public class SkinnedInstanceEntity : SortableByInt {
	public int	prefabId;
	public int	lGrid;
	public int	rGrid;
	[System.NonSerialized]		// important to use "[System.NonSerialized]" or serialize "inst" log will be full of this useless information
	public GameObject	inst;	// instance that must be in the level
	public Matrix4x4	mtxTransform = Matrix4x4.identity;
	
	public int	GetOrder() {
		return rGrid;
	}
}

public class LevelSkinnedMeshCombiner : MonoBehaviour {
	
	public SkinnedInstanceEntity[]	instances;
	public GameObject[]				prefabList;
	
	Transform						refCamera;
	int								oldCamGrid;
	static private float nGreedMultiply	= 0.01f;
	
	int nextVisibleIndex;	// first unused item
	OrderListLoop	visibleList = new OrderListLoop(32);	// sort by rGrid
	
	void Awake() {
		oldCamGrid 		= -1;
		nextVisibleIndex= 0;
		visibleList.ClearList();
	}
	
	void Start() {
		refCamera = ScrollingCamera.instance.transform;
	}
	
	void Update() {
		Vector3 pos 	= refCamera.transform.position;
		int		nCamGrid= Mathf.FloorToInt(pos.x * nGreedMultiply);
		if ( nCamGrid < 0 ) nCamGrid = 0;
		if ( oldCamGrid != nCamGrid ) {
			while( visibleList.GetListQuantity() > 0 ) {
				SortableByInt first = visibleList.GetFirstSortable();
				// The list is ordered by rGrid, so the first entry still in range ends the removal
				// loop.
				if ( first.GetOrder() >= nCamGrid )
					break;
				visibleList.ShiftNod();
				MakeInvisible( first as SkinnedInstanceEntity );
			}
			
			while ( nextVisibleIndex<instances.Length && instances[nextVisibleIndex].lGrid <= nCamGrid ) {
				// Instances whose range has already ended are skipped and never spawned.
				if ( instances[nextVisibleIndex].rGrid >= nCamGrid ) {
					MakeVisible( instances[nextVisibleIndex] );
					visibleList.InsertNod( instances[nextVisibleIndex] );
				}
				++nextVisibleIndex;
			}
			
			oldCamGrid = nCamGrid;
		}
	}
	
	void MakeInvisible( SkinnedInstanceEntity inst ) {
		Destroy( inst.inst );
	}
	
	void MakeVisible( SkinnedInstanceEntity inst ) {
		GameObject		prefab 	= prefabList[ inst.prefabId ];
		// Position comes from the matrix's fourth column and rotation from its third (forward) and
		// second (up) columns; any scale in the matrix is not applied.
		Vector4 		pos 	= inst.mtxTransform.GetColumn( 3 );
		Quaternion		quat	= Quaternion.LookRotation( inst.mtxTransform.GetColumn( 2 ), inst.mtxTransform.GetColumn( 1 ) );
		inst.inst	= Instantiate( prefab, new Vector3( pos.x, pos.y, pos.z ), quat ) as GameObject;
		inst.inst.transform.parent = this.transform;
	}
	
	static public void ResetAllToX() {
		Object[] all_objects = FindObjectsOfType( typeof(LevelSkinnedMeshCombiner) );
		for ( int i=0; i<all_objects.Length; i++ ) {
			LevelSkinnedMeshCombiner comb = all_objects[i] as LevelSkinnedMeshCombiner;
			if ( comb ) {
				comb.ResetToX();
			}
		}
	}
	
	/// <summary>
	/// Destroys every spawned object and rewinds the scan; setting oldCamGrid to -1 makes the next
	/// Update rebuild the visible set for the current camera cell.
	/// </summary>
	void ResetToX() {
		oldCamGrid 		= -1;
		nextVisibleIndex= 0;
		while( visibleList.GetListQuantity() > 0 ) {
			MakeInvisible( visibleList.GetFirstSortable() as SkinnedInstanceEntity );
			visibleList.ShiftNod();
		}
	}
}
