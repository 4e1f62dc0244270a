/*
 * Runs a timed fade-to-black scene change. Starting it from idle freezes the player, camera and
 * HUD and fades the fader mesh in. While the screen is opaque it moves the camera to a new target,
 * then activates the new scene and fades back out. After a wait it launches the level-complete
 * sequence. Update counts eventTimer down each frame, and ChangeState sets up each phase and loads
 * its inspector time. The same file holds small event executors that each do one action when
 * started, most of them then passing control to the next executor in the chain.
 */
using UnityEngine;

public class CameraFadeAndTeleportEvent : EventExecutor
{
	enum eState
	{
		none = 0,
		fadeIn = 1,				//fade map slowly
		fade = 2,				//replace map
		fadeOut = 3,			//show new map
		scene = 4,
		finish = 5				//execute next executors
	}
	private eState eventState = eState.none;
	
	//Variables in inspector
	public GameObject sceneFolder;								//which object will be actived when we change vision
	public Transform cameraTiedObject;
	public float cameraTiedOffsetX = 0.0f;
	public MeshRenderer fader = null;
	
	public float fadeInTime = 0.3f;		//time length of fadeIn 
	public float fadeTimeLength = 2.0f;			//time length of event
	public float fadeOutTime = 0.3f;	//time length of fadeOut
	public float sceneTimeOut = 4.0f;
	
	public BaseCamera.ECameraZoomingType cameraZoomType = BaseCamera.ECameraZoomingType.none;

	//Private Variables
	float eventTimer = 0.0f;
	
	void Awake()
	{
		if(fader != null)
		{
			GUtils.SetTransform2D(fader.transform, 0.0f, 0.0f);
			GUtils.SetLocalScaleX(fader.transform, Camera.main.aspect * 768.0f);
		}
	}
	
	public override void StartExecutor()
	{
		// Only an idle event starts the sequence, so calls made while it runs do not restart it.
		if(eventState == eState.none)
		{
			ChangeState(eState.fadeIn);
		}
		
		// The next executor starts at once on every call, not when the sequence ends.
		base.StartExecutor();
	}

	void Update()
	{
		if(eventState == eState.none)
		{
			return;
		}
		
		switch(eventState)
		{
		case eState.fadeIn:
			eventTimer -= Time.deltaTime;
			if(fader && fadeInTime > 0.0f)
			{
				// Alpha rises from 0 to 1 as the timer falls: with fadeInTime 0.3 and 0.15 left,
				// alpha is 0.5. A zero fadeInTime skips the blend and moves on to fade at the next
				// check.
				GUtils.SetMaterialAlpha(fader.material, Mathf.Clamp01(1.0f - eventTimer / fadeInTime));
			}
			
			if(eventTimer <= 0.0f)
			{
				ChangeState(eState.fade);
			}
			break;
		case eState.fade:
			eventTimer -= Time.deltaTime;
			if(eventTimer <= 0.0f)
			{
				ChangeState(eState.fadeOut);
			}
			break;
		case eState.fadeOut:
			eventTimer -= Time.deltaTime;
			if(fader && fadeOutTime > 0.0f)
			{
				GUtils.SetMaterialAlpha(fader.material, Mathf.Clamp01(eventTimer / fadeOutTime));
			}
			
			if(eventTimer <= 0.0f)
			{
				ChangeState(eState.scene);
			}
			break;
		case eState.scene:
			eventTimer -= Time.deltaTime;
			if(eventTimer <= 0.0f)
			{
				ChangeState(eState.finish);
			}
			break;
		case eState.finish:
			ChangeState(eState.none);
			LevelCompleteEvent.Launch();
			break;
		}
	}
	
	/// <summary>
	/// Sets up the phase being entered and loads eventTimer with that phase's length. The state is
	/// stored last, so Update handles the new phase from the next frame.
	/// </summary>
	void ChangeState(eState state)
	{
		switch(state)
		{
		case eState.none:
			break;
		case eState.fadeIn:
			//Freeze everything
			PlayerController.instance.DisableController(true);
			PlayerController.instance.PlayerHide(true);
			ScrollingCamera.instance.LockToTarget(null);
			ScrollingCamera.instance.FreezeCamera(true);
			
			GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.disable);
			
			if(fader != null)
			{
				fader.gameObject.active = true;
				GUtils.SetMaterialAlpha(fader.material, 0.0f);
			}
			eventTimer = fadeInTime;
			break;
		case eState.fade:
			if(fader != null)
			{
				// The fader is fully opaque before the camera is moved, so the jump is hidden.
				GUtils.SetMaterialAlpha(fader.material, 1.0f);
			}
			eventTimer = fadeTimeLength;
			
			ScrollingCamera.instance.FreezeCamera(false);
			ScrollingCamera.instance.SetOffsetX(cameraTiedOffsetX);
			ScrollingCamera.instance.LockToTarget(cameraTiedObject);
			ScrollingCamera.instance.SetZoom(cameraZoomType);
			ScrollingCamera.instance.TeleportToTarget();
			break;
		case eState.fadeOut:
			if(sceneFolder != null)
			{
				sceneFolder.SetActiveRecursively(true);
			}
			eventTimer = fadeOutTime;
			break;
		case eState.scene:
			eventTimer = sceneTimeOut;
			break;
		case eState.finish:
			if(fader != null)
			{
				// Only the fader is hidden here, and the player controller stays disabled into the
				// level-complete sequence.
				fader.gameObject.active = false;
			}
			break;
		}
		
