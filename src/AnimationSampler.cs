/*
 * Poses the object at animationTime of animationName on Awake by playing, seeking, sampling once,
 * then stopping.
 */
using UnityEngine;

public class AnimationSampler : MonoBehaviour {
	public string animationName;
	public float  animationTime;

	void Awake() {
		DoSampleAnimation();
	}
	
	private void DoSampleAnimation() {
		Animation anim = GetComponent<Animation>();
		anim.Play(animationName);
		anim[animationName].time = animationTime;
		anim.Sample();
		anim.Stop();
	}
}
