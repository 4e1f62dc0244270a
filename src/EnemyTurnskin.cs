/*
 * Runs an enemy that steps through a list of track points set in the inspector. Each point picks a
 * sub-state, a model from modelList, an animation, a movement style, a trigger collider and the
 * conditions for moving on. DangerUpdate moves the object by the current move style, asks
 * ConditionOfChangeTrackPoint whether the point is done, then calls ChangeTrackPoint with the
 * index from GetNextTrackPoint; currentData holds the working copy rebuilt on each change.
 * SetInternalState maps sub-states onto base DangerObject states and creates or launches the
 * arrow. OnPlayerEnter must come first: it sets targetController and enters point 0, and until
 * then trackCurrent stays -1 so DangerUpdate returns early.
 */
using UnityEngine;

public class EnemyTurnskin : DangerObject
{
    /// <summary>
    /// Chooses what GetNextTrackPoint returns after the last point: clamp keeps returning the last
    /// index, loop wraps to 0.
    /// </summary>
    public enum eTrackStyle
    {
        clamp,
        loop,
    }
	
	/// <summary>
	/// Values 0 to 6 index modelList and must keep the order of its default entries; none (7) has
	/// no entry and means no model is shown.
	/// </summary>
	public enum eModelEntity
	{
		archer = 0,
		star = 1,
		teleportInArcher = 2,
		teleportInStar = 3,
		teleportOutArcher = 4,
		teleportOutStar = 5,
		commonDanger = 6,
		none = 7
	};

    public enum eMoveStyle
    {
        standing,
		moveToNextPoint,
		keepDistanceFromTarget
    }

    /// <summary>
    /// Sub-states of this enemy; SetInternalState maps each onto a coarser DangerObject state, e.g.
    /// archerAim and archerShoot both become attack.
    /// </summary>
    public enum eTurnskinState
    {
		inactive,
        archerWait,
		archerAim,
		archerShoot,
		starWait,
		starAttack,
		teleportInArcher,
		teleportInStar,
		invisible,
		teleportOutStar,
		teleportOutArcher,
		dangerVulnerable,
		destroy
    };

    [System.Serializable]
    public class ModelEntity
    {
        public string name;
        public GameObject obj;
        public float vulnerabilityDistance = 100.0f;
        public ModelEntity( string strID)
        {
			name = strID;
        }
    }

    [System.Serializable]
    public class TrackPoint
    {
		public string animationName = string.Empty;
		public eTurnskinState state = eTurnskinState.archerAim;
        public Vector2 offset = Vector2.zero;
		/// <summary>
		/// Leaves the point once the enemy is this close to the target on x or closer; only exactly
		/// -1 disables it.
		/// </summary>
		public float distanceOut = -1.0f;
		/// <summary>
		/// Seconds spent on the point and also the duration of the moveToNextPoint interpolation;
		/// any negative value disables the timer.
		/// </summary>
		public float timeOut = -1.0f;
		/// <summary>
		/// Also leaves when the clip stops playing, and shortens a set timeOut to the time the clip
		/// has left.
		/// </summary>
		public bool animationOut = false;
        public Vector2 posOut = -Vector2.right;	// на этих позициях меняюсь на слеующий трек, если на 
												//	нет - используется текущий animationSpeed для определения
												// времени анимации

		public eModelEntity modelId = eModelEntity.archer;

		public eMoveStyle moveStyle = eMoveStyle.standing;
		/// <summary>
		/// Target gap for keepDistanceFromTarget; the live gap starts at the gap on entry and eases
		/// toward this value, with keepDistanceSpringiness scaling the per-frame Lerp step.
		/// </summary>
		public float keepDistance = 400.0f;
		public float keepDistanceSpringiness = 2.0f;

		/// <summary>
		/// With a positive posOut.x, the clip's normalized time follows the distance travelled
		/// along posOut.x instead of running by time.
		/// </summary>
		public bool syncAniByDist = false;	// анимация течет по времени - переходя в следующий этап - текущая анимация обрезается 
											// или заканчивается
		public AudioClip sound = null;
		public float soundDelay = 0.0f;

