/*
 * Camera base that passes its own Awake, LateUpdate and OnPostRender on to a list of
 * AfterCameraUpdated objects, and runs a delayed level load behind a full-screen loading image.
 * OnPostRender renders the list in array order and fits in a second pass for objects whose
 * GetSecondOrder is non-negative, sorted by that value. A load is requested through LaunchLoading
 * or GLaunchLoading. LateUpdate then counts it down while OnGUI draws the loading screen.
 */
using UnityEngine;

public class BaseCamera : MonoBehaviour
{
	public AfterCameraUpdated[]	afterUpdatedObjects;

	public Texture2D			loadingTexture;
	public Texture2D			loadingLabel;
	public Rect					loadingLabelRect		= new Rect(0, 0, 256, 64);

	protected int				launchLoading			= -1;
	protected string			loadingLevelName		= string.Empty;
	protected int				loadingLevelIndex		= -1;

	private static BaseCamera	_singleton				= null;
	public static BaseCamera	instance
	{
		get
		{
			return _singleton;
		}
	}
	/// <summary>
	/// The most recently awakened BaseCamera becomes the static instance that GLaunchLoading uses.
	/// </summary>
	public virtual  void		Awake()
	{
		_singleton = this;
		foreach(AfterCameraUpdated obj in afterUpdatedObjects)
		{
			obj.AwakeAfterCamera(transform);
		}
	}
	public virtual	void		LateUpdate()
	{
		foreach(AfterCameraUpdated obj in afterUpdatedObjects)
		{
			obj.UpdateAfterCamera();
		}

		// A launch sets the counter to 4 and each LateUpdate lowers it by one, so the load runs on
		// the fourth LateUpdate and OnGUI shows the loading image until then. A negative index
		// means the level is loaded by name.
		if(launchLoading >= 0)
		{
			launchLoading--;
			if(launchLoading == 0)
			{
				TimeController.ResetToInit();
				if(loadingLevelIndex < 0)
				{
					Application.LoadLevel(loadingLevelName);
				}
				else
				{
					Application.LoadLevel(loadingLevelIndex);
				}
			}
		}
	}
	public virtual	void		OnPostRender()
	{
		AfterCameraUpdated		secondOrderedObject = null;

		foreach(AfterCameraUpdated obj in afterUpdatedObjects)
		{
			// Queued second passes whose second order is not above this object's order run first,
			// e.g. a queued 150 renders after an object of order 100 but before one of order 200.
			while(secondOrderedObject != null)
			{
				if(secondOrderedObject.GetSecondOrder() > obj.order)
				{
					break;
				}
				secondOrderedObject.RenderByOrderSecond();
				secondOrderedObject = secondOrderedObject.nextSecondOrderedObject;
			}
			obj.RenderByOrder();
			if(obj.GetSecondOrder() >= 0)
			{
				if(secondOrderedObject == null)
				{
					secondOrderedObject = obj;
					secondOrderedObject.nextSecondOrderedObject = null;
				}
				else
				{
					if(secondOrderedObject.GetSecondOrder() > obj.GetSecondOrder())
					{
						obj.nextSecondOrderedObject = secondOrderedObject;
						secondOrderedObject = obj;
					}
					else
					{
						// Inserts after the last entry whose key is not greater, so the list stays
						// ascending and equal keys keep their arrival order.
						for(AfterCameraUpdated next = secondOrderedObject; next != null; next = next.nextSecondOrderedObject)
						{
							if(next.nextSecondOrderedObject == null || next.nextSecondOrderedObject.GetSecondOrder() > obj.GetSecondOrder())
							{
								obj.nextSecondOrderedObject = next.nextSecondOrderedObject;
								next.nextSecondOrderedObject = obj;
								break;
							}
						}
					}
				}
			}
		}
		// Second passes still queued after the last object render here, in ascending order.
		while(secondOrderedObject != null)
		{
			secondOrderedObject.RenderByOrderSecond();
			secondOrderedObject = secondOrderedObject.nextSecondOrderedObject;
		}
	}
	public virtual	void		OnGUI()
	{
		if(launchLoading >= 0)
		{
			float		w = camera.pixelWidth;
			float		h = camera.pixelHeight;
			if(loadingTexture)
			{
				GUI.DrawTexture(new Rect(0, 0, w, h), loadingTexture, ScaleMode.StretchToFill, false);
			}
			if(loadingLabel)
			{
				// The label is centred, with rect.x moving it right and rect.y moving it up: a
				// 256x64 label on a 1024x768 view with offset 0,0 lands at 384,352.
				GUI.DrawTexture(new Rect((w - loadingLabelRect.width) * 0.5f + loadingLabelRect.x, (h - loadingLabelRect.height) * 0.5f - loadingLabelRect.y, loadingLabelRect.width, loadingLabelRect.height), loadingLabel, ScaleMode.StretchToFill, false);
			}
		}
	}
	public	void		LaunchLoading(string lvlName)
	{
		launchLoading = 4;
		loadingLevelName = lvlName;
		loadingLevelIndex = -1;
	}
	public	bool		IsLoading()
	{
		return launchLoading >= 0;
	}
	public static void	GLaunchLoading(string lvlName)
	{
		if(_singleton != null)
		{
			_singleton.LaunchLoading(lvlName);
		}
	}
	public static void	GLaunchLoading(int lvlIndex)
	{
		if(_singleton != null)
		{
			_singleton.loadingLevelIndex = lvlIndex;
			_singleton.launchLoading = 4;
		}
	}
	public enum ECameraZoomingType
	{
		death,
		grassGrowing,
		boarSpeedup,
		boarPowerAttack,
		titanInsidingZoom,
		ghostStart,
		ghostFly,
		qteZooming,
		startZooming,
		none
	};
}
