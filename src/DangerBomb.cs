/*
 * Implements a bomb danger that either stands in the level or is dropped at runtime through
 * CreateBomb. While waiting, it counts its life down from lifeTime and explodes at zero. It may
 * explode early once the player, or the flower edge when destroyByFlowering is set, comes within
 * destroyDistance. Trigger contact from its target moves it to attack, and the next update hits
 * the player once and goes on to destroy. Destroy plays the explosion and shakes the camera.
 * Dropped bombs then remove their component, while standing ones return to inactive on reset.
 */
using UnityEngine;

public class DangerBomb : DangerObject {
	public enum eBombType
	{
		drop,
		standing
	}
	public enum eIdleType
	{
		idle,
		idle2
	}
	public float lifeTime = 1f;
	private CapsuleCollider dangerCollider;	
	public float destroyDistance;
	public bool destroyByFlowering;
	/// <summary>
	/// Shared by all bombs: the delay after exploding before a dropped bomb's component is removed.
	/// </summary>
	private static float destroyTime = 0.5f;
	/// <summary>
	/// Remaining life in seconds; a negative value turns the countdown off.
	/// </summary>
	private float leftTime = 1f;
	public PlayerDeathType playerDeathType = PlayerDeathType.impact;
	public ECameraShakeType shakeType = ECameraShakeType.death;

	public eBombType bombType = eBombType.standing;
	public eIdleType idleType = eIdleType.idle;
	/// <summary>
	/// Standing bombs report an entry point 1000 left of their x.
	/// </summary>
	private static float leftBound = -1000;
	
	/*
	A created object gets its first update only after the current frame,
	that's why dropped bombs are created and registered through the static function CreateBomb
	*/
	
	public static void CreateBomb(GameObject bombPrefab, Vector3 pos, Quaternion rotate)
	{
		GameObject curBombGO = (GameObject)UnityEngine.Object.Instantiate(bombPrefab, pos, rotate);
		DangerBomb curDanger = curBombGO.GetComponent<DangerBomb>();
		// DangerAwake is not called on this path, so the animation and collider references are
		// filled here.
		curDanger.refAnim = curDanger.animation;
		curDanger.dangerCollider = curDanger.GetComponent<CapsuleCollider>();
		curDanger.bombType = eBombType.drop;
		curDanger.playerDeathType = PlayerDeathType.impact;
		// Binds the current player and enters wait before IncludeTempDanger parents it under the
		// temp folder and adds it to the visible list.
		curDanger.OnPlayerEnter(PlayerController.instance);
		DangerHelper.IncludeTempDanger( curDanger );
	}
	
	public override void DangerAwake()
	{
		leftTime = lifeTime;
		dangerCollider = GetComponent<CapsuleCollider>();
	}

	// Update is called once per frame
	public override void DangerUpdate ()
	{
		switch( dangerState ) {
		case eDangerObjectState.attack:
			// Hit and zone exit happen in one update, followed by destroy, so each attack strikes
			// once.
			targetController.OnEnterToDangerZone(this, playerDeathType, eEnemyAttackStyle.nonBreakable);
			targetController.OnExitFromDangerZone(this);
			SetObjectState(eDangerObjectState.destroy);
			break;
		case eDangerObjectState.wait:
			if ( destroyDistance != 0f || destroyByFlowering ) {
				float distance = transform.position.x - targetController.Position.x;
				if ( destroyByFlowering ) {
					// With flowering the bomb is measured against the flowers' far edge rather
					// than the player's x.
					distance -= GrassGifManager.instance.flowers.offsetX + GrassGifManager.instance.flowers.rangeX - 130.0f;
				}
				if ( distance <= destroyDistance ) {
					// Without flowering, coming within range is enough; with flowering, the
					// flowers must also be growing. Example: bomb 1000, player 800,
					// destroyDistance 250 gives 200 <= 250.
					bool isGrowFlowering = !(destroyDistance == 0f);
					if ( destroyByFlowering ) {
						isGrowFlowering = GrassGifManager.instance.IsGrowing();
					}
					if ( isGrowFlowering ) {
						// Set negative so the countdown below cannot request destroy a second
						// time.
						leftTime = -1f;
						SetObjectState( eDangerObjectState.destroy );
					}
				}
			}
			if ( leftTime >= 0f ) {
				leftTime -= Time.deltaTime;
				if (leftTime <= 0f)
					SetObjectState(eDangerObjectState.destroy);
			}
			break;
		}
		base.DangerUpdate ();
	}
	
	public override eDangerType GetDangerType()
	{
		return eDangerType.bomb;
	}
	
	public override float GetDangerLeft()
	{
		if ( bombType == eBombType.drop ) {
			// Dropped bombs start at the left edge of their capsule.
			return transform.position.x - dangerCollider.radius;
		}
		return transform.position.x + leftBound;
	}
	
	public override void OnPlayerEnter( PlayerController playerController )
	{
		targetController = playerController;
		SetObjectState(eDangerObjectState.wait);
	}

	public override bool OnPlayerReenter()
	{
		// Forced to unused so wait is entered afresh and its entry work runs.
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.wait);
		bool doRespawn = true;
		if ( destroyDistance != 0f ) {
			if ( transform.position.x - targetController.Position.x <= destroyDistance )
			{
				doRespawn = false;
				SetObjectState( eDangerObjectState.destroy );
			}
		}
		if ( doRespawn && leftTime > 0f ) {
			// Shortens life by how far the player already is past the entry point: leftTime 1 and
			// far 200 gives 0.5; far 400 or more gives 0 and explodes. Returns true in every case.
			float far = targetController.Position.x - GetDangerLeft(); 
			if ( far > 0f ) {
				leftTime = Mathf.Clamp(leftTime - far / 400f, 0f, leftTime);
			}
			if ( leftTime == 0f ) {
				doRespawn = false;
				SetObjectState( eDangerObjectState.destroy );
			}
		}
		return true;
	}

	private string GetIdleAnimationName()
	{
		string idleName = string.Empty;
		switch ( idleType ) {
		// An idleType outside these cases yields an empty name.
		case eIdleType.idle: idleName = "idle"; break;
		case eIdleType.idle2: idleName = "idle2"; break;
		}
		return idleName;
	}
	
	public override void OnEnterToState (eDangerObjectState state)
	{
		switch ( state ) {
		case eDangerObjectState.inactive:
			refAnim.Play(GetIdleAnimationName());
			refAnim.Sample();
			refAnim.Stop();
			break;
		case eDangerObjectState.wait:
			refAnim.Play(GetIdleAnimationName());
			leftTime = lifeTime;
			break;
		case eDangerObjectState.attack:
			break;
		case eDangerObjectState.destroy:
			refAnim.Play("explosion");
			CameraShake.instance.LaunchShake(shakeType, 1f);
			if ( bombType == eBombType.drop ) {
				// Destroy(this, ...) removes only this component, after destroyTime.
				Destroy(this, destroyTime);
			}
			break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if ( dangerState == eDangerObjectState.wait ) {
			if ( targetController != null && targetController.HaveCollider(other) ) {
				SetObjectState(eDangerObjectState.attack);
			} else {
				Debug.LogWarning("Other collider enter!");
			}
		}
	}
	
	public override void OnResetDanger ()
	{
		if ( bombType == eBombType.drop ) {
			// Dropped bombs are removed at once on reset; standing bombs fall back to inactive.
			Destroy(this, 0f);
		} else {
			SetObjectState(eDangerObjectState.inactive);		
		}
	}
}
