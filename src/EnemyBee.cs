/*
 * Controls a flying enemy that hovers keepDistance ahead of the player until it has drifted
 * attackStartOffset right of its start, plays a prepare clip, and then dives at a point above the
 * player that depends on the player skin. A trigger contact during the dive sets makeAttackCheck,
 * and from then on each frame asks the player through OnEnterToDangerZone whether the bee got
 * through. Attack and destroy both run a 3 s timer back to inactive, which puts the bee at its
 * start point in the idle pose.
 */
using UnityEngine;

public class EnemyBee : DangerObject 
{
	public float leftBound = 850;
	public float keepDistance = 500;
	public float attackStartOffset = 1000;
	public float attackMovementSpeed = 50;
	public PlayerDeathType playerDeathType = PlayerDeathType.fall;
	public bool playerDontPlayAttack;

	// Public references to object sounds
	public AudioClip attackSound;
	
	private float attackStartXPosition;
	private Vector3 startPoint = Vector3.zero;
	private float timeLeft = 3f;
	private bool makeAttackCheck;
	private Transform refTransform;
	
	public override void DangerAwake()
	{
		refTransform = transform;
		attackStartXPosition = refTransform.position.x + attackStartOffset;
		startPoint = refTransform.position;
		
		// for correct SetObjectState
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
	}
	
	/// <summary>
	/// Eases x toward the player's x plus dist at 4 per second, keeping y and z. For example, from
	/// 0 toward 500 with a 0.025 s frame the bee moves a tenth of the gap, to 50.
	/// </summary>
	private void KeepDistance(float dist)
	{
		Vector3 destPosition = refTransform.position;
		destPosition.x = Mathf.Lerp (destPosition.x, targetController.Position.x + dist, Time.deltaTime * 4f);
		if (!Mathf.Approximately(destPosition.x, refTransform.position.x))
		{
			MoveToPos (destPosition);
		}
	}
	
	private Vector3 GetAttackTarget()
	{
		Vector3 attackTarget = targetController.Position;
		// Skins not listed here aim at the player's own position.
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			attackTarget.y += 160f;
			break;
		case EPlayerSkin.Eagle:
			attackTarget.y += 50f;
			break;
		case EPlayerSkin.Boar:
			attackTarget.y += 100f;
			break;
		}
		
		return attackTarget;
	}
	
	private void AttackTrack()
	{
		Vector3 begPos = refTransform.position;
		Vector3 attackTarget = GetAttackTarget();
		Vector3 vecToTarget = attackTarget - begPos;
		// A target more than 1 unit to the right means the bee has flown past it, which ends the
		// dive in destroy.
		if (vecToTarget.x > 1f)
		{
			// we intercept player
			SetObjectState(eDangerObjectState.destroy);
		}
		else
		{
			// The bee moves attackMovementSpeed units per second straight at the target.
			begPos += vecToTarget.normalized * attackMovementSpeed * Time.deltaTime;
			MoveToPos(begPos);
		}
	}
	
	private void SampleAnimationToStart()
	{
		refAnim.Stop();
		refAnim.Play("idle");
		refAnim.Sample();
		refAnim.Stop();
	}
	
	public override void DangerUpdate()
	{
		switch (dangerState)
		{
		case eDangerObjectState.wait:
			KeepDistance(keepDistance);
			if (refTransform.position.x >= attackStartXPosition)
			{
				SetObjectState(eDangerObjectState.prepare);
			}
			break;
			
		case eDangerObjectState.prepare:
			KeepDistance(keepDistance);
			// The chase starts only after the prepare clip has finished playing.
			if (!refAnim.isPlaying)
			{
				SetObjectState (eDangerObjectState.chase);
			}
			break;
			
		case eDangerObjectState.chase:
			AttackTrack();
			// makeAttackCheck stays set, so the query repeats every frame until the state changes:
			// false switches to attack, true gives the player the vulnerability zone.
			if (makeAttackCheck)
			{
				if (!targetController.OnEnterToDangerZone(this, playerDeathType, eEnemyAttackStyle.slightAttack))
				{
					SetObjectState(eDangerObjectState.attack);
				}
				else
				{
					targetController.OnEnterToVulnerabilityZone(this);
				}
			}
			break;
			
		case eDangerObjectState.attack:
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.inactive);
			}
			break;
			
		case eDangerObjectState.destroy:
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.inactive);
			}
			break;
			
		case eDangerObjectState.inactive:
			break;
			
		default:
			break;
		}
		
		base.DangerUpdate();
	}

	public override eDangerType GetDangerType()
	{
		return eDangerType.barrier;
	}
	
	public override bool PlayerAttackAnimationDontPlay ()
	{
		return playerDontPlayAttack;
	}

	public override float GetDangerLeft ()
	{
		return transform.position.x - leftBound;
	}	
	
	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		SetObjectState (eDangerObjectState.wait);
	}
	
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		SetObjectState(eDangerObjectState.destroy);
		
		return true;
	}
	
	public override PlayerDeathType GetPlayerDeathType ()
	{
		return playerDeathType;
	}
	
	public override void OnEnterToState (eDangerObjectState state)
	{
		switch (state)
		{
		// Going inactive resets the pose, tells the player the bee left its danger zone and puts
		// the bee back at startPoint, so it can play again after OnResetDanger.
		case eDangerObjectState.inactive:
			SampleAnimationToStart();
			if (targetController != null)
			{
				targetController.OnExitFromDangerZone(this);
			}
			refTransform.position = startPoint;
			break;
			
		case eDangerObjectState.wait:
			refAnim.Play("idle");
			break;
			
		case eDangerObjectState.prepare:
			refAnim.Play ("prepare");
			if (attackSound)
			{
				SoundEnvironment.Launch3DSoundOnce(attackSound, transform.position);
			}
			break;
			
		case eDangerObjectState.chase:
			// Clearing the flag on each chase entry keeps a contact from an earlier dive from
			// carrying over. AttackTrack also runs at once, so a target already behind sends the
			// bee straight to destroy.
			makeAttackCheck = false;
			refAnim.Play ("aiming");
			AttackTrack();
			break;
			
		case eDangerObjectState.attack:
			refAnim.Play ("attack");
			timeLeft = 3f;
			break;
			
		case eDangerObjectState.destroy:
			refAnim.Play ("death");
			timeLeft = 3f;		
		break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Only the first contact during a chase counts. With no player known yet, the
		// PlayerController of the entering collider becomes the target.
		if (dangerState == eDangerObjectState.chase && !makeAttackCheck)
		{
			if (targetController != null && targetController.HaveCollider(other))
			{
				makeAttackCheck = true;
			}
			else if (targetController == null)
			{
				targetController = other.GetComponent<PlayerController>();
				makeAttackCheck = true;
			}
			else
			{
				Debug.LogWarning("Other collider enter! " + other + "(" + other.gameObject + ") instead " + targetController);
			}
		}
	}
	
	public override void OnResetDanger()
	{
		SetObjectState(eDangerObjectState.inactive);
	}
	
	public override bool IsBoarVulnerability()
	{
		return true;
	}
}
