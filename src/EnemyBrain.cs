/*
 * Runs a flying brain enemy that drifts right at a fixed speed, chases the player once close
 * enough by shrinking a relative x gap, and attacks when caught up. When its distance from the
 * start crosses a configured turnOnDistance, it plays a timed teleport with entry and exit effect
 * objects and a shrinking and growing model, then continues in maneuver, where a catch uses the
 * alternative attack. DangerUpdate runs in a fixed order: death timeout, movement, collider sync,
 * teleport scan, overlap handling, state changes and camera zoom. Entering and leaving chase pair
 * the bad grass and zoom calls through isOnBadGrass.
 */
using UnityEngine;

public class EnemyBrain : DangerObject 
{
	[System.Serializable]
	public class TeleportDescribe
	{
		public float turnOnDistance = 1000f;
		public float teleportXOffset = 600f;
		public float teleportYPosition = 500f;
	}
	
	/// <summary>
	/// The x gap behind the player while chasing: the brain's x equals player x minus this value.
	/// It is set on entering chase or teleport and shrinks every frame.
	/// </summary>
	private float chaseDistance;
	/// <summary>
	/// Death timeout. A negative value means off; any value of zero or more counts down in
	/// DangerUpdate and makes the brain inactive when it reaches zero.
	/// </summary>
	private float timeLeft = -1f;
	private Vector3 startPosition;
	private Transform colliderTieBone;
	private SphereCollider sphereCollider;
	private bool isOnBadGrass;
	private static float timeoutDeath = 2f;
	
	public PlayerDeathType deathStandart = PlayerDeathType.impact;
	
	public PlayerDeathType deathAlternative = PlayerDeathType.impact;
	
	// Teleport variables
	public TeleportDescribe[] teleports;
	
	private GameObject teleportInObject;
	private GameObject teleportOutObject;
	private GameObject modelObject;
	private float timeTeleport;
	private bool teleportInActive;
	private bool teleportOutActive;
	/// <summary>
	/// Index into teleports of the teleport in progress; after a scan where nothing fires, it is
	/// left at teleports.Length.
	/// </summary>
	private int currentTeleport = -1;

	public override void DangerAwake()
	{
		startPosition = transform.position;
		sphereCollider = collider as SphereCollider;
		
		Transform trans = transform.Find("TeleportIn");
		teleportInObject = trans != null ? trans.gameObject : null;
		
		trans = transform.Find("TeleportOut");
		teleportOutObject = trans != null ? trans.gameObject : null;
		
		// The model child must exist, because this line dereferences it; the teleport children are
		// looked up optionally, but the teleport state uses both.
		modelObject = transform.Find("Brain_Monster").gameObject;
		
		colliderTieBone = refAnim.transform.Find(GameSettings.gameSettings.dangers.brain.colliderTieBone);
		
		// for correct SetObjectState
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
		
		isOnBadGrass = false;
	}
	
