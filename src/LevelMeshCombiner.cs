/*
 * Draws level scenery by merging the meshes of instances near the camera into one mesh per
 * material and drawing those meshes in OnRenderObject. Update turns camera x into a coarse grid
 * cell. On a cell change it drops instances whose rGrid has passed from the front of a ring-buffer
 * visible list, scans forward adding instances whose lGrid has been reached, and rebuilds the
 * combined meshes. The list is kept sorted by rGrid so expiry only looks at its front, and the
 * forward scan relies on instances being ordered by lGrid. Clearing a material's combined mesh is
 * what marks it for rebuilding.
 */
using UnityEngine;

public class LevelMeshCombiner : MonoBehaviour {
	[System.Serializable]
	public class InstanceEntity {
		public int	nameId;
		public int	meshId;
		public int	materialId;
		public int	lGrid;
		public int	rGrid;
		public Matrix4x4	mtxTransform = Matrix4x4.identity;
		public int			parent 		 = -1;
	}
	/// <summary>
	/// Capacity of the visibleList ring buffer; once it is full, further instances are dropped with
	/// a warning.
	/// </summary>
	static public int	visibleSize = 128;
	
	public InstanceEntity[]	instances;
	public Mesh[]			meshList;
	public Material[]		materialList;
	Mesh[]					perMaterialCombinedMesh;
	/// <summary>
	/// Factor from camera x to grid cell: x = 1250 gives floor(2.5) = cell 2.
	/// </summary>
	static 	public	float	nGreedMultiply	= 0.002f;
	
	public string[]	nameList;
	int oldCamGrid;
		
	int[]		visibleList 	= new int[visibleSize];
	Transform	refCamera;
	
	/// <summary>
	/// Index of the next instance not yet scanned; it only moves forward until ResetToX.
	/// </summary>
	int	lastPrevisible;
	int visibleFirst;
	int visibleQuantity;
	
	void Awake() {
		oldCamGrid = -1;		
		if ( materialList != null && materialList.Length > 0 ) {
			perMaterialCombinedMesh 	= new Mesh[materialList.Length];
			for ( int i = 0; i<perMaterialCombinedMesh.Length; ++i ) {
				perMaterialCombinedMesh[i]	= new Mesh();
			}
		}
	}
	
	void Start() {
		refCamera = ScrollingCamera.instance.transform;
	}
	
	void Update() {
		if ( instances == null || instances.Length == 0 ) {
			return;
		}
		
		Vector3 pos = refCamera.position;
		int nCamGrid = Mathf.FloorToInt(pos.x * nGreedMultiply);
		if ( nCamGrid < 0 ) nCamGrid = 0;
		
		if ( oldCamGrid != nCamGrid ) {
			// Front entries have the smallest rGrid, so the loop can stop at the first entry still
			// in range; each removal clears that material's mesh so it is recombined without the
			// instance.
			while ( visibleQuantity > 0 && instances[  visibleList[ visibleFirst ]  ].rGrid < nCamGrid ) {
				perMaterialCombinedMesh[ instances[  visibleList[ visibleFirst ]  ].materialId ].Clear();
				if ( ++visibleFirst >= visibleSize ) {
					visibleFirst -= visibleSize;
				}
				--visibleQuantity;
			}
			
			while (lastPrevisible<instances.Length && instances[lastPrevisible].lGrid <= nCamGrid ) {
				// An instance whose range ended before the camera reached it is skipped entirely.
				if ( instances[lastPrevisible].rGrid >= nCamGrid ) {
					InsertIntoVisibleList( lastPrevisible );
					perMaterialCombinedMesh[instances[lastPrevisible].materialId].Clear();
				}
				++lastPrevisible;
			}
			
			CombineVisibleMeshes();
			
			oldCamGrid = nCamGrid;
		}
	}
	
	public void InsertIntoVisibleList( int instIndex ) {
		if (visibleQuantity >= visibleSize) {
			Debug.LogWarning( "Warning! LevelMeshCombiner list (size="+visibleSize+") is overflow on position "+refCamera.position.x );
			return;
		}
		
		// find position for insertion between boundaries (all to the left of must be GetInstanceRightBound(..) <= rGrid) with binary search
		// first=0, last=visibleQuantity-1
		int first = 0, last = visibleQuantity-1, mid, pos, rGrid = instances[instIndex].rGrid;
		while ( first < last - 1 ) {
			mid = (first + last) >> 1;
			if ( GetInstanceRightBound(mid) - rGrid <= 0 ) {
				first = mid;
			} else {
				last = mid;
			}
		}
		// note! in this case we have last>=first and (first==last || first==last-1)
		if ( last < 0 || GetInstanceRightBound(last) - rGrid <= 0 ) {	// list is empty or no item has a bigger bound : append at the end
			pos = visibleFirst + visibleQuantity;
			if ( pos >= visibleSize ) {
				pos -= visibleSize;
			}
		} else if ( GetInstanceRightBound(first) - rGrid > 0 ) {		// all items have a bigger bound : insert in front
			// Inserting in front moves visibleFirst back one slot, wrapping from 0 to
			// visibleSize-1.
			if ( --visibleFirst < 0 ) {
				visibleFirst = visibleSize-1;
			}
			pos = visibleFirst;	
		} else {		// first<last=first+1	// shift items right then insert between them
			int last_test_pos = visibleFirst + visibleQuantity;
			if ( last_test_pos >= visibleSize ) {
				last_test_pos -= visibleSize;
			}
			// Moves entries at positions last through visibleQuantity-1 one slot toward the back,
			// working from the end. Example: for rGrids 1, 3, 5 and a new 4, the search ends with
			// first = 1 and last = 2, so 5 moves back and 4 lands at position 2.
			for ( pos=last; pos<visibleQuantity; ++pos ) {
				int test_pos = last_test_pos - 1;
				if ( test_pos < 0 ) {
					test_pos = visibleSize-1;
				}
				visibleList[last_test_pos] = visibleList[test_pos];
				last_test_pos = test_pos;
			}
			pos = visibleFirst + last;
			if ( pos >= visibleSize ) {
				pos -= visibleSize;
			}
		}
		
		visibleList[pos] = instIndex;
		++visibleQuantity;
	}
	
