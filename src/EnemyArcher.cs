/*
 * Drives an archer enemy that holds an arrow in its hand after the player arrives, starts its
 * attack when a wait timer ends or the player comes within attackDistance, and fires one arrow
 * toward the player after shootingDelay. The nested ArrowController keeps the arrow's position and
 * lifetime and draws it with Graphics.DrawMesh, so an arrow exists only while the archer holds a
 * controller and updates it in LateDangerUpdate. Firing locks the player skin, and dropping the
 * arrow unlocks it.
 */
using UnityEngine;

public class EnemyArcher : DangerObject 
{
	/// <summary>
	/// The arrow is drawn each frame instead of being spawned as an object. In fly and mirror it
	/// moves in a straight line, in tie it follows a transform, and in every state except inactive
	/// it expires through timeLeft.
	/// </summary>
	public class ArrowController
	{
		public enum eArrowState
		{
			inactive,
			fly,
			mirror,
			tie
		}

		private Vector2 pos;
		private Vector2 speed;
		private Quaternion rotation;
		private eArrowState state;
		private Transform parentTransform;
		private float timeLeft;

		public ArrowController()
		{

		}

		public eArrowState GetArrowState()
		{
			return state;
		}

		/// <summary>
		/// Direction is expected to be normalized, so speed has magnitude arrowPower; storing the
		/// Vector3 product in a Vector2 drops z. The flight lasts 0.5 s whether or not the arrow
		/// hits.
		/// </summary>
		public void StartFly(Vector3 begPos, Vector3 direction)
		{
			pos = begPos;
			speed = direction * GameSettings.gameSettings.dangers.archer.arrowPower;
			// rotation is a field, so this turns it in place, pointing the mesh's up axis along
			// the flight.
			rotation.SetFromToRotation (Vector3.up, direction);
			timeLeft = 0.5f;
			state = eArrowState.fly;
		}

		/// <summary>
		/// Returns false only when the arrow was already inactive on entry. In the frame its timer
		/// runs out it is still drawn and returns true, so the owner drops it on the next call.
		/// </summary>
		public bool Update()
		{
			bool isActive = true;

			switch (state)
			{
				case eArrowState.inactive:
					isActive = false;
					break;
					
				case eArrowState.fly:
				case eArrowState.mirror:					
					// For example, arrowPower 2000 and a 0.02 s frame move the arrow 40 units.
					pos += speed * Time.deltaTime;
					Graphics.DrawMesh(GameSettings.gameSettings.dangers.archer.arrowMesh, pos, rotation, 
					                  GameSettings.gameSettings.dangers.archer.arrowMaterial, 1);
					timeLeft -= Time.deltaTime;
					if (timeLeft <= 0f)
					{
						state = eArrowState.inactive;
					}
					break;
					
				case eArrowState.tie:
					// Without a live parent, the arrow stays at its last position and rotation
					// until its timer ends.
					if (parentTransform)
					{
						pos = parentTransform.position;
						rotation = parentTransform.rotation;
					}
					Graphics.DrawMesh(GameSettings.gameSettings.dangers.archer.arrowMesh, pos, rotation, 
					                  GameSettings.gameSettings.dangers.archer.arrowMaterial, 1);
					timeLeft -= Time.deltaTime;
					if (timeLeft <= 0f)
					{
						state = eArrowState.inactive;
					}
					break;
			}
			
			return isActive;
		}

		public void Stop()
		{
			state = eArrowState.inactive;
		}

		public void TieToObject(Transform obj, float tiedTime)
		{
			parentTransform = obj;
			timeLeft = tiedTime;
			state = eArrowState.tie;
		}

		/// <summary>
		/// Sends the arrow up and to the left at 45 degrees with the same power; timeLeft is not
		/// reset, so the arrow keeps only what remains of its 0.5 s flight.
		/// </summary>
		public void MirrorDirection()
		{
			speed = new Vector2(-1f, 1f).normalized * GameSettings.gameSettings.dangers.archer.arrowPower;
			rotation.SetFromToRotation (Vector3.up, speed);
			state = eArrowState.mirror;
		}