		/// <summary>
		/// Zero or less removes the runtime trigger sphere; a positive radius creates one or reuses
		/// the existing one.
		/// </summary>
		public float colliderRadius = 0.0f;
		public Transform colliderTied = null;	// tied коллайдер к указанному объекту
    }


	/// <summary>
	/// Working copy of the active point plus pos, the base that point offsets and posOut travel are
	/// measured from; ChangeTrackPoint rebuilds most fields, while the destroy state and
	/// OnTriggerEnter overwrite some in place.
	/// </summary>
	private class CurrentData
	{
		/// <summary>
		/// -1 means no point has been entered; DangerUpdate does nothing then, and the inactive
		/// state puts it back.
		/// </summary>
		public int trackCurrent = -1;

		public Vector2 pos = Vector2.zero;
		public Vector2 posOut = -Vector2.right;

		public eModelEntity currentModel = eModelEntity.none;
        public float timeLeft;
		public float distanceLeft;
		public bool waitAnimationEnd;
		/// <summary>
		/// Full length of the current timer, used as the divisor when CalculateCurrentPosition
		/// turns timeLeft into a 0 to 1 progress.
		/// </summary>
		public float timeMax = 0.0f;
		public eTurnskinState state;
		public Animation ani;
		public AnimationState aniState;
        public eMoveStyle moveStyle;
        public float keepDistance;
		public bool syncAniByDist = false;
		public SphereCollider currentCollider = null;
		public Transform colliderTied = null;
		/// <summary>
		/// Set when a collider is set up on a point change and cleared on the next DangerUpdate, so
		/// OnTriggerEnter ignores star hits until then.
		/// </summary>
		public bool skipCollider = false;
		public string animationName = string.Empty;
	};

    private EnemyArcher.ArrowController arrow;
    private Transform jointArrow;
    private Transform jointBody;

    /// <summary>
    /// Paths below this object for Transform.Find; the aim rotation and arrow attachment depend on
    /// them matching the archer model's hierarchy.
    /// </summary>
    private static string boneNameBody = "Archer/Root/Hips_Joint/Spine";
    private static string boneNameArrow = "Archer/Root/Hips_Joint/Spine/Root_Arm_n_Head/Arm_Left/Elbow_Left/Hand_Left/Bow/Arrow";

    public eTrackStyle loopTrack;
    public TrackPoint[] trackPoints;

	public DangerObject.eDangerDeathType deathType;
    /// <summary>
    /// Defaults follow the eModelEntity order so each enum value indexes its own entry.
    /// </summary>
    public ModelEntity[] modelList = new ModelEntity[] { new ModelEntity("Archer"), new ModelEntity("Star"),
        new ModelEntity("TeleportInArcher"),
		new ModelEntity("TeleportInStar"),
		new ModelEntity("TeleportOutArcher"),
		new ModelEntity("TeleportOutStar"),
		new ModelEntity("CommonDanger")
 };

	private Transform locTransform = null;

	private CurrentData currentData = new CurrentData();
	private Vector3 startPoint = Vector3.zero;

	/// <summary>
	/// How far the danger reaches left of its position; GetDangerLeft and its editor form subtract
	/// it from x.
	/// </summary>
	public float leftBound = 800.0f;
	
	/// <summary>
	/// Caches the transform and start position, looks up the two archer bones and enters the
	/// inactive sub-state; a missing bone only warns when an archer model is assigned.
	/// </summary>
	public override void DangerAwake()
	{
		locTransform = transform;
		startPoint = locTransform.position;

        jointBody = locTransform.Find(boneNameBody);
		jointArrow = locTransform.Find(boneNameArrow);

        if (jointBody == null && modelList[(int)eModelEntity.archer].obj != null)
        {

            Debug.LogWarning("Warning! Cant find bone name " + boneNameBody + " into danger " + this);
        }

        if (jointArrow == null && modelList[(int)eModelEntity.archer].obj != null)
        {
            Debug.LogWarning("Warning! Cant find bone name " + boneNameArrow + " into danger " + this);
        }

		dangerState = DangerObject.eDangerObjectState.unused;

		SetInternalState(eTurnskinState.inactive);
	}

