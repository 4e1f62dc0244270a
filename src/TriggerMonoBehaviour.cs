/*
 * Entering the trigger enables the assigned script if one is set; nothing here disables it again.
 */
using UnityEngine;

public class TriggerMonoBehaviour : MonoBehaviour 
{
    public MonoBehaviour enableScript;

    void OnTriggerEnter(Collider other)
    {
        if (enableScript)
        {
            enableScript.enabled = true;
        }
    }
}
