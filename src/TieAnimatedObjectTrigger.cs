/*
 * Scrubs an animation by position. Entering the trigger shows the animated object and plays
 * animName. After that, each Update places the object at tieToObject and sets the clip's
 * normalized time from how far tieToObject has moved along x past the trigger.
 */
using UnityEngine;

public class TieAnimatedObjectTrigger : MonoBehaviour 
{
    public Transform tieToObject;
    public Animation animatedObject;
    public float animatedDistance = 600f;
    public string animName = "idle";

    private bool isWorked = false;

    void Awake()
    {
        animatedObject.gameObject.SetActiveRecursively(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (isWorked)
            return;

        isWorked = true;
        animatedObject.gameObject.SetActiveRecursively(true);
        animatedObject.Stop();
        animatedObject.Play(animName);
    }

    void Update()
    {
        if (isWorked)
        {
            // With animatedDistance 600, an offset of 300 gives a normalized time of 0.5; offsets
            // from -500 up to 0 clamp to 0.
            float offsX = tieToObject.position.x - transform.position.x;
            if (offsX < -500f || offsX >= animatedDistance)
            {
                animatedObject.Stop();
                animatedObject.gameObject.SetActiveRecursively(false);
                // Clearing isWorked lets a later entry start it again.
                isWorked = false;
            }
            else
            {
                animatedObject.transform.position = tieToObject.position;
                animatedObject[animName].normalizedTime = Mathf.Clamp01(offsX / animatedDistance);
            }
        }
    }
}
