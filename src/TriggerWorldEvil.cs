/*
 * Sends one control command to the WorldEvil instance on the first trigger entry that finds one.
 */
using UnityEngine;

public class TriggerWorldEvil : MonoBehaviour 
{
    public WorldEvil.eControlId controlId;
    public float controlParam;
    public bool isDisableWorldEvil = true;

    /// <summary>
    /// Stays true until a command is sent, so entries made while no WorldEvil exists leave the
    /// trigger armed.
    /// </summary>
    private bool isWaitTrigger = true;

	void OnTriggerEnter(Collider other)
    {
        if (isWaitTrigger && WorldEvil.instance != null)
        {
            isWaitTrigger = false;
            // isDisableWorldEvil overrides the configured command with finalAway and parameter 0.
            if (isDisableWorldEvil)
            {
                WorldEvil.instance.ExternControl(WorldEvil.eControlId.finalAway, 0f);
            }
            else
            {
                WorldEvil.instance.ExternControl(controlId, controlParam);
            }
        } 
    }
}
