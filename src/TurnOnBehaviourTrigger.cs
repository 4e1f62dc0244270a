/*
 * Starts a list of TriggeredBehaviours on a schedule. Each ExecuteTrigger call starts every entry
 * whose delay lies after timeFollowPrev and up to timeFollow, then sets timeLeft to the gap to the
 * nearest later delay. RestartToX rewinds the schedule and restarts the behaviours at or right of
 * the restart x.
 */
using UnityEngine;

public class TurnOnBehaviourTrigger : BaseTrigger
{
    [System.Serializable]
    public class BehaviourEntity
    {
        public TriggeredBehaviour behaviour;
        public float timeDelayToNext;
    }

    public BehaviourEntity[] list;
    float timeFollowPrev = -1.0f;
    float timeFollow = -1.0f;

    public override void ExecuteTrigger()
    {
        // A timeFollow below zero marks the first run after a restart: registration happens once,
        // and the window begins at 0.
        if (timeFollow < 0f)
        {
            timeFollow = 0f;
            RestartObjectsList.IncludeRestartObject(this);
        }

        // Example with delays 0, 1 and 3: the calls start 0, then 1, then 3, setting timeLeft to 1
        // and then 2; the last call finds no later delay and changes nothing.
        float waitingTime = 10000f;

        foreach (BehaviourEntity entity in list)
        {
            if (entity.timeDelayToNext <= timeFollow)
            {
                if (entity.timeDelayToNext > timeFollowPrev)
                    ExecuteEntity(entity);
            }
            else if (entity.timeDelayToNext < waitingTime)
            {
                waitingTime = entity.timeDelayToNext;
            }
        }

        if (waitingTime < 10000f)
        {
            timeLeft = waitingTime - timeFollow;
            timeFollowPrev = timeFollow;
            timeFollow = waitingTime;
        }
    }

    void ExecuteEntity(BehaviourEntity entity)
    {
        entity.behaviour.StartExecute();
    }

	// Update is called once per frame
	public override void Update ()
    {
        base.Update();
	}

    public override bool RestartToX( float x )
    {
        base.RestartToX(x);

        timeFollow = -1.0f;
        timeFollowPrev = -1.0f;

        foreach (BehaviourEntity entity in list)
        {
            if (entity.behaviour.transform.position.x >= x)
            {
                entity.behaviour.RestartToX(x);
                if (entity.behaviour.animation)
                {
                    entity.behaviour.animation.Stop();
                }
            }
        }
		// Always reports true, whatever the base call returned.
		return true;
    }
}