	/// <summary>
	/// Moves from pos toward pos plus the next point's offset, plus posOut when its x is not
	/// negative, by the fraction of the timer used. Example: timeMax 2 and timeLeft 0.5 give alpha
	/// 0.75, so an offset of (100, 0) with no posOut yields pos.x + 75. With the timer off alpha
	/// stays 0 and the result is pos; when clamp leaves no distinct next point the current position
	/// is returned unchanged.
	/// </summary>
	Vector3 CalculateCurrentPosition()
	{
		Vector3 loc = locTransform.position;

		int nextPoint = GetNextTrackPoint(currentData.trackCurrent);
		if (nextPoint != currentData.trackCurrent)
		{
			// смещаем его на расстояние
			float offsetValue = 0.0f;
			if (currentData.timeLeft >= 0.0f)
			{
				float alpha = Mathf.Clamp01(1.0f - currentData.timeLeft / currentData.timeMax);
				if (alpha > offsetValue)
				{
					offsetValue = alpha;
				}
			}

			Vector2 offset = trackPoints[nextPoint].offset;
			if (currentData.posOut.x >= 0.0f)
			{
				offset += currentData.posOut;
			}

			loc.x = currentData.pos.x + offset.x * offsetValue;
			loc.y = currentData.pos.y + offset.y * offsetValue;

		}

		return loc;
	}

    /// <summary>
    /// Drops the arrow and releases the skin lock that archerShoot put on the target.
    /// </summary>
    void DestroyArrow()
    {
        arrow = null;
        if (targetController != null)
        {
            targetController.LockSkin(eLockSkin.none);
        }
    }

