/*
 * Drives the inherited color blend from whichever clip of the object's Animation is enabled.
 * BlendFactor ping-pongs between 0 and 1 with blinkPeriod, and the material alpha is faded in over
 * the first preTime seconds and out over the last postTime seconds of the clip.
 */
using UnityEngine;

public class ColorBlendAniTime : BaseColorBlend {
	public float preTime = 0.1f;
	public float postTime = 0.1f;
	public float blinkPeriod = 0.5f;
	private float blinkMul = 0;
	
	private Animation refAnimation;
	private AnimationState refAniState;
	
	public override void Awake()
	{
		base.Awake();
		if (refAnimation == null) {
			refAnimation = animation;
		}
		if (blinkPeriod > 0) {
			blinkMul = 1 / blinkPeriod;
		}
	}
	
	void Update()
	{
		if (! refAnimation)
			return;
		// The cached state is dropped once it stops, so the next enabled clip is searched for.
		if (refAniState && ! refAniState.enabled) {
			refAniState = null;
		}
		if (refAniState == null) {
			foreach (AnimationState s in refAnimation) {
				if (s.enabled) {
					refAniState = s;
				    break;
				}
			}
		}
		if (refAniState != null) {
			if (blinkPeriod > 0) {
				float t = refAniState.time*blinkMul;
				int it = Mathf.FloorToInt(t);
				t -= it;
				// Odd periods run backward: with blinkPeriod 0.5 and clip time 0.75, t is 1.5, it
				// is 1, and BlendFactor is 1 - 0.5 = 0.5 on its way down.
				if ((it&1) != 0) {
					BlendFactor = 1 - t;
				} else {
					BlendFactor = t;
				}
			}
			if (mat) {
				if (refAniState.time < preTime) {
					GUtils.SetMaterialAlpha(mat,
					                    Mathf.Lerp(0, mat.color.a,
					                        refAniState.time / preTime));
				} else if (postTime > 0 &&
						   refAniState.time > refAniState.length - postTime) {
					GUtils.SetMaterialAlpha(mat, Mathf.Lerp(mat.color.a, 0,
					                        (refAniState.time - refAniState.length + postTime)
					                            / postTime));
				}
			}
		}
	}
}
