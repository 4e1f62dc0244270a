/*
 * Each time the component is enabled with refAnim set, it waits for that animation to stop
 * playing, or for its default clip to reach animTime, then activates enableObjects and deactivates
 * disableObjects once.
 */
using UnityEngine;

public class EnableObjectAfterAnimation : MonoBehaviour
{
	public float animTime = -1;
	public Animation refAnim;
	public GameObject [] enableObjects;
	public GameObject [] disableObjects;
	
	private bool isWaitAnim;

	void Awake()
	{
		isWaitAnim = false;
	}

	void OnEnable()
	{
		if (refAnim != null) {
			isWaitAnim = true;
		}
	}
	
	void Update()
	{
		if (isWaitAnim) {
			bool isFinished = ! refAnim.isPlaying;
			// A negative animTime means only the end of playback counts.
			if (!isFinished && animTime >= 0 && refAnim.clip != null &&
				refAnim[refAnim.clip.name].time >= animTime)
				isFinished = true;
			if (isFinished) {
				isWaitAnim = false;
				if (enableObjects != null) {
					for (int i=0; i<enableObjects.Length; i++) {
						// Empty array entries are skipped.
						if (enableObjects[i]) {
							enableObjects[i].SetActiveRecursively(true);
						}
					}
				}
				if (disableObjects != null) {
					for (int i=0; i<disableObjects.Length; i++) {
						if (disableObjects[i]) {
							disableObjects[i].SetActiveRecursively(false);
						}
					}
				}
			}
		}
	}
}
