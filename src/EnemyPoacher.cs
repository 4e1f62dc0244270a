/*
 * Enemy that ties the player into a tap quick time event. Once the player comes within
 * castStartOffset, the enemy enters prepare, which sets up the QTE screen with a tap count and
 * shows it. While the QTE is showing and the QTE player gets within attackStartOffset, the enemy
 * attacks and starts a timer that kills the player through the QTE screen. A QTE success seen in
 * CheckVulnerability turns the player into the boar skin. A trigger hit or an attack destroys the
 * enemy, which gives input back after a short delay and goes inactive once its animation ends and
 * the player is more than 1200 away.
 */
using UnityEngine;

public class EnemyPoacher : DangerObject
{
	public 		GameObject castEffect;

	public		float		leftBound = 800f;
	public		float		castStartOffset = 600f;
	public		float		attackStartOffset = 100f;
	/// <summary>
	/// Passed to the QTE screen minus one, so 16 sets the counter to 15.
	/// </summary>
	public		int			tapSuccessCount = 16;
	public		float		vulnerabilityBound = 100f;
	public		float		playerDeathTimeOut = 0.8f;

	public 		ECameraShakeType	camShakeType = ECameraShakeType.none;
	
	private		Transform	refTransform;
	private 	Transform	refTargTransform;

	private		ScreenQTE	refQteScreen;
								
	/// <summary>
	/// Shared by attack, where it counts down to the player's death, and destroy, where it counts
	/// down to giving input back; -1 means done.
	/// </summary>
	private		float		timeLeft = 3f;

	/// <summary>
	/// Set on entering prepare and cleared after the boar change, so the skin change happens once
	/// per QTE.
	/// </summary>
	private		bool		waitBoarForm;
	
	public override void DangerAwake()
	{
		refTransform = transform;
		
		// Set to unused first so the move into inactive starts from a different state and runs its
		// entry code.
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
	}
	
	void EnableCastEffect(bool isEnable)
	{
		if (castEffect)
		{
			castEffect.SetActiveRecursively(isEnable);
		}
	}
	
	void SampleAnimationToStart()
	{
		// Stops any running clip before sampling the first idle frame as a still pose.
		refAnim.Stop();
		refAnim.Play("idle");
		refAnim.Sample();
		refAnim.Stop();
	}

	public override void OnExitFromState(eDangerObjectState state)
	{
		switch (state)
		{
			case eDangerObjectState.prepare:
				EnableCastEffect(false);
				break;
		}
	}

	public override void DangerUpdate()
	{
		switch (dangerState)
		{
		case eDangerObjectState.wait:
			
			if (!refAnim.isPlaying)
			{
				refAnim.Play("cast");
			}
			
			if ((refTransform.position.x - refTargTransform.position.x) <= castStartOffset)
			{
				SetObjectState(eDangerObjectState.prepare);
			}
			
			break;
		
		case eDangerObjectState.prepare:
			
			// Each time the cast clip ends it restarts with the effect on and an optional camera
			// shake; leaving prepare turns the effect off.
			if (!refAnim.isPlaying)
			{
				refAnim.Play("cast");
				EnableCastEffect(true);
				
				if (camShakeType != ECameraShakeType.none)
				{
					CameraShake.instance.LaunchShake(camShakeType, 1f);
				}
			}
			
			if (GuiGameHud.instance.GetGuiState() == GuiGameHud.eGuiGameHudState.qte)
			{
				// Measured against the QTE screen's player position, not the controller's.
				if ((refTransform.position.x - refQteScreen.GetPlayerPos().x) <= attackStartOffset)
				{
					SetObjectState(eDangerObjectState.attack);
				}
			}
			
			CheckVulnerability();
			
			break;
			
		case eDangerObjectState.attack:
			
			// The end of the attack clip sends the enemy to inactive even while the death timer is
			// still running.
			if (!refAnim.isPlaying)
			{
				SetObjectState(eDangerObjectState.inactive);
			}
			
			// With playerDeathTimeOut 0.8, the player dies about 0.8 seconds after the attack
			// starts if the QTE is still showing; until then vulnerability is checked each frame.
			if (timeLeft >= 0f)
			{
				timeLeft -= Time.deltaTime;
				
				if (timeLeft <= 0f)
				{
					timeLeft = -1f;
					
					if (GuiGameHud.instance.GetGuiState() == GuiGameHud.eGuiGameHudState.qte)
					{
						refQteScreen.MakePlayerDeath();
					}
				}
				else
				{
					CheckVulnerability();
				}
			}

			break;
			
		case eDangerObjectState.destroy:
			
			if (timeLeft >= 0f)
			{
				timeLeft -= Time.deltaTime;
				
				if (timeLeft <= 0f)
				{
					
					PlayerController.instance.DisableInput(false);
					timeLeft = -1f;
				}
			}
			
			if (!refAnim.isPlaying)
			{
				float 	distanceFromTarget;
		
				if (targetController != null)
				{
					distanceFromTarget = refTransform.position.x - targetController.Position.x;
				}
				else
				{
					// With no target the distance falls below -1200, so the enemy goes inactive as
					// soon as its clip ends.
					distanceFromTarget = -10000f;
				}
				
				if ( (distanceFromTarget < -1200f) || (distanceFromTarget > 1200f) )
				{
					SetObjectState(eDangerObjectState.inactive);
				}
			}
			
			break;
			
		case eDangerObjectState.inactive:
			// Inactive gives input back on every frame.
			PlayerController.instance.DisableInput(false);
			break;
		}

		base.DangerUpdate();
	}
			
