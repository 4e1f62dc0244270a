/*
 * Side-scrolling follow camera that eases toward a goal position built from a target, a zoom
 * template and the level bounds, and enables or disables objects as they near or leave the view.
 * Each LateUpdate advances the zoom timer and lerps toward GetGoalPosition. It then walks the
 * x-sorted prefab list forward to enable objects near the right edge, and unlinks enabled objects
 * that have fallen far behind the left edge. ResetToX rewinds both the position and that
 * activation state. The view edges are written to static fields for other code to read.
 */
using UnityEngine;

public class ScrollingCamera : BaseCamera
{
    [System.Serializable]public class		CameraZoomingParams
    {
        public string	id;
        public float	time;
        public float	delay;
        public float	scale                   = 1f;
        public float	offsetBlendingSpeed     = 0;

        public			CameraZoomingParams()
        {
            springiness = 4f;
            offset = new Vector2(-340f, 200f);
            isRelativeOffsetX = true;
            lockPosY = true;
        }
        public float	springiness;
        public Vector2	offset;
        public bool		isRelativeOffsetX;
        public bool		lockPosY;
    }
    [System.Serializable]public class		CameraZooming
    {
        /// <summary>
        /// Indexed by the integer value of ECameraZoomingType, so each zoom type that is used needs
        /// an entry at that position.
        /// </summary>
        public CameraZoomingParams[]	templates;
        [System.NonSerialized]
        public BaseCamera.ECameraZoomingType   zoomCurrent;
        private float					timeLeft;
        private float					defaultSpringiness;
        private	float					scale;
        private	float					curOffsetX;
        public					CameraZooming()
        {
        }
        public void				Init(float springiness)
        {
            defaultSpringiness = springiness;
            zoomCurrent = BaseCamera.ECameraZoomingType.none;
            scale = 1f;
            timeLeft = 0f;
            curOffsetX = 0;
        }
        /// <summary>
        /// A template time of 0 or less never counts down, so that zoom stays until SetCurrent
        /// changes it.
        /// </summary>
        public void				Update()
        {
            if(zoomCurrent != BaseCamera.ECameraZoomingType.none && timeLeft > 0f)
            {
                timeLeft -= TimeController.instance.RealDelta;
                if(timeLeft <= 0f)
                {
                    SetCurrent(BaseCamera.ECameraZoomingType.none);
                }
            }
        }
        public void				SetCurrent(BaseCamera.ECameraZoomingType type)
        {
            // Setting the type that is already current returns early, so the timer does not
            // restart.
            if(type == zoomCurrent)
            {
                return;
            }
            zoomCurrent = type;
            if(type != BaseCamera.ECameraZoomingType.none)
            {
                scale = templates[(int)type].scale;
                timeLeft = templates[(int)type].time;
            }
            else
            {
                scale = 1.0f;
            }
        }
        public float			GetScale()
        {
            if(zoomCurrent == BaseCamera.ECameraZoomingType.none)
            {
                return 1f;
            }
            return scale;
        }
        public float			GetSpringiness()
        {
            if(zoomCurrent == BaseCamera.ECameraZoomingType.none)
            {
                return defaultSpringiness;
            }
            return templates[(int)zoomCurrent].springiness;
        }
        public bool				IsZooming()
        {
            return !(zoomCurrent == BaseCamera.ECameraZoomingType.none);
        }
        public Vector3			ModifyGoalPosition(Vector3 pos, float dist, float lockHeight)
        {
            if(zoomCurrent != BaseCamera.ECameraZoomingType.none)
            {
                // This is scale - 1, so a scale of 1 gives no offset or dolly.
                // With scale 1.5, the default relative offset of -340 gives -170 in x.
                float			scaleDelta = (scale - 1.0f);

                float			lastOffsetX = curOffsetX;
                if(templates[(int)zoomCurrent].isRelativeOffsetX)
                {
                    curOffsetX = templates[(int)zoomCurrent].offset.x * scaleDelta;
                }
                else
                {
                    curOffsetX = templates[(int)zoomCurrent].offset.x;
                }
                // With a blending speed set, x moves toward the new offset at that many units per
                // second instead of jumping to it.
                if(templates[(int)zoomCurrent].offsetBlendingSpeed > 0 && !Mathf.Approximately(lastOffsetX, curOffsetX))
                {
                    curOffsetX = Mathf.MoveTowards(lastOffsetX, curOffsetX, templates[(int)zoomCurrent].offsetBlendingSpeed * Time.deltaTime);
                }
            
                pos.x += curOffsetX;
                // Locking y discards the target's height and the base y offset, leaving only the
                // zoom's scaled y offset above lockHeight.
                if(templates[(int)zoomCurrent].lockPosY)
                {
                    pos.y = lockHeight;
                }
                pos.y += templates[(int)zoomCurrent].offset.y * scaleDelta;
                // Pulls the camera back by the scale excess times the distance: scale 1.5 with
                // distance 800 moves it 400 further along negative z.
                pos.z -= scaleDelta * dist;
            }
            else
            {
                // Without a zoom, y is set to lockHeight, so neither the target's y nor offset.y
                // affects the camera.
                pos.y = lockHeight;
            }
            return pos;
        }
    }
	// Prefabs
    public	ObjectEnabledByDistance[]	listOfObjectsForVisibleActivation2;

