/*
 * Runs a tutorial popup that a collider trigger shows once. ShowMessage pauses through
 * TimeController, turns off player control if it was on, and shows the picture renderer, help
 * animations and the HUD button being taught. While isUpdating is set, Update advances frames and
 * animations on real time, then polls KeyIsPressed for the input chosen by breakAction. A
 * qualifying press calls HideMessage to undo the show, and may queue nextTutorialMsg on
 * TutorialProcessor. The powerUp case instead opens the power-up screen and keeps updating until
 * the HUD leaves that state. isTriggered clears only once the camera is over 500 units away on x,
 * so a later pass can show the message again.
 */
using UnityEngine;



public class TutorialMessage : MonoBehaviour
{

    /// <summary>
    /// Chooses which input ends the message (see KeyIsPressed). ShowMessage swaps anyAction and
    /// animalForm for touchScreenUp when the player skin is Ghost. powerUpSliding is set internally
    /// after the power-up hint is dismissed, and later reverts to powerUp.
    /// </summary>
    public enum eBreakTutorialType { 
        anyAction,
        boarForm,
        eagleForm,
        grass,
		speedUp,            
        flying,            
        animalForm,
        powerUp,
        powerUpSliding,
        touchScreen,
        verticalControl,
        chooseControl,
        // Ghost action!
        touchScreenUp,
    };

    public MeshRenderer refMessageRender;
    public Texture2D backPictTexture;
    public TextAsset backPicture;
    public TextAsset backPictureAlt;
    public TextAsset[] backPictList;
    public TextAsset[] backPictAltList;
    /// <summary>
    /// Index into the current frame list; -1 means no frame animation, so Update never steps it (a
    /// single picture or no renderer).
    /// </summary>
    private int backFrame = -1;
    /// <summary>
    /// Frames per real-time second, because Update tests elapsed seconds times this value against
    /// 1: a value of 2 steps every half second.
    /// </summary>
    public float backFrameSpeed  = 1.0f;
    private float backFramePrevTime = 0.0f;
    public eBreakTutorialType breakAction;
    public Animation refHelpAnimation;
    public Animation animationEffect;
    /// <summary>
    /// Extra seconds of stillness after the help clip ends before it plays again.
    /// </summary>
    public float timeoutAnimation = 3.0f;
    public float animationEffectDelay = 0.6f;
    public AudioClip effectSound;
	public GameObject[] onShowActivate;
    public GameObject[] onHideDeactivate;
    public GameObject helpMessageText;

    /// <summary>
    /// In touchScreenUp, touching any of these holds off dismissal; in ShowMessage, their presence
    /// together with the free version suppresses onShowActivate.
    /// </summary>
    public TouchButtonSquare[] innerButtons;

    public TutorialMessage nextTutorialMsg;

    /// <summary>
    /// Latched on the first trigger entry so the message is not re-shown until Update sees the
    /// camera move out of range.
    /// </summary>
    private bool isTriggered = false;
    /// <summary>
    /// True while the message is on screen and during powerUpSliding; gates all per-frame work in
    /// Update.
    /// </summary>
    protected bool isUpdating = false;
    private Camera refCamera;

    private float prevTimer;

	private float aniEffectPrevTime = 0;
    
	/// <summary>
	/// Frames of input to ignore; -1 means input is live. From 2 it counts 2→1→0, stays at 0 while
	/// the key is held, and goes to -1 on release.
	/// </summary>
	private int waitReleaseButton = -1;
    /// <summary>
    /// Remembers whether control was on at show time, so HideMessage re-enables it only in that
    /// case.
    /// </summary>
    private bool isEnablePlayerControl = false;

    /// <summary>
    /// flyVertical value captured in ShowMessage; the verticalControl case compares against it.
    /// </summary>
    private float oldVerticalControlValue;
    
	// Use this for initialization
	void Awake() {
        isTriggered = false;
        isUpdating = false;
    }

	// Use this for initialization
	void Start() {
        refCamera = ScrollingCamera.instance.camera;
    }

