/*
 * Moves the player character along x each frame through five skins (Man, Eagle, Boar, Star,
 * Ghost). For each skin it picks a target height, moves a CharacterController, and turns a rise
 * that is too steep, the kill zone or a deadly contact into death and respawn. Skin and state live
 * in LevelAttributes. ChangeSkin tears down the old skin and sets up the new one, and
 * SetPlayerState runs OnExitFromState for the old state whenever the state changes, then sets up
 * the new state's animation, camera, sound and timers. Update ticks DeferedActions,
 * SoundEventListener and StepCamShaker. The disableController counter gates the rest of Update:
 * Awake leaves it at -1, LaunchPlayer and respawn start a 5-frame countdown, and the first launch
 * plays a 4-second intro before control begins.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Contract through which danger objects query a target's position, collider, collision rect and
/// bones and report entering or leaving their zones; in PlayerController the bool from
/// OnEnterToDangerZone is true when the contact is survived.
/// </summary>
public interface ITargetController
{
	Vector3 Position { get; }
	bool HaveCollider(Collider col);
	bool OnEnterToDangerZone(DangerObject objDanger, PlayerDeathType playerDeathType, DangerObject.eEnemyAttackStyle attackStyle);
	void OnExitFromDangerZone(DangerObject objDanger);
	void OnEnterToVulnerabilityZone(DangerObject objDanger);
	Rect GetCollisionRect();
	Transform FindBone(string boneName);
	void LockSkin(eLockSkin lockType);
}


/// <summary>
/// Awake registers this component as the singleton that instance returns. The nested serializable
/// classes group inspector tuning values with per-run state marked NonSerialized.
/// </summary>
public class PlayerController : MonoBehaviour, ITargetController
{
	/// <summary>
	/// Cycles through the shakeTime durations and launches a camera shake each time it steps to an
	/// index other than 0; wrapping back to index 0 is silent. With the boar defaults {0.1, 0.3},
	/// it moves to index 1 and shakes 0.1 s after Init, then wraps to 0 silently 0.3 s later,
	/// giving one shake per 0.4 s cycle.
	/// </summary>
	[System.Serializable]
	public class StepCamShaker
	{
		public float timeLeft;
		public int stepIndex;
		public float[] shakeTime;
		public ECameraShakeType camShakeType;
		public CameraShake	camShaker;

		/// <summary>
		/// Needs a non-empty array because timeLeft starts from element 0. The array is held by
		/// reference, so later edits to the behaviour's array are seen here.
		/// </summary>
		public void Init(CameraShake shaker, float[] aShakeTime, ECameraShakeType shakeType)
		{
			timeLeft = aShakeTime[0];
			stepIndex = 0;
			shakeTime = aShakeTime;
			camShakeType = shakeType;
			camShaker = shaker;
		}

		/// <summary>
		/// The while loop catches up several steps when one frame's deltaTime spans more than one
		/// interval, yet at most one shake is launched per call however many steps were crossed.
		/// </summary>
		public void Update()
		{
			timeLeft -= Time.deltaTime;
			bool stepped = false;
			while (timeLeft < 0.0f)
			{
				++stepIndex;
				if (stepIndex >= shakeTime.Length)
					stepIndex = 0;
				else
					stepped = true;
				timeLeft += shakeTime[stepIndex];
			}

			if (stepped)
				camShaker.LaunchShake(camShakeType, 1.0f);
		}
	}

	/// <summary>
	/// Plays player sounds when the animation state captured at StartEvent crosses time borders.
	/// Border 0 uses the start sound; later borders may override the sound and the volume. In once
	/// mode it stops after the first border, chain walks every border once and then stops, and loop
	/// goes back to border 0 after the last.
	/// </summary>
	[System.Serializable]
	public class SoundEventListener
	{
		public enum eEventState
		{
			none,
			once,
			loop,
			chain
		}

		/// <summary>
		/// Captured once in StartEvent. Borders are compared against this state's time even if
		/// another animation starts later, until the next StartEvent.
		/// </summary>
		private AnimationState			curAniState;
		private ePlayerSoundID			soundId  = ePlayerSoundID.none;
		private eEventState				eventState;
		/// <summary>
		/// Starts below any border, so a border at time 0 still fires on the first Update after
		/// StartEvent.
		/// </summary>
		private float					prevTime = -1.0f;
		private int						curBorderIndex;

		/// <summary>
		/// Parallel arrays indexed by border: the time, the volume scale, and an optional sound
		/// override, where none means use soundId.
		/// </summary>
		private float[] nextBorders			 = new float[ 10 ];
		private float[] volumeScales		 = new float[ 10 ];
		private ePlayerSoundID[] nextSoundId = new ePlayerSoundID[ 10 ];
		/// <summary>
		/// Number of borders in use; StartEvent resets it to 1, which keeps only border 0.
		/// </summary>
		private int maxBorderIndex			 = 1;

		/// <summary>
		/// Resets the listener to a single border. Call AddNextBorder afterwards to add more, in
		/// increasing time order, because borders are checked one at a time.
		/// </summary>
		public void StartEvent(float _timeBorder, ePlayerSoundID sndId, eEventState state)
		{
			soundId = sndId;
			curAniState = PlayerAnimation.instance.GetCurentAnimationState();
			prevTime = -1.0f;
			eventState = state;
			nextBorders[0] = _timeBorder;
			volumeScales[0] = 1.0f;
			nextSoundId[ 0 ] = ePlayerSoundID.none;
			curBorderIndex = 0;
			maxBorderIndex = 1;
		}

		/// <summary>
		/// Appends only while maxBorderIndex is below Length - 1, so at most 9 borders (indices 0
		/// to 8) fit; further calls return without effect.
		/// </summary>
		public void AddNextBorder(float nextBorder, float volumeScale, ePlayerSoundID sndId)
		{
			if (maxBorderIndex >= nextBorders.Length - 1)
				return;
			volumeScales[maxBorderIndex] = volumeScale;
			nextSoundId[ maxBorderIndex ] = sndId;
			nextBorders[maxBorderIndex++] = nextBorder;
		}

		/// <summary>
		/// Setting eventState to none makes Update return at once until the next StartEvent.
		/// </summary>
		public void StopEvent()
		{
			soundId = ePlayerSoundID.none;
			eventState = eEventState.none;
			return;
		}
	
		/// <summary>
		/// A border fires when prevTime &lt; border &lt;= time, meaning the animation crossed it
		/// since the last frame. Only the current border is checked, so at most one sound plays per
		/// frame. Example with manRun's loop borders 0.23 and 0.53: manStep plays when time passes
		/// 0.23, manStep2 when it passes 0.53, then the index returns to 0 and waits for 0.23
		/// again.
		/// </summary>
		public void Update()
		{
			if (eventState == eEventState.none)
				return;
			float nextBorder = nextBorders[ curBorderIndex ];
			if (prevTime < nextBorder && curAniState.time >= nextBorder)
			{
				// The per-border override wins; border 0 is always set to none in StartEvent, so
				// it plays soundId.
				ePlayerSoundID sndId = nextSoundId[ curBorderIndex ] != ePlayerSoundID.none ? nextSoundId[ curBorderIndex ] : soundId;
				PlayerSoundList.instance.StartSound(sndId, volumeScales[ curBorderIndex ]);
				switch (eventState)
				{
					case eEventState.once:
						StopEvent();
						break;
					case eEventState.chain:
						++curBorderIndex;
						if (curBorderIndex >= maxBorderIndex)
							StopEvent();
						break;
					case eEventState.loop:
						++curBorderIndex;
						if (curBorderIndex >= maxBorderIndex)
							curBorderIndex = 0;
						break;
				}
			}
			// Recorded every frame, fired or not, so the next frame's crossing test starts from
			// this frame's time.
			prevTime = curAniState.time;
		}
	}

	/// <summary>
	/// Settings shared by every skin. The NonSerialized fields are runtime state rebuilt in Awake,
	/// Spawn and ChangeSkin.
	/// </summary>
	[System.Serializable]
	public class CommonBehaviour
	{
		/// <summary>
		/// When ChangeCapsule sets this bone, Update moves the capsule centre each frame to
		/// colliderTiedPoint, expressed in this bone's space.
		/// </summary>
		[System.NonSerialized] public Transform colliderTiedBone;
		[System.NonSerialized] public Vector3 colliderTiedPoint = Vector3.zero;
		public EffectControl effectOfSkinSwitch;

		/// <summary>
		/// Fall speed used by the man and boar fall states; positive values move the body down.
		/// </summary>
		[System.NonSerialized] public float vSpeed;
		/// <summary>
		/// Speed actually used for movement. Update lerps it toward horizontalSpeedMax, which the
		/// skins and states set as their target.
		/// </summary>
		[System.NonSerialized] public float horizontalSpeedCur = 400.0f;
		[System.NonSerialized] public float horizontalSpeedMax = 400.0f;
		public float horizontalSpeedAcceleration = 800.0f;
		/// <summary>
		/// Lerp factor per second. With 800 and a deltaTime of 0.02 the factor is 16, which
		/// Mathf.Lerp clamps to 1, so the speed reaches its target in one frame. Only values under
		/// 1/deltaTime (50 at 50 fps) give a gradual change.
		/// </summary>
		[System.NonSerialized] public float horizontalAcceleration = 800.0f;
		public float horizontalSpeedBase = 400.0f;
		/// <summary>
		/// Vertical moves smaller than this, in either direction, are set to zero in Update.
		/// </summary>
		public float minMovementStep = 0.1f;
		/// <summary>
		/// A rise above this in a single frame counts as a fatal fall in Update. The accelerometer
		/// fly modes cap their rise just under it.
		/// </summary>
		public float maxStepHeight = 50.0f;
		public float slowmoManSkinScale = 0.5f;
		public float slowmoBoarAttackScale = 0.1f;
		/// <summary>
		/// Upper bound on the score taken away on each respawn after a death.
		/// </summary>
		public int deathSubScore = 50;
	}

	/// <summary>
	/// minFlyHeight is relative to the path height below, while maxFlyHeight is an absolute cap.
	/// The Star skin and TeleportToPosition use the same limits.
	/// </summary>
	[System.Serializable]
	public class EagleBehaviour
	{
		public float verticalSpeed = 1500.0f;
		public float minSpeedForChangeState = 100.0f;
		public float minFlyHeight = -10.0f;
		public float maxFlyHeight = 450.0f;
	}

	/// <summary>
	/// vMovement is the current vertical input after inertia; vericalInertion is how far it may
	/// change per second toward the input value.
	/// </summary>
	[System.Serializable]
	public class StarBehaviour
	{
		[System.NonSerialized] public float vMovement;
		public float verticalSpeed = 1500.0f;
		public float horizontalSpeed = 150.0f;
		public float vericalInertion = 0.65f;
	}

	/// <summary>
	/// While in ghostFly, the ghost's speed and acceleration replace the common values. flyHeight
	/// is the height kept above the ground or above a help point.
	/// </summary>
	[System.Serializable]
	public class GhostBehaviour
	{
		[System.NonSerialized] public float vMovement;
		[System.NonSerialized] public float scoreTimeLeft;
		public float verticalSpeed = 1500.0f;
		public float horizontalSpeed = 1200.0f;
		public float horizontalSpeedForStart = 100.0f;
		public float horizontalSpeedAcceleration = 100.0f;
		public float flyHeight = 140.0f;
	
		/// <summary>
		/// Index into FlyHelpPoints of the next point ahead, or -1 when there is none.
		/// </summary>
		[System.NonSerialized] public int nextFlyHelperPoint = -1;
	
		public float grassScoreTimeout = 0.1f;
		public int grassScore = 6;
	}

	/// <summary>
	/// grassLeft gates seeding through CanSeedling. dyingTimeLeft counts down from dyingTimeout
	/// while in manDying and drives the glow colour fade.
	/// </summary>
	[System.Serializable]
	public class ManBehaviour
	{
		public float actionCameraFreedomX;
		public ParticleEmitter growParticleSystem;
		public SpriteObject glowSprite1;
		public SpriteObject glowSprite2;
		public Material glowSprite1Material;
		[System.NonSerialized] public float dyingTimeLeft;
		public Material dyingSpriteMaterial;
		public Color dyingBegColor;
		public Color dyingEndColor;

		[System.NonSerialized] public float grassLeft;
		[System.NonSerialized] public float scoreTimeLeft;
		public float fallheight = 30.0f;
		public float gravity = 2000.0f;
		public float maxFallSpeed = 1000.0f;
		public float horizontalSpeed = 400.0f;
		public float dyingTimeout = 2.0f;
		public float grassTimeout = 5.0f;
		public float grassScoreTimeout = 0.2f;
		public int grassScore = 5;
	}

	/// <summary>
	/// Boar tuning and runtime state for slope tilt, danger preview, speedup timing and attacks.
	/// </summary>
	[System.Serializable]
	public class BoarBehaviour
	{
		public float gravity = 5000.0f;
		public float maxFallSpeed = 2000.0f;
		public float fallheight = 30.0f;
		public float frontOffset = 60.0f;
		public float dangerPreviewDistance = 500.0f;
		public float speedupCameraFreedomX = 100.0f;
		public float horizontalSpeed = 600.0f;
		public float speedupHorizontalSpeed = 1000.0f;
		public float prepareHorzSpeed = 600.0f;
		public float attackHorzSpeed = 600.0f;
		/// <summary>
		/// Durations fed to StepCamShaker.Init for speedup steps and normal steps.
		/// </summary>
		public float[] speedupStepShakeTime = new float[] { 0.1f, 0.3f };
		public float[] stepShakeTime = new float[] { 0.1f, 0.3f };

		/// <summary>
		/// Rotation captured in Awake; the slope angle is applied as a z rotation on top of it.
		/// </summary>
		[System.NonSerialized] public Quaternion baseRotation;
		[System.NonSerialized] public float currentAngle;
		/// <summary>
		/// Danger found ahead in boarRun that put the boar into boarPrepare; it is cleared when
		/// boarPrepare is left.
		/// </summary>
		[System.NonSerialized] public DangerObject previewDangerObject;

		/// <summary>
		/// Minimum distance to the next danger for playing the attack animation after hitting one,
		/// for power attacks and normal attacks respectively.
		/// </summary>
		public float noPlayPowerAttackDistance = 600.0f;
		public float noPlayAttackDistance = 350.0f;

		[System.NonSerialized] public float boarBonusTimeLeft = 1.0f;

		public float boarBonusTimeDelay = 1.0f;
		public int boarSpeedupScore = 5;
		public int boarAttackScore = 10;
		public float boarAttackBonusTimeDelay = 0.6f;
		public float boarAttackBonusTimeInterval = 0.2f;
		[System.NonSerialized] public bool isPowerAttack;
		public Transform attackTrailRoot;
		/// <summary>
		/// Speedup time granted each time the player switches into the boar skin. speedupTimeleft
		/// drains only while speedupPauseLeft is zero.
		/// </summary>
		public float speedupTimeout = 2.0f;
		[System.NonSerialized] public float speedupTimeleft;
		public float speedupPauseTimeout = 0.5f;
		[System.NonSerialized] public float speedupPauseLeft;
		public AudioClip slowMoAttackSound;
		public float slowMoAttackSndVol = 1.0f;
	}

	/// <summary>
	/// The NonSerialized times are read from animation clip lengths in Awake and schedule
	/// DeferedActions. boarAttackMoment is the delay before the power-attack slow motion.
	/// </summary>
	[System.Serializable]
	public class Timing
	{
		public float deathTimeout = 2.0f;
		public float boarAttackMoment = 0.3f;
		[System.NonSerialized] public float manGroundingTime;
		[System.NonSerialized] public float boarAttackTime;
		[System.NonSerialized] public float boarGroundingTime;
		public float slowmoManSkin = 0.3f;
		public float slowmoBoarAttack = 0.1f;
		public float slowmoBoarAttackFinishing = 0.05f;
	}

	/// <summary>
	/// True only when the counter is exactly 0, so both a pending frame countdown and the -1
	/// disabled value count as not enabled.
	/// </summary>
	public bool IsEnableControl()
	{
		return disableController == 0;
	}

	/// <summary>
	/// Input is a separate gate from disableController. While it is off, Update still moves the
	/// player but ignores the skin buttons, fly controls and boar speedup starts.
	/// </summary>
	public void DisableInput(bool isDisable)
	{
		isEnableInput = !isDisable;
	}

	/// <summary>
	/// Ignored while the death coroutine runs. Setting either value also cancels any pending frame
	/// countdown.
	/// </summary>
	public void DisableController(bool disable)
	{
		if (isDeathProcess)
			return;
		if (disable)
			disableController = -1;
		else
			disableController = 0;
	}

	public void LockSkin(eLockSkin lockType)
	{
		lockSkin = lockType;
	}

	/// <summary>
	/// Returns the x of the last checkpoint reached, or of spawnPoint before any.
	/// </summary>
	public float GetSpawnPointX()
	{
		return lastSpawnPoint.position.x;
	}

	/// <summary>
	/// One countdown timer per action kind, indexed by the enum; a timer above zero is pending.
	/// Adding an action again overwrites its timer instead of queuing. A time of zero or less is
	/// never pending, so its finish never runs.
	/// </summary>
	public class DeferedActions
	{
		public enum EDeferedAction
		{
			manGroundFinished,
			boarGroundFinished,
			boarAttackFinished,
			boarAttackMoment,
			actionQuantity
		};

		private float[] deferedActions = new float[(int)EDeferedAction.actionQuantity];
		public float camZoomingScale;
		public float camZoomingTime;
		public float camZoomingSpringinessK;
		
		public DeferedActions(PlayerController controller) { }

		public void AddAction(float time, EDeferedAction act)
		{
			deferedActions[(int)act] = time;
		}

		public int GetActionQuantity()
		{
			return deferedActions.Length;
		}

		/// <summary>
		/// Subtracts this frame's deltaTime and reports expiry. UpdateDefered calls it only for
		/// pending actions, so expired timers are not driven further negative.
		/// </summary>
		public bool ActionTime(EDeferedAction act)
		{
			deferedActions[(int)act] -= Time.deltaTime;
			return deferedActions[(int)act] <= 0.0f;
		}

		public void ForceFinishAction(EDeferedAction act)
		{
			deferedActions[(int)act] = 0.0f;
		}

		public bool IsProcessed(EDeferedAction act)
		{
			return deferedActions[(int)act] > 0.0f;
		}
	};

	public Vector3 Position
	{
		get
		{
			return transform.position;
		}
	}

	public bool HaveCollider(Collider col)
	{
		return col.gameObject == gameObject;
	}

	private static PlayerController _singleton = null;
	/// <summary>
	/// Returns the instance registered in Awake. If the cached reference is null, it falls back to
	/// a scene search.
	/// </summary>
	static public PlayerController instance
	{
		get
		{
			if( _singleton == null )
			{
				_singleton = FindObjectOfType( typeof(PlayerController) ) as PlayerController;
			}

			return _singleton;
		}
	}

	/// <summary>
	/// Later respawns use this checkpoint; a Ghost player reaching one is turned back into the Man.
	/// </summary>
	public void EnterToCheckPoint(Transform checkPoint)
	{
		lastSpawnPoint = checkPoint;
		if (LevelAttributes.instance.PlayerSkin == EPlayerSkin.Ghost)
			ChangeSkin(EPlayerSkin.Man);
	}

	/// <summary>
	/// True while the intro timer is running; false when no instance has been registered.
	/// </summary>
	public static bool IsFirstSpawn()
	{
		return _singleton ? _singleton.firstSpawnTime >= 0.0f : false;
	}

	/// <summary>
	/// Caches components, reads animation lengths and sets starting speeds, then leaves
	/// disableController at -1 so nothing moves until LaunchPlayer.
	/// </summary>
	void Awake()
	{
		_singleton              = this;

		firstSpawnTime          = 4.0f;
		firstSpawnState         = 0;
		if (startLevelFx)
			startLevelFx.SetActiveRecursively(false);
		if (endLevelFx)
			endLevelFx.SetActiveRecursively(false);
		if (blackScreen)
			blackScreen.SetActiveRecursively(false);
		
		controller            = GetComponent<CharacterController>();
		playerAnimation       = GetComponent<PlayerAnimation>();
		modelSwaper           = GetComponent<ModelSwaper>();
		
		deferedAction		  = new DeferedActions(this);
		lastSpawnPoint        = spawnPoint;
		// Awake uses the man's speed whatever the default skin is; Spawn sets the skin's own speed
		// later.
		commonBehaviour.horizontalSpeedCur = manBehaviour.horizontalSpeed;
		commonBehaviour.horizontalSpeedMax = manBehaviour.horizontalSpeed;
		commonBehaviour.horizontalAcceleration = commonBehaviour.horizontalSpeedAcceleration;
		
		boarBehaviour.baseRotation    = transform.rotation;
		boarBehaviour.previewDangerObject = null;
		if (!playerAnimation || !modelSwaper)
		{
			disableController = -1;
			Debug.LogError("There needs to be active scripts in your scene: PlayerAnimation, ModelSwaper, LevelAttributes, PathTimeline");
		}

		// Clip lengths set how long DeferedActions wait before leaving the grounding and attack
		// states. Without the model they are 0, and a 0 timer never triggers its finish action.
		var state		      = modelSwaper.AnimationGetByModel("man");
		if (state)
			timing.manGroundingTime = state["ground"].length;
		else
			timing.manGroundingTime = 0.0f;
		state		      = modelSwaper.AnimationGetByModel("boar");
		if (state)
		{
			timing.boarAttackTime = state["boarAttack"].length;
			timing.boarGroundingTime = state["boarGround"].length;
		}
		else
		{
			timing.boarAttackTime = 0.0f;
			timing.boarGroundingTime = 0.0f;
		}

		commonBehaviour.vSpeed = 0.0f;
		EnableGrassDropEffect(false);

		// Overrides any earlier value, so the controller leaves Awake disabled in every case.
		disableController = -1;
	}


	/// <summary>
	/// Fills all five ParticleAnimator colour keys with one colour, so the grow particles keep a
	/// constant colour over their lifetime.
	/// </summary>
	public void SetParticleColor (Color newColor)
	{
		if( manBehaviour.growParticleSystem )
		{
			ParticleAnimator animator = manBehaviour.growParticleSystem.gameObject.GetComponent<ParticleAnimator>();	
			if( animator )
			{
				animator.colorAnimation = new Color[]{ newColor, newColor, newColor, newColor, newColor };
			}
		}
	}

	/// <summary>
	/// Toggles the emitter, its GameObject and both glow sprites together.
	/// </summary>
	public void EnableGrassDropEffect(bool isEnable)
	{
		manBehaviour.growParticleSystem.enabled = isEnable;
		manBehaviour.growParticleSystem.gameObject.active = isEnable;
		manBehaviour.glowSprite1.enabled = isEnable;
		manBehaviour.glowSprite2.enabled = isEnable;
	}

	/// <summary>
	/// Turning the effect on swaps glowSprite1 to the dying material tinted with the start colour;
	/// turning it off restores its normal material. Only glowSprite1 is touched.
	/// </summary>
	public void EnableDyingEffect(bool isEnable)
	{
		manBehaviour.glowSprite1.enabled = isEnable;
		if (isEnable)
		{
			manBehaviour.glowSprite1.material = manBehaviour.dyingSpriteMaterial;
			manBehaviour.glowSprite1.material.color = manBehaviour.dyingBegColor;
		}
		else
			manBehaviour.glowSprite1.material = manBehaviour.glowSprite1Material;
	}

	/// <summary>
	/// When spawnPoint lies to the right of x = 0, DangerHelper is prepared from that x.
	/// </summary>
	void Start()
	{
		manBehaviour.grassLeft = 1.0f;
		if (spawnPoint.position.x > 0.0f)
			DangerHelper.instance.StartFirstRespawn(spawnPoint.position.x);
		// A level with a tasks form launches the player when the form closes.
		if (LevelTaskManager.instance == null)
			LaunchPlayer();
	}

	/// <summary>
	/// Restarts the intro: the timer goes back to 4 s, the state to 0, the black screen is shown,
	/// and then Spawn runs. With 5, Update decrements through 4, 3, 2 and 1 with early returns and
	/// reaches 0 on the fifth frame, when its main body first runs.
	/// </summary>
	public void LaunchPlayer()
	{
		disableController = 5;
		firstSpawnTime = 4.0f;
		firstSpawnState = 0;
		if (blackScreen)
			blackScreen.SetActiveRecursively(true);
		Spawn();
	}

	/// <summary>
	/// Ticks every pending action each frame. Update calls it before the disable check, so timers
	/// keep running while control is disabled.
	/// </summary>
	public void UpdateDefered()
	{
		for (int i = 0; i < deferedAction.GetActionQuantity(); ++i)
			if (deferedAction.IsProcessed((PlayerController.DeferedActions.EDeferedAction)i))
				if (deferedAction.ActionTime((PlayerController.DeferedActions.EDeferedAction)i))
					FinishDeferedAction((PlayerController.DeferedActions.EDeferedAction)i);
	}

	/// <summary>
	/// Each case acts only if the player is still in the state that scheduled it, so a timer that
	/// expires after a skin or state change does nothing. The timer is then zeroed, which also lets
	/// outside callers end an action early.
	/// </summary>
	public void FinishDeferedAction(DeferedActions.EDeferedAction act)
	{
		switch (act)
		{
			case DeferedActions.EDeferedAction.manGroundFinished:
				if ((LevelAttributes.instance.GetPlayerState() == EPlayerState.manGround) ||
					(LevelAttributes.instance.GetPlayerState() == EPlayerState.manGroundAction))
					SetPlayerState(EPlayerState.manRun);
				break;
			case DeferedActions.EDeferedAction.boarGroundFinished:
				if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarGround)
					SetPlayerState(EPlayerState.boarRun);
				break;
			case DeferedActions.EDeferedAction.boarAttackFinished:
				if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarAttack)
					SetPlayerState(EPlayerState.boarRun);
				break;
			case DeferedActions.EDeferedAction.boarAttackMoment:
				if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarAttack)
					if (boarBehaviour.isPowerAttack)
					{
						// Slow motion is used only for a power attack, one started from
						// boarSpeedup. It passes slowmoBoarAttack minus slowmoBoarAttackFinishing
						// (0.1 - 0.05 = 0.05 with the defaults) and the finishing time as separate
						// arguments.
						TimeController.StartSlowMo(commonBehaviour.slowmoBoarAttackScale, 0.0f, timing.slowmoBoarAttack - timing.slowmoBoarAttackFinishing, timing.slowmoBoarAttackFinishing, eSlowMoMode.normal);
						if (boarBehaviour.slowMoAttackSound != null)
							SoundEnvironment.Launch2DSound(boarBehaviour.slowMoAttackSound, boarBehaviour.slowMoAttackSndVol);
					}
				break;
			default:
				break;
		}
		deferedAction.ForceFinishAction(act);
	}

	/// <summary>
	/// Returns false without any change when the target skin is disabled. The exception: a Man
	/// requested while flying as Eagle becomes Boar if Boar is enabled. Otherwise it resets the old
	/// skin's target speed, switches the model, applies the new skin's speed and vertical setup,
	/// and starts or stops slow motion. The switch effect and sound play only when the skin really
	/// changed.
	/// </summary>
	public bool ChangeSkin(EPlayerSkin newSkin)
	{
		EPlayerSkin fromSkin = LevelAttributes.instance.PlayerSkin;

		if (!LevelAttributes.instance.skinEnabled[(int)newSkin])
		{
			if (newSkin == EPlayerSkin.Man && fromSkin == EPlayerSkin.Eagle && LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Boar])
				newSkin = EPlayerSkin.Boar;
			else
				return false;
		}

		switch (fromSkin)
		{
			case EPlayerSkin.Boar:
				ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
				commonBehaviour.horizontalSpeedMax = commonBehaviour.horizontalSpeedBase;
				if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarAttack)
					playerAnimation.SampleToFisrtFrame();
				break;
			case EPlayerSkin.Man:
				commonBehaviour.horizontalSpeedMax = commonBehaviour.horizontalSpeedBase;
				break;
			case EPlayerSkin.Ghost:
				commonBehaviour.horizontalSpeedMax = commonBehaviour.horizontalSpeedBase;
				StartGrowing(false);
				break;
			case EPlayerSkin.Star:
				commonBehaviour.horizontalSpeedMax = commonBehaviour.horizontalSpeedBase;
				break;
		}

		modelSwaper.DoSwitch((int) newSkin);

		switch (newSkin)
		{
			case EPlayerSkin.Boar:
				commonBehaviour.horizontalSpeedMax = boarBehaviour.horizontalSpeed;
				boarBehaviour.currentAngle = 0.0f;
				boarBehaviour.attackTrailRoot.localScale = Vector3.zero;
				boarBehaviour.speedupTimeleft = boarBehaviour.speedupTimeout;
				boarBehaviour.speedupPauseLeft = 0.0f;
				break;
			case EPlayerSkin.Man:
				commonBehaviour.horizontalSpeedMax = manBehaviour.horizontalSpeed;
				break;
			case EPlayerSkin.Ghost:
				// The current y becomes the vertical offset, so the ghost starts flying from where
				// it is, at horizontalSpeedForStart, with grass growing from the start.
				LevelAttributes.instance.SetVerticalOffset(transform.position.y);
				commonBehaviour.vSpeed = 0;
				commonBehaviour.horizontalSpeedMax = ghostBehaviour.horizontalSpeedForStart;
				StartGrowing(true);
				break;
			case EPlayerSkin.Eagle:
				commonBehaviour.vSpeed = 0;
				break;
			case EPlayerSkin.Star:
				commonBehaviour.vSpeed = 0;
				commonBehaviour.horizontalSpeedMax = starBehaviour.horizontalSpeed;
				break;
		}

		// Dropping from Eagle to Man slows time for slowmoManSkin; every other switch, including
		// Eagle to Boar, ends any slow motion.
		if ((newSkin == EPlayerSkin.Man) && (fromSkin == EPlayerSkin.Eagle))
			TimeController.StartSlowMo(commonBehaviour.slowmoManSkinScale, 0.0f, timing.slowmoManSkin, 0.0f);
		else
			TimeController.StopSlowMo(false);
		
		if (fromSkin != newSkin)
		{
			commonBehaviour.effectOfSkinSwitch.StartEffect();
			PlaySwitchSkinSound (newSkin);
		}

		return true;
	}

	/// <summary>
	/// Star and Ghost play no switch sound.
	/// </summary>
	public void PlaySwitchSkinSound(EPlayerSkin playerSkin)
	{
		switch(playerSkin)
		{
		case EPlayerSkin.Man:
			PlayerSoundList.instance.StartSound(ePlayerSoundID.skinSwitchToMan);
			break;
		case EPlayerSkin.Eagle:
			PlayerSoundList.instance.StartSound(ePlayerSoundID.skinSwitchToEagle);
			break;
		case EPlayerSkin.Boar:
			PlayerSoundList.instance.StartSound(ePlayerSoundID.skinSwitchToBoar);
			break;
		case EPlayerSkin.Star:
			break;
		}
	}

	/// <summary>
	/// Returns false when the current model has no Animation.
	/// </summary>
	public bool PlayerAnimationIsPlaying()
	{
		var state = modelSwaper.AnimationGetCurrent();
		return state ? state.isPlaying : false;
	}

	/// <summary>
	/// Turning white on replaces the main texture of the first two materials of the current model's
	/// renderer with whiteTex, remembering the originals; turning it off puts the remembered ones
	/// back. Calls should pair on and off on the same model, because storedTex1 and storedTex2 hold
	/// only one set. Does nothing for the Ghost.
	/// </summary>
	public void SetManWhite(bool isWhite)
	{
		if (LevelAttributes.instance.PlayerSkin == EPlayerSkin.Ghost)
			return;
		var anim = modelSwaper.AnimationGetCurrent();
		if (anim)
		{
			var renderer = anim.gameObject.GetComponentInChildren<Renderer>();
			if (renderer)
			{
				if ((renderer.materials != null) &&
					(renderer.materials.Length > 0))
				{
					if (isWhite)
					{
						storedTex1 = renderer.materials[0].mainTexture;
						renderer.materials[0].mainTexture = whiteTex;
					}
					else
						renderer.materials[0].mainTexture = storedTex1;
				}
				else
					storedTex1 = null;

				if ((renderer.materials != null) &&
					(renderer.materials.Length > 1))
				{
					if (isWhite)
					{
						storedTex2 = renderer.materials[1].mainTexture;
						renderer.materials[1].mainTexture = whiteTex;
					}
					else
						renderer.materials[1].mainTexture = storedTex2;
				}
				else
					storedTex2 = null;
			}
		}
	}

	/// <summary>
	/// Keeps grassLeft at 1 while seeding, so the grass test in CanSeedling stays true during the
	/// action states.
	/// </summary>
	private void GrassLeftUpdate()
	{
		manBehaviour.grassLeft = 1.0f;
	}

	/// <summary>
	/// Seeding is blocked when a tutorial exists and has grass disabled, when grassLeft is used up,
	/// or while the man is dying.
	/// </summary>
	private bool CanSeedling()
	{
		if (TutorialProcessor.instance != null)
			if (!TutorialProcessor.instance.IsEnableGrass)
				return false;
		return (manBehaviour.grassLeft > 0.0f) &&
				!LevelAttributes.instance.isManDying;
	}

	/// <summary>
	/// Order matters. Deferred timers, sound borders, capsule tracking and the speed lerp run every
	/// frame, even while disabled. After them come the disable counter, the first-spawn intro, the
	/// skin buttons, the per-skin height and state logic, and finally the fatal-height checks and
	/// the CharacterController move.
	/// </summary>
	void Update()
	{
		UpdateDefered();

		soundEvent.Update();

		// update character capsule
		if (commonBehaviour.colliderTiedBone)
			controller.center = transform.InverseTransformPoint(commonBehaviour.colliderTiedBone.TransformPoint(commonBehaviour.colliderTiedPoint));
		
		if (!Mathf.Approximately(commonBehaviour.horizontalSpeedCur, commonBehaviour.horizontalSpeedMax))
			commonBehaviour.horizontalSpeedCur = Mathf.Lerp(commonBehaviour.horizontalSpeedCur, commonBehaviour.horizontalSpeedMax, Time.deltaTime * commonBehaviour.horizontalAcceleration);

		// Disable Controlles
		if (disableController > 0)
			--disableController;
		if (disableController != 0)
			return;

		// Intro timeline on firstSpawnTime counting down from 4: the start effect and sound at
		// 3.3, black-screen flashes at 3.25, 3.2, 3.12 and 3.05, the player appears white on the
		// path at 3.0, normal textures return at 2.8 and a shake fires at 2.6. Then it waits for
		// the spawn animation to end. At most one step advances per frame.
		if( firstSpawnTime >= 0.0f )
		{
			firstSpawnTime -= Time.deltaTime;
			switch( firstSpawnState )
			{
			case 0:

				if (firstSpawnTime <= 3.3f)
				{
					if (startLevelFx)
						startLevelFx.SetActiveRecursively(true);
					if (startLevelSound != null)
						AudioSource.PlayClipAtPoint(startLevelSound, Camera.main.transform.position);
					if (blackScreen)
						blackScreen.SetActiveRecursively(false);
					firstSpawnState = 1;
				}
				break;
			case 1:
				if (firstSpawnTime <= 3.25f)
				{
					if (blackScreen)
						blackScreen.SetActiveRecursively(true);
					firstSpawnState = 2;
				}
				break;
			case 2:
				if( firstSpawnTime <= 3.2f )
				{
					if (blackScreen)
						blackScreen.SetActiveRecursively(false);
					firstSpawnState = 3;
				}
				break;
			case 3:
				if( firstSpawnTime <= 3.12f )
				{
					if (blackScreen)
						blackScreen.SetActiveRecursively(true);
					firstSpawnState = 4;
				}
				break;
			case 4:
				if( firstSpawnTime <= 3.05f )
				{
					if (blackScreen)
						blackScreen.SetActiveRecursively(false);
					firstSpawnState = 5;
				}
				break;
			case 5:
				if( firstSpawnTime <= 3.0f )
				{
					// Snaps y to the path under the player plus the vertical offset before the
					// spawn animation starts.
					PlayerHide(false);
					Vector3 pos = transform.position;
					pos.y = PathTimeline.instance.GetHeightByX(transform.position.x) + LevelAttributes.instance.GetVerticalOffset();
					transform.position = pos;
					SetManWhite(true);
					playerAnimation.SwitchAnimation( "firstSpawn", true, false );
					firstSpawnState = 6;
				}
				break;
			case 6:
				if( firstSpawnTime <= 2.8f )
				{
					SetManWhite(false);
					firstSpawnState = 7;
				}
				break;
			case 7:
				if( firstSpawnTime <= 2.6f )
				{
					cameraShaker.LaunchShake(ECameraShakeType.boarSpeedupStep);
					firstSpawnState = 8;
				}
				break;
			case 8:
				// Waits for the spawn animation to stop rather than for a time; setting
				// firstSpawnTime to -1 ends the intro in this same frame.
				if( !PlayerAnimationIsPlaying() )
				{
					firstSpawnState = 8;
					firstSpawnTime = -1.0f;
					playerAnimation.SwitchAnimation( "run", true, false );
					ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
					Animation anim = modelSwaper.AnimationGetCurrent();
					if (anim)
					{
						var renderer = anim.gameObject.GetComponentInChildren<Renderer>();
						if (renderer)
						{
							// Moves the controller's x to where the renderer ended up, so the run
							// continues from the model's visible position.
							Vector3 pos = transform.position;
							pos.x = renderer.transform.position.x;
							transform.position = pos;
						}
					}
				}
				break;
			}
			// Returns while the intro runs, so no movement happens. If more than 4 s pass before
			// the spawn animation ends, the timer drops below 0 and the intro ends anyway.
			if (firstSpawnTime >= 0.0f)
				return;
			firstSpawnTime = -1.0f;
			if (startLevelFx)
				startLevelFx.SetActiveRecursively(false);
		}

		// check button for skin switching
		if (isEnableInput)
			switch (LevelAttributes.instance.PlayerSkin)
			{
				// Skins are held, not toggled: Eagle and Boar last only while their button is
				// down. From Man, the eagle button wins over the boar button. Releasing a button
				// switches to the other skin if its button is held, otherwise back to Man; a boar
				// locked by LockSkin stays a boar.
				case EPlayerSkin.Man:
					if (GameInput.GetButton(eGameInputButton.skinEagle))
						ChangeSkin(EPlayerSkin.Eagle);
					else if (GameInput.GetButton(eGameInputButton.skinBoar))
						ChangeSkin(EPlayerSkin.Boar);
					break;
				case EPlayerSkin.Eagle:
					if (!GameInput.GetButton(eGameInputButton.skinEagle))
					{
						if (GameInput.GetButton(eGameInputButton.skinBoar))
							ChangeSkin(EPlayerSkin.Boar);
						else
							ChangeSkin(EPlayerSkin.Man);
					}
					break;
				case EPlayerSkin.Boar:
					if (!GameInput.GetButton(eGameInputButton.skinBoar))
					{
						if (GameInput.GetButton(eGameInputButton.skinEagle))
							ChangeSkin(EPlayerSkin.Eagle);
						else if (lockSkin != eLockSkin.boar)
							ChangeSkin(EPlayerSkin.Man);
					}
					break;
			}

		// execute current state
		float rise;
		// Defaults that the skin branches below override. newHeight starts as the path height one
		// frame ahead plus the vertical offset, and ends as the y the body should reach this
		// frame.
		Quaternion bodyRotation = boarBehaviour.baseRotation;
		float verticalMovement = 0.0f;
		float horizontalMovement = commonBehaviour.horizontalSpeedCur * Time.deltaTime;
		float newHeight = GetPathY() + LevelAttributes.instance.GetVerticalOffset();
		// States that set their own height (falling, dead) clear this, which skips the fall-start
		// check after the state switch.
		bool definePlayerLastY = true;

		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			switch (LevelAttributes.instance.GetPlayerState())
			{
			case EPlayerState.manFall:
				// vSpeed grows by gravity per second up to maxFallSpeed: with 2000 and a dt of
				// 0.02 it gains 40 per frame and hits the 1000 cap after 0.5 s. Reaching the
				// ground switches to manGround; otherwise the body drops by vSpeed * dt.
				commonBehaviour.vSpeed += manBehaviour.gravity * Time.deltaTime;
				if (commonBehaviour.vSpeed > manBehaviour.maxFallSpeed) 
					commonBehaviour.vSpeed = manBehaviour.maxFallSpeed;

				rise = transform.position.y - commonBehaviour.vSpeed * Time.deltaTime;
				if (rise <= newHeight)
					SetPlayerState(EPlayerState.manGround);
				else
					newHeight = rise;

				definePlayerLastY = false;
				if (WorldEvil.instance != null)
					WorldEvil.instance.MovePause();
				break;
			case EPlayerState.manGround:
				if (CanSeedling())
					SetPlayerState(EPlayerState.manGroundAction);
				break;
			case EPlayerState.manGroundAction:
				GrassLeftUpdate();
				if (!CanSeedling())
					SetPlayerState(EPlayerState.manGround);
				break;
			case EPlayerState.manRun:
				if (CanSeedling())
					SetPlayerState(EPlayerState.manAction);
				break;
			case EPlayerState.manDying:
				// The colour fades from dyingBegColor toward dyingEndColor as time runs out: with
				// dyingTimeout 2 and 0.5 s left, t = 0.25, giving 75% end colour. At zero the man
				// dies with the weak death type.
				manBehaviour.dyingTimeLeft -= Time.deltaTime;
				if (manBehaviour.dyingTimeLeft <= 0.0f)
					PlayerDeath(PlayerDeathType.weak);
				else
					manBehaviour.glowSprite1.material.color = Color.Lerp(manBehaviour.dyingEndColor, manBehaviour.dyingBegColor, manBehaviour.dyingTimeLeft / manBehaviour.dyingTimeout);
				if (WorldEvil.instance != null)
					WorldEvil.instance.MovePause();
				break;
			case EPlayerState.manAction:
				GrassLeftUpdate();
				if (!CanSeedling())
					SetPlayerState(EPlayerState.manRun);
				manBehaviour.scoreTimeLeft -= Time.deltaTime;
				if (manBehaviour.scoreTimeLeft <= 0.0f) {
					manBehaviour.scoreTimeLeft = manBehaviour.grassScoreTimeout;
				}
				break;
			case EPlayerState.manDeath:
				// waiting for timeout
				definePlayerLastY = false;
				break;
			}

			if (definePlayerLastY)
			{
				// A drop of more than fallheight below the current y starts a fall and holds this
				// frame's height. At y 100 over ground at 60, the 40 drop exceeds 30 and the man
				// starts falling; a 20 drop just follows the ground.
				rise = transform.position.y - newHeight;
				if (rise > manBehaviour.fallheight && LevelAttributes.instance.GetPlayerState() != EPlayerState.manFall)
				{
					SetPlayerState(EPlayerState.manFall);
					newHeight = transform.position.y;
				}
			}
			break;
		case EPlayerSkin.Eagle:
		
			if (LevelAttributes.instance.GetPlayerState() == EPlayerState.eagleDeath)
				break;

			// For the flying skins, the vertical offset holds the absolute altitude rather than an
			// offset above the path.
			newHeight = LevelAttributes.instance.GetVerticalOffset();

			if (isEnableInput)
			{
				switch (GameInput.inputStyle)
				{
				case eInputStyle.eisButton:
				case eInputStyle.eisVirtualButtons:
				case eInputStyle.eisKeyboard:
				case eInputStyle.eisJoystick:
					// Digital input moves at 0.4 of verticalSpeed: full input with 1500 gives 600
					// units per second.
					verticalMovement = (GameInput.GetButton(eGameInputButton.flyVertical)) ?
						GameInput.GetButtonValue(eGameInputButton.flyVertical) * 0.4f : 0;
					if (verticalMovement != 0)
						newHeight += verticalMovement * eagleBehaviour.verticalSpeed * Time.deltaTime;
					break;
				case eInputStyle.eisAcceleration:
					// Maps input -1..1 onto the range from the HUD's minFlyHeight to maxFlyHeight
					// (input 0 gives the midpoint) and eases toward it at a factor of 2 per
					// second. Any rise is capped just under maxStepHeight, so the step-death check
					// later in Update is not triggered.
					newHeight = GuiGameHud.instance.minFlyHeight + (GameInput.GetButtonValue(eGameInputButton.flyVertical) + 1.0f) * 0.5f * (eagleBehaviour.maxFlyHeight - GuiGameHud.instance.minFlyHeight);
					newHeight = Mathf.Lerp(transform.position.y, newHeight, Time.deltaTime * 2.0f);
	
					rise = newHeight - transform.position.y;
					if (rise > commonBehaviour.maxStepHeight)
						newHeight = transform.position.y + commonBehaviour.maxStepHeight - 0.1f;
					break;
				case eInputStyle.eisAcceleration2:
					newHeight += GameInput.GetButtonValue(eGameInputButton.flyVertical) * eagleBehaviour.verticalSpeed * 0.4f * Time.deltaTime;
					break;
				}
			}

			float height = GetPathY();
			if (height < -200.0f && WorldEvil.instance != null)
				WorldEvil.instance.MovePause();
			// Clamps the altitude: no lower than minFlyHeight above the path, no higher than
			// maxFlyHeight, and no higher than the maxFlyHight layer value minus the capsule
			// centre height, wherever that layer reports more than -5000 at next frame's x.
			if ( newHeight - height < eagleBehaviour.minFlyHeight)
				newHeight = height + eagleBehaviour.minFlyHeight;
			if ( newHeight > eagleBehaviour.maxFlyHeight )
				newHeight = eagleBehaviour.maxFlyHeight;

			float maxFlyHeight = PathTimeline.instance.GetLayerHeight(ePathLayerID.maxFlyHight, transform.position.x + horizontalMovement );
			if( maxFlyHeight > -5000.0f )
			{
				maxFlyHeight -= controller.center.y;
				if( newHeight > maxFlyHeight )
				{
					newHeight = maxFlyHeight;
				}
			}

			LevelAttributes.instance.SetVerticalOffset(newHeight);

			EPlayerState newState = EPlayerState.eagleFly;
			// The state follows vertical speed in units per second. A 3-unit climb in a 0.02 s
			// frame is 150/s, over the 100 threshold, so eagleUp; speeds within ±100 give
			// eagleFly. SetPlayerState is called only on a change, so the animation is not
			// restarted every frame.
			rise = (newHeight - transform.position.y) / Time.deltaTime;
			float maxUp = eagleBehaviour.minSpeedForChangeState;
			float maxDown = -eagleBehaviour.minSpeedForChangeState;
			if (rise > maxUp)
				newState = EPlayerState.eagleUp;
			else if (rise < maxDown)
				newState = EPlayerState.eagleDown;
			if (newState != LevelAttributes.instance.GetPlayerState())
				SetPlayerState(newState);
			break;
		case EPlayerSkin.Boar:
			switch (LevelAttributes.instance.GetPlayerState())
			{
			case EPlayerState.boarFall:
				// Same fall integration as the man, with the boar's gravity and cap. On landing, y
				// is snapped straight onto the ground before the move below.
				commonBehaviour.vSpeed += boarBehaviour.gravity * Time.deltaTime;
				if (commonBehaviour.vSpeed > boarBehaviour.maxFallSpeed)
					commonBehaviour.vSpeed = boarBehaviour.maxFallSpeed;

				rise = transform.position.y - commonBehaviour.vSpeed * Time.deltaTime;
				if (rise <= newHeight)
				{
					SetPlayerState(EPlayerState.boarGround);
					Vector3 pos = transform.position;
					pos.y = newHeight;
					transform.position = pos;
				}
				else
					newHeight = rise;

				definePlayerLastY = false;
				break;
			case EPlayerState.boarGround:
				// Speedup starts on its own whenever input is enabled and speedup time is left; no
				// button is read here.
				if (isEnableInput && boarBehaviour.speedupTimeleft > 0.0f)
					SetPlayerState(EPlayerState.boarSpeedup);
				break;
			case EPlayerState.boarRun:
				// Looks ahead for a danger only when none is being previewed; finding one within
				// dangerPreviewDistance switches to boarPrepare.
				if (!boarBehaviour.previewDangerObject)
				{
					DangerObject obj = DangerHelper.GetNearestDangerObject(transform, boarBehaviour.dangerPreviewDistance);
					if (obj && LevelAttributes.instance.GetPlayerState() == EPlayerState.boarRun)
					{
						boarBehaviour.previewDangerObject = obj;
						SetPlayerState(EPlayerState.boarPrepare);
					}
				}
				if (isEnableInput && boarBehaviour.speedupTimeleft > 0.0f)
					SetPlayerState(EPlayerState.boarSpeedup);
				// Step shakes tick only in run, prepare and speedup, using the durations the state
				// passed to Init.
				stepShaker.Update();
				break;
			case EPlayerState.boarPrepare:
				if (isEnableInput && boarBehaviour.speedupTimeleft > 0.0f)
					SetPlayerState(EPlayerState.boarSpeedup);
				else if (boarBehaviour.previewDangerObject)
					if (boarBehaviour.previewDangerObject.transform.position.x - transform.position.x < 0)
					{
						boarBehaviour.previewDangerObject = DangerHelper.GetNearestDangerObject(transform, boarBehaviour.dangerPreviewDistance);
						if (!boarBehaviour.previewDangerObject)
							SetPlayerState(EPlayerState.boarRun);
					}
				stepShaker.Update();
				break;
			case EPlayerState.boarAttack:
				if (boarBehaviour.isPowerAttack)
				{
					boarBehaviour.boarBonusTimeLeft -= Time.deltaTime;
					if (boarBehaviour.boarBonusTimeLeft <= 0.0f) {
						boarBehaviour.boarBonusTimeLeft = boarBehaviour.boarAttackBonusTimeInterval;
					}
				}
				break;
			case EPlayerState.boarSpeedup:
				boarBehaviour.boarBonusTimeLeft -= Time.deltaTime;
				if (boarBehaviour.boarBonusTimeLeft <= 0.0f) {
					boarBehaviour.boarBonusTimeLeft = boarBehaviour.boarBonusTimeDelay;
				}
				// Pause time is spent first; speedupTimeleft drains only when speedupPauseLeft is
				// zero. When speedupTimeleft reaches zero the boar returns to boarRun, and the
				// speedup starts in ground, run and prepare stay off until ChangeSkin refills the
				// timer.
				if (boarBehaviour.speedupTimeleft > 0.0f)
				{
					if (boarBehaviour.speedupPauseLeft > 0.0f)
					{
						boarBehaviour.speedupPauseLeft -= Time.deltaTime;
						if (boarBehaviour.speedupPauseLeft <= 0.0f)
							boarBehaviour.speedupPauseLeft = 0.0f;
					}
					else
					{
						boarBehaviour.speedupTimeleft -= Time.deltaTime;
						if (boarBehaviour.speedupTimeleft <= 0.0f)
							boarBehaviour.speedupTimeleft = 0.0f;
					}
				}
				if (isEnableInput && boarBehaviour.speedupTimeleft <= 0.0f)
					SetPlayerState(EPlayerState.boarRun);
				stepShaker.Update();
				break;
			case EPlayerState.boarDeath:
				// waiting for timeout
				definePlayerLastY = false;
				break;
			}

			if (definePlayerLastY)
			{
				// Samples the path frontOffset ahead of and behind the body, at next frame's x, to
				// tilt the boar.
				Vector3 frontPos = transform.position;
				frontPos.x += horizontalMovement;
	
				Vector3 backPos = frontPos - transform.TransformDirection(Vector3.forward * boarBehaviour.frontOffset);
				frontPos += transform.TransformDirection(Vector3.forward * boarBehaviour.frontOffset);
	
				float frontY = PathTimeline.instance.GetHeightByX(frontPos.x) + LevelAttributes.instance.GetVerticalOffset();
				float backY = PathTimeline.instance.GetHeightByX(backPos.x) + LevelAttributes.instance.GetVerticalOffset();
	
				const float yRotationSpeed = 300.0f;
				float yRotation = 0.0f;
	
				// While the front or back sample is more than 30 units (300 / 10) above the path,
				// the angle changes at 300 degrees per second: negative for the front, positive
				// for the back, and the two cancel when both are above.
				if (frontPos.y - frontY > yRotationSpeed * (1.0f / 10.0f))	// slope 80...100 grand
					yRotation -= yRotationSpeed;
	
				if (backPos.y - backY > yRotationSpeed * (1.0f / 10.0f))	// slope 80...100 grand
					yRotation += yRotationSpeed;
	
				if (yRotation != 0.0f)
					boarBehaviour.currentAngle += yRotation * Time.deltaTime;
			 	else
				{
					// With neither end lifted, the angle is the slope between the two samples:
					// atan(dy / (2 * frontOffset)), with dy clamped to ±60. With frontOffset 60
					// and dy 60 that is atan(0.5), about 26.6 degrees.
					float MaxDeltaY = 60.0f;
					float descartToPolarCoord = 1.0f / (2.0f * boarBehaviour.frontOffset);
					float newAngle = Mathf.Atan(descartToPolarCoord * Mathf.Clamp(frontY - backY, -MaxDeltaY, MaxDeltaY));
					boarBehaviour.currentAngle = Mathf.Rad2Deg * newAngle;
				}
	
				// Same fall start as the man: a drop of more than fallheight switches to boarFall
				// and holds the current y for this frame.
				rise = transform.position.y - newHeight;
				if (rise > boarBehaviour.fallheight && LevelAttributes.instance.GetPlayerState() != EPlayerState.boarFall)
				{
					SetPlayerState(EPlayerState.boarFall);
					newHeight = transform.position.y;
				}
			}

			bodyRotation = Quaternion.Euler(0, 0, boarBehaviour.currentAngle) * boarBehaviour.baseRotation;
			break;
		case EPlayerSkin.Star:

			if (LevelAttributes.instance.GetPlayerState() == EPlayerState.starDeath)
				break;

			newHeight = LevelAttributes.instance.GetVerticalOffset();

			if (isEnableInput)
			{
				switch (GameInput.inputStyle)
				{
				case eInputStyle.eisButton:
				case eInputStyle.eisVirtualButtons:
				case eInputStyle.eisKeyboard:
				case eInputStyle.eisJoystick:
					verticalMovement = (GameInput.GetButton(eGameInputButton.flyVertical)) ?
						GameInput.GetButtonValue(eGameInputButton.flyVertical) * 0.4f : 0;
					// vMovement moves toward the input value at vericalInertion per second and
					// decays to 0 when there is no input. With 0.65, reaching the full 0.4 from
					// rest takes about 0.62 s.
					if (verticalMovement < 0.0f)
					{
						starBehaviour.vMovement -= Time.deltaTime * starBehaviour.vericalInertion;
						if (starBehaviour.vMovement < verticalMovement)
							starBehaviour.vMovement = verticalMovement;
					}
					else if (verticalMovement > 0.0f)
					{
						starBehaviour.vMovement += Time.deltaTime * starBehaviour.vericalInertion;
						if (starBehaviour.vMovement > verticalMovement)
							starBehaviour.vMovement = verticalMovement;
					}
					else if (starBehaviour.vMovement > 0.0f)
					{
						starBehaviour.vMovement -= Time.deltaTime * starBehaviour.vericalInertion;
						if (starBehaviour.vMovement < 0.0f)
							starBehaviour.vMovement = 0.0f;
					}
					else if (starBehaviour.vMovement < 0.0f)
					{
						starBehaviour.vMovement += Time.deltaTime * starBehaviour.vericalInertion;
						if (starBehaviour.vMovement > 0.0f)
							starBehaviour.vMovement = 0.0f;
					}

					if (starBehaviour.vMovement != 0)
						newHeight += starBehaviour.vMovement * starBehaviour.verticalSpeed * Time.deltaTime;
					break;
				case eInputStyle.eisAcceleration:
					// The accelerometer modes and all limits reuse the eagle settings, so the Star
					// flies within the same bounds.
					newHeight = GuiGameHud.instance.minFlyHeight + (GameInput.GetButtonValue(eGameInputButton.flyVertical) + 1.0f) * 0.5f * (eagleBehaviour.maxFlyHeight - GuiGameHud.instance.minFlyHeight);
					newHeight = Mathf.Lerp(transform.position.y, newHeight, Time.deltaTime * 2.0f);
	
					rise = newHeight - transform.position.y;
					if (rise > commonBehaviour.maxStepHeight)
						newHeight = transform.position.y + commonBehaviour.maxStepHeight - 0.1f;
					break;
				case eInputStyle.eisAcceleration2:
					newHeight += GameInput.GetButtonValue(eGameInputButton.flyVertical) * eagleBehaviour.verticalSpeed * 0.4f * Time.deltaTime;
					break;
				}
			}

			if ( newHeight - GetPathY() < eagleBehaviour.minFlyHeight)
				newHeight = GetPathY() + eagleBehaviour.minFlyHeight;
			if ( newHeight > eagleBehaviour.maxFlyHeight )
				newHeight = eagleBehaviour.maxFlyHeight;

			float maxHeight = PathTimeline.instance.GetLayerHeight(ePathLayerID.maxFlyHight, transform.position.x + horizontalMovement );
			if( maxHeight > -5000.0f )
			{
				maxHeight -= controller.center.y;
				if( newHeight > maxHeight )
				{
					newHeight = maxHeight;
				}
			}

			LevelAttributes.instance.SetVerticalOffset(newHeight);

			break;
		

		case EPlayerSkin.Ghost:
			newHeight = LevelAttributes.instance.GetVerticalOffset();
			// Next frame's x, used both for the help point test and for the fallback ground
			// sample.
			float nextX = transform.position.x + (commonBehaviour.horizontalSpeedCur * Time.deltaTime);
			float flyHelpPointY = -1000.0f;
			// A help point at or behind next frame's x is replaced by the next one past nextX + 1.
			// A point less than 300 units ahead provides a target height.
			if (ghostBehaviour.nextFlyHelperPoint >= 0)
			{
				Vector2 helpPoint = FlyHelpPoints.GetPointByIndex(ghostBehaviour.nextFlyHelperPoint);
				float xDiff = helpPoint.x - nextX;
				if (xDiff <= 0.0f)
					ghostBehaviour.nextFlyHelperPoint = FlyHelpPoints.instance.NextPointIndex(nextX + 1.0f); // active help point and select new
				else if (xDiff < 300.0f)	// 300 px is max distance from helper point
					flyHelpPointY = helpPoint.y;
			}

			float groundHeight = GetPathY();
			// When the path is below -400, the help point's height minus flyHeight is used as
			// ground, so the ghost aims at the point itself. Without a point, the path height is
			// taken with -400 as the minimum.
			if (groundHeight < -400.0f)
			{
				if (flyHelpPointY > -400.0f)
					groundHeight = flyHelpPointY - ghostBehaviour.flyHeight;
				else
					groundHeight = PathTimeline.instance.GetHeightByXWithMinHeight(nextX, -400.0f);
			}

			// Eases toward flyHeight above the ground at a factor of 4 per second: with a dt of
			// 0.02 it closes 8% of the gap each frame.
			newHeight = Mathf.Lerp(newHeight, groundHeight + ghostBehaviour.flyHeight, Time.deltaTime * 4.0f);
			LevelAttributes.instance.SetVerticalOffset(newHeight);

			// switch to flying once the start animation has finished
			if (LevelAttributes.instance.GetPlayerState() == EPlayerState.ghostStart)
			{
				// A missing or disabled animation state counts as finished.
				AnimationState anim = playerAnimation.GetCurentAnimationState();
				if (!anim || !anim.enabled)
					SetPlayerState(EPlayerState.ghostFly);
			}

			ghostBehaviour.scoreTimeLeft -= Time.deltaTime;
			if (ghostBehaviour.scoreTimeLeft <= 0.0f) {
				ghostBehaviour.scoreTimeLeft = ghostBehaviour.grassScoreTimeout;
			}
			break;
		}

		// Small moves inside ±minMovementStep are dropped: a 0.05 change with the 0.1 default
		// becomes 0.
		verticalMovement = newHeight - transform.position.y;
		if ( verticalMovement > -commonBehaviour.minMovementStep && verticalMovement < commonBehaviour.minMovementStep )
			verticalMovement = 0.0f;

		bool isNeedToDie = false;

		// Two fatal cases: a rise of more than maxStepHeight in one frame, and a target height
		// below the level's killZoneY.
		if (verticalMovement > commonBehaviour.maxStepHeight)
			isNeedToDie = true;

		if (newHeight < GameSettings.gameSettings.level.killZoneY)
			isNeedToDie = true;

		// PlayerDeath returns false for the Ghost, which then keeps moving instead of dying.
		if (isNeedToDie)
			isNeedToDie = PlayerDeath(PlayerDeathType.fall);

		if (!isNeedToDie)
		{
			var movement = new Vector3(horizontalMovement, verticalMovement, 0);
			// collisionFlags is kept for IsTouchingCeiling. Afterwards z is reset to 0, keeping
			// the body on the play plane, and this frame's tilt is applied.
			collisionFlags = controller.Move(movement);

			Vector3 position = transform.position;
			position.z = 0;
	
			transform.rotation = bodyRotation;
			transform.position = position;
		}
	}

	//---------------------------------------------

	public void Spawn()
	{
		// Restores the player at lastSpawnPoint in the level's default skin and start state. It
		// loads restore data, resets speeds, rewinds the camera, path, grass, dangers and
		// restartable objects to the spawn x, and teleports there. The player stays hidden during
		// the intro. After any recorded death, a score penalty is shown and recorded.
		GameSettings.LoadRestoreData();

		if (firstSpawnTime >= 0.0f)
			PlayerHide(true);
		else
			PlayerHide(false);

		// Eagle, and any skin without a case here, keeps horizontalSpeedBase.
		float playerSpeed = commonBehaviour.horizontalSpeedBase;
		EPlayerSkin defaultSkin = LevelAttributes.instance.GetDefaultSkin();
		switch (defaultSkin)
		{
		case EPlayerSkin.Man:
			playerSpeed = manBehaviour.horizontalSpeed;
			break;
		case EPlayerSkin.Eagle:
			playerSpeed = commonBehaviour.horizontalSpeedBase;
			break;
		case EPlayerSkin.Boar:
			playerSpeed = boarBehaviour.horizontalSpeed;
			boarBehaviour.currentAngle = 0.0f;
			boarBehaviour.attackTrailRoot.localScale = Vector3.zero;
			break;
		case EPlayerSkin.Star:
			playerSpeed = starBehaviour.horizontalSpeed;
			starBehaviour.vMovement = 0.0f;
			break;
		}

		// The start state comes from the default skin's model entry and is set only if it differs,
		// so an unchanged state is not entered again.
		EPlayerState stateForStart = modelSwaper.models[(int)defaultSkin].playerState;
		if ( LevelAttributes.instance.PlayerSkin != defaultSkin )
			modelSwaper.DoSwitch((int) defaultSkin);
		if ( LevelAttributes.instance.GetPlayerState() != stateForStart )
			SetPlayerState( stateForStart );

		// Only a real checkpoint, not the level start, receives OnRespawn.
		if( lastSpawnPoint != spawnPoint)
		{
			CheckPoint checkPoint = lastSpawnPoint.gameObject.GetComponent<CheckPoint>();
			if( checkPoint )
			{
				checkPoint.OnRespawn();
			}
		}

		if (firstSpawnTime < 0.0f)
			commonBehaviour.effectOfSkinSwitch.StartEffect();
		commonBehaviour.horizontalSpeedCur = playerSpeed;
		commonBehaviour.horizontalSpeedMax = playerSpeed;
		commonBehaviour.vSpeed = 0.0f;
		EnableGrassDropEffect(false);

		float spawningX = lastSpawnPoint.position.x;

		ScrollingCamera.instance.ResetToX(spawningX);
		PathTimeline.instance.ResetToX(spawningX);
		TeleportToPosition(lastSpawnPoint.position);
		grassManager.ResetToX(spawningX);
		DangerHelper.ResetToX(spawningX);
		RestartObjectsList.ResetToX(spawningX);
		LevelMeshCombiner.ResetAllToX();
		LevelSkinnedMeshCombiner.ResetAllToX();

		// Forces GetPathY's per-frame cache to miss, because a height cached earlier this frame
		// came from the position before the teleport.
		lastGetPathFrame = Time.frameCount - 1;

		// Ground skins are snapped to the path plus the offset; for Eagle and Star,
		// TeleportToPosition has already stored their altitude.
		if (LevelAttributes.instance.PlayerSkin == EPlayerSkin.Boar || LevelAttributes.instance.PlayerSkin == EPlayerSkin.Man)
			GUtils.SetTransformY(transform, GetPathY() + LevelAttributes.instance.GetVerticalOffset());

		ScrollingCamera.instance.LockToTarget(transform);

		if (firstSpawnTime >= 0.0f)
		{
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.startZooming);
			if (blackScreen)
				blackScreen.transform.position = Vector3.forward;
		}

		if (WorldEvil.instance != null)
			WorldEvil.instance.StartEvil();

		// The penalty is the current score capped at deathSubScore: with the default 50, a score
		// of 30 loses 30, a score of 120 loses 50, and a score of 0 shows nothing.
		bool isNotFirstSpawn = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.deathCount) > 0;
		if (isNotFirstSpawn)
		{
			int score = ScoreManager.CalculateScore();
			score = Mathf.Min(score, commonBehaviour.deathSubScore);
			if (score > 0)
			{
				LiftupMessage.ShowMessage("-" + score + " sp", new Vector3(transform.position.x + 10, transform.position.y + 120, 0));
				GameStatistic.instance.AddItem(GameStatistic.eStatisticItem.subScore, score);
			}
		}
	}

	/// <summary>
	/// Samples the path at the x the player will have after this frame's move, and caches the
	/// result per frame so repeated calls within one Update cost one lookup and agree with each
	/// other.
	/// </summary>
	private float GetPathY()
	{
		if( lastGetPathFrame == Time.frameCount )
		{
			return lastGetPathValue;
		}

		lastGetPathFrame = Time.frameCount;
		lastGetPathValue = PathTimeline.instance.GetHeightByX( transform.position.x + commonBehaviour.horizontalSpeedCur * Time.deltaTime );

		return lastGetPathValue;
	}

	/// <summary>
	/// Returns early while the counter is negative, which blocks a second death while one runs and
	/// any death before launch; a positive countdown does not block. Plays the death animation for
	/// currentDeathType, detaches the camera, briefly slows time, counts the death, and leaves
	/// respawning to DeathProcedure.
	/// </summary>
	private void StartDeath()
	{
		if (disableController < 0)
			return;

		playerAnimation.SwitchAnimation( GetDeathAnimationNameFromDeathType(), false, false );
		ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.death);
		cameraShaker.LaunchShake( ECameraShakeType.death );
		ScrollingCamera.instance.LockToTarget(null);
		DangerHelper.OnPlayerDeath();
		TimeController.StopSlowMo( true );
		TimeController.StartSlowMo( 0.2f, 0.0f, 0.24f, 0.1f);
		GameStatistic.instance.Increment(GameStatistic.eStatisticItem.deathCount);

		// Stops all control until DeathProcedure respawns; it also makes any further StartDeath
		// call return early.
		disableController = -1;

		isDeathProcess = true;

		// send logEvent
		AnalyticsManager.LogEventWithParam("deathLevel", "level", GameSettings.gameSettings.GetCurrentLevelData().name);

		StartCoroutine( DeathProcedure() );
	}
	
	/// <summary>
	/// Waits half of deathTimeout, updates the repeat-death counter, waits the other half, then
	/// respawns and returns control after the five-frame countdown.
	/// </summary>
	private IEnumerator DeathProcedure()
	{
		yield return new WaitForSeconds( timing.deathTimeout * 0.5f );

		#region Help Death Behaviour
		// For Man, Boar and Eagle, deaths within 1000 units of the previous one count toward
		// deathCounterLimit, and reaching the limit shows the help and resets the count to 0. A
		// death farther away restarts the count at 1. Deaths at x 2000, 2300 and 2500 give 1, 2,
		// then the help. lastDeathX starts at -10000, so an early death counts as far.
		float deathDiffPos = lastDeathX - transform.position.x;
		if (deathDiffPos > -1000.0f && deathDiffPos < 1000.0f)
		{
			bool isUseHelpMsg = false;

			switch (LevelAttributes.instance.PlayerSkin)
			{
			case EPlayerSkin.Man:
				isUseHelpMsg = true;
				break;
			case EPlayerSkin.Boar:
				isUseHelpMsg = true;
				break;
			case EPlayerSkin.Eagle:
				isUseHelpMsg = true;
				break;
			}

			if(isUseHelpMsg)
			{
				deathCounter ++;
				if (deathCounter >= deathCounterLimit)
				{
					deathCounter = 0;
					GuiGameHud.ShowDeathHelp();
				}
			}
		}
		else
			deathCounter = 1;
		lastDeathX = transform.position.x;
		#endregion

		yield return new WaitForSeconds( timing.deathTimeout * 0.5f );

		Spawn();
		// Set after Spawn so the respawned player gets the same five-frame delay as at launch;
		// clearing isDeathProcess lets DisableController act again.
		disableController = 5;
		isDeathProcess = false;
	}

	/// <summary>
	/// One rect per skin, anchored at the body position with x shifted left. The Man at x 500, y 0
	/// covers x 480..560 and y 0..180. Any skin without a case gets a 20 by 20 box.
	/// </summary>
	public Rect GetCollisionRect()
	{
		Rect collisionRect;
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			collisionRect = new Rect(transform.position.x - 20, transform.position.y, 80, 180);
			break;
		case EPlayerSkin.Eagle:
			collisionRect = new Rect(transform.position.x - 30, transform.position.y + 30, 100, 90);
			break;
		case EPlayerSkin.Boar:
			collisionRect = new Rect(transform.position.x - 60, transform.position.y, 160, 90);
			break;
		case EPlayerSkin.Star:
			collisionRect = new Rect(transform.position.x - 20, transform.position.y + 20, 40, 40);
			break;
		case EPlayerSkin.Ghost:
			collisionRect = new Rect(transform.position.x - 100, transform.position.y + 100, 200, 200);
			break;
		default:
			collisionRect = new Rect(transform.position.x - 10, transform.position.y + 10, 20, 20);
			break;
		}
		return collisionRect;
	}

	/// <summary>
	/// Stores the death type before the state switch, so the death animation and the weak-death
	/// effect can read it. Returns whether the player dies, which is false only for the Ghost.
	/// Calling it again in the death state keeps that state and still returns true.
	/// </summary>
	public bool PlayerDeath(PlayerDeathType playerDeathType)
	{
		currentDeathType = playerDeathType;
		bool isNeedDeath = true;
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			if (LevelAttributes.instance.GetPlayerState() != EPlayerState.manDeath)
				SetPlayerState(EPlayerState.manDeath);
			break;
		case EPlayerSkin.Boar:
			if (LevelAttributes.instance.GetPlayerState() != EPlayerState.boarDeath)
				SetPlayerState(EPlayerState.boarDeath);
			break;
		case EPlayerSkin.Eagle:
			if (LevelAttributes.instance.GetPlayerState() != EPlayerState.eagleDeath)
				SetPlayerState(EPlayerState.eagleDeath);
			break;
		case EPlayerSkin.Star:
			if (LevelAttributes.instance.GetPlayerState() != EPlayerState.starDeath)
				SetPlayerState(EPlayerState.starDeath);
			break;
		case EPlayerSkin.Ghost:
			isNeedDeath = false;
			break;
		}
		return isNeedDeath;
	}

	/// <summary>
	/// Contacts while the controller is disabled or counting down are ignored and reported as
	/// survived. The Man survives only thornOrHollow dangers, and Eagle and Star die on any. The
	/// Boar survives thornOrHollow dangers and any style except nonBreakable, though mightAttack is
	/// survived only in speedup or attack. The Ghost survives everything. A fatal contact calls
	/// PlayerDeath and returns false.
	/// </summary>
	public bool OnEnterToDangerZone(DangerObject objDanger, PlayerDeathType playerDeathType, DangerObject.eEnemyAttackStyle attackStyle)
	{
		if (disableController != 0)
			return true;

		bool isDangerOk = true;

		EPlayerState playerState = LevelAttributes.instance.GetPlayerState();
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			if (objDanger.GetDangerType() != DangerObject.eDangerType.thornOrHollow)
				isDangerOk = false;
			break;
		case EPlayerSkin.Eagle:
			isDangerOk = false;
			break;
		case EPlayerSkin.Boar:
			if (objDanger.GetDangerType() != DangerObject.eDangerType.thornOrHollow)
			{
				switch (attackStyle)
				{
				case DangerObject.eEnemyAttackStyle.nonBreakable:
					isDangerOk = false;
					break;
				case DangerObject.eEnemyAttackStyle.mightAttack:
					if (playerState != EPlayerState.boarSpeedup && playerState != EPlayerState.boarAttack)
						isDangerOk = false;
					break;
				}
			}
			break;
		case EPlayerSkin.Star:
			isDangerOk = false;
			break;
		}

		if (!isDangerOk)
			PlayerDeath(playerDeathType);

		return isDangerOk;
	}

	/// <summary>
	/// Leaving the previewed danger's zone while preparing returns the boar to running.
	/// </summary>
	public void OnExitFromDangerZone(DangerObject objDanger)
	{
		if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarPrepare &&
			boarBehaviour.previewDangerObject == objDanger)
			SetPlayerState(EPlayerState.boarRun);
	}

	/// <summary>
	/// A boar that is running, preparing, speeding up or landing reports an attack to the danger,
	/// with speedup as the flag. If that returns true and the next danger is farther than 350 units
	/// (600 in speedup), the attack state starts; in speedup with the next danger 400 away, no
	/// attack animation starts. In other boar states only boar-vulnerable dangers are attacked,
	/// with false. The Ghost attacks every danger with true.
	/// </summary>
	public void OnEnterToVulnerabilityZone(DangerObject objDanger)
	{
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Boar:
			EPlayerState playerState = LevelAttributes.instance.GetPlayerState();
			if (playerState == EPlayerState.boarRun ||
				playerState == EPlayerState.boarPrepare ||
				playerState == EPlayerState.boarSpeedup || 
				playerState == EPlayerState.boarGround)
			{
				if (objDanger.OnDangerWasAttack(playerState == EPlayerState.boarSpeedup))
				{
					float nextDanger = DangerHelper.GetDistanceToNextDanger(objDanger, transform.position.x);

					float stopAttackDistance = playerState != EPlayerState.boarSpeedup ? boarBehaviour.noPlayAttackDistance : boarBehaviour.noPlayPowerAttackDistance;

					if (nextDanger > stopAttackDistance && !objDanger.PlayerAttackAnimationDontPlay())
						SetPlayerState(EPlayerState.boarAttack);
				}
			}
			else if (objDanger.IsBoarVulnerability())
				objDanger.OnDangerWasAttack(false);
			break;
		case EPlayerSkin.Ghost:
			objDanger.OnDangerWasAttack(true);
			break;
		}
	}

	public float GetSpeed()
	{
		return commonBehaviour.horizontalSpeedCur;
	}

	/// <summary>
	/// Horizontal only; vertical motion is not included.
	/// </summary>
	public Vector3 GetVelocity()
	{
		return new Vector3(commonBehaviour.horizontalSpeedCur, 0.0f, 0.0f) ;
	}

	/// <summary>
	/// Reflects the flags from the last CharacterController.Move in Update.
	/// </summary>
	public bool IsTouchingCeiling()
	{
		return (collisionFlags & CollisionFlags.CollidedAbove) != 0;
	}

	/// <summary>
	/// Undoes per-state setup: it clears fall speed, stops grass growing, ends the dying effect and
	/// sounds, resets camera zoom and x freedom, clears the boar preview, and restores the base
	/// target speed and the common acceleration.
	/// </summary>
	public void OnExitFromState(EPlayerState state)
	{
		switch (state)
		{
		case EPlayerState.manFall:
			commonBehaviour.vSpeed = 0;
			break;
		case EPlayerState.manGround:
			break;
		case EPlayerState.manGroundAction:
			StartGrowing(false);
			break;
		case EPlayerState.manDying:
			EnableDyingEffect(false);
			PlayerSoundList.instance.StopSound(ePlayerSoundID.manPoison);
			break;
		case EPlayerState.boarFall:
			commonBehaviour.vSpeed = 0;
			break;
		case EPlayerState.manAction:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			ScrollingCamera.instance.xFreedomMax = 0.0f;
			StartGrowing(false);
			break;
		case EPlayerState.manDeath:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			// A weak death reuses the dying glow, so it is turned off again here.
			if (currentDeathType == PlayerDeathType.weak)
				EnableDyingEffect(false);
			break;
		case EPlayerState.eagleDeath:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			break;
		case EPlayerState.boarPrepare:
			boarBehaviour.previewDangerObject = null;
			break;
		case EPlayerState.boarSpeedup:
			ScrollingCamera.instance.xFreedomMax = 0.0f;
			commonBehaviour.horizontalSpeedMax = commonBehaviour.horizontalSpeedBase;
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			break;
		case EPlayerState.boarDeath:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			break;
		case EPlayerState.starDeath:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			break;
		case EPlayerState.ghostStart:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			break;
		case EPlayerState.ghostFly:
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.none);
			commonBehaviour.horizontalAcceleration = commonBehaviour.horizontalSpeedAcceleration;
			PlayerSoundList.instance.StopSound(ePlayerSoundID.vasyaFly);
			break;
		}
	}

	/// <summary>
	/// Grass growth starts or stops for any caller. The drop effect is shown only when starting as
	/// the Man, and the grass sound gets different PauseSound arguments in the two cases.
	/// </summary>
	public void StartGrowing(bool isStart)
	{
		if (isStart)
			grassManager.StartGrowing();
		else
			grassManager.StopGrowing();

		EnableGrassDropEffect(isStart && LevelAttributes.instance.PlayerSkin == EPlayerSkin.Man);

		if (isStart && LevelAttributes.instance.PlayerSkin == EPlayerSkin.Man)
			PlayerSoundList.instance.PauseSound(ePlayerSoundID.grassGrow);
		else
			PlayerSoundList.instance.PauseSound(ePlayerSoundID.grassGrow, 1.0f, true);
	}

	/// <summary>
	/// manRun and manAction are redirected to manDying while LevelAttributes reports the man dying.
	/// OnExitFromState runs only when the state changes, so setting the current state again reruns
	/// its setup without the cleanup. Each case stores the state, picks the animation and
	/// configures speed, camera, sounds and timers; the third SwitchAnimation argument is true only
	/// when coming from the paired state.
	/// </summary>
	public void SetPlayerState(EPlayerState state)
	{
		switch (state)
		{
		case EPlayerState.manRun:
		case EPlayerState.manAction:
			if (LevelAttributes.instance.isManDying)
				state = EPlayerState.manDying;
			break;
		}
		EPlayerState oldState = LevelAttributes.instance.GetPlayerState();
		if (oldState != state)
			OnExitFromState(oldState);
		switch (state)
		{
		case EPlayerState.manRun:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manRun);
			playerAnimation.SwitchAnimation("run", false, oldState == EPlayerState.manAction);
			// Footsteps at animation times 0.23 and 0.53, repeating.
			soundEvent.StartEvent(0.23f, ePlayerSoundID.manStep, SoundEventListener.eEventState.loop);
			soundEvent.AddNextBorder(0.53f, 1.0f, ePlayerSoundID.manStep2);
			break;
		case EPlayerState.manAction:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manAction);
			playerAnimation.SwitchAnimation("action", false, oldState == EPlayerState.manRun);
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.grassGrowing);
			ScrollingCamera.instance.xFreedomMax = manBehaviour.actionCameraFreedomX;
			StartGrowing(true);
			manBehaviour.scoreTimeLeft = manBehaviour.grassScoreTimeout;
			break;
		case EPlayerState.manDying:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manDying);
			playerAnimation.SwitchAnimation("dying", false, false);
			PlayerSoundList.instance.StartSound(ePlayerSoundID.manPoison);
			manBehaviour.dyingTimeLeft = manBehaviour.dyingTimeout;
			EnableDyingEffect(true);
			break;
		case EPlayerState.eagleFly:
			LevelAttributes.instance.SetPlayerState(EPlayerState.eagleFly);
			playerAnimation.SwitchAnimation("EagleFly", false, false);
			break;
		case EPlayerState.eagleDown:
			LevelAttributes.instance.SetPlayerState(EPlayerState.eagleDown);
			playerAnimation.SwitchAnimation("EagleDown", false, false);
			soundEvent.StartEvent(0.10f, ePlayerSoundID.eagleWings, SoundEventListener.eEventState.once);
			break;
		case EPlayerState.eagleUp:
			LevelAttributes.instance.SetPlayerState(EPlayerState.eagleUp);
			playerAnimation.SwitchAnimation("EagleUp", false, false);
			// Wing sounds at 0.10, 1.00 and 1.80 with volumes 1, 0.8 and 0.6, after which the
			// chain stops.
			soundEvent.StartEvent(  0.10f, ePlayerSoundID.eagleWings, SoundEventListener.eEventState.chain);
			soundEvent.AddNextBorder(1.00f, 0.8f, ePlayerSoundID.none);
			soundEvent.AddNextBorder(1.80f, 0.6f, ePlayerSoundID.none);
			break;
		case EPlayerState.eagleDeath:
			LevelAttributes.instance.SetPlayerState(EPlayerState.eagleDeath);
			StartDeath();
			PlayerSoundList.instance.StartSound(ePlayerSoundID.eagleDeath);
			break;
		case EPlayerState.manDeath:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manDeath);
			if (currentDeathType == PlayerDeathType.weak)
			{
				EnableDyingEffect(true);
				manBehaviour.glowSprite1.material.color = manBehaviour.dyingEndColor;
			}
			StartDeath();
			PlayerSoundList.instance.StartSound(ePlayerSoundID.manDeath);
			break;
		case EPlayerState.manFall:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manFall);
			playerAnimation.SwitchAnimation("fall", false, false);
			break;
		case EPlayerState.manGround:
			PlayerSoundList.instance.StartSound(ePlayerSoundID.ground);
			LevelAttributes.instance.SetPlayerState(EPlayerState.manGround);
			playerAnimation.SwitchAnimation("ground", false, oldState == EPlayerState.manGroundAction);
			// Only a landing from a fall shakes the camera and schedules the return to manRun
			// after the grounding clip; entering from manGroundAction leaves a running timer
			// alone.
			if (oldState == EPlayerState.manFall)
			{
				cameraShaker.LaunchShake(ECameraShakeType.ground);
				deferedAction.AddAction(timing.manGroundingTime, DeferedActions.EDeferedAction.manGroundFinished);
			}
			break;
		case EPlayerState.manGroundAction:
			LevelAttributes.instance.SetPlayerState(EPlayerState.manGroundAction);
			playerAnimation.SwitchAnimation("manGroundAction", false, oldState == EPlayerState.manGround);
			StartGrowing(true);
			break;
		case EPlayerState.boarRun:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarRun);
			playerAnimation.SwitchAnimation("boarRun", false, oldState == EPlayerState.boarSpeedup);
			commonBehaviour.horizontalSpeedMax = boarBehaviour.horizontalSpeed;
			stepShaker.Init(cameraShaker, boarBehaviour.stepShakeTime, ECameraShakeType.boarStep);
			soundEvent.StartEvent(0.21f, ePlayerSoundID.boarStep2, SoundEventListener.eEventState.loop);
			soundEvent.AddNextBorder(0.25f, 1.0f, ePlayerSoundID.boarBreath);
			soundEvent.AddNextBorder(0.42f, 1.0f, ePlayerSoundID.boarStep);
			break;
		case EPlayerState.boarPrepare:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarPrepare);
			playerAnimation.SwitchAnimation("boarPrepare", false, oldState == EPlayerState.boarRun);
			commonBehaviour.horizontalSpeedMax = boarBehaviour.prepareHorzSpeed;
			stepShaker.Init(cameraShaker, boarBehaviour.stepShakeTime, ECameraShakeType.boarStep);
			soundEvent.StartEvent(0.21f, ePlayerSoundID.boarStep2, SoundEventListener.eEventState.loop);
			soundEvent.AddNextBorder(0.25f, 1.0f, ePlayerSoundID.boarBreath);
			soundEvent.AddNextBorder(0.42f, 1.0f, ePlayerSoundID.boarStep);
			break;
		case EPlayerState.boarSpeedup:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarSpeedup);
			playerAnimation.SwitchAnimation("boarSpeedup", false, false);
			ScrollingCamera.instance.xFreedomMax = boarBehaviour.speedupCameraFreedomX;
			commonBehaviour.horizontalSpeedMax = boarBehaviour.speedupHorizontalSpeed;
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.boarSpeedup);
			stepShaker.Init(cameraShaker, boarBehaviour.speedupStepShakeTime, ECameraShakeType.boarSpeedupStep);
			soundEvent.StartEvent(0.17f, ePlayerSoundID.boarStep2, SoundEventListener.eEventState.loop);
			soundEvent.AddNextBorder(0.20f, 1.0f, ePlayerSoundID.boarBreath);
			soundEvent.AddNextBorder(0.29f, 1.0f, ePlayerSoundID.boarStep);
			boarBehaviour.boarBonusTimeLeft = boarBehaviour.boarBonusTimeDelay;
			break;
		case EPlayerState.boarAttack:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarAttack);
			// A power attack is one that began from speedup; it decides the sound, the zoom and
			// the slow motion at boarAttackMoment.
			boarBehaviour.isPowerAttack = oldState == EPlayerState.boarSpeedup;
			playerAnimation.SwitchAnimation("boarAttack", false, false);
			if( boarBehaviour.isPowerAttack )
			{
				PlayerSoundList.instance.StartSound(ePlayerSoundID.boarAttack);
			}
			// Two timers: the slow-motion moment after boarAttackMoment, and the return to boarRun
			// after the attack clip's length.
			deferedAction.AddAction(timing.boarAttackMoment, DeferedActions.EDeferedAction.boarAttackMoment);
			deferedAction.AddAction(timing.boarAttackTime, DeferedActions.EDeferedAction.boarAttackFinished);
			commonBehaviour.horizontalSpeedMax = boarBehaviour.attackHorzSpeed;
			if (boarBehaviour.isPowerAttack)
				ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.boarPowerAttack);
			soundEvent.StartEvent(0.1f, ePlayerSoundID.boarStep, SoundEventListener.eEventState.loop);
			boarBehaviour.boarBonusTimeLeft = boarBehaviour.boarAttackBonusTimeDelay;
			break;
		case EPlayerState.boarFall:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarFall);
			playerAnimation.SwitchAnimation("boarFall", false, false);
			break;
		case EPlayerState.boarGround:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarGround);
			playerAnimation.SwitchAnimation("boarGround", false, false);
			cameraShaker.LaunchShake(ECameraShakeType.ground);
			deferedAction.AddAction(timing.boarGroundingTime, DeferedActions.EDeferedAction.boarGroundFinished);
			break;
		case EPlayerState.boarDeath:
			LevelAttributes.instance.SetPlayerState(EPlayerState.boarDeath);
			StartDeath();
			PlayerSoundList.instance.StartSound(ePlayerSoundID.boarDeath);
			break;
		case EPlayerState.starFly:
			LevelAttributes.instance.SetPlayerState(EPlayerState.starFly);
			playerAnimation.SwitchAnimation("starFly", false, false);
			break;
		case EPlayerState.starDeath:
			LevelAttributes.instance.SetPlayerState(EPlayerState.starDeath);
			StartDeath();
			break;
		case EPlayerState.ghostStart:
			LevelAttributes.instance.SetPlayerState(EPlayerState.ghostStart);
			playerAnimation.SwitchAnimation("ghostStart", false, false);
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.ghostStart);
			AchievementCollector.GhostPowerupStart();
			PlayerSoundList.instance.StartSound(ePlayerSoundID.vasyaStart);
			ghostBehaviour.scoreTimeLeft = ghostBehaviour.grassScoreTimeout;
			break;
		case EPlayerState.ghostFly:
			cameraShaker.LaunchShake(ECameraShakeType.death);
			LevelAttributes.instance.SetPlayerState(EPlayerState.ghostFly);
			playerAnimation.SwitchAnimation("ghostFly", false, false);
			commonBehaviour.horizontalSpeedMax = ghostBehaviour.horizontalSpeed;
			// The ghost's acceleration stays in place until ghostFly is left, when OnExitFromState
			// restores the common one.
			commonBehaviour.horizontalAcceleration = ghostBehaviour.horizontalSpeedAcceleration;
			ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.ghostFly);
			// Picks the first help point ahead, or -1 when FlyHelpPoints is absent.
			ghostBehaviour.nextFlyHelperPoint = FlyHelpPoints.instance != null ? FlyHelpPoints.instance.NextPointIndex(transform.position.x) : -1;
			PlayerSoundList.instance.StartSound(ePlayerSoundID.vasyaFly);
			break;
		default:
			Debug.LogError("SetPlayerState: Unknown Player State " + state);
			break;
		}
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor; it tags the object as
	/// Player.
	/// </summary>
	public void Reset()
	{
		gameObject.tag = "Player";
	}

	/// <summary>
	/// colCenter is both the capsule centre now and the point that Update tracks in colTie's space;
	/// a null colTie leaves the centre fixed.
	/// </summary>
	public void ChangeCapsule(float rad, float colHeight, Vector3 colCenter, Transform colTie)
	{
		controller.radius = rad;
		controller.height = colHeight;
		controller.center = colCenter;
		commonBehaviour.colliderTiedBone = colTie;
		commonBehaviour.colliderTiedPoint = colCenter;
	}

	/// <summary>
	/// Searches under the child named after the Man, Eagle or Boar skin; other skins search from
	/// this object's own transform.
	/// </summary>
	public Transform FindBone(string boneName)
	{
		Transform root = gameObject.transform;
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			root = root.Find("Man");
			break;
		case EPlayerSkin.Eagle:
			root = root.Find("Eagle");
			break;
		case EPlayerSkin.Boar:
			root = root.Find("Boar");
			break;
		}


		return Utilites.FindBoneInTransform(root, boneName);
	}

	/// <summary>
	/// Maps skin and currentDeathType to a clip name; several types share a clip, for example a
	/// weak boar death uses boarDeathThorn. The Star uses one clip for every type.
	/// </summary>
	private string GetDeathAnimationNameFromDeathType()
	{
		string animationName = string.Empty;
		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Man:
			switch (currentDeathType)
			{
			case PlayerDeathType.thorn:
				animationName = "manDeathThorn";
				break;
			case PlayerDeathType.fall:
				animationName = "death";
				break;
			case PlayerDeathType.impact:
				animationName = "manDeathImpact";
				break;
			case PlayerDeathType.weak:
				animationName = "manWeakDeath";
				break;
			}
			break;
		case EPlayerSkin.Boar:
			switch (currentDeathType)
			{
			case PlayerDeathType.thorn:
				animationName = "boarDeathThorn";
				break;
			case PlayerDeathType.fall:
				animationName = "boarDeathFall";
				break;
			case PlayerDeathType.impact:
				animationName = "boarDeathImpact";
				break;
			case PlayerDeathType.weak:
				animationName = "boarDeathThorn";
				break;
			}
			break;
		case EPlayerSkin.Eagle:
			switch (currentDeathType)
			{
			case PlayerDeathType.thorn:
				animationName = "EagleDeathThorn";
				break;
			case PlayerDeathType.fall:
				animationName = "EagleDeathThorn";
				break;
			case PlayerDeathType.impact:
				animationName = "EagleDeath";
				break;
			case PlayerDeathType.weak:
				animationName = "EagleDeathThorn";
				break;
			}
			break;
		case EPlayerSkin.Star:
			animationName = "starDeath";
			break;
		}
		return animationName;
	}

	/// <summary>
	/// Flying skins clear vSpeed and store a clamped altitude as the vertical offset, with the same
	/// limits as Update but sampled at the target x rather than one frame ahead; other skins just
	/// move.
	/// </summary>
	public void TeleportToPosition(Vector3 pos)
	{
		transform.position = pos;

		switch (LevelAttributes.instance.PlayerSkin)
		{
		case EPlayerSkin.Eagle:
		case EPlayerSkin.Star:
			commonBehaviour.vSpeed = 0;

			float newHeight = pos.y;

			float height = PathTimeline.instance.GetHeightByX(pos.x);
			if (newHeight - height < eagleBehaviour.minFlyHeight)
				newHeight = height + eagleBehaviour.minFlyHeight;
			if (newHeight > eagleBehaviour.maxFlyHeight)
				newHeight = eagleBehaviour.maxFlyHeight;
	
			float maxHeight = PathTimeline.instance.GetLayerHeight(ePathLayerID.maxFlyHight, pos.x);
			if (maxHeight > -5000.0f)
			{
				maxHeight -= controller.center.y;
				if (newHeight > maxHeight)
				{
					newHeight = maxHeight;
				}
			}
	
			LevelAttributes.instance.SetVerticalOffset(newHeight);
			break;
		}
	}

	/// <summary>
	/// Shows or hides the current model's GameObject with its children.
	/// </summary>
	public void PlayerHide(bool isHide)
	{
		var anim = modelSwaper.AnimationGetCurrent();
		if (anim)
			anim.gameObject.SetActiveRecursively(!isHide);
	}


	//---------------------------------------------


	private CharacterController controller;
	private ModelSwaper modelSwaper;
	private PlayerAnimation playerAnimation;
	private CollisionFlags collisionFlags;
	
	/// <summary>
	/// 0 means active, -1 means disabled until set again, and a positive value is a frame countdown
	/// that Update decrements to 0.
	/// </summary>
	private int  disableController = 0;

	/// <summary>
	/// True for the span of the death coroutine; DisableController ignores calls while it is set.
	/// </summary>
	private bool isDeathProcess = false;

	public Transform spawnPoint;
	private Transform lastSpawnPoint;
	public CameraShake cameraShaker;

	/// <summary>
	/// Per-frame cache for GetPathY; lastGetPathFrame holds the frame the value was taken on.
	/// </summary>
	private float lastGetPathValue;
	private int lastGetPathFrame = -1;

	private PlayerDeathType currentDeathType = PlayerDeathType.fall;
	/// <summary>
	/// Starts far from any level position, so the first death always restarts the repeat-death
	/// count.
	/// </summary>
	private float lastDeathX = -10000.0f;
	private int deathCounter;
	private int deathCounterLimit = 3;

	private StepCamShaker stepShaker = new StepCamShaker();
	private SoundEventListener soundEvent = new SoundEventListener();

	public CommonBehaviour commonBehaviour;
	public EagleBehaviour eagleBehaviour;
	public StarBehaviour starBehaviour;
	public GhostBehaviour ghostBehaviour;
	public ManBehaviour manBehaviour;
	public BoarBehaviour boarBehaviour;
	public Timing timing;

	public GrassGifManager grassManager;
	private bool isEnableInput = true;
	private eLockSkin lockSkin;

	private DeferedActions deferedAction;

	/// <summary>
	/// Intro timer; the intro runs while it is at or above 0 and ends at -1.
	/// </summary>
	private float firstSpawnTime = 4.0f;
	private int   firstSpawnState = 0;
	/// <summary>
	/// Original textures saved by SetManWhite(true) and restored by SetManWhite(false).
	/// </summary>
	private Texture storedTex1;
	private Texture storedTex2;

	public Texture2D whiteTex;

	public GameObject startLevelFx;
	public AudioClip startLevelSound;
	public GameObject endLevelFx;
	public GameObject blackScreen;
}
