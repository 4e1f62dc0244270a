/*
 * Runs one level's dangers from a singleton whose dangerList the binary searches take as sorted by
 * entry point. Each Update recomputes a grid cell from the camera's left bound and shifts off
 * visible dangers whose order is below it. It then updates each visible danger at most once per
 * frame. Next it appends dangers whose entry point is within visibleRightBound of the camera's
 * right bound. Last, it hands the player to each visible danger whose entry the player has passed.
 * StartFirstRespawn seeds the entered index, and ResetToX rebuilds visibility, entry and temp
 * dangers after a respawn.
 */
using UnityEngine;

public class DangerHelper : MonoBehaviour
{
	/*
	 * Use DangerHelper only for one level
	 * Get all dangers in level and update only the visible ones
	 */
	
	public DangerObject[]	dangerList;
	/// <summary>
	/// Index of the next danger not yet handed the player; every lower index counts as entered.
	/// </summary>
	private int				lastEnteredDanger;
	public int 				scoreForKill = 10;
	
	public static Transform tempDangersFolder;
	
	/// <summary>
	/// Converts camera x to a grid cell: left bound 3500 minus 1000 gives 2500, times 0.01 is cell
	/// 25.
	/// </summary>
	public static float		gridScale = 0.01f;
	public static float 	visibleLeftBound = 1000f;
	public static float 	visibleRightBound = 1500f;
	
	private OrderListLoop visibleList;
	private int currentGrid;
	/// <summary>
	/// Index of the first danger not yet added to the visible list.
	/// </summary>
	private int nextVisibleDangerIndex;
		
	private static DangerHelper _singleton = null;
	public 	static DangerHelper instance
	{
		get { 
			if ( _singleton == null ) {
				// Falls back to a scene search; the static methods below read _singleton directly
				// and rely on Awake having set it.
				_singleton = FindObjectOfType(typeof(DangerHelper)) as DangerHelper;
			}
			return _singleton;
		}
	}
	
	public static void IncludeTempDanger( DangerObject danger )
	{
		// Set appropiate parent
		danger.transform.parent = tempDangersFolder;
		danger.DoVisible(true);
		// Include in update
		_singleton.visibleList.InsertNod( danger );
	}
	
	public static void DeleteAllTempDangers()
	{
		// Unity destroys objects at the end of the frame, so the children can be walked while they
		// are being destroyed.
		foreach( Transform curChild in tempDangersFolder )
		{
			// Destroy game object
			Destroy(curChild.gameObject);
		}
	}
	
	/// <summary>
	/// Binary searches transform x, not entry points, then scans right for the first danger at or
	/// past posX within maxDist whose type is archer or later in the enum; returns null beyond
	/// maxDist or on an empty list.
	/// </summary>
	public static DangerObject GetNearestDangerObject(Transform srcTransform, float maxDist) {
		if ( _singleton == null || _singleton.dangerList == null || _singleton.dangerList.Length == 0) {
			return null;
		}
		float posX = srcTransform.position.x;
		int searchDangerIndex = 0;
		// Binary search
		int leftIndex = 0;
		int rightIndex = _singleton.dangerList.Length - 1;
		while( leftIndex < (rightIndex-1) )
		{
			searchDangerIndex = (leftIndex + rightIndex)/2;
			float curPosX = _singleton.dangerList[searchDangerIndex].transform.position.x;
			if ( curPosX < posX ) {
				leftIndex = searchDangerIndex;
			} else {
				rightIndex = searchDangerIndex;
			}
		}
		
		// The scan starts at the lower bracket, and the loop skips any dangers still left of posX.
		searchDangerIndex = leftIndex;

		// Find nearest danger with max distance
		for ( ; searchDangerIndex < _singleton.dangerList.Length; searchDangerIndex++ ) {
			float curPosX = _singleton.dangerList[searchDangerIndex].transform.position.x;
			if ( curPosX < posX ) {
				continue;
			}
			if ( curPosX - posX > maxDist ) {
				break;
			}
			// Valid danger check
			if ( (int)_singleton.dangerList[searchDangerIndex].GetDangerType() >= (int)DangerObject.eDangerType.archer ) {
				return _singleton.dangerList[searchDangerIndex];
			}
		}
		return null;
	}
		
