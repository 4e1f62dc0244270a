using UnityEngine;

// Use this script for enabled/disable custom script (only bats)
public class TriggeredBehaviour : MonoBehaviour 
{
    public virtual void StartExecute()
    {
    }

    public virtual void RestartToX(float x)
    {
    }
}
