using UnityEngine;

/// <summary>
/// Obstacle that waits off to the right of the player, shakes the camera while the player
/// approaches, then moves along x at movingSpeed and kills on contact.
/// </summary>
public class DangerMovingObstacle : DangerObject
{
    public enum eMoveMode
    {
        none,
        bowl,
        jump
    }

    // Left position in real speed
    public float leftBound = 1400.0f;

    // fight animation starts bound
    public float startAnimationBound = 750.0f;

    // Deactivate moving obstacle after player by deactivate bound
    public float deactivateBound = 200.0f;

    // moving speed in units/sec
    public float movingSpeed = 0.0f;

    // Colliders bone, where original collider is positioned
    public Transform colliderBone;

    // what will shake in prepare state
    public ECameraShakeType prepareCamShakeType = ECameraShakeType.death;
    // delay for started shake
    public float prepareCamShakeDelay = 0.2f;
    // step of restart camera shake
    public float prepareCamShakeStep = 0.5f;

    // Sound that will be played camera shake time
    public AudioClip camShakeSound;
    // if sound is looped - it will played for all prepare state,
    // else it will played shake step on each camera shake
    public bool camShakeSoundIsLoop = false;

    // delay for started shake sound
    public float camShakeSoundDelay = 0.1f;

    // volume of sound, when player close to square
    public float camShakeMaxVolume = 1.0f;
    // volume of sound, when player far from square
    public float camShakeMinVolume = 0.2f;

    // distance from square center, where volume is minVolume
    public float camShakeMinSoundDistance = 200.0f;
    // distance from square center, where volume is maxVolume
    public float camShakeMaxSoundDistance = 500.0f;

    // Is sound is playing in non-loop mode now?
    private bool camShakeSoundIsPlayed = false;

    public bool soundKillByPlayerDeath;

    // Time until restart shake
    private float timeLeft;
    private Vector3 oldObjectPosition;
    private SphereCollider dangerCollider;
    public eMoveMode movingMode = eMoveMode.none;

    /// <summary>
    /// Starting from unused forces SetObjectState to run the inactive entry code even though
    /// dangerState already defaults to inactive.
    /// </summary>
    public override void DangerAwake()
    {
        dangerCollider = GetComponent<SphereCollider>();
        // Spawn position; prepare and reset move the obstacle back here, and GetDangerLeft
        // measures from it rather than from the moving transform.
        oldObjectPosition = transform.position;
        dangerState = eDangerObjectState.unused;
        SetObjectState(eDangerObjectState.inactive);
    }

    public override void DangerUpdate()
    {
        // Stays 0 when there is no SphereCollider, so the deactivation edge is then only position
        // plus deactivateBound.
        float rightOfset = 0.0f;

        // restart camera shake while danger is active
        if (dangerState != eDangerObjectState.inactive && timeLeft >= 0.0f)
        {
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0.0f)
            {
                // Reloading before the call keeps a steady period, e.g. a 0.2 delay then shakes
                // every 0.5 s.
                timeLeft = prepareCamShakeStep;
                PlayShakeEffect();
            }
        }

        switch (dangerState)
        {
            case eDangerObjectState.prepare:
                {
                    // start moving when player is close enough
                    if (transform.position.x - targetController.Position.x <= startAnimationBound)
                    {
                        SetObjectState(eDangerObjectState.wait);
                    }
                }
                break;

            case eDangerObjectState.wait:
            case eDangerObjectState.attack:
                {
                    // movingSpeed is signed; a negative value moves toward the player on the left.
                    MoveToPos(transform.position + new Vector3(movingSpeed * Time.deltaTime, 0.0f, 0.0f));
                    if (dangerCollider)
                    {
                        // The collider follows the animated bone, so its centre is recomputed each
                        // frame as an offset from the transform.
                        dangerCollider.center = colliderBone.position - transform.position;
                        rightOfset = dangerCollider.center.x + dangerCollider.radius;
                    }
                    // Right edge of the collider plus deactivateBound, e.g. x 1000, centre.x 20,
                    // radius 30, bound 200 gives 1250.
                    rightOfset += transform.position.x + deactivateBound;

                    // Deactivate moving danger
                    if (DangerHelper.DistanceFromObject(targetController, rightOfset) < 0.0f)
                    {
                        SetObjectState(eDangerObjectState.inactive);
                    }
                }
                break;
        }

        // Runs after the movement switch, so a state changed above is seen here in the same frame.
        switch (dangerState)
        {
            case eDangerObjectState.wait:
                {
                    // Overlap check by code as well as by trigger, so contact is caught even if
                    // OnTriggerEnter does not fire.
                    if (collider && DangerHelper.DistanceFromObject(targetController, collider.bounds.center.x) <= 0.0f && DangerHelper.CheckColliderCollision(collider, targetController))                    
                    {
                        SetObjectState(eDangerObjectState.attack);
                    }
                }
                break;
        }

