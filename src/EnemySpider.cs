/*
 * Enemy that walks or waits in ambush, drops bombs along its path, may hide, turns toward the
 * player and attacks. OnPlayerEnter starts run or ambush. In run it moves by walkMovementStyle and
 * drops bombPrefab at each dropBombBound, while LateDangerUpdate pulses the scale transforms as
 * the next bound nears. Run ends by turn distance, time or distance limits into turnToPlayer or
 * hide. After turnTimeout, turnToPlayer becomes prepare, and prepare or ambush become attack or
 * attackAlternative within attackDistance, which hit the player after a delay. distanceFromTarget
 * is shared: the keep-distance styles use it as an offset from the player, and it is refreshed
 * from real positions every frame.
 */
using UnityEngine;

public class EnemySpider : DangerObject
{
	[System.Serializable]
	public class SpiderScaleEntity
	{
		public Transform	refTransform;
		public float		scalePhaseBegin;
		public float		scaleFactor = 1f;
		public float		scalePhaseLength = 0.5f;
	};
	
	[System.Serializable]
	public class SpiderBehaviourParams
	{
		/// <summary>
		/// Offset from the x where run starts to the first bomb drop.
		/// </summary>
		public float				bombDropFirst;
		/// <summary>
		/// Shifts the spider's x when measuring the distance to the scale bound.
		/// </summary>
		public float				sincAnimationOffset;
		
		public bool					startAmbush;
	
		public eDangerMovementStyle walkMovementStyle;
		public eDangerMovementStyle	backMovementStyle;
		
		public SlowMoParameters		slowMo;

		/// <summary>
		/// In keepPlayerDistanceFromDistance the spider moves at beforeKeepDistanceSpeed until it
		/// is within this gap of the player.
		/// </summary>
		public float				keepDistanceStart = 400f;
		public float				beforeKeepDistanceSpeed = 100f;

		public float				movementSpeed = 40f;
		/// <summary>
		/// Limits on run; the walk bounds lead to turnToPlayer and the visible bounds lead to hide.
		/// </summary>
		public float				walkBoundTime = 10000f;
		public float				walkBoundDistance = 50000f;
		public float				visibleTime = 1000f;
		public float				visibleDistance = 50000f;
		
		public float				bombDropStep = 1000f;
		public int					bombQuantity = 5;
	};

	/// <summary>
	/// Width of the window before the scale bound in which scaling happens.
	/// </summary>
	public	float scaleTransformDistance	= 400f;
	/// <summary>
	/// Added to the first drop bound to place the first scale bound.
	/// </summary>
	public	float scaleTransformOffset 		= 100f;

	public	PlayerDeathType		playerDeath1Type = PlayerDeathType.impact;
	public	PlayerDeathType		playerDeath2Type = PlayerDeathType.impact;

	public	SpiderBehaviourParams spiderBehaviour;

	public	SpiderScaleEntity[] scaleTransforms;
	private float				scaleTransformBound;

	private	Vector3		startPosition;

	private	float		timeLeft;
	
	private	int			bombLeft;
	private	float		livedTime;
	/// <summary>
	/// The x gap from the player; in the keep-distance styles it is also the offset the spider is
	/// placed at.
	/// </summary>
	private float		distanceFromTarget;
	private float		dropBombBound;
	
	private	GameObject	vomitObject;

	public override void DangerAwake()
	{
		startPosition = transform.position;
		
		SamplingAnimation();
		
		vomitObject = transform.Find("Vomit").gameObject;
	}