		eventState = state;
	}
}


//launch store screen
public class ExecutorLaunchStore : EventExecutor
{
	public override void StartExecutor()
	{
		base.StartExecutor();

		// Nothing happens when no store exists or it is already enabled, so repeated triggers do
		// not restart it.
		if(ScreenStore.instance != null)
		{
			if(!ScreenStore.instance.enabled)
			{
				//show store
				ScreenStore.instance.StartShow();
			}
		}
	}
}

//tap progress event
public class ExecutorTapProgress : EventExecutor
{
	public int needCount = 0;			//need taps to reach needTapEvent
	public EventExecutor countReachExecutor = null;		//executor event to reach counter
	
	private int curCount = 0;							//current counter
	
	//progress gui
	public BaseProgress progressGui = null;
	public bool reverseProgress = false;				//start from 1.0f to 0.0f
	
	public float countDecreaseTime = 0.0f;				//decrease time of counter after timeout
	private float countDecreaseLeft = -1.0f;
	
	/// <summary>
	/// While the count is above zero and decay is armed, the count drops by one every
	/// countDecreaseTime seconds. At zero the timer is left expired, so decay stays stopped until
	/// the next tap re-arms it.
	/// </summary>
	void Update()
	{
		if(curCount > 0 && countDecreaseLeft >= 0.0f)
		{
			countDecreaseLeft -= Time.deltaTime;
			if(countDecreaseLeft <= 0.0f)
			{
				//here we have reached the time moment of count decrease
				curCount--;
				UpdateProgress();
				
				//start next decrease
				if(curCount > 0.0f)
				{
					countDecreaseLeft = countDecreaseTime;
				}
			}
		}
	}
	
	void UpdateProgress()
	{
		if(progressGui)
		{
			// Counts map onto needCount+1 slots: with needCount 4, three taps show 0.6, and five
			// taps, the first to pass needCount, show 1.0.
			float progressVal = (float)curCount / (float)(needCount+1);
			if(reverseProgress)
			{
				progressVal = 1.0f - progressVal; 
			}
			
			progressGui.SetProgress(progressVal);
		}
	}
	
	public override void StartExecutor()
	{
		if(countDecreaseTime > 0.0f)
		{
			countDecreaseLeft = countDecreaseTime;
		}
		
		curCount++;
		
		// This fires on every tap once the count exceeds needCount, not only on the first. The
		// base chain is not called, so taps do not start nextExecutor.
		if(curCount > needCount)
		{
			if(countReachExecutor)
			{
				countReachExecutor.StartExecutor();
			}
		}
		
		UpdateProgress();
	}
	
	public void ResetCounter()
	{
		curCount = 0;
		countDecreaseLeft = -1.0f;
		UpdateProgress();
	}
}

//enable event
public class ExecutorEnableByProfile : EventExecutor
{
	public string profileName;
	public GameObject refButton = null;					//button that we switch between enabling
	
	void Awake()
	{
		// A stored nonzero value for profileName hides this object and shows refButton at load. A
		// missing key reads as 0 and keeps the object visible.
		DisableThisObject(PlayerPrefs.GetInt(profileName, 0) == 0 ? false : true);
	}
	
	public void DisableThisObject(bool isDisable)
	{
		if(isDisable)
		{
			gameObject.SetActiveRecursively(false);
			if(refButton != null)
			{
				refButton.SetActiveRecursively(true);
			}
		}
		else
		{
			gameObject.SetActiveRecursively(true);
			if(refButton != null)
			{
				refButton.SetActiveRecursively(false);
			}
		}
	}
	
	public override void StartExecutor()
	{
		// Marks the profile key, then flips visibility: an active object is hidden and refButton
		// is shown.
		PlayerPrefs.SetInt(profileName, 1);
		DisableThisObject(gameObject.active);
		
		base.StartExecutor();
	}
}

//achievements add
public class ExecutorAchievement : EventExecutor
{
	public AchievementSystem.eAchievementID idAchiev;
	
	public override void StartExecutor()
	{
		AchievementSystem.Instance().ReachAchievement(idAchiev);
		
		base.StartExecutor();
	}
}

//load level executor
public class ExecutorLoadLevel : EventExecutor
{
	public string levelName = "MainMenu";

	public override void StartExecutor()
	{
		BaseCamera.GLaunchLoading(levelName);
		
		base.StartExecutor();
	}
}

//make QTE on ends
public class ExecutorQteSuccess : EventExecutor
{
	public ScreenQTE screenQTE = null;
	
	public override void StartExecutor()
	{
		if(screenQTE && !screenQTE.IsDeath())
		{
			screenQTE.SetSuccess(true);
		}
		
		base.StartExecutor();
	}
}
