/*
 * Implements a barrier danger that blocks the player, pushes them on contact, and tells them when
 * they are close enough to break it. After OnPlayerEnter hands it the player, it waits idle until
 * the player's trigger contact switches it to attack. The next DangerUpdate reports the push once
 * through OnEnterToDangerZone and returns to wait if the player accepts it. While waiting, and
 * unless barrierIsNotDestroyed is set, each update tests the vulnerability zone. OnDangerWasAttack
 * decides whether a hit breaks it, and OnEnterToState plays the animation for each new state.
 */
using UnityEngine;

public class  DangerBarrier : DangerObject  {
    public	float	leftBound;
	public float vulnerabilityOffset;
	public bool playerDontPlayAttack; 
	public PlayerDeathType playerDeathType = PlayerDeathType.fall;
	public bool isTough = true;
	public string alternativeDeathAnimation = string.Empty;
	public bool barrierIsNotDestroyed;
	/// <summary>
	/// Set on entering attack and cleared by the next attack update, so the player is reported to
	/// the danger zone once per attack entry.
	/// </summary>
	private bool makePlayerEvent;
	
	public override void DangerAwake()
	{
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
	}
	
	public override void DangerUpdate ()
	{
		// True while waiting on a breakable barrier, or right after the player accepted a push, so
		// both paths share the zone test below.
		bool needVulnerabilityCheck = false;
		switch (dangerState) {
		case eDangerObjectState.wait:
			if ( !barrierIsNotDestroyed ) {
				needVulnerabilityCheck = true;
			}
			// Idle through danger spot
			if (dangerState == eDangerObjectState.wait) {
				// DistanceFromObject gives x minus the right edge of the player's rect, so this
				// turns inactive once that edge reaches 1000 past the barrier; with the barrier at
				// 500, an edge at 1600 gives -100.
				if (DangerHelper.DistanceFromObject(targetController, transform.position.x + 1000) <= 0f) {
					SetObjectState(eDangerObjectState.inactive);
				}
			}
			break;
		case eDangerObjectState.attack:
			if ( makePlayerEvent && targetController != null ) {
				// Attack player
				if ( targetController.OnEnterToDangerZone(this, playerDeathType, IsTough()?eEnemyAttackStyle.tough:eEnemyAttackStyle.nonBreakable) ) {
					SetObjectState(eDangerObjectState.wait);
					needVulnerabilityCheck = true;
				}
				makePlayerEvent = false;
			}
			break;
		case eDangerObjectState.destroy:
			break;
		case eDangerObjectState.inactive:
			refAnim.Stop();
			break;
		}		
		
		if ( needVulnerabilityCheck ) {
			if ( targetController != null && targetController.Position.x < (transform.position.x + 50f) ){
				// Zone start is x + leftBound - vulnerabilityDistance - vulnerabilityOffset; with
				// x 1000, leftBound -100, distance 150 and offset 0, a player right edge at or
				// past 750 enters it.
				if ( DangerHelper.DistanceFromObject(targetController, (transform.position.x + leftBound) - GameSettings.gameSettings.dangers.barrier.vulnerabilityDistance - vulnerabilityOffset) <= 0 ) {
					targetController.OnEnterToVulnerabilityZone(this);
				}
			}
		}

		base.DangerUpdate ();		
	}
	
	public override eDangerType GetDangerType()
	{
		return eDangerType.barrier;
	}
	
	#region ITargetInteraction implementation
	
	public override bool PlayerAttackAnimationDontPlay ()
	{
		return playerDontPlayAttack;
	}
	
	public override float GetDangerLeft()
	{
		// Takes the larger of the activate distance and the vulnerability reach, so the entry
		// point lies before both zones; with 400 against 150 + 0 it is x + leftBound - 400.
		return transform.position.x + (leftBound - Mathf.Max( GameSettings.gameSettings.dangers.barrier.activateDistance, GameSettings.gameSettings.dangers.barrier.vulnerabilityDistance + vulnerabilityOffset));
	}
	
	public override void OnPlayerEnter (PlayerController playerController)
	{
		targetController = playerController;
		SetObjectState(eDangerObjectState.wait);
	}
	
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		// Indestructible barriers refuse every hit; tough ones break only on a might attack; any
		// other hit destroys and reports success.
		if ( barrierIsNotDestroyed ) {
			return false;
		}
		if ( isTough && !isMightAttack ) {
			return false;
		}
		SetObjectState(eDangerObjectState.destroy);
		return true;
	}

	public override PlayerDeathType GetPlayerDeathType()
	{
		return playerDeathType;
	}

	public override bool IsTough()
	{
		return isTough;
	}
	
	#endregion
	
	public override void OnEnterToState (eDangerObjectState state)
	{
		switch (state) {
		case eDangerObjectState.inactive:
			// Play, Sample, then Stop poses the first idle frame and freezes it.
			refAnim.Play("idle");
			refAnim.Sample();
			refAnim.Stop();
			if ( targetController != null ) {
				// Execute only if player already entered
				targetController.OnExitFromDangerZone(this);
			}
			break;
		case eDangerObjectState.wait:
			refAnim.Play("idle");
			break;
		case eDangerObjectState.attack:
			refAnim.Play("push");
			makePlayerEvent = true;
			break;
		case eDangerObjectState.destroy:
			if ( !string.IsNullOrEmpty(alternativeDeathAnimation) ) {
				refAnim.Play(alternativeDeathAnimation);
			} else {
				refAnim.Play("destroy");							
			}
			break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if ( targetController != null && targetController.HaveCollider(other) ) {
			if ( dangerState == eDangerObjectState.wait ) {
				SetObjectState(eDangerObjectState.attack);
			}
		} else if ( targetController == null ) {
			// With no target yet, the entering collider's PlayerController is taken as target and
			// the push starts whatever the current state.
			targetController = other.GetComponent<PlayerController>();
			SetObjectState(eDangerObjectState.attack);
		} else {
			Debug.LogWarning("Other collider enter! "+other+"("+other.gameObject+") instead "+targetController);
		}
	}
	
	public override void OnResetDanger ()
	{
		SetObjectState(eDangerObjectState.inactive);
	}
}