	public override void LateDangerUpdate()
	{
		if (dangerState == eDangerObjectState.run)
		{
			if (bombLeft > 0)
			{
				float	distance = scaleTransformBound - (transform.position.x + spiderBehaviour.sincAnimationOffset);
				
				// scale by distance if need
				
				if (distance <= 0)
				{
					// Once the bound is passed, the next one lies bombDropStep further.
					scaleTransformBound += spiderBehaviour.bombDropStep;
				}
				else
				{
					if (distance < scaleTransformDistance)
					{
						// Example: scaleTransformDistance 400 and distance 100 give 0.75; an
						// entity with begin 0.5 and length 0.5 gets phase 0.25, which maps to half
						// PI, so the sine is 1 and it gets the full scaleFactor.
						distance = 1 - (distance / scaleTransformDistance);

						foreach (SpiderScaleEntity scaleEntity in scaleTransforms)
						{
							float phase = distance - scaleEntity.scalePhaseBegin;
							
							if (phase <= 0)
							{
								continue;
							}
							
							if (phase >= scaleEntity.scalePhaseLength)
							{
								continue;
							}
							
							phase = (phase / scaleEntity.scalePhaseLength) * Mathf.PI;
							
							float	scaleFactor = 1f + (scaleEntity.scaleFactor - 1f) * Mathf.Sin(phase);
							
							// Multiplies the current localScale rather than setting an absolute
							// value.
							scaleEntity.refTransform.localScale = scaleEntity.refTransform.localScale * scaleFactor;
						}
					}
				}
			}
		}
	}

	public override void DangerUpdate()
	{
		if (dangerState == eDangerObjectState.inactive)
		{
			return;
		}

		switch (dangerState)
		{
		case eDangerObjectState.run:
			
			float	deltaStep = (spiderBehaviour.movementSpeed * Time.deltaTime);
			
			switch (spiderBehaviour.walkMovementStyle)
			{
				case eDangerMovementStyle.keepPlayerDistance:
					
					// The offset shrinks by deltaStep; movementSpeed 40 at a deltaTime of 0.02
					// brings the spider 0.8 closer relative to the player per frame.
					distanceFromTarget -= deltaStep;
					
					MoveToPos(new Vector3(targetController.Position.x + distanceFromTarget, transform.position.y, transform.position.z));
					break;
					
				case eDangerMovementStyle.constantSpeed:
					
					MoveToPos(new Vector3(transform.position.x + deltaStep, transform.position.y, transform.position.z));
					break;
					
				case eDangerMovementStyle.keepPlayerDistanceFromDistance:
					
					if (distanceFromTarget > spiderBehaviour.keepDistanceStart)
					{
						Vector3	newPos = transform.position;
						newPos.x += spiderBehaviour.beforeKeepDistanceSpeed * Time.deltaTime;
						MoveToPos(newPos);
					}
					else
					{
						distanceFromTarget -= deltaStep;
						MoveToPos(new Vector3(targetController.Position.x + distanceFromTarget, transform.position.y, transform.position.z));
					}
					
					break;
					
			}
			
			livedTime += Time.deltaTime;
			
			if (bombLeft > 0)
			{
				// A bomb is placed on the path height at the bound itself once x plus bombOffsetX
				// reaches it.
				if ((transform.position.x + GameSettings.gameSettings.dangers.spider.bombOffsetX) >= dropBombBound)
				{
					Vector3	pos;
					pos.x = dropBombBound;
					pos.y = PathTimeline.instance.GetHeightByX(dropBombBound);
					pos.z = GameSettings.gameSettings.dangers.spider.bombPosZ;
					
					CreateTempInstance(GameSettings.gameSettings.dangers.spider.bombPrefab, pos, Quaternion.identity);
					dropBombBound += spiderBehaviour.bombDropStep;
					--bombLeft;
				}
			}
			
			break;

		case eDangerObjectState.turnToPlayer:
			
			MoveToPos(transform.position + new Vector3(GameSettings.gameSettings.dangers.spider.prepareHorizontalSpeed * Time.deltaTime, 0f, 0f));
			break;
			
		case eDangerObjectState.hide:
			
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.inactive);
			}
			break;

		case eDangerObjectState.prepare:
			
			switch (spiderBehaviour.backMovementStyle)
			{
				case eDangerMovementStyle.keepPlayerDistance:
					
					MoveToPos(transform.position + new Vector3(GameSettings.gameSettings.dangers.spider.prepareHorizontalSpeed * Time.deltaTime, 0f, 0f));
					break;
					
				case eDangerMovementStyle.constantSpeed:
					
					deltaStep = (spiderBehaviour.movementSpeed * Time.deltaTime);
					MoveToPos(new Vector3(transform.position.x + deltaStep, transform.position.y, transform.position.z));
					break;
			}
			
