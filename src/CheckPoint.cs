/*
 * Respawn checkpoint that fires once per instance when a PlayerController enters its trigger. It
 * then tells the player about the checkpoint, saves restore data through GameSettings, and plays
 * the "checkpoint" animation with a 3D sound. OnRespawn plays the "spawn" animation.
 */
using UnityEngine;

public class CheckPoint : ObjectEnabledByDistance {
    Animation refAnimation;
	public AudioClip sound;
    bool isOnceUsed;
	public float soundVolume = 1.0f;
	
	// ====================================================================
    void Awake() {
        // Only the first Animation found in the children is used.
        Animation[] anims = GetComponentsInChildren<Animation>();
		if (anims != null && anims.Length > 0) {
			refAnimation = anims[0];
		}
    }

    void OnTriggerEnter(Collider other) {
        if (isOnceUsed) return;
        PlayerController pc = other.gameObject.GetComponent<PlayerController>();
        if (pc != null) {
            isOnceUsed = true;
            // The player records this transform before GameSettings.SaveRestoreData runs.
            pc.EnterToCheckPoint(transform);
            GameSettings.SaveRestoreData();
            LaunchAnimation("checkpoint");
        }
    }
    
    public void OnRespawn() {
        LaunchAnimation("spawn");
    }
    
    void LaunchAnimation(string aniName) {
        // The sound plays only for "checkpoint", and only when that clip is not already playing;
        // Stop then Play restarts the clip from its beginning.
        if (aniName == "checkpoint" && !refAnimation.IsPlaying(aniName)) {
            SoundEnvironment.Launch3DSound(sound, soundVolume, transform.position);
        }
        refAnimation.Stop();
        refAnimation.Play(aniName);
    }
	
}
