/*
 * Base class for level dangers, built around a state machine. SetObjectState runs each change in a
 * fixed order: it stops the old state's sound, calls the OnExitFromState and OnEnterToState hooks
 * that subclasses override, starts the new state's sound, records the state, and then fires the
 * death or attack event lists. The danger's x position is also kept as a grid index (posGrid);
 * MoveToPos updates it and reports changes to DangerHelper, and GetOrder returns it as the sort
 * key. CreateTempInstance spawns a temporary danger that destroys itself once DoVisible(false)
 * hides it.
 */
using System;
using UnityEngine;

public class DangerObject : MonoBehaviour, SortableByInt
{
    public enum eDangerObjectState
    {
        inactive,
        wait,
        attack,
        destroy,
        chase,
        turnToPlayer,
        attackAlternative,
        hide,
        prepare,
        teleport,
        maneuver,
        run,
        ambush,

        /// <summary>
        /// Lies outside the other values. SetObjectState ignores a request for the current state,
        /// so assigning unused straight to dangerState first forces the next SetObjectState to run
        /// its full transition, as DangerMovingObstacle does.
        /// </summary>
        unused = -1
    }

    public enum eEnemyAttackStyle
    {
        slightAttack,   // bee, CRAP
        mightAttack,    // boar, fatman
        nonBreakable,   // obstacle
        tough,
    }

    public enum eDangerDeathType
    {
        usual,
        alternative,
        standart,
    }
    
    public enum eDangerMovementStyle
    {
        keepPlayerDistance,                 // Keeps fixed distance from player
        constantSpeed,                      // Just move with speed : moving in level
        standing,                           // Static danger
        keepPlayerDistanceFromDistance,     // Keeps distance from player depended by current distance 
    }
    
    public enum eDangerType
    {
        architecture,
        obstacle,
        movingObstacle,
        brain,
        bomb,
        thornOrHollow,
        archer,
        fatman,
        spider,
        barrier,
        poacher,

        unknown,
    }

    /// <summary>
    /// Describes one clip for a state. The delay is passed as the launch delay and loop asks for
    /// looping playback; a null sound means nothing is played or stopped for that state.
    /// </summary>
    [Serializable]
    public class SoundDescriber
    {
        public AudioClip sound;
        public bool loop;
        public float delay;
    }

    [Serializable]
    public class SoundsList
    {
        public SoundDescriber wait;
        public SoundDescriber attack;
        public SoundDescriber destroy;

        public SoundDescriber chase;
        public SoundDescriber chase2;

        public SoundDescriber turnToPlayer;
        public SoundDescriber attackAlternative;

        public SoundDescriber hide;
        public SoundDescriber prepare;
        public SoundDescriber teleport;

        public SoundDescriber maneuver;
        public SoundDescriber run;
        public SoundDescriber ambush;
    }

    /// <summary>
    /// The death list is started when the state becomes destroy, and the attack list when it
    /// becomes attack. Both advance only through Update, which the base DangerUpdate calls, so an
    /// override that skips base.DangerUpdate stops them.
    /// </summary>
    [Serializable]
    public class DangerObjectEvents
    {
        public ExecutorsTimeFollowList death;
        public ExecutorsTimeFollowList attack;

        public void Update()
        {
            death.Update();
            attack.Update();
        }
    }

    public SoundsList sounds;

    public bool isHardOnly;

    /// <summary>
    /// Grid cell of the x position, computed as ceil(x * DangerHelper.gridScale). For a scale of
    /// 0.01, an x of 1234 gives 12.34, which rounds up to 13.
    /// </summary>
    public int posGrid;
    
    public Transform refModelPrefab;
    protected Transform refModel;

    /// <summary>
    /// NonSerialized, so Unity does not save it with the scene or prefab.
    /// </summary>
    [NonSerialized]
    public int updateFrame;
    
    public Animation refAnim;

    public Transform refColliderTransform;
    protected SphereCollider refSphereCollider;