	void CheckVulnerability()
	{
		if (targetController == null)
		{
			return;
		}
		
		if (PlayerController.instance.IsEnableControl())
		{
			// A QTE success while the boar change is pending switches skin and state and blocks
			// input, which the destroy timer later restores.
			if ((refQteScreen) && waitBoarForm && refQteScreen.GetSuccessFlag()) 
			{
				PlayerController.instance.ChangeSkin(EPlayerSkin.Boar);
				PlayerController.instance.SetPlayerState(EPlayerState.boarSpeedup);
				PlayerController.instance.DisableInput(true);
				
				waitBoarForm = false;
			}
	
			if ((refTransform.position.x - targetController.Position.x) <= vulnerabilityBound)
			{
				targetController.OnEnterToVulnerabilityZone(this);
			}
		}
	}

	public override eDangerType GetDangerType()
	{
		return eDangerType.poacher;
	}
	
	public override float GetDangerLeft()
	{
		return transform.position.x - leftBound;
	}
	
	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		refTargTransform = playerController.transform;
		
		SetObjectState(eDangerObjectState.wait);
	}
	
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		SetObjectState(eDangerObjectState.destroy);
		return true;
	}
	
	public override void OnEnterToState(eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.inactive:
			SampleAnimationToStart();
			
			if (targetController != null)
			{
				targetController.OnExitFromDangerZone(this);
			}
			
			EnableCastEffect(false);
			
			break;
			
		case eDangerObjectState.wait:
			refAnim.Play("prepare");
			break;
			
		case eDangerObjectState.prepare:
			
			GuiGameHud 		gameHud = GuiGameHud.instance;
			
			if (gameHud != null)
			{
				waitBoarForm = true;
				
				refQteScreen = GuiGameHud.GetQteScreen();
				refQteScreen.SetQteTapCounter(tapSuccessCount - 1);

				// With the Ghost skin the QTE HUD is not shown, so the attack branch in prepare
				// never fires.
				if (LevelAttributes.instance.PlayerSkin != EPlayerSkin.Ghost)
				{
					gameHud.SetGuiState(GuiGameHud.eGuiGameHudState.qte);
				}
			}
			
			break;
			
		case eDangerObjectState.attack:
			refAnim.Play("attack");
			timeLeft = playerDeathTimeOut;
			break;
			
		case eDangerObjectState.destroy:
			refAnim.Play("death");
			timeLeft = 0.7f;
			break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Any collider entering the trigger destroys the enemy, with no check of which collider it
		// is.
		SetObjectState(eDangerObjectState.destroy);
	}

	public override void OnResetDanger()
	{
		SetObjectState(eDangerObjectState.inactive);
	}
}
