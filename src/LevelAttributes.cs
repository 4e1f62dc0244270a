/*
 * Holds one level's settings in a scene component: playfield bounds, item and enemy counts, time
 * limit, task goals, which player skins are allowed and star score thresholds. It also stores the
 * player's current skin, state and vertical offset. Other code reaches it through the static
 * instance, which Awake sets and OnDisable clears, and which the getter otherwise finds by
 * searching the scene. Awake also rebuilds the shared spriteMesh quad, and GetBounds turns the
 * bounds rectangle into a 3D Bounds.
 */
using UnityEngine;

public class LevelAttributes : MonoBehaviour {
	public Rect bounds;
	public int crystalQuantity;
	public int enemyQuantity;
	public int seedQuantity;
	public int timeLength = 150;
	
	[System.Serializable]
  	public class LvlTaskDescribe
  	{ 
  		public LevelTaskManager.eTaskId	id = LevelTaskManager.eTaskId.none;
  		public int 		counter = -1;
	
		
  		public LvlTaskDescribe( LevelTaskManager.eTaskId taskId, int taskCounter)
  		{
  			id = taskId;
  			counter = taskCounter;
  		}
  	}
  	public LvlTaskDescribe[]		taskId = 
	{
  		new LvlTaskDescribe( LevelTaskManager.eTaskId.gems,  -1 ),
  		new LvlTaskDescribe( LevelTaskManager.eTaskId.time,  -1 ),
  		new LvlTaskDescribe( LevelTaskManager.eTaskId.seeds, -1 )
	};
	
	/// <summary>
	/// Indexed by the numeric value of EPlayerSkin; GetDefaultSkin casts the first true index back
	/// to the enum.
	/// </summary>
	public bool[]	skinEnabled 	= { true, true, true, false, true };
	public float	grassPointScale = 1.0f;
	public bool isManDying;
	public int[] scoreForStars	= { 100, 300, 800 };

    private EPlayerSkin playerSkin;
	private EPlayerState playerState;
	private float verticalOffset;

    public EPlayerSkin PlayerSkin
    {
        get
        {
	        return playerSkin;
        }
        set
        {
            playerSkin = value;
        }
    }

	public void SetPlayerState(EPlayerState newState)
	{
		playerState = newState;
	}

	public EPlayerState GetPlayerState()
	{
		return playerState;
	}

	public void SetVerticalOffset(float newOffset)
	{
		verticalOffset = newOffset;
	}

	public float GetVerticalOffset()
	{
		return verticalOffset;
	}

	public bool IsFlyForm {
		get {
            return playerSkin == EPlayerSkin.Eagle || playerSkin == EPlayerSkin.Star || playerSkin == EPlayerSkin.Ghost;
		}
	}
	
	static private LevelAttributes _singleton = null;
	
	static public LevelAttributes instance {
		get {
			if (_singleton == null) {
				_singleton = FindObjectOfType(typeof(LevelAttributes)) as LevelAttributes;
			}
			
			return _singleton;
		}
	}
	
	/// <summary>
	/// Unlike instance, this never searches the scene, so it stays false until Awake runs and
	/// becomes false again after OnDisable.
	/// </summary>
	static public bool IsInstalled {
		get {
			return _singleton != null;
		}
	}
	
	static public Mesh spriteMesh = null;
	
	void Awake() {
		_singleton = this;
		
		// A unit quad centred on the origin in the XY plane, shared by every user of spriteMesh
		// and rebuilt on each Awake; the previous level's quad is destroyed.
		if (spriteMesh) {
			Destroy(spriteMesh);
		}
		spriteMesh			= new Mesh();
		spriteMesh.vertices = new Vector3[] {
			new Vector3 ( -0.5f, 0.5f, 0 ),
			new Vector3 ( -0.5f, -0.5f, 0 ),
			new Vector3 ( 0.5f, 0.5f, 0 ),
			new Vector3 ( 0.5f, -0.5f, 0 ),
		};
		// UV corners follow the vertex order so the texture is upright: the top-left vertex gets
		// (0,1) and the bottom-right gets (1,0).
		spriteMesh.uv = new Vector2[] {
			Vector2.up, 
			Vector2.zero, 
			Vector2.one,
			Vector2.right
		};
		spriteMesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
		spriteMesh.RecalculateBounds();		
	}
	
	void OnDisable() {
		_singleton = null;
	}
	
	Color sceneViewDisplayColor = new Color( 0.2f, 0.74f, 0.27f, 0.5f );
	/// <summary>
	/// Draws the bounds rectangle at z = 0 in the scene view in a translucent green.
	/// </summary>
	void OnDrawGizmos () {
	   Gizmos.color = sceneViewDisplayColor;
	   Vector3 l1e = new Vector3( bounds.xMin, bounds.yMax, 0.0f );
	   Vector3 l1b = new Vector3( bounds.xMin, bounds.yMin, 0.0f );
	   Vector3 l2e = new Vector3( bounds.xMax, bounds.yMax, 0.0f );
	   Vector3 l2b = new Vector3( bounds.xMax, bounds.yMin, 0.0f );
	   Gizmos.DrawLine(l1e, l1b);
	   Gizmos.DrawLine(l1b, l2b);
	   Gizmos.DrawLine(l2b, l2e);
	   Gizmos.DrawLine(l2e, l1e);
	}
	
	static public Bounds GetBounds(){
		Rect myBounds 	= instance.bounds;
		// Example: a Rect at (0, 0) sized 100 by 20 gives center (50, 10, 0) and size (100, 20,
		// 1); depth is fixed at 1.
		Vector3 center	= new Vector3( (myBounds.xMin+myBounds.xMax) * 0.5f, (myBounds.yMin+myBounds.yMax) * 0.5f, 0 );
		Vector3 size	= new Vector3( myBounds.width, myBounds.height, 1 );
		return new Bounds( center, size );
	}
	
	public	EPlayerSkin	GetDefaultSkin() {
		// A Star skin is kept as is; otherwise the first enabled index wins, so the default
		// skinEnabled yields index 0, and Man is returned only when every entry is false.
		if (PlayerSkin == EPlayerSkin.Star)
			return EPlayerSkin.Star;
		for( int i=0; i<skinEnabled.Length; i++ ) {
			if ( skinEnabled[i] ) {
				return (EPlayerSkin)i;
			}
		}
		return EPlayerSkin.Man;
	}

}