    /// <summary>
    /// Player the danger reacts to. The base OnPlayerEnter does not store it, so it stays null
    /// until SetTargetController or a subclass's OnPlayerEnter assigns it.
    /// </summary>
    protected ITargetController targetController;

    protected eDangerObjectState dangerState = eDangerObjectState.inactive;

    /// <summary>
    /// Set only by CreateTempInstance; it makes DoVisible(false) destroy the object.
    /// </summary>
    private bool isTemporaryDanger;
    /// <summary>
    /// Stays -1 until DangerEnterPlayer stores the number it is given.
    /// </summary>
    protected int dangerIndex = -1;

    public DangerObjectEvents events;

    public void SetTargetController(PlayerController pc)
    {
        targetController = pc;
    }

    public virtual int GetOrder()
    {
        return posGrid;
    }

    /// <summary>
    /// CeilToInt rounds toward positive infinity, so a scaled x of 3.01 becomes 4, and a scaled x
    /// of -2.5 becomes -2.
    /// </summary>
    public int CalculateGrid()
    {
        return Mathf.CeilToInt(transform.position.x * DangerHelper.gridScale);
    }

    /// <summary>
    /// Always move a danger through this method: setting transform.position directly leaves posGrid
    /// stale. DangerHelper.OnMoveDanger is called only when the cell index actually changes.
    /// </summary>
    public void MoveToPos(Vector3 newPos)
    {
        transform.position = newPos;

        int newPosGrid = CalculateGrid();
        
        if (newPosGrid != posGrid)
        {
            posGrid = newPosGrid;
            DangerHelper.OnMoveDanger(this);
        }
    }

    public eDangerObjectState GetDangerState()
    {
        return dangerState;
    }

    /// <summary>
    /// refSphereCollider is set only when refColliderTransform is assigned and the collider is a
    /// SphereCollider; otherwise it stays null. The shown subclass overrides do not call this base.
    /// </summary>
    public virtual void DangerAwake()
    {
        if (refColliderTransform)
        {
            refSphereCollider = collider as SphereCollider;
        }
    }

    public virtual void DangerUpdate()
    {
        events.Update();
    }

    public virtual void LateDangerUpdate()
    {
    }

    public int GetDangerIndex()
    {
        return dangerIndex;
    }

    public virtual eDangerType GetDangerType()
    {
        return eDangerType.unknown;
    }

    public virtual PlayerDeathType GetPlayerDeathType()
    {
        return PlayerDeathType.fall;
    }

    public virtual bool IsTough()
    {
        return false;
    }

    public virtual bool PlayerAttackAnimationDontPlay()
    {
        return false;
    }

    /// <summary>
    /// SetActiveRecursively toggles the whole hierarchy, and the Animation is enabled to match. A
    /// temporary danger is destroyed on hide, and Unity carries out that Destroy at the end of the
    /// frame.
    /// </summary>
    public virtual void DoVisible(bool makeVisible)
    {
        gameObject.SetActiveRecursively(makeVisible);
        if (refAnim)
        {
            refAnim.enabled = makeVisible;
        }
        
        if (isTemporaryDanger && !makeVisible)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A request for the current state does nothing. dangerState is assigned only after both hooks
    /// and SoundPlay have run, so GetDangerState still returns the old state inside the hooks, and
    /// a state set from inside OnEnterToState is overwritten by this assignment.
    /// </summary>
    public void SetObjectState(eDangerObjectState state)
    {
        if (dangerState != state)
        {
            SoundStop(dangerState, false);
            OnExitFromState(dangerState);
            OnEnterToState(state);
            SoundPlay(state);

            dangerState = state;

            // Entering destroy starts the death events, counts a kill, and notifies
            // AchievementCollector. It also pauses WorldEvil movement if that instance exists and
            // resets the player's boar speedup pause to its timeout, so PlayerController.instance
            // must exist at this point.
            if (state == eDangerObjectState.destroy)
            {
                events.death.StartExecutes();
                GameStatistic.instance.Increment(GameStatistic.eStatisticItem.kill);

                AchievementCollector.DangerDeath(this);

                if (WorldEvil.instance)
                {
                    WorldEvil.instance.MovePause();
                }

                PlayerController.instance.boarBehaviour.speedupPauseLeft = PlayerController.instance.boarBehaviour.speedupPauseTimeout;
                
            }
            else if (state == eDangerObjectState.attack)
            {
                events.attack.StartExecutes();
            }
        }
    }

    /// <summary>
    /// Plays the new state's clip at volume 1.0 from the current position. Only wait (when looping)
    /// and chase pass the danger's transform as the last argument. Chase also plays chase2
    /// alongside. States with no case, such as inactive and unused, play nothing.
    /// </summary>
    public void SoundPlay(eDangerObjectState state)
    {
        switch (state)
        {
            case eDangerObjectState.wait:
                if (sounds.wait.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.wait.sound, 1.0f, transform.position, sounds.wait.delay, sounds.wait.loop, (sounds.wait.loop ? transform : null));
                }
                break;

            case eDangerObjectState.attack:
                if (sounds.attack.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.attack.sound, 1.0f, transform.position, sounds.attack.delay, sounds.attack.loop, null);
                }
                break;

            case eDangerObjectState.destroy:
                if (sounds.destroy.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.destroy.sound, 1.0f, transform.position, sounds.destroy.delay, sounds.destroy.loop, null);
                }
                break;