    /// <summary>
    /// Steps the looping frame index and loads that picture into the renderer, wrapping to 0 past
    /// the end. For verticalControl under either acceleration style it cycles backPictAltList
    /// instead, which ShowMessage loaded in place of the main list.
    /// </summary>
    protected virtual void NextAnimFrame() {
        backFrame++;

        if (breakAction == eBreakTutorialType.verticalControl) { 
            if (GameInput.inputStyle == eInputStyle.eisAcceleration || 
                GameInput.inputStyle == eInputStyle.eisAcceleration2) {
                if (backFrame >= backPictAltList.Length) {
                    backFrame = 0;
                }
                GUtils.LoadPictImage(refMessageRender, backPictAltList[backFrame], ref backPictTexture);

                return;                        
            }
        }

        if (backFrame >= backPictList.Length) {
            backFrame = 0;
        }

        GUtils.LoadPictImage(refMessageRender, backPictList[backFrame], ref backPictTexture);
    }

    // Update is called once per frame
    public virtual void Update() {

        // While not showing, only the re-trigger distance is watched: a camera more than 500 units
        // left or right of this object clears isTriggered.
        if (!isUpdating) {
            if (isTriggered) {
                if (refCamera.transform.position.x < (transform.position.x-500) ||
                    refCamera.transform.position.x > (transform.position.x+500) ) {
                    isTriggered = false;
                }
            }
            
            return;
        }

		// Clips are advanced by hand from realtimeSinceStartup, which keeps running even when
		// Time.timeScale is 0, as set in the power-up branch below. The effect is rewound and
		// replayed once its time passes length plus animationEffectDelay.
		if (animationEffect != null) {
			if (animationEffect.isPlaying) {
				AnimationState anim = animationEffect[animationEffect.clip.name];
				anim.time += Time.realtimeSinceStartup - aniEffectPrevTime;
				if (anim.time >= anim.length+animationEffectDelay) {
					anim.time = 0.0f;
					animationEffect.Play();
				}
				aniEffectPrevTime = Time.realtimeSinceStartup;
			}
		}

		// With backFrameSpeed 2 and 0.6 s since the last step, 0.6 × 2 = 1.2 ≥ 1, so the next
		// frame loads and the timer restarts.
		if (backFrame >= 0) {
            if ((Time.realtimeSinceStartup - backFramePrevTime) * backFrameSpeed >= 1.0f) {
                backFramePrevTime = Time.realtimeSinceStartup;

                NextAnimFrame();
            }
        }

        if (refHelpAnimation != null) { 
            AnimationState anim = refHelpAnimation[refHelpAnimation.clip.name];
            anim.time += Time.realtimeSinceStartup - prevTimer;
            prevTimer = Time.realtimeSinceStartup;
            // Subtracting keeps the overshoot: with length 1, timeout 3 and time 4.1, time wraps
            // to 0.1 rather than 0.
            if (anim.time >= anim.length + timeoutAnimation)
            {
                anim.time -= anim.length + timeoutAnimation;
                refHelpAnimation.Play();
            }
        }

        // KeyIsPressed runs every frame even during the wait, so its side effects (leaving
        // powerUpSliding, re-arming the touchScreenUp wait) still happen.
        bool isPressed = KeyIsPressed();
        // A press counts only after the countdown reached 0 and the key was seen released, so
        // input already held when the message appeared cannot dismiss it.
        if (waitReleaseButton >= 0) {
            if (waitReleaseButton > 0 || isPressed == false) {
                waitReleaseButton--;    
            }
            return ;
        }


        if (isPressed) {
            HideMessage();

            // HideMessage cleared isUpdating, so it is set again here. The power-up screen opens
            // with no timeout and Time.timeScale is 0, and KeyIsPressed's powerUpSliding case ends
            // updating once the HUD leaves the power-up state.
            if (breakAction == eBreakTutorialType.powerUp) {
                 PowerUpScreen pwrUp = (PowerUpScreen)GuiGameHud.instance.powerUpScreen;
                 pwrUp.Enabled(true);
                 pwrUp.timeout = -1;
                 GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.powerUp);

                 TimeController.StopSlowMo(true);
                 Time.timeScale = 0.0f;

                 isUpdating     = true;
                 breakAction    = eBreakTutorialType.powerUpSliding; 
                  
                 prevTimer      = Time.realtimeSinceStartup;
                 if (animationEffect) {
                     animationEffect.Stop();
                     animationEffect.gameObject.SetActiveRecursively(false);
                 }
                 
                 if (helpMessageText != null) {
                    helpMessageText.SetActiveRecursively(true);
                 }
            }

            // Queues the follow-up message to appear two Update frames later.
            if (nextTutorialMsg != null && TutorialProcessor.instance != null) {
                TutorialProcessor.instance.SetNextTimeTutor(nextTutorialMsg, 2);
            }
        }
    }

    /// <summary>
    /// Maps breakAction to a condition over GameInput buttons or raw touch/key input. speedUp and
    /// flying need both of their buttons held at once, while anyAction and animalForm accept any
    /// one of theirs.
    /// </summary>
    protected virtual bool KeyIsPressed() {
        bool isEvent = false;
        switch (breakAction) {
            case eBreakTutorialType.anyAction:
                isEvent =   GameInput.GetButton(eGameInputButton.flyVertical) ||
                            GameInput.GetButton(eGameInputButton.growing) ||
                            GameInput.GetButton(eGameInputButton.skinBoar) ||
                            GameInput.GetButton(eGameInputButton.skinEagle);
                break;
            case eBreakTutorialType.boarForm:
                isEvent = GameInput.GetButton(eGameInputButton.skinBoar);
                break;
            case eBreakTutorialType.eagleForm:
                isEvent = GameInput.GetButton(eGameInputButton.skinEagle);
                break;
            case eBreakTutorialType.grass:
                isEvent = GameInput.GetButton(eGameInputButton.growing);
                break;
            case eBreakTutorialType.speedUp:
                isEvent = GameInput.GetButton(eGameInputButton.speedup) && GameInput.GetButton(eGameInputButton.skinBoar);
                break;
            case eBreakTutorialType.flying:
                isEvent = GameInput.GetButton(eGameInputButton.flyVertical) && 
                          GameInput.GetButton(eGameInputButton.skinEagle);
                break;
            case eBreakTutorialType.animalForm:
                isEvent = GameInput.GetButton(eGameInputButton.skinEagle) ||
                          GameInput.GetButton(eGameInputButton.skinBoar);
                break;
            case eBreakTutorialType.powerUp:
                isEvent = GameInput.GetButton(eGameInputButton.powerUp);
                break;
            case eBreakTutorialType.powerUpSliding:
                // Never returns true; it only stops updating once the HUD has left the power-up
                // state, and is the power-up hint again for the next entry of its trigger.
                if (GuiGameHud.instance.GetGuiState() != GuiGameHud.eGuiGameHudState.powerUp) {
                    isUpdating = false;
                    breakAction = eBreakTutorialType.powerUp;
                    if (helpMessageText != null) {
                        helpMessageText.SetActiveRecursively(false);
                    }
                }
                break;

            case eBreakTutorialType.touchScreen:
                isEvent = Input.touchCount > 0 || Input.anyKey;
                break;

            // Ghost action!
            case eBreakTutorialType.touchScreenUp:
                // Fires once nothing is touched or held. While input remains, touching an inner
                // button arms a three-frame wait, and any wait already counting is reset to 3, so
                // dismissal is pushed back until input stops.
                isEvent = Input.touchCount == 0 && Input.anyKey == false;
                if (!isEvent) {
                    if (innerButtons != null) {
                        foreach (TouchButtonSquare curBut in innerButtons) {
                            if (curBut.IsTouched) {
                                waitReleaseButton = 3;
                                break;
                            } 
                        } 
                    }
                    if (waitReleaseButton > 0) {
                        waitReleaseButton = 3;
                    }
                }
                break;


            // Control vertical movement!
            case eBreakTutorialType.verticalControl:
                // Compares the squared change from the captured value with 0.5: from 0 to 0.8
                // gives 0.64 and ends the message, while 0.7 gives 0.49 and does not.
                float valControl = oldVerticalControlValue - GameInput.GetButtonValue(eGameInputButton.flyVertical);
                isEvent = valControl*valControl > 0.5f;
                break;
        }
        
        return isEvent;
    }

    void OnTriggerEnter(Collider other) {
        if (!isTriggered) {
            isTriggered = true;
            ShowMessage();
        }
    }

    // Hide tutorial message!
    public virtual void HideMessage() {
        // Undoes ShowMessage: ends the pause, restores player control only if it was on before,
        // hides the renderer, animations and help objects, and returns the HUD to game state with
        // the pause screen enabled.
        TimeController.StartPause(false);

        if (isEnablePlayerControl)
            PlayerController.instance.DisableController(false);

        // Hidden tutor screen!
        if (refMessageRender != null) {
            refMessageRender.gameObject.SetActiveRecursively(false);
        }

        isUpdating = false;
        GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);
        GuiGameHud.instance.pauseScreen.Enabled(true);

        if (refHelpAnimation) { 
            refHelpAnimation.Stop();
            refHelpAnimation.gameObject.SetActiveRecursively(false);
        }

        if (onHideDeactivate != null) {
            for (int i=0; i < onHideDeactivate.Length; i++) {
                onHideDeactivate[i].SetActiveRecursively(false);
            }
        }

        if (helpMessageText != null) {
            helpMessageText.SetActiveRecursively(false);
        }

        // Reveals the taught control again for the boar, eagle and power-up cases;
        // TutorialProcessor.Start hides these controls at the start.
        switch (breakAction) {
        case eBreakTutorialType.boarForm:
            GameInput.instance.HideControl(eGameInputButton.skinBoar, false);
            break;
        case eBreakTutorialType.eagleForm:
            GameInput.instance.HideControl(eGameInputButton.skinEagle, false);
            break;
        case eBreakTutorialType.powerUp:
            GameInput.instance.HideControl(eGameInputButton.powerUp, false);
            break;
        }
    }




    public virtual void ShowMessage() {
        // Records player control before turning it off, so HideMessage can restore the earlier
        // state.
        gameObject.SetActiveRecursively(true);
        TimeController.StartPause(true);

        isEnablePlayerControl = PlayerController.instance.IsEnableControl(); 
        if (isEnablePlayerControl)
            PlayerController.instance.DisableController(true);

        // A non-empty backPictList starts frame animation at 0; otherwise backFrame stays -1 and
        // backPicture is shown alone, if set.
        if (refMessageRender != null) {
            backFrame = -1;
            if (backPictList != null && backPictList.Length > 0) {
                GUtils.LoadPictImage(refMessageRender, backPictList[0], ref backPictTexture);
                backFrame = 0;
                backFramePrevTime = Time.realtimeSinceStartup;
            } else if (backPicture != null) {
                GUtils.LoadPictImage(refMessageRender, backPicture, ref backPictTexture);
            }
            refMessageRender.gameObject.SetActiveRecursively(true);
        }

        isUpdating = true;
        // Ignores input for two frames plus a release; see waitReleaseButton.
        waitReleaseButton = 2;
        
        GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.tutorial);


        // Ghost change action!
        if (LevelAttributes.instance.PlayerSkin == EPlayerSkin.Ghost) {
            if (breakAction == eBreakTutorialType.animalForm || breakAction == eBreakTutorialType.anyAction) {
                breakAction = eBreakTutorialType.touchScreenUp;
            }
        }

        // Screen position of the taught HUD button (its matrix applied to the origin);
        // animationEffect is moved there. It stays at zero for cases without a single button.
        Vector3 vButt = Vector3.zero;
        switch (breakAction) { 
            case eBreakTutorialType.boarForm:
                GameInput.instance.HideControl(eGameInputButton.skinBoar, false);
                vButt = GuiGameHud.instance.buttonBoar.transformMatrix.MultiplyPoint(Vector3.zero);
                break;
            case eBreakTutorialType.eagleForm:
                GameInput.instance.HideControl(eGameInputButton.skinEagle, false);
                vButt = GuiGameHud.instance.buttonEagle.transformMatrix.MultiplyPoint(Vector3.zero);
                break;
            case eBreakTutorialType.grass:
                GameInput.instance.HideControl(eGameInputButton.growing, false);
                vButt = GuiGameHud.instance.buttonGrass.transformMatrix.MultiplyPoint(Vector3.zero);
                break;
            case eBreakTutorialType.animalForm:
                GameInput.instance.HideControl(eGameInputButton.skinBoar, false);
                GameInput.instance.HideControl(eGameInputButton.skinEagle, false);
                break;
            case eBreakTutorialType.anyAction:
                GameInput.instance.HideControl(eGameInputButton.skinBoar, false);
                GameInput.instance.HideControl(eGameInputButton.skinEagle, false);
                break;

            case eBreakTutorialType.powerUp:
                GameInput.instance.HideControl(eGameInputButton.powerUp, false);
                GuiGameHud.instance.powerUpScreen.Enabled(false);
                // Tops up gemSummary by the gems still missing for ghostCost; with a cost of 5 and
                // 2 gems banked, 3 are added.
                int powerQty = GuiGameHud.ghostCost-GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gemSummary);
                if (powerQty > 0) {
                    GameStatistic.instance.AddItem(GameStatistic.eStatisticItem.gemSummary, powerQty);
                }


                GuiGameHud.UpdateCrystalProgress();
                vButt = GuiGameHud.instance.buttonPwrUpGhost.transformMatrix.MultiplyPoint(Vector3.zero);
                break;
                
            // Under either acceleration style, the help animation is dropped and the alternative
            // pictures replace the main ones, with the same list-or-single-picture rule as above.
            case eBreakTutorialType.verticalControl:
                // Hide animation help for control!
                if (GameInput.inputStyle == eInputStyle.eisAcceleration || 
                    GameInput.inputStyle == eInputStyle.eisAcceleration2)  {

                    refHelpAnimation = null;

                    backFrame = -1;
                    if (refMessageRender != null) {
                        if (backPictAltList != null && backPictAltList.Length > 0) {
                            GUtils.LoadPictImage(refMessageRender, backPictAltList[0], ref backPictTexture);
                            backFrame = 0;
                            backFramePrevTime = Time.realtimeSinceStartup;
                        } else if (backPictureAlt != null) { 
                            GUtils.LoadPictImage(refMessageRender, backPictureAlt, ref backPictTexture);
                        }
                    }
                }
                // Baseline for the verticalControl test in KeyIsPressed.
                oldVerticalControlValue = GameInput.GetButtonValue(eGameInputButton.flyVertical);
                break;
        }

        GuiGameHud.instance.pauseScreen.Enabled(false);


        if (animationEffect) {
            animationEffect.gameObject.SetActiveRecursively(true);
            // Only x and y follow the button; the effect keeps its own z.
            animationEffect.transform.position = new Vector3(vButt.x, vButt.y, animationEffect.transform.position.z);
            animationEffect.Play();
			aniEffectPrevTime = Time.realtimeSinceStartup;
        }

        if (refHelpAnimation != null) {
            SetupHelpAnimPosition();
            refHelpAnimation.gameObject.SetActiveRecursively(true);
            refHelpAnimation.Play();

            prevTimer = Time.realtimeSinceStartup;
        }

        if (effectSound) {
            SoundEnvironment.Launch2DSound(effectSound, 1.0f, 0);
        }

        // These objects stay inactive when innerButtons is non-empty and
        // ChooseLevelGUI.IsFreeVersion returns true.
        if (onShowActivate != null) {

            bool isDisableButtons = false;
            if (innerButtons != null && innerButtons.Length > 0) {
                if (ChooseLevelGUI.IsFreeVersion()) {
                    isDisableButtons = true;
                }
            }
            if (isDisableButtons == false) {
                for (int i=0; i < onShowActivate.Length; i++) {
                    onShowActivate[i].SetActiveRecursively(true);
                }
            }
        }
    }


    private void SetupHelpAnimPosition() {
        // Nothing to do!
    }

    /// <summary>
    /// Re-arms the same two-frame, release-gated input wait that ShowMessage sets, so the current
    /// press is ignored.
    /// </summary>
    public void SkipTutorAction() {
        waitReleaseButton = 2; 
    }
}