	public override void DangerUpdate()
	{
		if (dangerState == DangerObject.eDangerObjectState.unused || currentData.trackCurrent < 0)
		{
			return;
		}

        // For the common danger model, keeps the base class sphere on the reference transform,
        // converted to this object's local space as collider centers require.
        if (refColliderTransform != null)
        {
            if (currentData.currentModel == eModelEntity.commonDanger)
            {
                if (refSphereCollider != null)
                {
                    refSphereCollider.center = transform.InverseTransformPoint(refColliderTransform.position);
                }
            }
        }

		// A tied trigger follows its transform every frame the same way.
		if (currentData.currentCollider != null)
		{
			if (currentData.colliderTied != null)
			{
				currentData.currentCollider.center = transform.InverseTransformPoint(currentData.colliderTied.transform.position);
			}
		}

		// Clearing here lets OnTriggerEnter count star hits from the update after a point change.
		if (currentData.skipCollider)
		{
			currentData.skipCollider = false;
		}

		// обработка полета стрелы рассчитанной на постоянное ожидание
		if (arrow != null)
		{
			// Once the target is past this enemy on x the arrow is released; otherwise a flying
			// arrow crossing the target's x plane bounces back when OnEnterToDangerZone returns
			// true, or sticks to the target's arrow bone.
			if (targetController.Position.x > transform.position.x)
			{
				DestroyArrow();
			}
			else
			{
				if (currentData.state == eTurnskinState.archerShoot)
				{
					if (arrow.GetArrowState() == EnemyArcher.ArrowController.eArrowState.fly)
					{
						if (arrow.IsIntersectPlaneX(targetController.Position.x))
						{
                            if (targetController.OnEnterToDangerZone(this, PlayerDeathType.impact, eEnemyAttackStyle.slightAttack))
                            {
                                arrow.MirrorDirection();
                            }
                            else
                            {
                                Transform jointArrowFly = targetController.FindBone(EnemyArcher.boneNameTargetArrow);
                                if (jointArrowFly == null)
                                {
                                    Debug.LogWarning("Warning! Cant find bone name " + EnemyArcher.boneNameTargetArrow + " into target model " + targetController);
                                }

                                arrow.TieToObject(jointArrowFly, 1.0f);
                            }
						}


					}
				}
			}
		}

		// Requires trackCurrent to be valid here; an unused or not yet entered danger returns
		// above before this index.
		TrackPoint trackPoint = trackPoints[currentData.trackCurrent];
		switch (currentData.moveStyle)
		{
			case eMoveStyle.standing:
				{
				}
			break;
			
			case eMoveStyle.moveToNextPoint:
				{
					// двигаемся на следующий трек поинт
					MoveToPos(CalculateCurrentPosition());
				}
            break;

			case eMoveStyle.keepDistanceFromTarget:
				{
                	// Eases the gap toward the point's keepDistance and places the enemy that far
                	// ahead of the target on x.
                	currentData.keepDistance = Mathf.Lerp(currentData.keepDistance, trackPoint.keepDistance, Time.deltaTime * trackPoint.keepDistanceSpringiness);
                    Vector2 distanceV2 = new Vector2(targetController.Position.x + currentData.keepDistance, currentData.pos.y);

					// calculate realative Y
					if(currentData.posOut.x > 0.0f && currentData.posOut.y != 0.0f)
					{
						distanceV2.y += (distanceV2.x - currentData.pos.x) / currentData.posOut.x * currentData.posOut.y;
					}

					MoveToPos(new Vector3(distanceV2.x, distanceV2.y, locTransform.position.z));
                }
			break;
		}

		if (currentData.syncAniByDist && currentData.posOut.x > 0.0f)
		{
			// Example: posOut.x 200 with the object 50 past pos.x sets normalized time 0.25.
			currentData.aniState.normalizedTime = Mathf.Clamp01((locTransform.position.x - currentData.pos.x) / currentData.posOut.x);
		}

		// With clamp on the last point the next index equals the current one, so ChangeTrackPoint
		// returns at once.
		if (ConditionOfChangeTrackPoint())
		{
			ChangeTrackPoint(GetNextTrackPoint(currentData.trackCurrent));
		}


		// обычные атаки
		bool checkVulnerability = false;
		float vulnerabilityDistance = 0.0f;
		Vector3 loc = locTransform.position;
		// Only archer states and dangerVulnerable make the enemy vulnerable; archer states use the
		// shared setting distance, dangerVulnerable the current model's.
		switch (currentData.state)
		{
			case eTurnskinState.destroy:
			break;

			case eTurnskinState.inactive:
			break;

			case eTurnskinState.starWait:
			{
			}
			break;
			
			case eTurnskinState.starAttack:
			{
			}
			break;
			
			case eTurnskinState.archerWait:
			case eTurnskinState.archerAim:
			case eTurnskinState.archerShoot:
			{
                checkVulnerability = true;
				vulnerabilityDistance = GameSettings.gameSettings.dangers.archer.vulnerabilityDistance;
				
			}
			break;
			
			case eTurnskinState.dangerVulnerable:
			{
                checkVulnerability = true;
				vulnerabilityDistance = modelList[(int)currentData.currentModel].vulnerabilityDistance;
			}
			break;

			case eTurnskinState.teleportOutArcher:
			case eTurnskinState.teleportInArcher:
			case eTurnskinState.teleportOutStar:
			case eTurnskinState.teleportInStar:
			{
			}
			break;

			case eTurnskinState.invisible:
			break;
		}

		// распространяется на левую сторону
		if (checkVulnerability)
		{
			// Also true once the target is past the enemy, since the difference is then negative.
			if (loc.x - targetController.Position.x <= vulnerabilityDistance)
			{
				targetController.OnEnterToVulnerabilityZone(this);
			}
		}

		base.DangerUpdate();
	}

	/// <summary>
	/// While aiming, rotates the spine bone in world space by the rotation from -x toward the
	/// target, then advances the arrow and drops it when Update returns false.
	/// </summary>
	public override void LateDangerUpdate()
	{
        if (currentData.state == eTurnskinState.archerAim)
        {
            Vector3 euler = Quaternion.FromToRotation(-Vector3.right, targetController.Position - locTransform.position).eulerAngles;
            jointBody.Rotate(euler, Space.World);
        }

        if (arrow != null)
        {
            if (arrow.Update() == false)
            {
                DestroyArrow();
            }
        }
	}


	public override DangerObject.eDangerType GetDangerType()
	{
		return DangerObject.eDangerType.archer;
	}

