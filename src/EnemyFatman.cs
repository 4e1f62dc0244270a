/*
 * Stationary enemy that swings at the player once they come within a configured distance.
 * DangerAwake looks up a body bone and a hand bone by path. DangerUpdate measures the x gap to the
 * player, switches wait to attack, and reports vulnerability and danger zones, with the danger
 * reach taken each frame from the hand bone's offset. LateDangerUpdate turns the body bone toward
 * the player during attack. Only a might attack destroys it.
 */
using UnityEngine;

public class EnemyFatman : DangerObject
{
	private Transform 	jointDamageBone;
	private Transform 	jointBody;
	
	/// <summary>
	/// Replaced on each wait or attack frame by the x offset of the hand bone, so the reach follows
	/// the animated arm.
	/// </summary>
	private float		damageDistance = 80f;

	public override void DangerAwake()
	{
		jointBody = transform.Find("Bugai/bones/bip_pelvis/bip_spine_0");
		jointDamageBone = transform.Find("Bugai/bones/bip_pelvis/bip_spine_0/bip_spine_1/bip_collar_L/bip_upperArm_L/bip_lowerArm_L/bip_hand_L");
	}

	public override void DangerUpdate()
	{
		// Positive when the player is to the left of the enemy; stays 0 when there is no target.
		float 	distanceFromTarget = 0f;
		
		if (targetController != null)
		{
			distanceFromTarget = transform.position.x - targetController.Position.x;
		}
		
		if ((dangerState == eDangerObjectState.wait) && (distanceFromTarget <= GameSettings.gameSettings.dangers.fatman.attackDistance))
		{
			SetObjectState(eDangerObjectState.attack);
		}
		
		switch (dangerState)
		{
			case eDangerObjectState.wait:
			case eDangerObjectState.attack:
				
				if (distanceFromTarget <= GameSettings.gameSettings.dangers.fatman.vulnerabilityDistance)
				{
					targetController.OnEnterToVulnerabilityZone(this);
				}
				
				// Example: enemy at x 1000 and hand at 930 give a reach of 70; a player at 940 is
				// 60 away, so the hit is reported.
				damageDistance = transform.position.x - jointDamageBone.position.x;
				if (distanceFromTarget <= damageDistance)
				{
					targetController.OnEnterToDangerZone(this, PlayerDeathType.impact, eEnemyAttackStyle.mightAttack);
				}
				
				break;
		}

		base.DangerUpdate();
	}

	public override void LateDangerUpdate()
	{
		if (dangerState == eDangerObjectState.attack)
		{
			// Rotation from facing left to the direction of the player, applied on top of the
			// bone's current rotation.
			Vector3	angles = Quaternion.FromToRotation(-Vector3.right,  targetController.Position - transform.position).eulerAngles;
			jointBody.Rotate(angles); 
		}
	}
	
	public override eDangerType GetDangerType()
	{
		return eDangerType.fatman;
	}
	
	public override float GetDangerLeft()
	{
		return transform.position.x + GameSettings.gameSettings.dangers.fatman.leftBound;
	}
	
	public override void OnPlayerEnter(PlayerController playerController)
	{
		this.targetController = playerController;
		SetObjectState(eDangerObjectState.wait);
	}

	/// <summary>
	/// Attacks that are not might attacks are refused with false and leave the enemy in its state.
	/// </summary>
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		if (isMightAttack)
		{
			SetObjectState(eDangerObjectState.destroy);
			return true;
		}

		return false;
	}
	
	public override void OnEnterToState(eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.inactive:
			
			refAnim.Play("idle");
			refAnim.Sample();
			refAnim.Stop();
			
			break;
			
		case eDangerObjectState.wait:
			refAnim.Play("wait");
			break;
			
		case eDangerObjectState.attack:
			refAnim.Play("attack");
			break;
			
		case eDangerObjectState.destroy:
			refAnim.CrossFade("death", 0.2f);
			break;
		}
	}

	public override void OnResetDanger()
	{
		SetObjectState(eDangerObjectState.inactive);
	}
	
	public override bool IsTough()
	{
		return true;
	}
}
