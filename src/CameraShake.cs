/*
 * Plays one camera shake at a time by tilting the rotation saved at Awake. LaunchShake picks a
 * Shake by its enum index and restarts the clock. Update sums every wave still within its length
 * into the x component of an identity quaternion and applies it on top of the saved rotation. Once
 * all waves have ended, it restores the saved rotation.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	[System.Serializable]public class ShakeWave
	{
		public	float	length;		// length of the shake cam
		public	float	amplitude;
		public	float	period;

		public ShakeWave() {  }
	}
	[System.Serializable]public class Shake
	{
		public	string		id;
        public	ShakeWave[]	waves;

		public	Shake(string name, float length, float amp, float period)
        {
			id = name;
			waves = new ShakeWave[1];
			waves[0] = new ShakeWave();
			waves[0].length = length;
			waves[0].amplitude = amp;
			waves[0].period = period;
		}
	}

	private float				curTime;
	private Quaternion			baseCameraAngle;

	private ECameraShakeType	curShake		= ECameraShakeType.none;
    private float				curShakeScale	= 1f;
    public	Shake[]				shakes			= { new Shake("UsualShake", 0.25f, 0.006f, 0.125f),
												new Shake("boarAttack", 0.5f, 0.01f, 0.25f),
												new Shake("ground", 0.3f, 0.03f, 0.15f),
												new Shake("boarSpeedupStep", 0.1f, 0.005f, 0.05f),
												new Shake("death", 0.5f, 0.01f, 0.25f),
												new Shake("boarStep", 0.1f, 0.005f, 0.05f),
	};

	private static CameraShake  _singleton;
	public static CameraShake   instance
	{
		get
		{
			return _singleton;
		}
	}
	private void Awake()
	{
		_singleton = this;
		baseCameraAngle = transform.rotation;
		curShakeScale = 1f;

		foreach(Shake shake in shakes)
		{
			foreach(ShakeWave wave in shake.waves)
			{
				// A non-positive period would divide by zero in Update, so it is replaced with
				// 0.1.
				if(wave.period <= 0f)
				{
					wave.period = 0.1f;
				}
			}
		}
	}
	private void Update()
	{
		if(curShake == ECameraShakeType.none)
		{
			return;
		}
		curTime += Time.deltaTime;
		bool			stopShake = true;
		Quaternion		shakeRotation = Quaternion.identity;
		foreach(ShakeWave wave in shakes[(int)curShake].waves)
		{
			if(curTime <= wave.length)
			{
				stopShake = false;
				float	waveSign = 1f;
				// Each period splits into two halves of opposite sign, and 8(t - 2t^2) rises from
				// 0 to 1 at a quarter period and falls back to 0, e.g. curTime 0.03125 with period
				// 0.125 gives t 0.25 and the full amplitude.
				float	waveTime = curTime / wave.period;
				waveTime -= Mathf.FloorToInt(waveTime);
				if(waveTime > 0.5f)
				{
					waveSign = -1f;
					waveTime -= 0.5f;
				}
				waveTime = 8f * (waveTime - (2 * waveTime * waveTime));
				shakeRotation.x += wave.amplitude * waveTime * waveSign * curShakeScale;
			}
		}
		if(stopShake)
		{
			StopShake();
		}
		else
		{
			transform.rotation = baseCameraAngle * shakeRotation;
		}
	}
	private void StopShake()
	{
		curShake = ECameraShakeType.none;
		transform.rotation = baseCameraAngle;
	}
	public void LaunchShake(ECameraShakeType shakeType, float shakeScale = 1.0f)
	{
		// The scale is stored even when the index is out of range and the shake is ignored.
		curShakeScale = shakeScale;
		int		shakeNum = (int)shakeType;
		if(shakeNum >= 0 && shakeNum < shakes.Length)
		{
			curShake = shakeType;
			curTime = 0;
		}
	}
}