	/// <summary>
	/// Uses the start position so the value does not shift as the enemy moves.
	/// </summary>
	public override float GetDangerLeft()
	{
		return startPoint.x - leftBound;
	}

	public override float GetDangerLeftInEditor()
	{
		return transform.position.x - leftBound;
	}

	/// <summary>
	/// Returns to the start and point 0, then restarts the current clip from its beginning.
	/// </summary>
	public override bool OnPlayerReenter()
	{
		MoveToPos(startPoint);
		if (currentData.trackCurrent != 0)
		{
			ChangeTrackPoint(0);
		}

		currentData.ani.Stop();
		currentData.ani.Play(currentData.animationName);
		return true;
	}

	/// <summary>
	/// Must precede any update that reads targetController; entering point 0 also makes
	/// trackCurrent valid.
	/// </summary>
	public override void OnPlayerEnter(PlayerController playerController)
	{
		targetController = playerController;
		ChangeTrackPoint(0);
	}

	/// <summary>
	/// A star keeping its distance switches to a timed move that lasts the time its clip has left,
	/// so CalculateCurrentPosition carries it toward the next point's offset.
	/// </summary>
	public override void OnPlayerExit()
	{
		// специально для звездочки!!!!!
		if (currentData.moveStyle == eMoveStyle.keepDistanceFromTarget)
		{
			currentData.moveStyle = eMoveStyle.moveToNextPoint;
			// The timed move starts from where the star is, not from the point's base position,
			// unless its animation follows the travel along posOut, which already carries on from
			// where the star is.
			if (!currentData.syncAniByDist || currentData.posOut.x <= 0.0f)
			{
				currentData.pos = new Vector2(locTransform.position.x, locTransform.position.y);
			}
			
			currentData.timeMax = currentData.aniState.length;
			currentData.timeLeft = currentData.aniState.length - currentData.aniState.time;
		}
	}

	/// <summary>
	/// Positions accumulate: pos first takes the finished posOut travel, then adds the new offset,
	/// starting from startPoint at index 0. The skin change must precede the clip lookup because it
	/// clears ani and animationName, and timeMax must be set before the animationOut cap and before
	/// timeLeft copies it.
	/// </summary>
	void ChangeTrackPoint(int nTrackPoint)
	{
		if (currentData.trackCurrent == nTrackPoint)
		{
			return;
		}

		// Example: pos (1000, 0) with posOut (300, 0) becomes (1300, 0) before the next offset is
		// added.
		if (currentData.posOut.x > 0.0f)
		{
			// суммируем все позиции
			currentData.pos += currentData.posOut;
		}

		currentData.trackCurrent = nTrackPoint;
		TrackPoint nextTrackPoint = trackPoints[nTrackPoint];

		SetInternalState(nextTrackPoint.state);

		if (currentData.currentModel != nextTrackPoint.modelId)
		{
			ChangeSkin(nextTrackPoint.modelId);
		}

		if ((currentData.animationName != nextTrackPoint.animationName) && (string.IsNullOrEmpty(nextTrackPoint.animationName) == false))
		{
			currentData.animationName = nextTrackPoint.animationName;
			currentData.aniState = currentData.ani[nextTrackPoint.animationName];
			// Crossfades when a clip is playing, restarting the new clip from zero; otherwise
			// plays it directly.
			if (currentData.ani.isPlaying)
			{
				currentData.aniState.time = 0.0f;
				currentData.ani.CrossFade(nextTrackPoint.animationName, 0.2f);
			} else {
				currentData.ani.Play(nextTrackPoint.animationName);
			}
		}

		currentData.distanceLeft = nextTrackPoint.distanceOut;
		currentData.waitAnimationEnd = nextTrackPoint.animationOut;
		currentData.timeMax = nextTrackPoint.timeOut;
		currentData.syncAniByDist = nextTrackPoint.syncAniByDist;

        if (nextTrackPoint.animationOut)
		{
			AnimationState aniState = currentData.ani[nextTrackPoint.animationName];
			if (aniState.length - aniState.time < currentData.timeMax)
			{
				currentData.timeMax = aniState.length - aniState.time;
			}
		}

		currentData.timeLeft = currentData.timeMax;

		currentData.posOut = nextTrackPoint.posOut;


		if (nTrackPoint == 0)
		{
			// вернулись на первую точку - то из startPoint
			currentData.pos = new Vector2(startPoint.x, startPoint.y);
		}

		currentData.pos += nextTrackPoint.offset;
		MoveToPos(new Vector3(currentData.pos.x, currentData.pos.y, locTransform.position.z));

		// Starts the gap at its current size so the Lerp in DangerUpdate eases from there rather
		// than jumping.
		if (nextTrackPoint.moveStyle == eMoveStyle.keepDistanceFromTarget)
		{
			currentData.keepDistance = currentData.pos.x - targetController.Position.x;
		}

		currentData.moveStyle = nextTrackPoint.moveStyle;

		if (nextTrackPoint.sound)
		{
			SoundEnvironment.Launch3DSound(nextTrackPoint.sound, 1.0f, transform.position , nextTrackPoint.soundDelay, false, null);
		}

		// обработка коллайдера - создать, включить, выключить
		if (nextTrackPoint.colliderRadius <= 0.0f)
		{
			if (currentData.currentCollider != null)
			{
				Destroy(currentData.currentCollider);
				currentData.currentCollider = null;
				currentData.colliderTied = null;
			}
		} else {
			// OnTriggerEnter ignores this collider until the next DangerUpdate clears the flag.
			currentData.skipCollider = true;
			if (currentData.currentCollider == null)
			{
				currentData.currentCollider = gameObject.AddComponent<SphereCollider>();
			}

			currentData.currentCollider.isTrigger = true;
			currentData.currentCollider.radius = nextTrackPoint.colliderRadius;

			currentData.colliderTied = nextTrackPoint.colliderTied;
			if (nextTrackPoint.colliderTied)
			{
				currentData.currentCollider.center = transform.InverseTransformPoint(nextTrackPoint.colliderTied.transform.position);
			} else {
				currentData.currentCollider.center = Vector3.zero;
			}

		}
	}