            case eDangerObjectState.chase:
                if (sounds.chase.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.chase.sound, 1.0f, transform.position, sounds.chase.delay, sounds.chase.loop, transform);
                }
                if (sounds.chase2.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.chase2.sound, 1.0f, transform.position, sounds.chase2.delay, sounds.chase2.loop, null);
                }
                break;

            case eDangerObjectState.turnToPlayer:
                if (sounds.turnToPlayer.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.turnToPlayer.sound, 1.0f, transform.position, sounds.turnToPlayer.delay, sounds.turnToPlayer.loop, null);
                }
                break;

            case eDangerObjectState.attackAlternative:
                if (sounds.attackAlternative.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.attackAlternative.sound, 1.0f, transform.position, sounds.attackAlternative.delay, sounds.attackAlternative.loop, null);
                }                                                    
                break;

            case eDangerObjectState.hide:
                if (sounds.hide.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.hide.sound, 1.0f, transform.position, sounds.hide.delay, sounds.hide.loop, null);
                }
                break;

            case eDangerObjectState.prepare:
                if (sounds.prepare.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.prepare.sound, 1.0f, transform.position, sounds.prepare.delay, sounds.prepare.loop, null);
                }
                break;

            case eDangerObjectState.teleport:
                if (sounds.teleport.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.teleport.sound, 1.0f, transform.position, sounds.teleport.delay, sounds.teleport.loop, null);
                }
                break;

            case eDangerObjectState.maneuver:
                if (sounds.maneuver.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.maneuver.sound, 1.0f, transform.position, sounds.maneuver.delay, sounds.maneuver.loop, null);
                }
                break;

            case eDangerObjectState.run:
                if (sounds.run.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.run.sound, 1.0f, transform.position, sounds.run.delay, sounds.run.loop, null);
                }
                break;

            case eDangerObjectState.ambush:
                if (sounds.ambush.sound)
                {
                    SoundEnvironment.Launch3DSound(sounds.ambush.sound, 1.0f, transform.position, sounds.ambush.delay, sounds.ambush.loop, null);
                }
                break;
        }
    }

    /// <summary>
    /// Stops the clip of the state being left; SetObjectState passes false for waitForMute. The
    /// teleport case stops nothing, and the chase case stops only the chase clip, not chase2.
    /// </summary>
    public void SoundStop(eDangerObjectState state, bool waitForMute)
    {
        switch (state)
        {
            case eDangerObjectState.wait:
                if (sounds.wait.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.wait.sound, waitForMute);
                }
                break;

            case eDangerObjectState.attack:
                if (sounds.attack.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.attack.sound, waitForMute);
                }
                break;

            case eDangerObjectState.destroy:
                if (sounds.destroy.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.destroy.sound, waitForMute);
                }
                break;

            case eDangerObjectState.chase:
                if (sounds.chase.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.chase.sound, waitForMute);
                }
                break;

            case eDangerObjectState.turnToPlayer:
                if (sounds.turnToPlayer.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.turnToPlayer.sound, waitForMute);
                }
                break;

            case eDangerObjectState.attackAlternative:
                if (sounds.attackAlternative.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.attackAlternative.sound, waitForMute);
                }
                break;

            case eDangerObjectState.hide:
                if (sounds.hide.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.hide.sound, waitForMute);
                }
                break;

            case eDangerObjectState.prepare:
                if (sounds.prepare.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.prepare.sound, waitForMute);
                }
                break;

            case eDangerObjectState.teleport:
                break;

            case eDangerObjectState.maneuver:
                if (sounds.maneuver.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.maneuver.sound, waitForMute);
                }
                break;

            case eDangerObjectState.run:
                if (sounds.run.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.run.sound, waitForMute);
                }
                break;

            case eDangerObjectState.ambush:
                if (sounds.ambush.sound)
                {
                    SoundEnvironment.Stop3DSound(sounds.ambush.sound, waitForMute);
                }
                break;
        }
    }

    /// <summary>
    /// Receives the state being left. It runs after that state's sound is stopped and before the
    /// new state is entered.
    /// </summary>
    public virtual void OnExitFromState(eDangerObjectState state)
    {
    }

    /// <summary>
    /// Receives the new state. It runs before SoundPlay and before dangerState changes.
    /// </summary>
    public virtual void OnEnterToState(eDangerObjectState state)
    {
    }

    /// <summary>
    /// Left x of the danger's range; the base returns the object's own x.
    /// </summary>
    public virtual float GetDangerLeft()
    {
        return transform.position.x;
    }

    // For state manager graph
    public virtual float GetDangerLeftInEditor()
    {
        return GetDangerLeft();
    }

    public virtual bool OnPlayerReenter()
    {
        return false;
    }

    /// <summary>
    /// Stores the index before calling OnPlayerEnter, so overrides can already read dangerIndex.
    /// </summary>
    public virtual void DangerEnterPlayer(PlayerController playerController, int dangerNum)
    {
        dangerIndex = dangerNum;
        OnPlayerEnter(playerController);
    }

    /// <summary>
    /// Reports entry with the fall death type and the nonBreakable style. It neither stores
    /// targetController nor changes the state.
    /// </summary>
    public virtual void OnPlayerEnter(PlayerController playerController)
    {
        playerController.OnEnterToDangerZone(this, PlayerDeathType.fall, eEnemyAttackStyle.nonBreakable);
    }

    public virtual void OnPlayerExit()
    {
    }

    public virtual void OnResetDanger()
    {
    }

    public virtual bool OnDangerWasAttack(bool isMightAttack)
    {
        return false;
    }

    public virtual bool IsBoarVulnerability()
    {
        return false;
    }

    /// <summary>
    /// The prefab must carry a DangerObject component. The Animation is taken from the root first,
    /// then from the children. posGrid is computed before DangerAwake, then the player is entered
    /// with PlayerController.instance, and finally the danger is registered with DangerHelper.
    /// </summary>
    public static void CreateTempInstance(GameObject dangerPrefab, Vector3 pos, Quaternion rotate)
    {
        var newDangerObj = Instantiate(dangerPrefab, pos, rotate) as GameObject;
        var newDanger = newDangerObj.GetComponent<DangerObject>();
        
        if (newDanger.animation) 
        {
            newDanger.refAnim = newDanger.animation;
        }
        else 
        { 
            newDanger.refAnim = newDanger.GetComponentInChildren<Animation>();
        }
        
        newDanger.posGrid = newDanger.CalculateGrid();
        newDanger.isTemporaryDanger = true;

        newDanger.DangerAwake();
        newDanger.OnPlayerEnter(PlayerController.instance);

        DangerHelper.IncludeTempDanger(newDanger);
    }
}
