/*
 * Horizontal touch browser that moves the camera between snap points spaced snapStep apart,
 * starting at snapOffset. While a finger is down, the camera follows the drag as an offset from
 * the current snap point. On release, the speed of the last frame's drag either carries the offset
 * on to the neighbouring snap point or springs it back to zero. AutomaticSliding then accelerates
 * the offset each frame until it reaches a snap point or zero. The back button requests loading
 * level index 1 through BaseCamera.
 */
using UnityEngine;

public class TouchSlidingCamera : BaseCamera
{
    public enum eTouchState
    {
        start,
        process,
        finish
    };
    private int         currentSnapIndex;
    private Transform   refTransform;
    public float        slideToOffsetMultiply   = 800f;
    public float        snapOffset              = 150;
    public float        snapStep                = 1000f;
    public float        outMaxOffset            = 500;
    /// <summary>
    /// Reset in Start to the index of the first locked entry, or of the last entry when none is
    /// locked, so browsing stops at the first locked enemy.
    /// </summary>
    private int         lastSnapIndex           = 9;

    private bool        isSliding;
    private	float       slidingOffsetCurrent;

    private float       slidingOffsetStart;
    private	Vector2     startTouchPoint;

    public float        minSlidingOffset    = 120f;

    private float       slideSpeedCurrent;
    private float       slideSpeedMax       = 2000f;
    private float       slideSpeedAccelerate = 8000f;
    public	AchievementSystem.eAchievementID[]  enemyList   = new AchievementSystem.eAchievementID[] { AchievementSystem.eAchievementID.enc_golem,
            AchievementSystem.eAchievementID.enc_star,
            AchievementSystem.eAchievementID.enc_poacher,
            AchievementSystem.eAchievementID.enc_brain,
            AchievementSystem.eAchievementID.enc_crawler,
            AchievementSystem.eAchievementID.enc_flybomb,
            AchievementSystem.eAchievementID.enc_hornet,
            AchievementSystem.eAchievementID.enc_spider,
            AchievementSystem.eAchievementID.enc_titan,
            AchievementSystem.eAchievementID.enc_evilsoul
        };