			break;
		}
					
		// Refreshed from real positions after the move, so the checks below use the current gap.
		distanceFromTarget = transform.position.x - targetController.Position.x;
		
		// VULNERABILITY ZONE
		
		switch (dangerState)
		{
			case eDangerObjectState.attack: case eDangerObjectState.turnToPlayer:  
			case eDangerObjectState.attackAlternative: case eDangerObjectState.prepare:
			case eDangerObjectState.run:
				
				if (distanceFromTarget <= GameSettings.gameSettings.dangers.spider.vulnerabilityDistance)
				{
					targetController.OnEnterToVulnerabilityZone(this);
				}
				
				break;
		}
		
		// CHECK STATE
		switch (dangerState)
		{
		case eDangerObjectState.run:
			
			// The checks run in order: turn distance, walkBoundTime, visibleTime,
			// walkBoundDistance, visibleDistance. The time limits win over the distance limits.
			if (distanceFromTarget <= GameSettings.gameSettings.dangers.spider.turnDistance)
			{
				SetObjectState(eDangerObjectState.turnToPlayer);
			}
			else
			{
				if (livedTime >= spiderBehaviour.walkBoundTime)
				{
					SetObjectState(eDangerObjectState.turnToPlayer);
				}
				else
				{
					if (livedTime >= spiderBehaviour.visibleTime)
					{
						SetObjectState(eDangerObjectState.hide);
					}
					else
					{
						float	deltaDistance = transform.position.x - startPosition.x;
						
						if (deltaDistance > spiderBehaviour.walkBoundDistance)
						{
							SetObjectState(eDangerObjectState.turnToPlayer);
						}
						else
						{
							if (deltaDistance > spiderBehaviour.visibleDistance)
							{
								SetObjectState(eDangerObjectState.hide);
							}
						}
					}
				}
			}
			
			break;

		case eDangerObjectState.turnToPlayer:
			
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0f)
			{
				SetObjectState(eDangerObjectState.prepare);
			}
			
			break;
			
		case eDangerObjectState.prepare: case eDangerObjectState.ambush:
			
			// Ambush waits in place until this distance is reached.
			if (distanceFromTarget <= GameSettings.gameSettings.dangers.spider.attackDistance)
			{
				switch (LevelAttributes.instance.PlayerSkin)
				{
					// Man and Boar skins get attack; every other skin gets the alternative attack.
					case EPlayerSkin.Man: case EPlayerSkin.Boar:
						SetObjectState(eDangerObjectState.attack);
						break;
						
					default:
						SetObjectState(eDangerObjectState.attackAlternative);
						break;
				}
			}
			break;
		
		case eDangerObjectState.attack: case eDangerObjectState.attackAlternative:
			
			if (timeLeft > 0f)
			{
				timeLeft -= Time.deltaTime;
			}
			
			// Once the delay has run out, the danger zone is reported on every frame while the
			// state lasts.
			if (timeLeft <= 0)
			{
				targetController.OnEnterToDangerZone(this, 
					(dangerState == eDangerObjectState.attack ? playerDeath1Type : playerDeath2Type), 
					eEnemyAttackStyle.slightAttack);
			}
			
			break;
		}

		base.DangerUpdate();
	}

	public override eDangerType GetDangerType()
	{
		return eDangerType.spider;
	}
	
	public override float GetDangerLeft()
	{
		// Based on the start position so the range does not move with the spider.
		return startPosition.x + GameSettings.gameSettings.dangers.spider.leftBound;
	}
	
	public override float GetDangerLeftInEditor()
	{
		return transform.position.x + GameSettings.gameSettings.dangers.spider.leftBound;
	}

	public override void OnPlayerEnter(PlayerController playerController)
	{
		this.targetController = playerController;
		
		if (spiderBehaviour.startAmbush)
		{
			SetObjectState(eDangerObjectState.ambush);
		}
		else
		{
			SetObjectState(eDangerObjectState.run);
		}
	}

	public override void OnPlayerExit()
	{
		// Leaving during run or hide makes the spider turn back, except for an ambush spider.
		if ((dangerState == eDangerObjectState.run) || (dangerState == eDangerObjectState.hide))
		{
			if (!spiderBehaviour.startAmbush)
			{
				SetObjectState(eDangerObjectState.turnToPlayer);
			}
		}
	}
	
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		SetObjectState(eDangerObjectState.destroy);
		return true;
	}

	public override void OnExitFromState(eDangerObjectState state)
	{
		switch (state)
		{
			case eDangerObjectState.inactive:
				break;
		}
	}

	void SamplingAnimation()
	{
		if (spiderBehaviour.startAmbush)
		{
			refAnim.Play("ambush");
		}
		else
		{
			refAnim.Play("idle");
		}
		
		refAnim.Sample();
		refAnim.Stop();
	}
	
	public override void OnEnterToState(eDangerObjectState state)
	{
		switch (state)
		{
		case eDangerObjectState.inactive:
			
			SamplingAnimation();
			MoveToPos(startPosition);
			
			break;
			
		case eDangerObjectState.run:
			
			refAnim.Play("walk");

			livedTime = 0f;
			bombLeft = spiderBehaviour.bombQuantity;
			// Example: start x 1000, bombDropFirst 300 and scaleTransformOffset 100 put the first
			// bomb at 1300 and the first scale bound at 1400.
			dropBombBound = transform.position.x + spiderBehaviour.bombDropFirst;
			scaleTransformBound = dropBombBound + scaleTransformOffset;
			
			distanceFromTarget = transform.position.x - targetController.Position.x;

			break;
			
		case eDangerObjectState.ambush:
			
			refAnim.Play("ambush");

			livedTime = 0f;
			// Ambush drops no bombs, which also turns off scaling in LateDangerUpdate.
			bombLeft = 0;
			
			distanceFromTarget = transform.position.x - targetController.Position.x;

			break;
			
		case eDangerObjectState.hide:
			
			refAnim.CrossFade("hide", GameSettings.gameSettings.dangers.spider.animationFade);
			// When this timer runs out the spider goes inactive, which resamples its pose and
			// moves it back to the start.
			timeLeft = GameSettings.gameSettings.dangers.spider.disappearTime;
			
			break;
		case eDangerObjectState.attack:
			
			refAnim.CrossFade("attack1", GameSettings.gameSettings.dangers.spider.animationFade);
			timeLeft = GameSettings.gameSettings.dangers.spider.attackDamageDelay;
			break;
			
		case eDangerObjectState.destroy:
			
			refAnim.CrossFade("death", GameSettings.gameSettings.dangers.spider.animationFade);
			break;
			
		case eDangerObjectState.turnToPlayer:
			
			refAnim.CrossFade("turn", GameSettings.gameSettings.dangers.spider.animationFade);
			
			timeLeft = GameSettings.gameSettings.dangers.spider.turnTimeout;

			// Slow motion starts only when its scale differs from 1.
			if (spiderBehaviour.slowMo.scale != 1f)
			{
				TimeController.StartSlowMo(spiderBehaviour.slowMo.scale, 
					spiderBehaviour.slowMo.timeFadeIn, spiderBehaviour.slowMo.timeFixed,
					spiderBehaviour.slowMo.timeFadeOut, eSlowMoMode.normal);
			}
			
			break;
			
		case eDangerObjectState.attackAlternative:
			refAnim.CrossFade("attack2", GameSettings.gameSettings.dangers.spider.animationFade);
			timeLeft = GameSettings.gameSettings.dangers.spider.attackAltDamageDelay;
			
			if (vomitObject)
			{
				vomitObject.SetActiveRecursively(true);
				// The vomit object is shown and its own animation played only for the alternative
				// attack.
				vomitObject.animation.Play();
			}
			break;
		
		case eDangerObjectState.prepare:
			
			refAnim.CrossFade("prepare", GameSettings.gameSettings.dangers.spider.animationFade);
			break;
		}
	}
	
	public override void OnResetDanger()
	{
		// Reset hides the vomit shown by attackAlternative before returning to inactive.
		if (vomitObject)
		{
			vomitObject.SetActiveRecursively(false);
		}
		
		SetObjectState(eDangerObjectState.inactive);
	}
}
