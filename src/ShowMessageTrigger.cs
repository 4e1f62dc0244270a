/*
 * Shows a timed series of HUD messages. Each ExecuteTrigger call posts every string whose offset
 * lies after prevTime and up to nextTime, then sets timeLeft to the gap until the next offset.
 * Start first fills in the level name, and RestartToX rewinds the window when the restart point is
 * left of the trigger.
 */
using UnityEngine;

public class ShowMessageTrigger : BaseTrigger
{
    [System.Serializable]
    public class StringData
    {
        public float timeoffset;
        public string strText = string.Empty;
        public float timeout = 3.4f;
    }


    public StringData[] strings;
    public GuiGameHud.eMessageType msgType;

    private static float outRangeTimer = 10000f;
    private float nextTime;
    private float prevTime = -1f;

    // Use this for initialization
    void Start()
    {
        GameRecordsData.LevelData currentLevelData = GameSettings.gameSettings.GetCurrentLevelData();
        if (currentLevelData != null)
        {
            for (int i = 0; i < strings.Length; i++)
            {
                // Only strings containing '$' are touched, and $levelName is the only token
                // replaced.
                if (strings[i].strText.IndexOf("$") >= 0)
                {
                    strings[i].strText = strings[i].strText.Replace("$levelName", GameSettings.gameSettings.GetCurrentLevelData().name);
                }
            }
        }
    }

    public override void ExecuteTrigger()
    {
        // A prevTime below zero marks the first run, so registration with RestartObjectsList
        // happens once per restart.
        if (prevTime < 0.0f)
            RestartObjectsList.IncludeRestartObject(this);

        // Example with offsets 0, 2 and 5: the first call shows offset 0 and sets timeLeft 2, the
        // next shows 2 and sets timeLeft 3, and the third shows 5, finds nothing later and sets
        // prevTime to 0.
        float curNextTimeOffset = outRangeTimer;
        for (int i = 0; i < strings.Length; i++)
        {
            if (strings[i].timeoffset <= prevTime)
                continue;

            if (strings[i].timeoffset <= nextTime)
            {
                GuiGameHud.ShowMessageString(strings[i].strText, strings[i].timeout, i > 0, msgType);
                continue;
            }

            if (strings[i].timeoffset < curNextTimeOffset)
                curNextTimeOffset = strings[i].timeoffset;
        }

        if (curNextTimeOffset < outRangeTimer)
        {
            prevTime = nextTime;
            nextTime = curNextTimeOffset;

            timeLeft = nextTime - prevTime;
        }
        else
        {
            prevTime = 0f;
        }
    }

    public override bool RestartToX(float x)
    {
        if (x < transform.position.x)
        {
            prevTime = -1f;
            nextTime = 0f;
        }
        return base.RestartToX(x);
    }
}
