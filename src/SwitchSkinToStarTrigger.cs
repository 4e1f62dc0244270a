/*
 * Runs a skin change to Star as a state machine that goes from animation to fadeIn, fade, fadeOut
 * and finish, then back to none. OnTriggerEnter starts it only from none. ChangeState runs each
 * state's entry work and then stores the state, while Update counts down timers and advances one
 * state per frame. While the screen is fully dark the player is teleported and the camera is
 * re-locked. Optional camera zoom and sound delays run alongside on their own countdowns.
 */
using UnityEngine;

// Use this sc to switch skin to Star
public class SwitchSkinToStarTrigger : MonoBehaviour 
{
    public enum eSwitchSkinState
    {
        none,
        animation,
        fadeIn,
        fade,
        fadeOut,
        finish
    }

    public Animation animObject;
    public string animName;
    public AudioClip sound;
    public Transform teleportToObject;
    public MeshRenderer fader;
    public Transform camTiedTransform;

    public float fadeInTime = 0.3f;
    public float fadeTimeLength = 2.0f;
    public float fadeOutTime = 0.3f;
    public float soundVolume = 1.0f;
    public float soundDelay = -1.0f;
    public float camAnimTiedOffset = 100.0f;
    public float camStarOffset = 100.0f;
    public float cameraZoomingTimeDelay = -1f;
    public BaseCamera.ECameraZoomingType cameraZoomingType = BaseCamera.ECameraZoomingType.titanInsidingZoom;

    private eSwitchSkinState switchSkinState;
    /// <summary>
    /// Seconds left in the current timed state; ChangeState sets it from fadeInTime, fadeTimeLength
    /// or fadeOutTime.
    /// </summary>
    private float switchSkinTimer;
    /// <summary>
    /// Both delay countdowns use a negative value for off; a delay of 0 still fires on the first
    /// Update after the animation state starts.
    /// </summary>
    private float cameraZoomingTimeleft = -1f;
    private float soundDelayLeft = -1f;

