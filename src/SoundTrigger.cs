/*
 * On trigger entry, plays a clip or starts or fades out an additional music track, as chosen by
 * soundType. A half-second cooldown, counted down in Update, ignores entries that follow too
 * closely.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour 
{
	public enum eTriggerSoundType
    {
        sound2D,
        sound3D,
        music,
        fadeoutMusic,
    }

	public AudioClip sound;
    public float timeStart = 0.0f;
    public float volume = 1.0f;
    public eTriggerSoundType soundType = eTriggerSoundType.sound3D;
    public float timeLength = 1f;
    public float fadeinTime = 1.0f;
    public float fadeoutTime = 2.0f;

    /// <summary>
    /// Cooldown remaining in seconds; -1 means idle and lets the next entry play.
    /// </summary>
    private float timeFollow = -1f;

	// Update is called once per frame
	void Update () 
	{
        if (timeFollow >= 0f)
        {
            timeFollow -= Time.deltaTime;
            if (timeFollow <= 0f)
                timeFollow = -1f;
        }
	}

	void OnTriggerEnter( Collider other  )
	{
		if (timeFollow >= 0f)
			return;
		timeFollow = 0.5f;

        switch (soundType)
        {
        case eTriggerSoundType.sound3D:
            Vector3 soundPos = transform.position;
            // The 3D sound keeps the trigger's x and y but takes the camera's z.
            soundPos.z = ScrollingCamera.instance.transform.position.z;
            SoundEnvironment.Launch3DSound(sound, volume, soundPos, 0f, false, null);
            break;
        case eTriggerSoundType.sound2D:
            SoundEnvironment.Launch2DSound(sound, volume, timeStart, timeLength);
            break;
        case eTriggerSoundType.music:
            SoundEnvironment.instance.LaunchMusicAddition(sound, volume, timeStart, timeLength, fadeinTime, fadeoutTime);
            break;
        // fadeoutMusic ignores the clip and uses only fadeoutTime.
        case eTriggerSoundType.fadeoutMusic:
            SoundEnvironment.instance.FadeoutMusicAddition(fadeoutTime);
            break;
        }
	}
}
