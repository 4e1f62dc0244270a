	/*
	 * Runs a timed tap challenge. StartShow hides and locks the real player, places an alternate
	 * character at the player's position plus startOffset, locks the camera on it and resets the
	 * tap counter. Update runs the alternate character along the terrain, switching between run
	 * and fall, until timeout: a success then closes the screen, while a failure plays death and
	 * closes deathTime later. StopShow restores the player, teleporting it to the alternate
	 * character on success or respawning it otherwise, and returns the HUD to game state. A
	 * negative timeFollow means the screen is idle.
	 */
	using UnityEngine;

public class ScreenQTE : GuiScreen
{
	private enum eAlterPlayerState
	{
		disable,
		fall,
		run,
		death	
	}
	
	public ExecutorTapProgress tapProgressExecutor;
	public Animation alterPlayerAnimation;
	public GameObject alterPlayerEffect;
	public GameObject refHelpMessage;
		
	public float timeout = 7.0f;
	public float deathTime = 2.0f;
	
	/// <summary>
	/// Seconds since StartShow; -1 stops Update from doing anything.
	/// </summary>
	private float timeFollow = -1.0f;
	
	public Vector3 startOffset = Vector3.zero;
	public string alterPlayerAniNameRun = "idle";
	public float alterPlayerAniSpeedRun = 1.0f;
	public string alterPlayerAniNameFall = "idle";
	public string alterPlayerAniNameDeath = "idle";
	public float alterPlayerSpeed = 100.0f;
	private float alterPlayerFallSpeed = 300.0f;
	public float alterPlayerFallMaxSpeed = 2000.0f;
	public float alterPlayerYOffset = 10.0f;
	
	private eAlterPlayerState alterPlayerState;
	private PathTimeline	  earthPath;
	
	bool isSuccessQTE;
	bool isHelpNeed = true;
	