	// Rebind all dangers and visible list from X position as new start
	public static void ResetToX(float x)
	{
		if ( _singleton == null ) {
			return;
		}
		if ( !_singleton.enabled || _singleton.dangerList == null) {
			return;
		}
		// Temp dangers go first; their entries in the visible list are dropped by the clear below.
		DeleteAllTempDangers();
		// First danger whose entry is at or past x, or Length when none.
		int firstVisibleIndex = _singleton.FindFirstDangerFromX(x);
		if ( firstVisibleIndex < 0 ) {
			firstVisibleIndex = _singleton.dangerList.Length;
		}
		DangerObject curDanger;
		
		// Calculate new values
		int newCurrentGrid = Mathf.FloorToInt((ScrollingCamera.leftCameraBound - visibleLeftBound)*gridScale);
		// Old visible list should be destroyed now
		_singleton.visibleList.StartEnum();
		// Every old visible danger is hidden before the list is rebuilt from the camera window.
		while ( _singleton.visibleList.IsHaveEnum() ) {
			curDanger = _singleton.visibleList.GetEnum() as DangerObject;
			curDanger.DoVisible(false);
			_singleton.visibleList.NextEnum();
		}
		_singleton.visibleList.EndEnum();
		_singleton.visibleList.ClearList();

		// lastIndex may be calculated from visibleList, 
		// but if first enemy may be visible and out off visible list
		// lets calculate it from scroll move
		int lastVisibleIndex = _singleton.FindFirstDangerFromX(
				ScrollingCamera.leftCameraBound - visibleLeftBound
			);
		if ( lastVisibleIndex < 0 ) {
			lastVisibleIndex = _singleton.dangerList.Length;
		}
		int nextVisibleIndex = _singleton.FindFirstDangerFromX( 
				ScrollingCamera.rightCameraBound + visibleRightBound
			);
		if ( nextVisibleIndex < 0 ) {
			nextVisibleIndex = _singleton.dangerList.Length;
		}
		
		// Refills the window, skipping hard-only dangers outside hard mode; dangers entered before
		// x whose body still lies ahead get the player re-bound and are asked to re-enter.
		for ( ; lastVisibleIndex < nextVisibleIndex; lastVisibleIndex++ ) {
			curDanger = _singleton.dangerList[lastVisibleIndex];
			if ( !GameSettings.gameSettings.gameParam.hardMode && curDanger.isHardOnly ) {
				continue;
			}
			curDanger.DoVisible(true);
			_singleton.visibleList.InsertNod(curDanger);
			if ( lastVisibleIndex < firstVisibleIndex ) {
				if ( curDanger.transform.position.x > x ) {
					curDanger.SetTargetController(PlayerController.instance);
					curDanger.OnPlayerReenter();
				}
			}
		}
		_singleton.nextVisibleDangerIndex = nextVisibleIndex;
		_singleton.currentGrid = newCurrentGrid;
		// Rolls the entered index back to firstVisibleIndex, resetting each passed danger so
		// Update hands the player to it again.
		while ( _singleton.lastEnteredDanger > firstVisibleIndex ) {
			_singleton.lastEnteredDanger--;
			if ( !GameSettings.gameSettings.gameParam.hardMode && _singleton.dangerList[_singleton.lastEnteredDanger].isHardOnly ) {
				continue;
			}
			_singleton.dangerList[_singleton.lastEnteredDanger].OnResetDanger();
		}
	}
	
	public static float DistanceFromObject(ITargetController target, float x)
	{
		Rect collisionRect = target.GetCollisionRect();
		// Negative once the rect's right edge is past x.
		return x - collisionRect.xMax;
	}
	
	public static bool CheckObstacleCollision(float top, float bottom, ITargetController target)
	{
		Rect collisionRect = target.GetCollisionRect();
		// Strict vertical overlap between the rect and the top..bottom band.
		return collisionRect.yMin < top && collisionRect.yMax > bottom;
	}
	