	// Scene Links
	public	Transform		target;
	/// <summary>
	/// Head of a singly linked list of enabled objects, chained through their next field.
	/// </summary>
	private	ObjectEnabledByDistance		rootActivatedObject;
	private	Rect			levelBounds;
    private bool            cameraFreezed                       = false;

	// Settings
	public	float			distance							= 800f;
	public	float			springiness							= 4f;
	[System.NonSerialized]
	public	float			zSpringinessMultiply				= 1f;
	public	Vector2			offset								= new Vector2(340, 220f);
	public	float			camHeight							= 160f;
	public	float			cameraSpeed							= 7000f;
	public	float			cameraSpeedupSpeed					= 7000f;
	public	float			xFreedomMax;
	public	CameraZooming	zooming								= new CameraZooming();
	// Calc vars
	private int				lastActivatedObject					= -1;
    public	float			cameraZoomOffsetX;

    /// <summary>
    /// Written each LateUpdate with the world x of the left and right view edges, taken at a depth
    /// equal to the camera's distance from z 0.
    /// </summary>
    public static float	leftCameraBound;
    public static float	rightCameraBound					= 100f;
	/// <summary>
	/// Tangent of the camera's field of view, set in Awake and used to shift an object's x by its
	/// depth when culling.
	/// </summary>
	public	static float	fieldOfViewMultiply					= 1f;
	
