/*
 * Every trigger entry starts a non-breakable slow motion through TimeController with the
 * configured scale and the fade-in, hold and fade-out times.
 */
using UnityEngine;

public class SlowmoTrigger : MonoBehaviour 
{
    public float slowmoScale = 1f;
    public float timeFadeIn = 0.2f;
    public float timeFixed = 0.6f;
    public float timeFadeOut = 0.2f;
    
    void OnTriggerEnter(Collider other)
    {
        TimeController.StartSlowMo(slowmoScale, timeFadeIn, timeFixed, timeFadeOut, eSlowMoMode.nonBreakable);
    }
}
