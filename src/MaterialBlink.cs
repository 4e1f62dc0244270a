/*
 * Blinks the inherited color blend on a repeating cycle: hold 0 for minPeriod, ramp up over
 * blinkPeriod, hold 1 for maxPeriod, ramp down over blinkPeriod. With useRealTime the cycle uses
 * the real-time clock, so it keeps running when the game time scale changes.
 */
using UnityEngine;

public class MaterialBlink : BaseColorBlend {
	public float minPeriod = 0.5f;
	public float blinkPeriod = 0.5f;
	public float maxPeriod = 2.0f;
	public bool useRealTime = false;
	
	private float oldRealTime = -1;

	private float timePeriod = 1;
	private float blinkMul = 1;
	private float timeFollow = 0;
	
	// Use this for initialization
	override public void Awake()
	{
		base.Awake();
		// Defaults give a 3.5 s cycle: 0.5 + 0.5 + 2 + 0.5.
		timePeriod = minPeriod + blinkPeriod + maxPeriod + blinkPeriod;
		blinkMul = 1 / blinkPeriod;
		timeFollow = 0;
		oldRealTime = -1;
	}
	// Update is called once per frame
	void Update()
	{
		if (useRealTime) {
			// The first real-time frame only records the clock.
			if (oldRealTime >= 0) {
				timeFollow += Time.realtimeSinceStartup -
							  oldRealTime;
            }
			oldRealTime = Time.realtimeSinceStartup;
		} else {
		    timeFollow += Time.deltaTime;
		}
		// Subtracting rather than zeroing keeps the leftover time so the cycle does not drift.
		if (timeFollow >= timePeriod) {
			timeFollow -= timePeriod;
		}
		
		float t = timeFollow;
		if (t < minPeriod) {
			BlendFactor = 0;
		} else {
			t -= minPeriod;
            if (t < blinkPeriod) {
				BlendFactor = t * blinkMul;
			} else {
				t -= blinkPeriod;
				if (t < maxPeriod) {
					BlendFactor = 1;
				} else {
					t -= maxPeriod;
					BlendFactor = 1 - t * blinkMul;
				}
			}
		}
	}
	
	override public void ResetToStart()
	{
		timeFollow = 0;
		base.ResetToStart();
	}
}
