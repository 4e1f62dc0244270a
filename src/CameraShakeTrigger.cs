/*
 * Shakes the camera and plays an optional 2D sound; with shakeInterval above 0 it re-schedules
 * itself while the summed intervals stay within shakeTimeout.
 */
using UnityEngine;

public class CameraShakeTrigger : BaseTrigger {
	public ECameraShakeType shakeType = ECameraShakeType.none;
	public float shakeInterval = 0f;
	public float shakeTimeout = 0f;
	private float shakeTimer = 0f;

	public AudioClip sound = null;
	public float soundVolume = 1.0f;
	
	//============ Trigger's behaviour =========================

	public override void ExecuteTrigger()
	{
		// Joins the restart list on the first shake only.
		if(shakeTimer == 0f){
			RestartObjectsList.IncludeRestartObject(this);
		}

		CameraShake.instance.LaunchShake(shakeType, 1f);
		if(sound != null){
			SoundEnvironment.Launch2DSound(sound, soundVolume, 0f, -1f);
		}
		
		if(shakeInterval > 0f){
			// E.g. interval 0.5 and timeout 1 give shakes at 0, 0.5 and 1 s.
			shakeTimer += shakeInterval;
			if(shakeTimer <= shakeTimeout){
				timeLeft = shakeInterval;
			}
		}
	}
	//============ Restart's behaviour =========================
	
	public override bool RestartToX(float x)
	{
		base.RestartToX(x);
		shakeTimer = 0f;
		return true;
	}
}
