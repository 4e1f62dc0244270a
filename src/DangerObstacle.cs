/*
 * Obstacle that arms itself in the wait state when the player enters. While waiting, its first
 * trigger contact with the target's collider switches it to attack, which reports the hit to the
 * player. Its left edge is shifted by leftBound and pulled back by the vulnerabilityDistance
 * setting. Resetting it returns it to inactive, where trigger contacts are ignored.
 */
using UnityEngine;

public class DangerObstacle : DangerObject
{
    public float leftBound;
    public float topBound;
    public float bottomBound;

    public bool animationPlayAutomatically;
    public eDangerType obstacleType = eDangerType.obstacle;

    public override eDangerType GetDangerType()
    {
        return obstacleType;
    }

    public override float GetDangerLeft()
    {
        // With x = 1000, leftBound = 50 and a vulnerabilityDistance of 100, the left edge is 1000
        // + 50 - 100 = 950.
        return transform.position.x + leftBound - GameSettings.gameSettings.dangers.obstacle.vulnerabilityDistance;
    }

    public override void DoVisible(bool makeVisible)
    {
        base.DoVisible(makeVisible);
        // The animation restarts only on show, and only when refAnim exists and
        // animationPlayAutomatically is set.
        if (refAnim != null && makeVisible && animationPlayAutomatically)
        {
            refAnim.Play();
        }
    }

    public override void OnPlayerEnter(PlayerController playerController)
    {
        targetController = playerController;
        SetObjectState(eDangerObjectState.wait);
    }

    public override void OnEnterToState(eDangerObjectState state)
    {
        switch (state)
        {
            case eDangerObjectState.attack:
                {
                    // The obstacle type gives the fall death; every other type gives impact.
                    // Entering and then leaving the danger zone right away reports the hit without
                    // leaving the player inside the zone.
                    targetController.OnEnterToDangerZone(this, (obstacleType == eDangerType.obstacle ? PlayerDeathType.fall : PlayerDeathType.impact), eEnemyAttackStyle.nonBreakable); // to increase player attack index
                    targetController.OnExitFromDangerZone(this); // to decrease player attack index
                }
                break;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // Only the wait state reacts. Entering attack leaves wait, so later trigger events return
        // here and the hit is reported once.
        if (dangerState != eDangerObjectState.wait)
        {
            return;
        }

        if (targetController != null && targetController.HaveCollider(other))
        {
            SetObjectState(eDangerObjectState.attack);
        }
        else if (targetController == null)
        {
            // With no target yet, an entering collider with a PlayerController becomes the target
            // and is attacked; any other leaves the target unset.
            targetController = other.GetComponent<PlayerController>();
            if (targetController != null)
            {
                SetObjectState(eDangerObjectState.attack);
            }
        }
        else
        {
            Debug.LogWarning("Other collider enter! " + other + "(" + other.gameObject + ") instead " + targetController);
        }
    }

    /// <summary>
    /// Repeats the enter logic, so a player already inside the collider when the state becomes wait
    /// still triggers the attack.
    /// </summary>
    public void OnTriggerStay(Collider other)
    {
        if (dangerState != eDangerObjectState.wait)
        {
            return;
        }

        if (targetController != null && targetController.HaveCollider(other))
        {
            SetObjectState(eDangerObjectState.attack);
        }
        else if (targetController == null)
        {
            targetController = other.GetComponent<PlayerController>();
            if (targetController != null)
            {
                SetObjectState(eDangerObjectState.attack);
            }
        }
        else
        {
            Debug.LogWarning("Other collider enter! " + other + "(" + other.gameObject + ") instead " + targetController);
        }
    }

    public override void OnResetDanger()
    {
        // Triggers act only in wait, so the obstacle stays inert until OnPlayerEnter sets wait
        // again.
        SetObjectState(eDangerObjectState.inactive);
    }
}