        base.DangerUpdate();
    }

    public override DangerObject.eDangerType GetDangerType()
    {
        return eDangerType.movingObstacle;
    }

    public override float GetDangerLeft()
    {
        // Uses the spawn x, so the value does not drift while the obstacle moves; e.g. spawn 3000
        // with leftBound 1400 gives 1600.
        return oldObjectPosition.x - leftBound;
    }

    // For state manager graph
    public override float GetDangerLeftInEditor()
    {
        return transform.position.x - leftBound;
    }

    /// <summary>
    /// Resetting to unused first makes prepare entry run even when the state is already prepare,
    /// restarting position and shake.
    /// </summary>
    public override void OnPlayerEnter(PlayerController playerController)
    {
        targetController = playerController;
        dangerState = eDangerObjectState.unused;
        SetObjectState(eDangerObjectState.prepare);
    }

    private void PlayShakeEffect()
    {
        // Shake is always launched; only the sound depends on camShakeSound.
        CameraShake.instance.LaunchShake(prepareCamShakeType, 1.0f);
        
        if (camShakeSound != null)
        {
            if (camShakeSoundIsLoop)
            {
                // A looped sound is started once per activation; camShakeSoundIsPlayed is cleared
                // on inactive or, with soundKillByPlayerDeath, on attack.
                if (camShakeSoundIsPlayed == false)
                {
                    SoundEnvironment.Launch3DSound(camShakeSound, camShakeMaxVolume, transform.position, camShakeSoundDelay, true, null);
                    camShakeSoundIsPlayed = true;
                }
            }
            else
            {
                // Clamp and map distance from [min; max] to [maxVolume; minVolume]
                var distance = Mathf.Abs(transform.position.x - targetController.Position.x);
                // Maps camShakeMinSoundDistance to 1 and camShakeMaxSoundDistance to 0; with 200
                // and 500, distance 350 gives 0.5 and volume 0.6 with the defaults. Equal
                // distances divide by zero.
                var closeness = 1.0f - (distance - camShakeMinSoundDistance) / (camShakeMaxSoundDistance - camShakeMinSoundDistance);
                var volume = Mathf.Clamp(camShakeMinVolume + closeness * (camShakeMaxVolume - camShakeMinVolume), camShakeMinVolume, camShakeMaxVolume);
                
                SoundEnvironment.Launch3DSound(camShakeSound, volume, transform.position, camShakeSoundDelay, false, null);
            }
        }
    }

    public override void OnEnterToState(DangerObject.eDangerObjectState state)
    {
        switch (state)
        {
            case eDangerObjectState.inactive:
                {
                    // Play, Sample, Stop poses the model at the first idle frame and leaves it
                    // still.
                    refAnim.Play("idle");
                    refAnim.Sample();
                    refAnim.Stop();

                    // stop prepare sound
                    if (camShakeSoundIsPlayed && camShakeSoundIsLoop)
                    {
                        SoundEnvironment.Stop3DSound(camShakeSound, true);
                    }
                    camShakeSoundIsPlayed = false; // restore our sound logic
                }
                break;

            case eDangerObjectState.prepare:
                {
                    refAnim.Stop();
                    refAnim.Play("idle");
                    // Return to spawn before shaking starts, so a restarted run begins from the
                    // same place.
                    MoveToPos(oldObjectPosition);
                    if (dangerCollider)
                    {
                        dangerCollider.center = colliderBone.position - transform.position;
                    }
                    
                    // show prepare lightning effects
                    if (prepareCamShakeDelay > 0)
                    {
                        timeLeft = prepareCamShakeDelay;
                    }
                    else
                    {
                        PlayShakeEffect();
                        timeLeft = prepareCamShakeStep;
                    }
                }
                break;

            case eDangerObjectState.wait:
                {
                    switch (movingMode)
                    {
                        case eMoveMode.bowl:
                            refAnim.Play("bowl");
                            break;

                        case eMoveMode.jump:
                            refAnim.Play("jump");
                            break;

                        case eMoveMode.none:
                        default:
                            refAnim.Play("idle");
                            break;
                    }
                }
                break;

            case eDangerObjectState.attack:
                {
                    // Enter then exit at once reports the hit without leaving the player inside
                    // the danger zone.
                    targetController.OnEnterToDangerZone(this, PlayerDeathType.impact, eEnemyAttackStyle.nonBreakable); // to increase player attack index
                    targetController.OnExitFromDangerZone(this); // to decrease player attack index

                    // Without this flag a looped shake sound keeps playing after the kill until
                    // the obstacle turns inactive.
                    if (soundKillByPlayerDeath)
                    {
                        // stop prepare sound
                        if (camShakeSoundIsPlayed && camShakeSoundIsLoop)
                        {
                            SoundEnvironment.Stop3DSound(camShakeSound, true);
                        }
                        camShakeSoundIsPlayed = false; // restore our sound logic
                    }
                }
                break;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // Any non-player collider is only logged and does not trigger an attack.
        if (targetController != null && targetController.HaveCollider(other))
        {
            SetObjectState(eDangerObjectState.attack);
        }
        else
        {
            Debug.LogWarning("Other collider enter!");
        }
    }

    public override void OnResetDanger()
    {
        // Without a SphereCollider reset does nothing, not even the state change.
        if (!dangerCollider)
        {
            return;
        }

        SetObjectState(eDangerObjectState.inactive);
        MoveToPos(oldObjectPosition);
        dangerCollider.center = colliderBone.position - transform.position;
    }
}