	/// <summary>
	/// Example with 3 points: from 2, loop gives 0 and clamp gives 2; from -1 both give 0.
	/// </summary>
	int GetNextTrackPoint(int nTrackPoint)
	{
		int newTrackPoint = nTrackPoint + 1;
		if (newTrackPoint >= trackPoints.Length)
		{
			if (loopTrack == eTrackStyle.loop)
			{
				newTrackPoint = 0;
			} else {
				newTrackPoint = trackPoints.Length - 1;
			}
		}

		return newTrackPoint;
	}

	/// <summary>
	/// Checks timer, distance, clip end and posOut travel in that order and reports the first met.
	/// The timer is counted down here, so this must run once per frame. Reaching posOut.x snaps the
	/// object back to pos, which ChangeTrackPoint then advances by posOut.
	/// </summary>
	bool ConditionOfChangeTrackPoint()
	{
		if (currentData.timeLeft >= 0.0f)
		{
			currentData.timeLeft -= Time.deltaTime;
			if (currentData.timeLeft <= 0.0f)
			{
				return true;
			}
		}

		if (currentData.distanceLeft != -1.0f)
		{
			float dist = locTransform.position.x - targetController.Position.x;
			if (dist <= currentData.distanceLeft)
			{
				return true;
			}

		}

		if (currentData.waitAnimationEnd)
		{
			if (!currentData.ani.IsPlaying(currentData.animationName))
			{
				return true;
			}
		}

		if (currentData.posOut.x >= 0.0f)
		{
			// двигаемся по координатам
			if (locTransform.position.x - currentData.pos.x >= currentData.posOut.x)
			{
				MoveToPos(new Vector3(currentData.pos.x, currentData.pos.y, locTransform.position.z));
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Hides the old model and disables its Animation, drops the arrow when leaving the archer,
	/// then shows the new model with its Animation stopped and no clip chosen, so the caller must
	/// play one.
	/// </summary>
	void ChangeSkin(eModelEntity newSkin)
	{
		if (newSkin != currentData.currentModel)
		{
			// отключение старого
			if (currentData.currentModel != eModelEntity.none)
			{
				modelList[(int)currentData.currentModel].obj.SetActiveRecursively(false);
				modelList[(int)currentData.currentModel].obj.animation.enabled = false;
				switch (currentData.currentModel)
				{

					case eModelEntity.archer:
                        DestroyArrow();
					break;
				}
			}

			currentData.currentModel = newSkin;
			if (newSkin == eModelEntity.none)
			{
				currentData.ani = null;
				currentData.animationName = string.Empty;
				currentData.aniState = null;
			} else {
				modelList[(int)newSkin].obj.SetActiveRecursively(true);
				currentData.ani = modelList[(int)newSkin].obj.animation;
				currentData.ani.enabled = true;
				currentData.ani.Stop();
				currentData.animationName = string.Empty;
				currentData.aniState = null;
			}
		}
	}

	/// <summary>
	/// Any hit puts the enemy into destroy and reports true.
	/// </summary>
	public override bool OnDangerWasAttack(bool isMightAttack)
	{
		SetInternalState(eTurnskinState.destroy);
		return true;
	}
	
	/// <summary>
	/// Destroy plays the death clip and leaves a 3 second timer as the only exit condition, with
	/// movement stopped; inactive samples point 0's pose, then switches to no model and resets
	/// trackCurrent.
	/// </summary>
	public override void OnEnterToState( DangerObject.eDangerObjectState state)
	{
		switch (state)
		{
			case DangerObject.eDangerObjectState.destroy:
			{
                DestroyArrow();
			
				if (deathType == eDangerDeathType.alternative)
				{
					currentData.ani.CrossFade("deathAlt", 0.2f);
				} else {
					currentData.ani.CrossFade("death", 0.2f);
				}

				currentData.timeLeft = 3.0f;
				currentData.distanceLeft = -1.0f;
				currentData.waitAnimationEnd = false;
				currentData.posOut.x = -1.0f;
				currentData.moveStyle = eMoveStyle.standing;
			}
			break;
			
			case DangerObject.eDangerObjectState.inactive:
			{
                DestroyArrow();
				SampleDanger();
				ChangeSkin(eModelEntity.none);
				currentData.trackCurrent = -1;
			}
			break;
		}
	}

	/// <summary>
	/// Play, Sample and Stop apply the first frame of point 0's clip without leaving it running.
	/// </summary>
	void SampleDanger()
	{
		// отрисовать опасность на первом треке - сделать play/sample/stop
		ChangeSkin(trackPoints[0].modelId);
		eModelEntity modelId = trackPoints[0].modelId;
		if (modelList[(int)modelId].obj != null)
		{
			Animation animation = modelList[(int)modelId].obj.animation;
			if (animation != null)
			{
				animation.Play(trackPoints[0].animationName);
				animation.Sample();
				animation.Stop();
			}
		}
	}

	/// <summary>
	/// Showing activates the whole hierarchy, then hides every model except point 0's and enables
	/// only that model's Animation; hiding deactivates everything and disables every Animation.
	/// </summary>
	public override void DoVisible(bool makeVisible)
	{
		if (makeVisible)
		{
			gameObject.SetActiveRecursively(true);
			eModelEntity startModel = trackPoints[0].modelId;
			for (int n = 0; n < modelList.Length; ++n)
			{
				if (n == (int)startModel)
				{
					if (modelList[n].obj)
					{
						modelList[n].obj.animation.enabled = true;
					}
				} else {
					if (modelList[n].obj)
					{
						modelList[n].obj.SetActiveRecursively(false);
						modelList[n].obj.animation.enabled = false;
					}
				}
			}
		} else {
			gameObject.SetActiveRecursively(false);
			for (int n = 0; n < modelList.Length; ++n)
			{
				if (modelList[n].obj)
				{
					modelList[n].obj.animation.enabled = false;
				}
			}
		}
	}

	public override void OnResetDanger()
	{
		locTransform.position = startPoint;
		
		SetInternalState(eTurnskinState.inactive);
	}

    // my state machine
	void SetInternalState(eTurnskinState newSubState)
	{
		switch (newSubState)
		{
			case eTurnskinState.inactive:
			{
				SetObjectState(DangerObject.eDangerObjectState.inactive);

				if (currentData.currentCollider != null)
				{
					Destroy(currentData.currentCollider);
					currentData.currentCollider = null;
					currentData.colliderTied = null;
				}
			}
			break;

			case eTurnskinState.archerWait:
				{
					if (dangerState != DangerObject.eDangerObjectState.wait)
					{
						SetObjectState(DangerObject.eDangerObjectState.wait);
					}

                    if (arrow == null)
                    {
                        arrow = new EnemyArcher.ArrowController();
                    }

					arrow.TieToObject(jointArrow, 10.0f);
				}
                break;
			case eTurnskinState.archerAim:
				{
					if (dangerState != DangerObject.eDangerObjectState.attack)
					{
						SetObjectState(DangerObject.eDangerObjectState.attack);
					}
					
					if (arrow == null)
					{
						arrow = new EnemyArcher.ArrowController();
					}

					arrow.TieToObject(jointArrow, 5.0f);
				}
                break;
			case eTurnskinState.archerShoot:
                {
					if (dangerState != DangerObject.eDangerObjectState.attack)
					{
						SetObjectState(DangerObject.eDangerObjectState.attack);
					}
					// высчитываем направление стрелы
					if (arrow == null)
					{
						arrow = new EnemyArcher.ArrowController();
					}
					
					// Aims from the bow bone at a point 120 units above the target's position.
					Vector3 position = jointArrow.position;
					Vector3 direction = targetController.Position;
					direction.y += 120.0f;
					direction -= position;
					direction.Normalize();
					
					arrow.StartFly(position, direction);

                    if (targetController != null)
                    {
                        targetController.LockSkin(eLockSkin.boar);
                    }
                }
                break;

			case eTurnskinState.starWait:
			{
				SetObjectState(DangerObject.eDangerObjectState.wait);
			}
			break;
			
			case eTurnskinState.starAttack:
			{
				SetObjectState(DangerObject.eDangerObjectState.attack);
			}
			break;

			case eTurnskinState.teleportInArcher:
			case eTurnskinState.teleportInStar:
			{
				SetObjectState(DangerObject.eDangerObjectState.teleport);
			}
			break;
			
			case eTurnskinState.invisible:
			{
				SetObjectState(DangerObject.eDangerObjectState.wait);
			}
			break;

			case eTurnskinState.teleportOutArcher:
			case eTurnskinState.teleportOutStar:
			{
				SetObjectState(DangerObject.eDangerObjectState.teleport);
			}
			break;
			
			case eTurnskinState.destroy:
			{
				SetObjectState(DangerObject.eDangerObjectState.destroy);
			}
			break;
		}

		currentData.state = newSubState;
	}

	/// <summary>
	/// Only star states react, and not before the update after a collider change. A hit on the
	/// target enters and leaves the danger zone at once with a thorn death, then switches off every
	/// exit condition so the star stays on this point, and plays the attack clip if present.
	/// </summary>
	public void OnTriggerEnter (Collider other)
 	{
		// только если игрок внутри триггера 
		if (currentData.state == eTurnskinState.starWait ||
		    currentData.state == eTurnskinState.starAttack)
		{
			if (currentData.skipCollider)
			{
				return;
			}

			// проверяем коллайдеры
			if (targetController != null && targetController.HaveCollider(other))
			{
				targetController.OnEnterToDangerZone(this, PlayerDeathType.thorn, eEnemyAttackStyle.nonBreakable);
				targetController.OnExitFromDangerZone(this);

				currentData.timeLeft = -1.0f;
				currentData.distanceLeft = -1.0f;
				currentData.waitAnimationEnd = false;
				currentData.posOut.x = -1.0f;
				currentData.moveStyle = eMoveStyle.standing;
				if (currentData.ani["attack"] != null)
				{
					currentData.ani.CrossFade("attack");
				}
			} else {
				Debug.LogWarning("Other collider " + other + " entered instead target " + targetController);
			}
		}
	}
}