	/// <summary>
	/// Maps a position counted from visibleFirst to its ring slot and returns that instance's
	/// rGrid.
	/// </summary>
	public int /*rGrid*/ GetInstanceRightBound( int visibleIndex ) {
		int list_index = visibleFirst + visibleIndex;
		if ( list_index >= visibleSize ) {
			list_index -= visibleSize;
		}
		return instances[ visibleList[list_index] ].rGrid;
	}
	
	static public void ResetAllToX() {
		Object[] all_objects = FindObjectsOfType( typeof(LevelMeshCombiner) );
		for ( int i=0; i<all_objects.Length; i++ ) {
			LevelMeshCombiner comb = all_objects[i] as LevelMeshCombiner;
			if ( comb ) {
				comb.ResetToX();
			}
		}
	}
	
	/// <summary>
	/// Clears the visible list, the scan position and the combined meshes, so a material with no
	/// visible instance after the reset draws nothing.
	/// </summary>
	void ResetToX() {
		oldCamGrid 		= -1;
		visibleFirst 	= 0;
		visibleQuantity = 0;
		lastPrevisible	= 0;
		if ( perMaterialCombinedMesh != null ) {
			for ( int i = 0; i<perMaterialCombinedMesh.Length; ++i ) {
				perMaterialCombinedMesh[i].Clear();
			}
		}
	}
	
	public void CombineVisibleMeshes() {
		if (visibleQuantity>0) {
			int[] aSorterList	= new int[visibleQuantity];
			for ( int mtId=0; mtId<materialList.Length; ++mtId ) {
				int pos = visibleFirst;
				int cnt = 0;
				for ( int i=0; i<visibleQuantity; ++i ) {
					if ( instances[ visibleList[pos] ].materialId == mtId ) {
						aSorterList[ cnt++ ] = visibleList[pos];
					}
					if (++pos>=visibleSize) {
						pos = 0;
					}
				}
				// Only materials whose mesh was cleared are rebuilt; the others keep the combined
				// mesh from an earlier cell.
				if ( cnt > 0 && perMaterialCombinedMesh[mtId].vertexCount == 0 ) {
					// bubble sorter
					bool bContinue = true;
					while (bContinue) {
						bContinue = false;
						for ( int i=1; i<cnt; ++i ) {
						// Element 14 of a Matrix4x4 is the z translation, so instances end up
						// ordered by increasing z; pairs closer than 0.1 in z keep their order.
						if ( instances[ aSorterList[i] ].mtxTransform[14] - instances[ aSorterList[i-1] ].mtxTransform[14] < -0.1f ) {
							bContinue = true;
							int tmp = aSorterList[i-1];
							aSorterList[i-1] = aSorterList[i];
							aSorterList[i] = tmp;
						}
						}
					}
					
					CombineInstance[] 	combine = new CombineInstance[cnt];
					for ( int i=0; i<cnt; ++i ) {
						InstanceEntity inst = instances[ aSorterList[i] ];
						combine[i].mesh 		= meshList[inst.meshId];
						combine[i].subMeshIndex = 0;
						// Vertices are baked into world space with each instance's matrix, which
						// is why OnRenderObject draws with the identity matrix.
						combine[i].transform 	= inst.mtxTransform;
					}
					
					perMaterialCombinedMesh[mtId].CombineMeshes( combine );
				}
			}
		}
	}
	
	void OnRenderObject() {
		if ( Camera.current == null ) {
			return;
		}
		// Skips cameras that do not render layer 0.
		if ( ( Camera.current.cullingMask & (1<<0) ) == 0 ) {
			return;
		}
		if (visibleQuantity>0) {
			for( int i=0; i<perMaterialCombinedMesh.Length; ++i ) {
				if ( perMaterialCombinedMesh[i].vertexCount > 0 ) {
					materialList[i].SetPass( 0 );
					Graphics.DrawMeshNow( perMaterialCombinedMesh[i], Matrix4x4.identity );				
				}
			}
		}
	}
}