		/// <summary>
		/// True once the arrow has moved left to or past x; the archer passes the player's x here.
		/// </summary>
		public bool IsIntersectPlaneX(float x)
		{
			return (pos.x <= x);
		}
	}
	
	private enum eArcherSubState
	{
		aiming,
		shoot
	}
	
	/// <summary>
	/// Shared countdown, used for the wait duration in wait and for the shooting delay in the
	/// aiming sub-state.
	/// </summary>
	private float timeLeft = 0f;
	private Transform jointArrow = null;
	private Transform jointBody = null;
	/// <summary>
	/// Starts at aimingTime + aimingDelay; the body turns toward the player only while this is
	/// below aimingTime, so turning starts after aimingDelay and lasts aimingTime.
	/// </summary>
	private float aimingTimeLeft = 0f;
	public eDangerDeathType deathType = eDangerDeathType.standart;

	private eArcherSubState subState = eArcherSubState.aiming;
	
	private ArrowController arrow = null;
	
	private static string boneNameBody = "Root/Hips_Joint/Spine";	// only anim
	private static string boneNameArrow = "Root/Hips_Joint/Spine/Root_Arm_n_Head/Arm_Left/Elbow_Left/Hand_Left/Bow/Arrow";	// only anim
	public static string boneNameTargetArrow = "Arrow_Joint";	// on player
	
	public override void DangerAwake()
	{
		jointBody = transform.Find(boneNameBody);
		jointArrow = transform.Find(boneNameArrow);
		
		if (jointBody == null)
		{
			Debug.LogWarning ("Warning! Cant find bone name " + boneNameBody + " into archer model");
		}
		
		if (jointArrow == null)
		{
			Debug.LogWarning ("Warning! Cant find bone name " + boneNameArrow + " into archer model");
		}
		
		// for correct SetObjectState
		dangerState = eDangerObjectState.unused;
		SetObjectState(eDangerObjectState.inactive);
	}
		
	public override void DangerUpdate()
	{
		if (dangerState == eDangerObjectState.inactive)
		{
			return;
		}
		
		// Only an arrow still in fly is tested, so a mirrored or tied arrow is checked no more.
		// When the player's call returns false, the arrow sticks to the player bone for 1 s.
		if (arrow != null && dangerState == eDangerObjectState.attack && subState == eArcherSubState.shoot && arrow.GetArrowState() == ArrowController.eArrowState.fly)
		{
			if (arrow.IsIntersectPlaneX(targetController.Position.x))
			{
				if (targetController.OnEnterToDangerZone(this, PlayerDeathType.impact, eEnemyAttackStyle.slightAttack))
				{
					arrow.MirrorDirection();					// mirror arrow if wasnt hit
				}
				else
				{
					Transform trg = targetController.FindBone(boneNameTargetArrow);
					if (trg == null)
					{
						Debug.LogWarning("Warning! Cant find bone name " + boneNameTargetArrow + " into target model");
					}
						
					arrow.TieToObject(trg, 1f);
				}
			}
		}
		
		bool checkVulnerability = false;
		
		switch (dangerState)
		{
		case eDangerObjectState.wait:
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.attack);
			}
			else
			{
				// The distance is archer x minus player x, so the player comes from the left;
				// whichever comes first, the timer or the distance, starts the attack.
				if (transform.position.x - targetController.Position.x <= GameSettings.gameSettings.dangers.archer.attackDistance)
				{
					SetObjectState(eDangerObjectState.attack);
				}
			}
			checkVulnerability = true;
			break;
			
		case eDangerObjectState.attack:
			switch (subState)
			{
			case eArcherSubState.aiming:
				timeLeft -= Time.deltaTime;
				if (timeLeft <= 0f)
				{
					SetSubState (eArcherSubState.shoot);
				}
				break;
				
			}
			// all processing made in SubState
			checkVulnerability = true;
			break;