    void Awake()
    {
        if (fader != null)
        {
            GUtils.SetTransform2D(fader.transform, 0f, 0f);
            // The fader's x scale grows with the camera aspect ratio.
            GUtils.SetLocalScaleX(fader.transform, Camera.main.aspect * 768f);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (switchSkinState == eSwitchSkinState.none)
        {
            ChangeState(eSwitchSkinState.animation);
        }
    }

    // Update is called once per frame
    void Update() 
    {
        if (switchSkinState == eSwitchSkinState.none)
            return;

        if (cameraZoomingTimeleft >= 0f)
        {
            cameraZoomingTimeleft -= Time.deltaTime;
            if (cameraZoomingTimeleft <= 0f)
            {
                cameraZoomingTimeleft = -1f;
                ScrollingCamera.instance.SetZoom(cameraZoomingType);
            }
        }

        if (soundDelayLeft >= 0f)
        {
            soundDelayLeft -= Time.deltaTime;
            if (soundDelayLeft <= 0f)
            {
                soundDelayLeft = -1f;
                if (sound)
                    SoundEnvironment.Launch2DSound(sound, soundVolume, 0f, -1f);
            }
        }        

        switch (switchSkinState)
        {
        case eSwitchSkinState.animation:    // play animation
            // A missing animation object, or one that has finished playing, moves straight on to
            // the fade-in.
            if (animObject == null || !animObject.isPlaying)
            {
                ChangeState(eSwitchSkinState.fadeIn);
            }
            break;
        case eSwitchSkinState.fadeIn:   // fade screen
            switchSkinTimer -= Time.deltaTime;
            if (fader && fadeInTime > 0f)
            {
                // Alpha rises from 0 to 1; with fadeInTime 0.3 and 0.15 s left it is 0.5. A zero
                // fadeInTime skips the ramp, and the next frame jumps to the fade state.
                GUtils.SetMaterialAlpha(fader.material, Mathf.Clamp01(1.0f - switchSkinTimer / fadeInTime));
            }
            if (switchSkinTimer <= 0)
            {
                ChangeState(eSwitchSkinState.fade);
            }
            break;
        case eSwitchSkinState.fade: // screen in fade state
            switchSkinTimer -= Time.deltaTime;
            if (switchSkinTimer <= 0)
            {
                ChangeState(eSwitchSkinState.fadeOut);
            }
            break;
        case eSwitchSkinState.fadeOut:  // un fade screen 
            switchSkinTimer -= Time.deltaTime;            
            if (fader && fadeOutTime > 0)
            {
                // Alpha falls from 1 back to 0 as the fade-out timer runs down.
                GUtils.SetMaterialAlpha(fader.material, Mathf.Clamp01(switchSkinTimer / fadeOutTime));
            }
            if (switchSkinTimer <= 0)
            {
                ChangeState(eSwitchSkinState.finish);
            }
            break;
        case eSwitchSkinState.finish:
            // Returning to none lets a later trigger entry run the whole sequence again.
            ChangeState(eSwitchSkinState.none);
            break;
        }
    }

    void ChangeState(eSwitchSkinState state)
    {
        switch (state)
        {
        case eSwitchSkinState.none:
            break;
        // Entering animation enables only the Star skin, hides and freezes the player, ties the
        // camera to camTiedTransform, disables the HUD, arms the delayed zoom and sound, and hides
        // the skin and power-up buttons.
        case eSwitchSkinState.animation:
            // exchange skins
            
            LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Boar] = false;
            LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Eagle] = false;
            LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Dragon] = false;
            LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Star] = true;
            LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Ghost] = false;
            PlayerController.instance.ChangeSkin(EPlayerSkin.Star);

            PlayerController.instance.DisableController(true);
            PlayerController.instance.PlayerHide(true);

            ScrollingCamera.instance.LockToTarget(camTiedTransform);
            ScrollingCamera.instance.SetOffsetX(camAnimTiedOffset);

            GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.disable);

            if (animObject != null)
            {
                animObject.gameObject.SetActiveRecursively(true);
                animObject.Play(animName);
            }

            cameraZoomingTimeleft = cameraZoomingTimeDelay;
            soundDelayLeft = soundDelay;

            GameInput.instance.HideControl(eGameInputButton.skinBoar, true);
            GameInput.instance.HideControl(eGameInputButton.skinEagle, true);
            GameInput.instance.HideControl(eGameInputButton.powerUp, true);
            break;
        case eSwitchSkinState.fadeIn: // darken screen
            if (animObject != null)
            {
                animObject.gameObject.SetActiveRecursively(false);
            }

            if (fader != null)
            {
                fader.gameObject.active = true;
                GUtils.SetMaterialAlpha(fader.material, 0.0f);
            }

            switchSkinTimer = fadeInTime;

            // Without a sound delay the clip plays here, at the start of the fade-in; with one,
            // Update plays it instead.
            if (sound != null && soundDelay < 0f)
                SoundEnvironment.Launch2DSound(sound, soundVolume, 0f, -1f);
            break;
        case eSwitchSkinState.fade: // timer before removing the fader
            if (fader != null)
            {
                GUtils.SetMaterialAlpha(fader.material, 1.0f);
            }
            switchSkinTimer = fadeTimeLength;
            break;
        case eSwitchSkinState.fadeOut:          // fast switch all objects
            // While the screen is fully dark, the checkpoint is entered and saved before the
            // player is moved to the teleport target.
            if (teleportToObject != null)
            {
                PlayerController.instance.EnterToCheckPoint(teleportToObject);
                GameSettings.SaveRestoreData();
                PlayerController.instance.TeleportToPosition( teleportToObject.transform.position );
            }
            PlayerController.instance.PlayerHide(false);
            // The camera relocks to the player, takes the Star offset and jumps there at once.
            ScrollingCamera.instance.LockToTarget(PlayerController.instance.transform);
            ScrollingCamera.instance.SetOffsetX(camStarOffset);
            ScrollingCamera.instance.TeleportToTarget();

            switchSkinTimer = fadeOutTime;

            GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);

            GuiGameHud.instance.DisableGrassGUI(true);
            break;
        case eSwitchSkinState.finish:
            if (fader != null)
            {
                fader.gameObject.active = false;
            }
            // Control returns only here, after the fader is hidden.
            PlayerController.instance.DisableController(false);
            break;
        }

        // The state is stored after the entry work, so Update handles the new state from the next
        // frame.
        switchSkinState = state;
    }
}
