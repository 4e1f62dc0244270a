/*
 * Turns a rectangle in world space into a touch button using the first touch only. A touch that
 * begins inside the rectangle shows the pressed texture. If the finger leaves the rectangle, the
 * press is cancelled for the rest of that touch. On release, the executor fires only if the press
 * was never cancelled, with executorParam passed when it is non-empty.
 */
using UnityEngine;

public class TouchButtonSquare : MonoBehaviour 
{
	public EventExecutor	executor;
	public string			executorParam;
	public Camera			refCamera;
	
	private bool		isTouching = false;
	private bool 		isSkiped = false;

	public Renderer		refRender;
	public Texture2D	texturePressed;
	public Texture2D	textureUnpressed;

	public Vector2		squarePos = Vector2.zero;	//	Rel to parent transform
	public Vector2		squareSize = Vector2.zero;
	public float 		maxTouchOffset = 50.0f;
	private Vector2		startTouchPos = Vector2.zero;	//	Pos of finger on screen

	public bool IsTouched
	{
		get
		{
			// True only while a finger is down and has stayed inside since the touch began.
			return isTouching && !isSkiped;
		}
	}

	private void Update ()
	{
		if (!isTouching)
		{
			if (GetTouchState())
			{
				StartTouching();
			}
		}
		else
		{
			if (!GetTouchState())
			{
				FinishTouching();
			}
			else
			{
				// The skip is one-way: moving back inside does not restore the press until a new
				// touch begins.
				if (!isSkiped)
				{
					//	Check for skip
					Vector2		curTouch = GetTouchPos();
					if (!IsPointInside(curTouch))
					{
						isSkiped = true;
						ChangePressedStatus();
					}
				}
			}
		}
	}

	private void ChangePressedStatus ()
	{
		if (refRender != null)
		{
			if (isTouching && !isSkiped)
			{
				if (refRender.material.mainTexture != texturePressed)
				{
					refRender.material.mainTexture = texturePressed;
				}
			}
			else
			{
				if (refRender.material.mainTexture != textureUnpressed)
				{
					refRender.material.mainTexture = textureUnpressed;
				}
			}
		}
	}

	private Vector2 GetTouchPos ()
	{
		Vector2		touchPos = Vector2.zero;
		if (Input.touchCount > 0)
		{
			touchPos = Input.touches[0].position;
		}
		return touchPos;
	}

	private bool GetTouchState ()
	{
		bool		result = false;
		if ((Input.touchCount > 0) && (Input.touches[0].phase != TouchPhase.Canceled) && (Input.touches[0].phase != TouchPhase.Ended))
		{
			result = true;
		}
		return result;
	}

	public virtual bool IsPointInside(Vector2 pnt)
	{
		if (refCamera == null)
		{
			return false;
		}
		
		// The screen point is projected at the button's depth from the camera, so it can be
		// compared with world coordinates. The rectangle is centred at the transform position plus
		// squarePos; for example, a size of 2 x 1 spans 1 unit left and right and 0.5 up and down.
		Vector3 		touchPosition = refCamera.ScreenToWorldPoint(new Vector3(pnt.x,pnt.y,transform.position.z - refCamera.transform.position.z));
		float			xPos = transform.position.x + squarePos.x,
						yPos = transform.position.y + squarePos.y,
						xOffset = 0.5f*squareSize.x,
						yOffset = 0.5f*squareSize.y;

		if ((touchPosition.x >= (xPos - xOffset))
				&& (touchPosition.x <= (xPos + xOffset))
				&& (touchPosition.y <= (yPos + yOffset))
				&& (touchPosition.y >= (yPos - yOffset)))
		{
			return true;
		}
		return false;
	}

	private void StartTouching ()
	{
		startTouchPos = GetTouchPos();
		isTouching = true;
		// A touch that starts outside is marked skipped at once, so it can never fire.
		isSkiped = !IsPointInside(startTouchPos);
		ChangePressedStatus();
	}

	private void FinishTouching ()
	{
		if (executor != null)
		{
			if (!isSkiped)
			{
				if (string.IsNullOrEmpty(executorParam))
				{
					executor.StartExecutor();
				}
				else
				{
					executor.StartExecutor(executorParam);
				}
			}
		}
		// The state is cleared after the executor call, so the unpressed texture is always
		// restored.
		isTouching = false;
		ChangePressedStatus();
	}
}