	public override void DangerUpdate()
	{
		if (dangerState == eDangerObjectState.inactive)
		{
			return;
		}
		
		EnemyBrainParams brainParams = GameSettings.gameSettings.dangers.brain;
		
		if (timeLeft >= 0f)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.inactive);
				return;
			}
		}
		
		// lastMoveDistance is measured before this frame's move and moveDistance after it, so a
		// teleport fires in the frame the brain crosses turnOnDistance.
		float lastMoveDistance = transform.position.x - startPosition.x;
		
		switch (dangerState)
		{
		case eDangerObjectState.wait:
			MoveToPos(transform.position + new Vector3(brainParams.horizontalWaitSpeed * Time.deltaTime, 0f, 0f));
			break;
			
		case eDangerObjectState.maneuver:
			MoveToPos(
				new Vector3(
					transform.position.x + brainParams.horizontalWaitSpeed * Time.deltaTime,
					Mathf.Lerp(transform.position.y, 
							   targetController.Position.y + brainParams.verticalOffset,
						       Time.deltaTime * brainParams.verticalSpringinessInManeuver),
					transform.position.z
				)
			);
			break;
			
		case eDangerObjectState.chase:
		case eDangerObjectState.teleport:
			// The gap shrinks by horizontalRelativeSpeed per second whatever the player's speed.
			// For example, a gap of 600 with speed 200 becomes 400 after one second. y eases
			// toward the player plus verticalOffset.
			chaseDistance -= Time.deltaTime * brainParams.horizontalRelativeSpeed;
			MoveToPos(
				new Vector3(
					targetController.Position.x - chaseDistance,
					Mathf.Lerp(transform.position.y, 
					           targetController.Position.y + brainParams.verticalOffset,
					           Time.deltaTime * brainParams.verticalSpringiness),
					transform.position.z
				)
			);
			
			break;
		}
		
		// Keeps the trigger sphere centred on the animated bone by converting the bone's world
		// position into the brain's local space.
		sphereCollider.center = transform.InverseTransformPoint(colliderTieBone.position);
		
		float moveDistance = transform.position.x - startPosition.x;
		
		// Fires the first teleport whose turnOnDistance was crossed this frame. For example, with
		// 1000, moving from 990 to 1005 past the start fires it once, and it fires again only if
		// the brain drops back below 1000.
		if (dangerState != eDangerObjectState.teleport)
		{
			if (teleports.Length > 0)
			{
				currentTeleport = 0;
				while (currentTeleport < teleports.Length)
				{
					if (lastMoveDistance < teleports[currentTeleport].turnOnDistance && moveDistance >= teleports[currentTeleport].turnOnDistance)
					{
						SetObjectState(eDangerObjectState.teleport);
						break;
					}
					currentTeleport ++;
				}
			}
		}
		
		switch (dangerState)
		{
		case eDangerObjectState.wait:
		case eDangerObjectState.chase:
		case eDangerObjectState.maneuver:
			// Any other DangerObject touching the sphere kills the brain. The sphere itself, the
			// player's colliders and colliders without a DangerObject are skipped.
			Collider[] cols = Physics.OverlapSphere(colliderTieBone.position, sphereCollider.radius);
			if (cols.Length > 0)
			{
				foreach (Collider col in cols)
				{
					if (col == sphereCollider)
					{
						continue;
					}

					if (targetController.HaveCollider(col))
					{
						continue;
					}

					DangerObject dang = col.gameObject.GetComponent<DangerObject>();
					if (dang == null)
					{
						continue;
					}

					if (dang.GetDangerType () == eDangerType.brain)
					{
						Vector3 pushVector = transform.position - dang.transform.position;
						if (pushVector.magnitude < brainParams.otherBrainPushRadius)
						{
							// The scalar is negative, so the two brains move apart, each by half
							// the overlap. For example, with radius 100 and a distance of 60, each
							// moves 20 and the distance becomes 100.
							pushVector = pushVector.normalized * (pushVector.magnitude - brainParams.otherBrainPushRadius) * 0.5f;
				
							MoveToPos(transform.position - pushVector);
							dang.MoveToPos(dang.transform.position + pushVector);
						}
					}
					else
					{
						SetObjectState(eDangerObjectState.destroy);
					}
				}
			}
			break;
		}
		
		float distToTarget = DangerHelper.DistanceFromObject(targetController, transform.position.x);
		
		switch (dangerState)
		{
		case eDangerObjectState.wait:
		case eDangerObjectState.maneuver:
			if (distToTarget <= brainParams.chaseDistance)
			{
				SetObjectState(eDangerObjectState.chase);
			}
			break;
			
		case eDangerObjectState.chase:
			// The catch test uses the remaining x gap and the y difference together.
			float distToPlayer = (new Vector2 (chaseDistance, transform.position.y - targetController.Position.y)).magnitude;
			if (distToPlayer <= brainParams.catchDistance)
			{
				StartAttack();
			}
			break;
			
			// Player attacking processing
		case eDangerObjectState.attack:
			// Attack states call the player every frame with the nonBreakable style until the
			// death timeout ends them.
			targetController.OnEnterToDangerZone(this, deathStandart, eEnemyAttackStyle.nonBreakable);
			break;
			
		case eDangerObjectState.attackAlternative:
			targetController.OnEnterToDangerZone(this, deathAlternative, eEnemyAttackStyle.nonBreakable);
			break;
			
		case eDangerObjectState.teleport:
			// Processing teleport
			float lastTimeTeleport = timeTeleport;
			timeTeleport += Time.deltaTime;
			
			if (timeTeleport >= brainParams.teleportInDelay)
			{
				if (!teleportInActive)
				{
					teleportInActive = true;
					teleportInObject.SetActiveRecursively(true);
					teleportInObject.animation.Stop();
					teleportInObject.animation.Play("action");
				}
			}
			
			if (timeTeleport >= brainParams.teleportOutDelay)
			{
				if (!teleportOutActive)
				{
					teleportOutActive = true;
					teleportOutObject.SetActiveRecursively(true);
					teleportOutObject.animation.Stop();
					teleportOutObject.animation.Play("action");
				}
				// The exit effect keeps following the brain at teleportXOffset ahead, at a fixed
				// teleportYPosition.
				teleportOutObject.transform.position = 
					new Vector3(transform.position.x + teleports[currentTeleport].teleportXOffset,
				           	teleports[currentTeleport].teleportYPosition,
				           	startPosition.z);
			}

			if (timeTeleport >= brainParams.teleportModelFadeOutTime)
			{
				// Teleport out model
				if (lastTimeTeleport < brainParams.teleportModelFadeOutTime)
				{
					refAnim.Play("maneuver");
				}
				modelObject.transform.position = teleportOutObject.transform.position;
			}

			// Scale falls from 1 to 0 over teleportModelFadeTime from teleportModelFadeInTime,
			// stays at 0, then grows back from teleportModelFadeOutTime. For example, with fade-in
			// 0.5, fade-out 1.5 and fade time 0.25, t = 0.6 gives 0.6, t = 1.0 gives 0 and t = 1.6
			// gives 0.4.
			if (timeTeleport > brainParams.teleportModelFadeInTime)
			{
				// Teleport model scale process
				float val = 1f;
				if (timeTeleport > brainParams.teleportModelFadeOutTime)
				{
					val = Mathf.Clamp01((timeTeleport - brainParams.teleportModelFadeOutTime)/brainParams.teleportModelFadeTime);
				}
				else
				if (timeTeleport < (brainParams.teleportModelFadeInTime + brainParams.teleportModelFadeTime))
				{
					val = Mathf.Clamp01(1f - (timeTeleport - brainParams.teleportModelFadeInTime)/brainParams.teleportModelFadeTime);
				}
				else 
				{
					val = 0f;
				}
				modelObject.transform.localScale = new Vector3(val, val, val);
			}
			
			// The brain jumps to the exit effect, and the model rejoins it at full size before
			// maneuver starts.
			if (timeTeleport >= brainParams.teleportTimeLength)
			{
				// End teleport process
				teleportInObject.SetActiveRecursively(false);
				teleportOutObject.SetActiveRecursively(false);
				MoveToPos(teleportOutObject.transform.position);
				modelObject.transform.position = transform.position;
				modelObject.transform.localScale = Vector3.one;
				SetObjectState(eDangerObjectState.maneuver);
			}
			break;
		}

		switch (dangerState)
		{
			case eDangerObjectState.chase:
			// While chasing, the grass zoom is applied again if the current zoom has changed.
			if (ScrollingCamera.instance.zooming.zoomCurrent != BaseCamera.ECameraZoomingType.grassGrowing)
			{
				ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.grassGrowing);
			}
			break;
		}
		
		base.DangerUpdate();
	}
	
	public override eDangerType GetDangerType ()
	{
		return eDangerType.brain;
	}
	
	public override float GetDangerLeft ()
	{
		return startPosition.x + GameSettings.gameSettings.dangers.brain.leftBound;
	}
	
	/// <summary>
	/// For a returning player who is left of the start, the brain goes back to startPosition and
	/// waits only if the player is past GetDangerLeft. Otherwise it is placed the configured
	/// chaseDistance right of the player and chases, unless it is inactive and the player has
	/// already passed it.
	/// </summary>
	public override bool OnPlayerReenter()
	{
		if (targetController == null)
		{
			return false;
		}
		
		refAnim.Stop();
		
		if (targetController.Position.x < startPosition.x)
		{
			MoveToPos(startPosition);
			
			if (targetController.Position.x >= GetDangerLeft())
			{
				SetObjectState(eDangerObjectState.wait);
			}
		}
		else
		{
			if (dangerState == eDangerObjectState.inactive)
			{
				// missed danger
				if (targetController.Position.x > transform.position.x)
				{
					return false;
				}
			}
			
			MoveToPos(targetController.Position + new Vector3(GameSettings.gameSettings.dangers.brain.chaseDistance, 0f, 0f));
			SetObjectState(eDangerObjectState.chase);
		}
		
		return true;
	}

	public override float GetDangerLeftInEditor ()
	{
		GameSettings.InitForEditor();
		
		// Reads the current transform, because startPosition is set only in DangerAwake.
		return transform.position.x + GameSettings.gameSettings.dangers.brain.leftBound;
	}
	
	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		SetObjectState (eDangerObjectState.wait);
	}
	
	public override void OnExitFromState (eDangerObjectState state)
	{
		switch (state)
		{
		// Undoes the zoom and bad grass turned on when entering chase; isOnBadGrass keeps the
		// grass calls paired.
		case eDangerObjectState.chase:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			if (isOnBadGrass)
			{
				GrassGifManager.TurnOffBadGrass();
				isOnBadGrass = false;
			}
			break;
			
		case eDangerObjectState.wait:
			break;
			
		case eDangerObjectState.maneuver:
			break;
			
		// Restores the model when teleport is left before its own end, for example by a reset.
		case eDangerObjectState.teleport:
			modelObject.transform.position = transform.position;
			modelObject.transform.localScale = Vector3.one;
			break;
		}
	}
	
	public override void OnEnterToState (eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.inactive:
			refAnim.Play("idle");
			refAnim.Sample();
			refAnim.Stop();
			// Turns the death timeout off.
			timeLeft = -1f;
			break;
			
		case eDangerObjectState.wait:
			refAnim.Play("idle");
			break;
			
		case eDangerObjectState.chase:
			// For example, the player at 1000 and the brain at 400 give a gap of 600.
			chaseDistance = (targetController.Position.x - transform.position.x);
			refAnim.CrossFade("fly");
			if (!isOnBadGrass)
			{
				GrassGifManager.TurnOnBadGrass();
				isOnBadGrass = true;
			}
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.grassGrowing);
			break;
			
		case eDangerObjectState.attack:
			refAnim.Play ("death");
			timeLeft = timeoutDeath;
			break;
			
		case eDangerObjectState.attackAlternative:
			refAnim.CrossFade ("attackAlt");
			CameraShake.instance.LaunchShake ( ECameraShakeType.death, 1.0F );
			timeLeft = timeoutDeath;
			break;
			
		case eDangerObjectState.destroy:
			refAnim.Play ("death");
			CameraShake.instance.LaunchShake ( ECameraShakeType.death, 1.0F );
			timeLeft = timeoutDeath;
			break;
			
		case eDangerObjectState.teleport:
			refAnim.CrossFade("fly");
			chaseDistance = (targetController.Position.x - transform.position.x);
			// Clears the teleport clock and effect flags, so each effect starts once per teleport.
			timeTeleport = 0f;
			teleportInActive = false;
			teleportOutActive = false;
			break;
			
		case eDangerObjectState.maneuver:
			break;
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Contact is ignored while the brain is inactive, attacking, dying or teleporting.
		switch (dangerState)
		{
		case eDangerObjectState.inactive:
		case eDangerObjectState.attack:
		case eDangerObjectState.destroy:
		case eDangerObjectState.attackAlternative:
		case eDangerObjectState.teleport:
			// do nothing
			break;
			
		default:
			if (targetController != null && targetController.HaveCollider(other))
			{
				StartAttack();
			}
			else if (targetController == null)
			{
				targetController = other.GetComponent<PlayerController>();
				if (targetController != null)
				{
					StartAttack();
				}
				else
				{
					Debug.LogWarning("Other collider enter! " + other + "(" + other.gameObject + ") instead " + targetController);
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Maneuver is entered only when a teleport ends, so a catch after a teleport uses the
	/// alternative attack and death type.
	/// </summary>
	private void StartAttack()
	{
		if (dangerState == eDangerObjectState.maneuver)
		{
			SetObjectState(eDangerObjectState.attackAlternative);
		}
		else
		{
			SetObjectState(eDangerObjectState.attack);
		}
	}
	
	public override void OnResetDanger()
	{
		// The position is reset before going inactive, which also turns the death timeout off.
		transform.position = startPosition;
		SetObjectState(eDangerObjectState.inactive);
	}
	
	public override void DoVisible (bool makeVisible)
	{
		base.DoVisible(makeVisible);
		
		// Showing hides both teleport effects; the model and effect animations run only while
		// visible.
		if (makeVisible)
		{
			// Disable all children
			if (teleportInObject)
			{
				teleportInObject.SetActiveRecursively(false);
			}
			
			if (teleportOutObject)
			{
				teleportOutObject.SetActiveRecursively(false);
			}
		}
		
		if (modelObject)
		{
			modelObject.animation.enabled = makeVisible;
		}
		
		if (teleportInObject)
		{
			teleportInObject.animation.enabled = makeVisible;
		}
		
		if (teleportOutObject)
		{
			teleportOutObject.animation.enabled = makeVisible;
		}
		
		// Hiding also turns off bad grass left on from a chase, through the same flag the chase
		// exit uses.
		if (!makeVisible)
		{
			// external reasons
			if (isOnBadGrass)
			{
				GrassGifManager.TurnOffBadGrass();
				isOnBadGrass = false;
			}
		}
	}
}