	void Awake ()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	public override void StartShow(Camera refCam)
	{
		base.StartShow(refCam);
		
		PlayerController.instance.DisableController(true);
		PlayerController.instance.PlayerHide(true);
		gameObject.SetActiveRecursively(true);
		// The help message stays up only on the first show and is hidden on every later one.
		if (isHelpNeed)
		{
			isHelpNeed = false;
		}
		else
		{
			if (refHelpMessage != null) 
			{
				refHelpMessage.SetActiveRecursively(false);
			}
		}
		earthPath = PathTimeline.instance;
		if (alterPlayerAnimation)
		{			
			alterPlayerAnimation.transform.position = PlayerController.instance.transform.position + startOffset;
			ChangeAlterPlayerState(eAlterPlayerState.run);
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.qteZooming);
			ScrollingCamera.instance.LockToTarget(alterPlayerAnimation.transform);
			if (PlayerController.instance.commonBehaviour.effectOfSkinSwitch) 
			{
				PlayerController.instance.commonBehaviour.effectOfSkinSwitch.StartEffect();
			}        
			if (alterPlayerAnimation[alterPlayerAniNameRun])
			{
				alterPlayerAnimation[alterPlayerAniNameRun].speed = alterPlayerAniSpeedRun;
			}
		}
		timeFollow = 0.0f;
		isSuccessQTE = false;
		if (tapProgressExecutor)
		{
			tapProgressExecutor.ResetCounter();
		}
		if (WorldEvil.instance != null)
		{
			WorldEvil.instance.ExternControl(WorldEvil.eControlId.awayOneShot, 0.0f);
		}
	}
	
	
	public override void StopShow()
	{
		gameObject.SetActiveRecursively(false);
		// Reset first so Update stops running once the screen closes.
		timeFollow = -1.0f;
		ChangeAlterPlayerState(eAlterPlayerState.disable);
		PlayerController.instance.PlayerHide(false);
		PlayerController.instance.DisableController(false);
		ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
		if (isSuccessQTE)
		{
			if (alterPlayerAnimation)
			{
				ScrollingCamera.instance.LockToTarget(PlayerController.instance.transform);
				PlayerController.instance.TeleportToPosition(alterPlayerAnimation.transform.position);
			}
		}
		else
		{
			PlayerController.instance.Spawn();
		}
		GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);
	}
	
	void Update ()
	{
		if (timeFollow >= 0.0f) 
		{
			timeFollow += Time.deltaTime;
			// Once the timeout is reached the character no longer moves. With timeout 7 and
			// deathTime 2, a failed attempt plays death at 7 seconds and closes after 9.
			if (timeFollow >= timeout)
			{
				if (isSuccessQTE)
				{
					StopShow();
				}
				else
				{
					if (alterPlayerState != eAlterPlayerState.death)
					{
						MakePlayerDeath();
					}
					if (timeFollow > timeout + deathTime)
					{
						StopShow();
					}
				}
			} 
			else if (alterPlayerAnimation)
			{
				Vector3 pos = alterPlayerAnimation.transform.position;
				if (alterPlayerState == eAlterPlayerState.run)
				{
					pos.x += alterPlayerSpeed * Time.deltaTime;
				}
				// Target height is the terrain height at the new x plus alterPlayerYOffset.
				float heightPos = earthPath.GetHeightByX(pos.x) + alterPlayerYOffset;
				if (alterPlayerState == eAlterPlayerState.fall)
				{
					pos.y -= alterPlayerFallSpeed * Time.deltaTime;
					// Fall speed grows by 1000 per second up to the cap, so after 0.5 seconds of
					// falling it is 500.
					alterPlayerFallSpeed += Time.deltaTime * 1000.0f;
					if (alterPlayerFallSpeed > alterPlayerFallMaxSpeed)
					{
						alterPlayerFallSpeed = alterPlayerFallMaxSpeed;
					}
				}				
				// More than 10 units above the terrain starts a fall; otherwise the character
				// snaps to the terrain and a fall turns back into a run.
				if (heightPos < pos.y - 10.0f)
				{
					if (alterPlayerState == eAlterPlayerState.run)
					{
						ChangeAlterPlayerState(eAlterPlayerState.fall);
					}
				} 
				else
				{
					if (alterPlayerState == eAlterPlayerState.fall)
					{
						ChangeAlterPlayerState(eAlterPlayerState.run);
					}
					pos.y = heightPos;
				}
				alterPlayerAnimation.transform.position = pos;
			}
		}
	}
	
	void ChangeAlterPlayerState (eAlterPlayerState state)
	{
		// Repeated requests for the current state are ignored, so animations are not restarted
		// every frame.
		if (alterPlayerState == state)
			return;
		switch (state)
		{
		case eAlterPlayerState.disable:
			if (alterPlayerAnimation)
			{
				alterPlayerAnimation.Stop();
			}			
			break;
		case eAlterPlayerState.fall:
			if (alterPlayerAnimation)
			{
				alterPlayerAnimation.Play(alterPlayerAniNameFall);
			}
			// Each fall starts from zero speed.
			alterPlayerFallSpeed = 0.0f;
			break;
		case eAlterPlayerState.run:
			if (alterPlayerAnimation)
			{
				alterPlayerAnimation.Play(alterPlayerAniNameRun);
			}
			if (alterPlayerEffect)
			{
				alterPlayerEffect.SetActiveRecursively(true);
			}
			break;
		case eAlterPlayerState.death:
			if (alterPlayerAnimation)
			{
				alterPlayerAnimation.Play(alterPlayerAniNameDeath);
			}
			if (alterPlayerEffect)
			{
				alterPlayerEffect.SetActiveRecursively(false);
			}
			break;
		}
		alterPlayerState = state;
	}
	
	/// <summary>
	/// True closes the screen at once; false only records the outcome, and Update applies the death
	/// path at timeout.
	/// </summary>
	public void SetSuccess (bool isSuccess)
	{
	
		isSuccessQTE = isSuccess;
		if (isSuccess)
		{
			StopShow();
		}
	}
	
	public bool GetSuccessFlag ()
	{
		return isSuccessQTE;
	}
	
	public void SetQteTapCounter (int val)
	{
		if (tapProgressExecutor)
		{
			tapProgressExecutor.needCount = val;
		}
	}
	
	public Vector3 GetPlayerPos ()
	{
		if (alterPlayerAnimation)
		{
			return alterPlayerAnimation.transform.position;
		}
		return PlayerController.instance.transform.position;
	}
	
	public void MakePlayerDeath ()
	{
		ChangeAlterPlayerState(eAlterPlayerState.death);
		// Setting the timer to timeout moves Update into its end branch at once, so death time is
		// counted from now.
		timeFollow = timeout;
		isSuccessQTE = false;
	}
	
	public void ForceCloseQteScreen (bool changeSuccessFlag, bool isSuccess)
	{
		if (changeSuccessFlag)
		{
			isSuccessQTE = isSuccess;
		}
		StopShow();
	}
	
	public bool IsDeath()
	{
		return alterPlayerState == eAlterPlayerState.death;
	}
}