	// Global Object
	private static ScrollingCamera	_singleton;
	public static ScrollingCamera	instance
	{
		get
		{
			return _singleton;
		}
	}
    public	override void  Awake()
    {
		_singleton = this;
        base.Awake();
        cameraFreezed = false;
        if(LevelAttributes.instance != null)
        {
            levelBounds = LevelAttributes.instance.bounds;
        }
        else
        {
            // Fallback bounds when no LevelAttributes exists; Start keeps them then.
            levelBounds = new Rect(-800f,600f,20000f,1000f);
        }
		// Zoom state must be initialised before GetGoalPosition reads it, because the camera is
		// snapped to its goal on the next line.
		zooming.Init(springiness);
		transform.position = GetGoalPosition();
        foreach(ObjectEnabledByDistance obj in listOfObjectsForVisibleActivation2)
		{
            obj.ObjectAwake();
		}
		
		fieldOfViewMultiply = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad);
    }

    public void Start()
    {
        if(LevelAttributes.instance != null)
        {
            levelBounds = LevelAttributes.instance.bounds;
        }
    }

    public	void  TeleportToTarget()
	{
		transform.position = GetGoalPosition();
	}
	public	override void LateUpdate()
	{
        zooming.Update();
		Vector3	posGoal = GetGoalPosition();
		// Easing depends on frame time: springiness 4 at 60 fps covers about 6.7% of the remaining
		// gap each frame.
		float	blendK = Time.deltaTime * zooming.GetSpringiness();
		transform.position = Vector3.Lerp(transform.position, posGoal, blendK);

        rightCameraBound = camera.ViewportToWorldPoint(new Vector3(1f,0,-transform.position.z)).x;
		// The objects are assumed to be sorted by x, so the scan resumes after the last one
		// enabled and never looks back. It stops at the first object still too far, so a later
		// object waits for the earlier ones and none is skipped.
		for(int i = (lastActivatedObject + 1); i < listOfObjectsForVisibleActivation2.Length; i++)
		{
            float activateDistance = rightCameraBound + listOfObjectsForVisibleActivation2[i].enabledDistance;
            if(listOfObjectsForVisibleActivation2[i].transform.position.x <= activateDistance)
            {
                AddObjectToActivatedList(i);
                lastActivatedObject = i;
                listOfObjectsForVisibleActivation2[i].ObjectEnable();
			}
			else
			{
				break;
			}
		}

        leftCameraBound = camera.ViewportToWorldPoint(new Vector3(0,0,-transform.position.z)).x;
		ObjectEnabledByDistance	prev = null;
		ObjectEnabledByDistance	next;
		// An enabled object is disabled and unlinked once its depth-shifted x is more than 500
		// left of the view's left edge.
		float killBorder = leftCameraBound - 500f;
		for(ObjectEnabledByDistance it = rootActivatedObject; it != null; it = next)
		{
			next = it.next;
			float	realX = it.transform.position.x + fieldOfViewMultiply * it.transform.position.z;
			if(realX < killBorder)
			{
				if(prev)
				{
					prev.next = it.next;
				}
				else
				{
					rootActivatedObject = it.next;
				}
				it.ObjectDisable();
			}
			else
			{
				prev = it;
			}
		}
		// Runs the after-camera updates and any pending level load after the camera has reached
		// its new position.
		base.LateUpdate();
	}
    public	override void OnPostRender()
    {
        if(Camera.current != camera)
        {
            return;
        }
        base.OnPostRender();
	
		if(GrassGifManager.instance)
		{
   			GrassGifManager.instance.DrawGrassEnvironment();
		}
		EffectControl.DrawEffectsList();
    }
	private void		AddObjectToActivatedList(int objectIndex)
	{
		ObjectEnabledByDistance	obj = listOfObjectsForVisibleActivation2[objectIndex];
		// A non-null next means the object is already linked; the list's tail has a null next, so
		// the loop below catches that case.
		if(obj.next)
		{
			Debug.Log(Time.time.ToString() + ": Object " + obj.ToString() + " already activated");
			return;
		}
		for(ObjectEnabledByDistance next = rootActivatedObject; next; next = next.next)
		{
			if(next == obj)
			{
				return;
			}
		}
        obj.next = rootActivatedObject;
		rootActivatedObject = obj;
	}
	private Vector3		GetGoalPosition()
	{
        // Returning the current position makes the lerp in LateUpdate hold still.
        if(cameraFreezed)
        {
            return transform.position;
        }
		Vector3	targetPosition;
		if(target == null)
		{
			// Without a target, the camera scrolls right on its own at cameraSpeed units per
			// second.
			targetPosition = transform.position;
			targetPosition.x += Time.deltaTime * cameraSpeed;
		}
		else
		{
			// Past the right bound plus 150, the level-complete event is launched on every call
			// while the target stays there, and the camera holds.
			if(target.position.x >= levelBounds.xMax + 150f)
			{
				LevelCompleteEvent.Launch();
				return transform.position;
			}
			targetPosition = target.position + new Vector3(offset.x, offset.y, -distance);
			targetPosition = zooming.ModifyGoalPosition(targetPosition, distance, camHeight);
			// Keeps the goal x between xFreedomMax behind the follow point and the follow point
			// itself, advancing from the current x by cameraSpeedupSpeed per second: with goal
			// 1000, xFreedomMax 200, current 600 and a step of 112, the result 712 is clamped to
			// 800.
			targetPosition.x = Mathf.Clamp(transform.position.x + Time.deltaTime * cameraSpeedupSpeed, targetPosition.x - xFreedomMax, targetPosition.x);
		}
		Vector3	posCorrect = Vector3.zero;
		Vector3	posSave = transform.position;
		// The transform is moved to the candidate only so that the viewport conversions below use
		// it; posSave restores it before returning.
		transform.position = targetPosition;
		Vector3	centerScreenPos;
		if(target == null)
		{
            // Undoing the offset gives the point the camera is aimed at, and that point's viewport
            // depth is used for the edge checks.
            centerScreenPos = camera.WorldToViewportPoint(targetPosition + new Vector3(-offset.x, -offset.y, distance));
		}
		else
		{
		    centerScreenPos = camera.WorldToViewportPoint(target.position);
		}
		Vector3	rightScreenWorldPos = camera.ViewportToWorldPoint(new Vector3(1f, 1f, centerScreenPos.z));
		// Shifts left by however far the right view edge passes xMax, and never shifts right here.
		posCorrect.x = Mathf.Min(levelBounds.xMax - rightScreenWorldPos.x, 0);
		targetPosition += posCorrect;
		transform.position = targetPosition;
		Vector3	leftScreenWorldPos = camera.ViewportToWorldPoint(new Vector3(0, 0, centerScreenPos.z));
		// The left edge is checked last, so when the view is wider than the level the left bound
		// wins.
		posCorrect.x = Mathf.Max(levelBounds.xMin - leftScreenWorldPos.x, 0);
		targetPosition += posCorrect;
		transform.position = posSave;
		return targetPosition;
	}
	public void			ResetToX(float x)
	{
		Vector3		posBase = transform.position;
		// Only x changes: the camera is placed at x plus offset.x, with no easing and no bounds
		// check.
		posBase.x = x + offset.x;
		transform.position = posBase;
        rightCameraBound = camera.ViewportToWorldPoint(new Vector3(1f, 0, -transform.position.z)).x;
        leftCameraBound = camera.ViewportToWorldPoint(new Vector3(0, 0, -transform.position.z)).x;
        // Rewinds the activation index to the last object that starts left of x: with starts 100,
        // 500 and 900, index 2 and x 600, the index becomes 1, so the object at 900 can activate
        // again.
        while(lastActivatedObject >= 0)
		{
			if(listOfObjectsForVisibleActivation2[lastActivatedObject].startPosition.x < x)
			{
				break;
			}
			lastActivatedObject--;
		}
		ObjectEnabledByDistance	prev = null;
		ObjectEnabledByDistance	next;
		for(ObjectEnabledByDistance it = rootActivatedObject; it != null; it = next)
		{
			next = it.next;
			// Objects starting at or right of x are disabled, unlinked and moved back to their
			// start position.
			if(it.startPosition.x >= x)
			{
				if(prev)
				{
					prev.next = it.next;
				}
				else
				{
					rootActivatedObject = it.next;
				}
				it.ObjectDisable();
				it.transform.position = it.startPosition;
			}
			else
			{
				prev = it;
			}
		}
	}
    public	void FreezeCamera(bool freezed)
    {
        cameraFreezed = freezed;
    }
    public	void LockToTarget(Transform newTarget)
    {
        // A null target switches GetGoalPosition to automatic scrolling.
        target = newTarget;
    }
	public	void	SetZoom(BaseCamera.ECameraZoomingType type)
	{
		zooming.SetCurrent(type);
	}
    public  float	SetOffsetX(float x)
    {
        // Returns the previous offset so the caller can restore it.
        float   oldOffsetX = offset.x;
        offset.x = x;
        return oldOffsetX;
    }
}