    public override void Awake()
    {
        base.Awake();
        isSliding = false;
        refTransform = transform;
        Vector3 refPos = refTransform.position;
        // currentSnapIndex is still 0 here, so the camera starts at snapOffset.
        refPos.x = snapOffset + snapStep * currentSnapIndex;
        refTransform.position = refPos;
    }
    private void Start()
    {
        // An empty or missing list allows only snap point 0.
        if(enemyList == null || enemyList.Length == 0)
        {
            lastSnapIndex = 0;
            return;
        }
        int i = 0;
        // The loop stops at the last index, so lastSnapIndex never exceeds enemyList.Length - 1.
        for(; i < enemyList.Length - 1; ++i)
        {
            if(! AchievementSystem.UtiliteIsReachAchievement(enemyList[i]))
            {
                break;
            }
        }
        lastSnapIndex = i;
    }
    public override void LateUpdate()
    {
        // A release ends the drag, a touch during a drag follows the finger, and a new touch
        // starts a drag; otherwise the offset coasts until it is exactly 0.
        eTouchState    touchState = GetTouchState();
        if(isSliding)
        {
            if(touchState == eTouchState.finish)
            {
                FinishSliding();
			}
            else
            {
                ProcessSliding();
            }
        }
        else if(touchState == eTouchState.start)
        {
            StartSliding();
        }
        else if(slidingOffsetCurrent != 0f)
        {
            AutomaticSliding();
        }
		
		if(GameInput.IsBackPressed())
		{
			GLaunchLoading(1);
		}

        base.LateUpdate();
    }
    private void AutomaticSliding()
    {
        // The new offset uses the speed from before this frame's acceleration.
        float       newSlidingOffsetCurrent = slidingOffsetCurrent + slideSpeedCurrent * Time.deltaTime;
        // Speed grows away from zero by slideSpeedAccelerate per second, up to slideSpeedMax; a
        // speed of exactly 0 accelerates in the positive direction.
        if(slideSpeedCurrent < 0)
        {
            slideSpeedCurrent -= Time.deltaTime * slideSpeedAccelerate;
            if(slideSpeedCurrent < -slideSpeedMax)
            {
                slideSpeedCurrent = -slideSpeedMax;
            }
        }
        else
        {
            slideSpeedCurrent += Time.deltaTime * slideSpeedAccelerate;
            if(slideSpeedCurrent > slideSpeedMax)
            {
                slideSpeedCurrent = slideSpeedMax;
            }
        }
        // Reaching a full step moves to the neighbouring snap point and zeroes both offset and
        // speed, so the camera x does not jump: index 2 with offset 1000 and index 3 with offset 0
        // both give 3150.
        if(newSlidingOffsetCurrent >= snapStep)
        {
            newSlidingOffsetCurrent = 0;
            currentSnapIndex++;
            if(currentSnapIndex > lastSnapIndex)
            {
                currentSnapIndex = lastSnapIndex;
            }
            slideSpeedCurrent = 0;
        }
        else if(newSlidingOffsetCurrent <= -snapStep)
        {
            newSlidingOffsetCurrent = 0;
            currentSnapIndex--;
            if(currentSnapIndex < 0)
            {
                currentSnapIndex = 0;
            }
            slideSpeedCurrent = 0;
        }
        else if((slideSpeedCurrent < 0f && slidingOffsetCurrent > 0f && newSlidingOffsetCurrent <= 0f) ||
				(slideSpeedCurrent > 0f && slidingOffsetCurrent < 0f && newSlidingOffsetCurrent >= 0f))
        {
            // Crossing zero from either side stops the camera exactly on the current snap point.
            newSlidingOffsetCurrent = 0f;
            slideSpeedCurrent = 0f;
        }
        slidingOffsetCurrent = newSlidingOffsetCurrent;
        UpdateCameraPos();
    }
    private void StartSliding()
    {
        isSliding = true;
        // A new drag continues from whatever offset coasting has left.
        slidingOffsetStart = slidingOffsetCurrent;
        startTouchPoint = GetTouchPos();
    }
    private void ProcessSliding()
    {
        Vector2 touchPos = GetTouchPos();
        // Touch x is measured in screen widths, so dragging left by a quarter of the screen adds
        // 200 with the default multiplier of 800.
        slidingOffsetCurrent = slidingOffsetStart + (startTouchPoint.x - touchPos.x) * slideToOffsetMultiply;
        // Overshoot before the first and past the last snap point is limited to outMaxOffset.
        if(currentSnapIndex == 0 && slidingOffsetCurrent < -outMaxOffset)
        {
            slidingOffsetCurrent = -outMaxOffset;
        }
        else if(currentSnapIndex == lastSnapIndex && slidingOffsetCurrent > outMaxOffset)
        {
            slidingOffsetCurrent = outMaxOffset;
        }
        UpdateCameraPos();
    }
    private void UpdateCameraPos()
    {
        Vector3     pos = refTransform.position;
        pos.x = snapOffset + snapStep * currentSnapIndex + slidingOffsetCurrent;
        refTransform.position = pos;
    }
    private void FinishSliding()
    {
        Vector2     touchPos = GetTouchPos();
        float       slidingOffsetFinish = slidingOffsetStart + (startTouchPoint.x - touchPos.x) * slideToOffsetMultiply;
        // Speed is the change in offset since the last ProcessSliding frame, per second; when
        // deltaTime is very small, it stays a raw difference.
        slideSpeedCurrent = slidingOffsetFinish - slidingOffsetCurrent;
        if(Time.deltaTime > 0.001f)
        {
            slideSpeedCurrent /= Time.deltaTime;
        }
        bool        springBack = true;
        // Drags shorter than minSlidingOffset spring back, as do moves before the first snap point
        // or beyond the last.
        if(slidingOffsetCurrent >= minSlidingOffset || slidingOffsetCurrent <= -minSlidingOffset)
        {
            springBack = false;
        }
        if(currentSnapIndex == 0 && slideSpeedCurrent < 0)
        {
            springBack = true;
        }
        else if(currentSnapIndex == lastSnapIndex && slideSpeedCurrent >= 0)
        {
            springBack = true;
        }
        // When springing back, a speed that points away from zero, or is zero, is set to 100
        // toward zero, and AutomaticSliding then accelerates it.
        if(springBack && slidingOffsetCurrent != 0f)
        {
            if(slidingOffsetCurrent > 0f)
            {
                if(slideSpeedCurrent >= 0)
                {
                    slideSpeedCurrent = -100;
                }
            }
            if(slidingOffsetCurrent < 0f)
            {
                if(slideSpeedCurrent <= 0)
                {
                    slideSpeedCurrent = 100;
                }
            }
        }

        isSliding = false;
    }
	private Vector2		GetTouchPos()
	{
        Vector2     touchPos = Vector2.zero;
        // The position is normalised to 0..1 of the screen; with no touch, it returns zero.
        if(Input.touchCount > 0)
        {
            touchPos = Input.touches[0].position;
        }
        touchPos.x /= Screen.width;
        touchPos.y /= Screen.height;
        return touchPos;
	}
	private eTouchState	GetTouchState()
	{
		eTouchState	touchState = eTouchState.process;
        // No touch, or an ended or cancelled touch, reports finish; a touch during an ongoing
        // slide reports process.
        if(Input.touchCount > 0)
        {
            if(Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
                touchState = eTouchState.finish;
            }
            else if(!isSliding)
            {
                touchState = eTouchState.start;
            }
        }
        else
        {
            touchState = eTouchState.finish;
        }
		return touchState;
	}
    public float GetSnapFactor()
    {
        // The offset in hundreds of units, e.g. 250 gives 2.5.
        return slidingOffsetCurrent * 0.01f;
    }
    public int GetSnapIndex()
    {
        return currentSnapIndex;
    }
}