	public static bool CheckColliderCollision(Collider checkCollider, ITargetController target)
	{
		Rect collisionRect = target.GetCollisionRect();
		RaycastHit hitInfo;
		float rayLength = collisionRect.width;
		// Cast along the bottom edge of the target
		Ray checkRay = new Ray(new Vector3(collisionRect.xMin, collisionRect.yMin, checkCollider.transform.position.z), Vector3.right);
		if ( checkCollider.Raycast(checkRay, out hitInfo, rayLength) ) {
			return true;
		}
		// Cast along the top edge of the target
		checkRay.origin = new Vector3(collisionRect.xMin, collisionRect.yMax, checkCollider.transform.position.z);
		if ( checkCollider.Raycast(checkRay, out hitInfo, rayLength) ) {
			return true;
		}
		return false;
	}
	
	private void Awake()
	{
		_singleton = this;
		tempDangersFolder = transform.Find("TempDangers");
		NonReleaseVersionPrepare();
		// Initialize safe visible list without alloc 
		visibleList = new OrderListLoop(100);
		// Any computed cell other than -1000 makes the first Update run the cull pass.
		currentGrid = -1000;
		nextVisibleDangerIndex = 0;
		if (dangerList != null) {
			for ( int curDangerListIndex = 0; curDangerListIndex < dangerList.Length; curDangerListIndex++ ) {
				// Dangers in the list get their DangerAwake from here.
				dangerList[curDangerListIndex].DangerAwake();
			}
		}
	}
	
	private void NonReleaseVersionPrepare()
	{
	}
	
	public void StartFirstRespawn(float x)
	{
		// Dangers with entry before x are treated as already entered and never handed the player.
		lastEnteredDanger = FindFirstDangerFromX( x);
		if (lastEnteredDanger < 0 ) {
			lastEnteredDanger = dangerList.Length;
		}
	}
	
	// Update is called once per frame
	private void LateUpdate () {
		// Paused frames skip all danger work.
		if ( Time.deltaTime <= 0f ) {
			return;
		}
		
		// Check visible dangers for self update
		visibleList.StartEnum();
		while ( visibleList.IsHaveEnum() ) {
			DangerObject checkDanger = visibleList.GetEnum() as DangerObject;
			checkDanger.LateDangerUpdate();
			visibleList.NextEnum();
		}								
		visibleList.EndEnum();
	}
	
	private void Update()
	{
		if ( Time.deltaTime <= 0f || dangerList == null ) {
			return;
		}
		int newCurrentGrid = Mathf.FloorToInt((ScrollingCamera.leftCameraBound - visibleLeftBound)*gridScale);
		// Culling only runs when the cell changes, and stops at the first visible danger still in
		// range.
		if ( currentGrid != newCurrentGrid ) {
			currentGrid = newCurrentGrid;
			while( visibleList.GetListQuantity() > 0 ) {
				SortableByInt firstDanger = visibleList.GetFirstSortable();
				if ( firstDanger.GetOrder() >= currentGrid ) {
					break;
				}
				visibleList.ShiftNod();
				DangerObject disapearDanger = firstDanger as DangerObject;
				disapearDanger.DoVisible(false);
			}
		}
		
		// Check visible dangers for self update
		int curFrame = Time.frameCount;
		visibleList.StartEnum();
		while ( visibleList.IsHaveEnum() ) {
			DangerObject checkDanger = visibleList.GetEnum() as DangerObject;
			if ( !checkDanger ) {
				Debug.LogWarning( Time.time+": VisibleList enum is not DangeObject "+visibleList.GetEnum());
				visibleList.DebugTrace();
			}
			// updateFrame keeps a danger from updating twice in the same frame.
			if ( checkDanger.updateFrame != curFrame ) {
				checkDanger.updateFrame = curFrame;
				checkDanger.DangerUpdate();
			}
			visibleList.NextEnum();
		}
		visibleList.EndEnum();
		
		// Check appearance dangers
		while ( nextVisibleDangerIndex < dangerList.Length  && dangerList[nextVisibleDangerIndex].GetDangerLeft() - ScrollingCamera.rightCameraBound < visibleRightBound) {
			if ( GameSettings.gameSettings.gameParam.hardMode || !dangerList[nextVisibleDangerIndex].isHardOnly ) {
				dangerList[nextVisibleDangerIndex].DoVisible(true);
				visibleList.InsertNod(dangerList[nextVisibleDangerIndex]);
			}
			// The index advances past skipped hard-only dangers too, so they stay out until
			// ResetToX.
			nextVisibleDangerIndex++;
		}

		// Search entered dangers
		float playerPosX = PlayerController.instance.transform.position.x;
		// Entry never runs ahead of visibility, and stops at the first danger whose entry lies
		// right of the player.
		while ( lastEnteredDanger < nextVisibleDangerIndex ) {
			if ( dangerList[lastEnteredDanger].GetDangerLeft() - playerPosX > 0f ) {
				break;
			}
			if ( GameSettings.gameSettings.gameParam.hardMode || !dangerList[lastEnteredDanger].isHardOnly ) {
				dangerList[lastEnteredDanger].DangerEnterPlayer(PlayerController.instance, lastEnteredDanger);
			}
			lastEnteredDanger++;
		}
	}
	