		case eDangerObjectState.destroy:
			break;
		}
		
		// In both wait and attack, OnEnterToVulnerabilityZone is called every frame the player
		// stays within vulnerabilityDistance.
		if (checkVulnerability)
		{
			if (transform.position.x - targetController.Position.x <= GameSettings.gameSettings.dangers.archer.vulnerabilityDistance)
			{
				targetController.OnEnterToVulnerabilityZone(this);
			}
		}
		
		base.DangerUpdate ();
	}
	
	public override void LateDangerUpdate()
	{
		// The spine is turned from its -x axis toward the player by applying the from-to
		// rotation's Euler angles in world space.
		if (aimingTimeLeft > 0f)
		{
			aimingTimeLeft -= Time.deltaTime;
			if (aimingTimeLeft < GameSettings.gameSettings.dangers.archer.aimingTime)
			{
				Vector3 angles = Quaternion.FromToRotation(-Vector3.right, targetController.Position - transform.position).eulerAngles;
				jointBody.Rotate(angles, Space.World);
			}
		}
		
		if (arrow != null)
		{
			if (!arrow.Update())
			{
				DestroyArrow();
			}
		}
	}
	
	/// <summary>
	/// Dropping the controller stops drawing the arrow and releases the skin lock taken when it was
	/// fired.
	/// </summary>
	private void DestroyArrow()
	{
		arrow = null;
		
		if (targetController != null)
		{
			targetController.LockSkin(eLockSkin.none);
		}
	}

	public override eDangerType GetDangerType ()
	{
		return eDangerType.archer;
	}

	public override float GetDangerLeft ()
	{
		return transform.position.x + GameSettings.gameSettings.dangers.archer.leftBound;
	}	
	
	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		SetObjectState(eDangerObjectState.wait);
	}
	
	public override bool OnDangerWasAttack (bool isMightAttack)
	{
		SetObjectState(eDangerObjectState.destroy);
		return true;
	}
	
	public override void OnEnterToState (eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.wait:
			refAnim.Play("idle");
			timeLeft = GameSettings.gameSettings.dangers.archer.waitTime;
			// The arrow is tied to the bow bone for 10 s, so it is drawn in the hand while waiting
			// and aiming.
			aimingTimeLeft = GameSettings.gameSettings.dangers.archer.aimingTime + GameSettings.gameSettings.dangers.archer.aimingDelay;
			if (arrow == null)
			{
				arrow = new ArrowController();
			}
			arrow.TieToObject(jointArrow, 10f);
			break;
			
		case eDangerObjectState.attack:
			refAnim.CrossFade("attack", 0.2f);
			SetSubState (eArcherSubState.aiming);
			break;
			
		case eDangerObjectState.destroy:
			if (deathType == eDangerDeathType.alternative)
			{
				refAnim.CrossFade("deathAlt", 0.2f);
			}
			else
			{
				refAnim.CrossFade("death", 0.2f);
			}
			// Death removes the arrow, even one in flight, and stops the aiming turn.
			DestroyArrow();
			timeLeft = 3f;
			aimingTimeLeft = 0f;
			break;
			
		// Sampling the idle clip and then stopping leaves the model in its rest pose.
		case eDangerObjectState.inactive:
			refAnim.Play("idle");
			refAnim.Sample();
			refAnim.Stop();
			DestroyArrow();
			aimingTimeLeft = 0f;
			break;
		}
	}
	
	public override void OnResetDanger()
	{
		SetObjectState (eDangerObjectState.inactive);
	}

	private void SetSubState(eArcherSubState newSubState)
	{
		switch (newSubState)
		{
		case eArcherSubState.aiming:
			timeLeft = GameSettings.gameSettings.dangers.archer.shootingDelay;
			break;
			
		case eArcherSubState.shoot:
			// Aims from the bow bone at a point 120 units above the player. For example, bow at
			// (500, 100) and player at (0, 0) give the direction (-500, 20), normalized.
			Vector3 begPos = jointArrow.position;
			
			Vector3 direction = targetController.Position;
			direction.y += 120f;
			direction -= begPos;
			direction.Normalize();
			
			if (arrow == null)
			{
				arrow = new ArrowController();
			}
			arrow.StartFly(begPos, direction);
			
			if (targetController != null)
			{
				targetController.LockSkin(eLockSkin.boar);
			}
			break;
		}
		
		subState = newSubState;
	}
}