	public static void OnPlayerDeath()
	{
		if ( _singleton == null || _singleton.visibleList == null) {
			return;
		}
		// Search visible dangers
		_singleton.visibleList.StartEnum();
		while ( _singleton.visibleList.IsHaveEnum() ) {
			DangerObject checkDanger = _singleton.visibleList.GetEnum() as DangerObject;
			// Every visible danger that is in use is told the player left.
			if ( checkDanger.GetDangerState() != DangerObject.eDangerObjectState.unused ) {
				checkDanger.OnPlayerExit();
			}
			_singleton.visibleList.NextEnum();
		}
		_singleton.visibleList.EndEnum();
	}
	
	/// <summary>
	/// Returns the first index whose entry is &gt;= x, or -1. With entries 100, 300, 500, 700 and x
	/// 400, the bracket narrows to 1..2, 300 fails, and 2 is returned.
	/// </summary>
	private int FindFirstDangerFromX( float x )
	{
		int splitIndex = 0;
		int maxIndex = dangerList.Length-1;
		while( splitIndex < (maxIndex-1) )
		{
			int curIndex = (splitIndex+maxIndex)/2;
			float curValue = dangerList[curIndex].GetDangerLeft();
			if ( curValue < x ) {
				splitIndex = curIndex;
			} else {
				maxIndex = curIndex;
			}
		}
		if ( splitIndex < dangerList.Length && dangerList[splitIndex].GetDangerLeft() >= x ) {
			return splitIndex;
		}
		if ( maxIndex > 0 && dangerList[maxIndex].GetDangerLeft() >= x ) {
			return maxIndex;
		}
		return -1;
	}

	public static float GetDistanceToNextDanger(DangerObject objDanger, float x) {
		// Brain and spider always get 100*100; otherwise the search looks for the next danger of
		// the same type among up to 10 following ones and returns the x gap, or 100*100 past the
		// list end.
		switch ( objDanger.GetDangerType() ) {
		case DangerObject.eDangerType.brain:
		case DangerObject.eDangerType.spider:
			return 100 * 100;
		default:
			int dangerIndex = _singleton.FindFirstDangerFromX( objDanger.GetDangerLeft() );
			if ( dangerIndex < 0 ) {
				return 100 * 100;
			}
			// Steps on from the first danger at this entry point to the object itself.
			while ( dangerIndex < _singleton.dangerList.Length ) {
				if ( _singleton.dangerList[dangerIndex] == objDanger ) {
					break;
				}
				dangerIndex++;
			}
			int count = 0;
			DangerObject.eDangerType nextSearchType = objDanger.GetDangerType ();
			dangerIndex++;
			for( ; count < 10 && dangerIndex < _singleton.dangerList.Length; dangerIndex++ ) {
				count++;
				if ( _singleton.dangerList[dangerIndex].GetDangerType () == nextSearchType ) {
					break;
				}					
			}
			if ( dangerIndex >= _singleton.dangerList.Length ) {
				return 100 * 100;
			}
			return _singleton.dangerList[dangerIndex].transform.position.x - objDanger.transform.position.x;
		}
	}

	public static void OnMoveDanger(DangerObject objDanger) {
		// Lets a danger whose order changed be repositioned in the visible list.
		_singleton.visibleList.OnChangeOrder(objDanger);
	}
}
