/*
 * Turns touches, device tilt and hardware keys into a vertical stick value and eagle/boar form
 * choices, and draws the matching on-screen buttons. Awake places every button on screen from the
 * GUI camera and keeps the one instance in a static field. All the static accessors read the state
 * held in that instance. Each frame, Update and UpdateAfterCamera poll the touches through
 * UpdateInputStates, which clears the touch zones, refills them from FindButtonByPos and then
 * derives stickPower and the button states. Other code reads those results through
 * GetJoystickValue and GetButtonState. menuState decides what draws: OnPreRender draws the HUD
 * quads in the game and tutorial states, and OnGUI hands the frame to a modal screen in the
 * others. SetGuiState saves the hidden flags of some buttons when play is left and restores them
 * when play resumes.
 */
using UnityEngine;

public class GuiGameHud : MonoBehaviour
{
    /// <summary>
    /// Gem count needed for one ghost power-up. UpdateInGameHud compares the gem total against it,
    /// and UpdateCrystalProgress divides by it, so it must not be zero.
    /// </summary>
    public static int ghostCost = 50;
   
	/// <summary>
	/// Distance from the GUI camera, passed as z to ScreenToWorldPoint, at which every button quad
	/// is placed.
	/// </summary>
	public static float guiZPlane = 100.0f;    

    [System.Serializable]
    public class AccelerationParameters
    {
        [System.NonSerialized]
        public float baseAc;
        /// <summary>
        /// Awake sets mul to 1/maxDelta. With the default 0.3, a tilt change of 0.3 radians moves
        /// the stick by a full 1.0 before clamping.
        /// </summary>
        public float maxDelta = 0.3f;
        /// <summary>
        /// Dead zone in radians for eisAcceleration. Smaller changes leave baseAc in place, so slow
        /// drift builds up until it passes this value.
        /// </summary>
        public float minDelta = 0.05f;
        /// <summary>
        /// In eisAcceleration2 the stick rises linearly between minDelta2 and maxDelta2. For
        /// example, with 0.1 and 0.3, a tilt of 0.2 gives (0.2-0.1)/(0.3-0.1) = 0.5.
        /// </summary>
        public float maxDelta2 = 0.3f;
        public float minDelta2 = 0.1f;
        [System.NonSerialized]
        public float mul = 1.0f/3.0f;
        [System.NonSerialized]
        public float prevSign = 1.0f;
    }
    
    public AccelerationParameters accelParam;
    
    [System.Serializable]
    public class ButtonParams
    {
        /// <summary>
        /// Percent of the camera's pixel size. pos (50, 10) on a 1024x768 camera gives the pixel
        /// (512, 76) after flooring.
        /// </summary>
        public Vector2 pos; // position
        /// <summary>
        /// Used both as the quad's world scale and as the base size, in pixels, of the touch
        /// square.
        /// </summary>
        public float buttonSize = 128;
        public Texture2D imageOff;
        public Texture2D imageOn;
        public Texture2D imageDisable;
        public Material imageMaterial;
        /// <summary>
        /// Resizes only the touch square, not the drawn quad.
        /// </summary>
        public float touchZoneScale = 1.0f;

        /// <summary>
        /// Set through SetState, which changes only the state. ChangeButtonState also swaps the
        /// material texture, so it keeps the image and the state in step.
        /// </summary>
        private eButtonState _state;

        [System.NonSerialized]
        public Matrix4x4 transformMatrix;
        [System.NonSerialized]
        public Vector2 vMinBound;
        [System.NonSerialized]
        public Vector2 vMaxBound;        
        
        public eButtonState State()
        {
            return _state; 
        }
        
        public void SetState(eButtonState st)
        {
            _state = st;
        }
        
        /// <summary>
        /// Computes the screen pixel centre from pos, then the world matrix at that point. It also
        /// builds a square hit box around the same centre, so the drawn quad and the touch zone
        /// share one centre.
        /// </summary>
        public void CalculateTransformMatrix(Camera cam)
        {
            // Flooring snaps the centre to a whole pixel. The hit bounds are built from this
            // floored point.
            Vector3 vScrPos = new Vector3(Mathf.Floor(cam.pixelWidth * 1.0f/100.0f * pos.x),
				                          Mathf.Floor(cam.pixelHeight * 1.0f/100.0f * pos.y),
                                          GuiGameHud.guiZPlane);
            // z = guiZPlane puts the world point at that distance in front of the camera.
            Vector3 worldCenter = cam.ScreenToWorldPoint(vScrPos);
            transformMatrix.SetTRS(
                worldCenter, 
                Quaternion.identity, 
                new Vector3(buttonSize, buttonSize, 1.0f));
                
            // Half the side of the hit square, scaled by pixel height over 768. With buttonSize
            // 128, scale 1 and height 768 this gives 64, a 128-pixel square; at height 1536 it
            // gives 128. Both axes use the same value, so the zone stays square whatever the
            // aspect ratio.
            Vector2 vBoundDelta = buttonSize * touchZoneScale * 0.5f * (cam.pixelHeight/768.0f) * Vector2.one;
            vBoundDelta.x = Mathf.Floor(vBoundDelta.x);
            vBoundDelta.y = Mathf.Floor(vBoundDelta.y);
            // The bounds are centred on the floored screen position.
            vMinBound = (Vector2)vScrPos - vBoundDelta;
            vMaxBound = (Vector2)vScrPos + vBoundDelta;
        }
        
        /// <summary>
        /// The edges count as inside, because only strictly smaller or larger coordinates are
        /// rejected.
        /// </summary>
        public bool IsPointIntoSquare(Vector2 touchPos)
        {
            if( touchPos.x  < vMinBound.x ||
                touchPos.x  > vMaxBound.x ||
                touchPos.y  < vMinBound.y ||
                touchPos.y  > vMaxBound.y )
            {
                return false;
            }
            
            return true;
        }
    }
    
    /// <summary>
    /// Each button must be assigned in the inspector. Awake calls methods on all of them except
    /// buttonGrass and buttonSpeedup, whose matrices it still computes.
    /// </summary>
    public ButtonParams buttonGrass;
    public ButtonParams buttonSpeedup;
    public ButtonParams buttonEagle;
    public ButtonParams buttonBoar;
    public ButtonParams buttonPause;
    public ButtonParams buttonUp;
    public ButtonParams buttonDown;
    
    [System.Serializable]
    public class JoystickParams
    {
        [System.NonSerialized]
        public eButtonState state;
        /// <summary>
        /// Vertical finger travel, in pixels, that flips the joystick target in the eisJoystick
        /// style.
        /// </summary>
        public float minDelta = 20f;
        [System.NonSerialized]
        public float stickPower = 0.0f;
        [System.NonSerialized]
        public float stickPowerBase = 0.0f;
    }
    
    public JoystickParams joystickVertical;
    
    [System.Serializable]
    public class MessageString
    {
        public TextMesh textMesh;
        public float fadeinTime = 0.2f;
        public float fadeoutTime = 0.7f;
        public float changingTime = 0.5f;
        /// <summary>
        /// Extra scale added at the start of the changing state, which shrinks back to none. The
        /// default 0.5 starts the text at 1.5x and eases it to 1.0x over changingTime.
        /// </summary>
        public Vector2 changingScale = 0.5f * Vector2.one;

        [System.NonSerialized]
        public eMessageStringState state = eMessageStringState.disable;
        [System.NonSerialized]
        public float showingTime = 5.0f;
        [System.NonSerialized]
        public float timefollow = -1;

        public Color colorCommon = new Color(1.0f, 0.875f, 0.215f);
        public Color colorGood = Color.green;
        public Color colorEvil = Color.red;

        public enum eMessageStringState
        {
            disable,
            fadein,
            visible,
            fadeout,
            changing
        };
    }
    
    public MessageString messageString;

    public ButtonParams buttonPwrUpGhost;
    
    [System.Serializable]
    public class ZoneActivity
    {
        public bool actively = false;
        public Vector2 deltaPos;
        public Vector2 pos;
        public Vector2 basePos;
    }
    
    private ZoneActivity zoneAction = new ZoneActivity();
    private ZoneActivity zoneBird = new ZoneActivity();
    private ZoneActivity zoneBoar = new ZoneActivity();
    private ZoneActivity zoneFlyUp = new ZoneActivity();
    private ZoneActivity zoneFlyDown = new ZoneActivity();
    
    /// <summary>
    /// Pixel width of the GUI camera, taken in Awake. Half of it splits the screen into the boar
    /// zone on the left and the eagle zone on the right.
    /// </summary>
    private float guiScreenWidth = 1024;
    
    /// <summary>
    /// World height mapped to a stick of -1 when fly form begins under eisAcceleration.
    /// </summary>
    public float minFlyHeight = -300f;
    
    /// <summary>
    /// vertical and none have no ButtonParams, and GetButtonParams returns null for them.
    /// </summary>
    public enum eButtonID
    {
        none,
        grass,
        speedup,
        eagle,
        boar,
        pause,
        vertical,
        up,
        down,
        powerUpGhost
    }

    /// <summary>
    /// hidden buttons are neither drawn nor hit tested. Inactive, activated and disabled buttons
    /// are drawn with imageOff, imageOn and imageDisable respectively.
    /// </summary>
    public enum eButtonState
    {
        hidden,
        inactive,
        activated,
        disabled
    }

    private enum eFormChoosed
    {
        none,
        eagle,
        boar
    }

    /// <summary>
    /// Current value is held in menuState. It picks the OnGUI screen and decides whether
    /// OnPreRender draws the HUD buttons.
    /// </summary>
    public enum eGuiGameHudState
    {
        game,
        pause,
        levelComplete,
        powerUp,
        qte,
        tutorial,
        disable
    }

    public enum eMessageType
    {
        common,
        good,
        evil
    }

    /// <summary>
    /// Chosen each frame by GetControlForm. It gates which buttons are drawn and which touch zones
    /// FindButtonByPos checks.
    /// </summary>
    private enum eControlForm
    {
        disable,
        boarAndEagle,
        EagleAndFly,
        onlyFly
    }

    /// <summary>
    /// Hidden flags of the boar, eagle and ghost buttons, saved when leaving the game state and
    /// restored on re-entering it.
    /// </summary>
    private class StoredButtonState
    {
        public bool isHiddenBoar;
        public bool isHiddenEagle;
        public bool isHiddenGhost;
    }
    
    private eFormChoosed formChoosed = eFormChoosed.none;
    private eControlForm curControlForm = eControlForm.boarAndEagle;
    /// <summary>
    /// Last seen IsFlyForm value. The stick is re-seeded only on the frame the value changes to
    /// true.
    /// </summary>
    private bool prevFlyForm = false;
    private StoredButtonState storedButton = new StoredButtonState();
    
    private GUIText unlockContentGUI = null;
    /// <summary>
    /// Seconds left to show the unlock text. -1 means it is not showing.
    /// </summary>
    private float unlockContentVisibleTime = -1f;
    
    public float mulViewportToStickPower = 0.2f;
    public static float mulStickPow = 1.5f;
    private eGuiGameHudState menuState = eGuiGameHudState.game;
    /// <summary>
    /// When true, OnGUI and OnPreRender draw nothing, and UpdateInGameHud skips its ghost and pause
    /// transitions.
    /// </summary>
    private bool isDisableGUI = false;
    private float guiTimeFollow = 0.0f;
    
    public GuiScreen levelCompleteScreen = null;
    public GuiScreen pauseScreen = null;
    public GuiScreen powerUpScreen = null;
    public GuiScreen qteScreen = null;

    public TutorialMessage deathMsgHelp = null;
	public BaseProgress berryProgress = null;

    /// <summary>
    /// Drawn before and after the buttons in OnPreRender, so pre-rendered objects sit under the
    /// buttons and post-rendered ones over them.
    /// </summary>
    public InnerRenderingObject[] preRenderedList;
    public InnerRenderingObject[] postRenderedList;
    public GUISkin guiSkin;

    public TextMesh grassTextMesh;
    public MeshRenderer berryPicture;
    public Material berryBlinkMaterial;
    private bool isExtraPointsMode = false;
    /// <summary>
    /// Seconds left of the berry blink, counted down in UpdateAfterCamera. The fraction
    /// berryBlinkTime/berryBlinkTimeMax drives the colour from the blink colour back to the normal
    /// one.
    /// </summary>
    private float berryBlinkTime = 0;
    private float berryBlinkTimeMax = 0;
    public float berryBlinkTimeout = 0.5f;
    public Color berryColor = Color.magenta;
    public Color berryBlinkColor = Color.white;
    /// <summary>
    /// While set, returning to the game state does not show the grass counter again.
    /// </summary>
    private bool grassDontShow = false;

    private static GuiGameHud _singleton;
    public ProgressBar levelProgress = null;
    public CounterUI scoreCounter = null;
    public ProgressOnButton ghostProgress = null;
    
    /// <summary>
    /// Passing true hides the counter now. Passing false only clears the flag, so the objects
    /// return later through SetGrassCounters or SetGuiState(game).
    /// </summary>
    public void DisableGrassGUI(bool isDisable)
    {
        grassDontShow = isDisable;
        if(isDisable)
        {
            grassTextMesh.gameObject.active = false;
            berryPicture.gameObject.active = false;
        }
    }
    
    /// <summary>
    /// Falls back to the first GuiGameHud in the scene when the field is unset or refers to a
    /// destroyed object, since the Unity bool test treats both as false.
    /// </summary>
    public static GuiGameHud instance
    {
        get
        {
            if( !_singleton )
            {
                _singleton = FindObjectOfType(typeof(GuiGameHud)) as GuiGameHud;
            }

            return _singleton;
        }
    }
    
    /// <summary>
    /// State to restore on DisableGUI(false). It is static, so it survives the instance.
    /// </summary>
    static public eGuiGameHudState oldDisableState = eGuiGameHudState.disable;

    /// <summary>
    /// Saves the current state and switches to disable. A second disable call is ignored, so the
    /// saved state is not overwritten with disable. SetGuiState has no entry branch for disable, so
    /// only the leave actions of the old state run. Restoring goes through SetGuiState, which can
    /// refuse pause, levelComplete, powerUp or qte when their screen is missing or not enabled.
    /// </summary>
    static public void DisableGUI(bool isDisable)
    {
        if(_singleton == null)
        {
            _singleton = instance;
        } 
        
        if(_singleton != null)
        {
            if(isDisable && _singleton.menuState != eGuiGameHudState.disable)
            {
                oldDisableState = _singleton.menuState; 
                _singleton.SetGuiState(eGuiGameHudState.disable);
            }

            if(!isDisable)
            {
                _singleton.SetGuiState(oldDisableState);
            }
        } 
    }
    
    private void Awake()
    {
        // Set first, so static helpers called during the rest of startup find this instance.
        _singleton = this;
        isExtraPointsMode = false;
        grassTextMesh.gameObject.active = false;
        berryPicture.gameObject.active = false;
        // Starts the counter below the extra threshold. 0 writes the text "300" and leaves the
        // counter hidden.
        SetGrassCounters(0, 0);

        // Requires a child named HUDUnlockContent with a GUIText. It stays hidden until
        // UnlockContent runs.
        unlockContentGUI = transform.Find("HUDUnlockContent").gameObject.GetComponent<GUIText>();
        unlockContentGUI.gameObject.SetActiveRecursively(false);
        unlockContentVisibleTime = -1;

        buttonPause.SetState(eButtonState.inactive);
        // The ghost button goes through ChangeButtonState so its material also gets imageOff. The
        // others only change state.
        ChangeButtonState(eButtonID.powerUpGhost, eButtonState.inactive);
        buttonEagle.SetState(eButtonState.inactive);
        buttonBoar.SetState(eButtonState.inactive);
        buttonUp.SetState(eButtonState.inactive);
        buttonDown.SetState(eButtonState.inactive);
        
        // The GUI camera is the one on this object. Its size fixes every button's position and hit
        // square, and it is read only here.
        Camera guiCamera = camera;
        guiScreenWidth = guiCamera.pixelWidth;
        buttonGrass.CalculateTransformMatrix(guiCamera);
        buttonSpeedup.CalculateTransformMatrix(guiCamera);
        buttonEagle.CalculateTransformMatrix(guiCamera);
        buttonBoar.CalculateTransformMatrix(guiCamera);
        buttonPause.CalculateTransformMatrix(guiCamera);
        buttonUp.CalculateTransformMatrix(guiCamera);
        buttonDown.CalculateTransformMatrix(guiCamera);
        buttonPwrUpGhost.CalculateTransformMatrix(guiCamera);
        
        if( ghostProgress )
        {
            // Multiplying the origin by the matrix gives its translation, which is the ghost
            // button's world centre.
            ghostProgress.transform.position = buttonPwrUpGhost.transformMatrix.MultiplyPoint(Vector3.zero);
        }
        
        // Must follow the inspector values, because eisAcceleration scales each tilt step by this
        // factor.
        accelParam.mul = 1.0f/accelParam.maxDelta;
    }

    /// <summary>
    /// Input and HUD timers advance only in game and tutorial. The blink and the message run in
    /// game only, so in pause and the other states they freeze where they are.
    /// </summary>
    public void UpdateAfterCamera()
    {
        switch( menuState )
        {
            case eGuiGameHudState.game:
                UpdateInGameHud();
                if(berryBlinkTime > 0)
                {
                    // The clamp stops at zero. For example, with berryBlinkTimeout 0.5, flerp is
                    // 0.5 after 0.25 s and reaches 0 at the end, leaving the normal colours.
                    berryBlinkTime = Mathf.Clamp(berryBlinkTime-Time.deltaTime, 0, berryBlinkTime);
                    float flerp = berryBlinkTime/berryBlinkTimeMax;
                    berryPicture.material.color = Color.Lerp(berryColor, berryBlinkColor, flerp);
                    grassTextMesh.renderer.material.color = Color.Lerp(Color.magenta, Color.white, flerp);
                }
                // A null textMesh or the disable state skips the message update entirely.
                if(messageString.textMesh != null && messageString.state != MessageString.eMessageStringState.disable)
                {
                    UpdateMessageString();
                } 
                break;

            case eGuiGameHudState.tutorial:
                UpdateInGameHud();
                break;

        }
    }
    
    /// <summary>
    /// Level progress is the player's x divided by the level's right bound, with the bound raised
    /// to at least 1 to avoid division by zero. For example, x 250 with xMax 1000 gives 0.25.
    /// </summary>
    void Update() 
    {
        if( levelProgress )
        {
            float levelWidth = LevelAttributes.instance.bounds.xMax;
            if(levelWidth < 1)
            {
                levelWidth = 1;
            }
            
            levelProgress.SetProgress(
                Mathf.Clamp01(PlayerController.instance.transform.position.x/levelWidth));
        }
        
        UpdateAfterCamera();
    }

    /// <summary>
    /// isAddition starts with the pop-in scale at full alpha; otherwise the text fades in from
    /// alpha 0. Both paths reset timefollow and overwrite the text, so a message already on screen
    /// restarts with the new text. The colour is set before showing, and any other messageType
    /// keeps the current colour.
    /// </summary>
    public static void ShowMessageString(string text, float timeout, bool isAddition, eMessageType messageType)
    {
        MessageString ms = _singleton.messageString;
        switch(messageType)
        {
            case eMessageType.common:
                ms.textMesh.renderer.material.color = ms.colorCommon;
                break;

            case eMessageType.good:
                ms.textMesh.renderer.material.color = ms.colorGood;
                break;

            case eMessageType.evil:
                ms.textMesh.renderer.material.color = ms.colorEvil;
                break;
        }

        if(isAddition)
        {
            ms.state = MessageString.eMessageStringState.changing;
            GUtils.SetLocalScale2D(ms.textMesh.transform, 1.0f + ms.changingScale.x, 1.0f + ms.changingScale.y);
            GUtils.SetRendererAlpha(ms.textMesh.renderer, 1.0f);
        }
        else
        {
            ms.state = MessageString.eMessageStringState.fadein;
            GUtils.SetLocalScale2D(ms.textMesh.transform, 1.0f, 1.0f);
            GUtils.SetRendererAlpha(ms.textMesh.renderer, 0.0f);
        }
        ms.textMesh.gameObject.active = true;
        ms.textMesh.text = text;
        ms.showingTime = timeout;
        ms.timefollow = 0.0f;
    }
    
    /// <summary>
    /// Advances the message by one frame. The order is fadein, visible, fadeout, disable, and
    /// changing leads into visible. With the defaults, a fade-in message lasts 0.2 + timeout + 0.7
    /// s, and a changing one lasts 0.5 + timeout + 0.7 s.
    /// </summary>
    private void UpdateMessageString()
    {
        messageString.timefollow += Time.deltaTime;
        
        switch( messageString.state)
        {
            case MessageString.eMessageStringState.fadein:
                if( messageString.timefollow < messageString.fadeinTime )
                {
                    GUtils.SetRendererAlpha(
                        messageString.textMesh.renderer,
                        Mathf.Clamp01(messageString.timefollow/messageString.fadeinTime));
                }
                else
                {
                    messageString.state = MessageString.eMessageStringState.visible;
                    // Carrying the overshoot over measures the visible period from the exact end
                    // of the fade-in, not from the frame that noticed it.
                    messageString.timefollow -= messageString.fadeinTime;
                    GUtils.SetRendererAlpha(
                        messageString.textMesh.renderer, 1.0f);
                }
            break;

            case MessageString.eMessageStringState.visible:
                if(messageString.timefollow >= messageString.showingTime)
                {
                    // A fadeoutTime of zero or less hides the text at once and keeps it out of the
                    // fade divisions.
                    if(messageString.fadeoutTime > 0)
                    {
                        messageString.state = MessageString.eMessageStringState.fadeout;
                        messageString.timefollow = 0.0f;
                        GUtils.SetRendererAlpha(
                            messageString.textMesh.renderer,
                            Mathf.Clamp01(1.0f - messageString.timefollow/messageString.fadeoutTime));
                    }
                    else
                    {
                        messageString.state = MessageString.eMessageStringState.disable;
                        messageString.textMesh.gameObject.active = false;
                        // The alpha is left at 1 after hiding, so a later pop-in show starts
                        // opaque.
                        GUtils.SetRendererAlpha(
                            messageString.textMesh.renderer, 1.0f);
                    }
                }
            break;

            case MessageString.eMessageStringState.fadeout:
                if( messageString.timefollow < messageString.fadeoutTime )
                {
                    GUtils.SetRendererAlpha(
                        messageString.textMesh.renderer,
                        Mathf.Clamp01(1.0f - messageString.timefollow/messageString.fadeoutTime));
                }
                else
                {
                    messageString.state = MessageString.eMessageStringState.disable;
                    messageString.textMesh.gameObject.active = false;
                    GUtils.SetRendererAlpha(
                        messageString.textMesh.renderer, 1.0f);
                }
            break;

            case MessageString.eMessageStringState.changing:
                if(messageString.timefollow < messageString.changingTime)
                {
                    // The factor runs from 1 to 0. Halfway through, with changingScale 0.5, the
                    // text is at 1.25x.
                    float scale = Mathf.Clamp01(1.0f - messageString.timefollow/messageString.changingTime);
                    GUtils.SetLocalScale2D(messageString.textMesh.transform, 
                                           1.0f + messageString.changingScale.x * scale, 
                                           1.0f + messageString.changingScale.y * scale);
                }
                else
                {
                    messageString.state = MessageString.eMessageStringState.visible;
                    messageString.timefollow = 0.0f;
                    GUtils.SetLocalScale2D(messageString.textMesh.transform, 1.0f, 1.0f);
                }
            break;            
        }
    }
    
    /// <summary>
    /// Only modal screens draw here. The game, tutorial and disable states have no case, because
    /// their HUD is drawn in OnPreRender.
    /// </summary>
    void OnGUI()
    {
        if(isDisableGUI)
        {
            return;
        }
        
        switch( menuState )
        {

            case eGuiGameHudState.pause:
                if(pauseScreen != null)
                {
                    pauseScreen.UpdateInGUI();
                }
            break;
        
            case eGuiGameHudState.levelComplete:
                if(levelCompleteScreen != null)
                {
                    levelCompleteScreen.UpdateInGUI();
                }
            break;

            case eGuiGameHudState.powerUp:
                if(powerUpScreen != null)
                {
                    powerUpScreen.UpdateInGUI();
                }
            break;

            case eGuiGameHudState.qte:
                if(qteScreen != null)
                {
                    qteScreen.UpdateInGUI();
                }
            break;
            
        }
    }
    
    /// <summary>
    /// Immediate-mode draw before the GUI camera renders. Later draws cover earlier ones, so the
    /// order is the pre list, pause, ghost, eagle, boar, up/down, then the post list.
    /// </summary>
    void OnPreRender()
    {
        if(isDisableGUI)
        {
            return;
        }
            
        switch( menuState )
        {
            case eGuiGameHudState.game:
            case eGuiGameHudState.tutorial:
                foreach( InnerRenderingObject ro in preRenderedList )
                {
                    ro.DoRender();
                }
                
                if(buttonPause.State() != eButtonState.hidden)
                {
                    DrawInputButtons(buttonPause);
                }
                
                if(buttonPwrUpGhost.State() != eButtonState.hidden)
                {
                    DrawInputButtons(buttonPwrUpGhost);
                }

                // The eagle button belongs to the boarAndEagle and EagleAndFly forms, and the boar
                // button to boarAndEagle only.
                if(curControlForm == eControlForm.boarAndEagle || curControlForm == eControlForm.EagleAndFly)
                {
                    if(buttonEagle.State() != eButtonState.hidden)
                    {
                        DrawInputButtons(buttonEagle);
                    }
                }
                
                if(curControlForm == eControlForm.boarAndEagle)
                {
                    if(buttonBoar.State() != eButtonState.hidden)
                    {
                        DrawInputButtons(buttonBoar);
                    }
                }
                
                // The up and down buttons are drawn in game only, not in tutorial.
                if(menuState == eGuiGameHudState.game)
                {
                    if( curControlForm == eControlForm.EagleAndFly
                     || curControlForm == eControlForm.onlyFly )
                    {
                        bool isUp = true;
                        if(isUp)
                        {
                            if(buttonUp.State() != eButtonState.hidden)
                            {
                                DrawInputButtons(buttonUp);
                            }
                        
                            if(buttonDown.State() != eButtonState.hidden)
                            {
                                DrawInputButtons(buttonDown);
                            }
                        }
                    }
                }

                foreach( InnerRenderingObject ro in postRenderedList )
                {
                    ro.DoRender();
                }
            break;
            
            // During the power-up screen only the ghost button stays on the HUD. This matches
            // SetGuiState, which leaves it unhidden when moving from game to powerUp.
            case eGuiGameHudState.powerUp:
                if(buttonPwrUpGhost.State() != eButtonState.hidden)
                {
                    DrawInputButtons(buttonPwrUpGhost);
                }
            break;
        }
   }

    /// <summary>
    /// Angle in radians, in (-π, π], of gravity in the device's x/z plane. For example, x = 0 and z
    /// = -1 gives -π/2.
    /// </summary>
    float GetDeviceAngle()
    {
        return Mathf.Atan2(Input.acceleration.z, Input.acceleration.x);
    }
    
    /// <summary>
    /// Maps skin and input style to a control form. The two tilt styles drop the fly buttons: Eagle
    /// falls back to boarAndEagle and Star to disable. Ghost, and any skin not listed, give
    /// disable, which hides eagle, boar and the fly buttons.
    /// </summary>
    eControlForm GetControlForm()
    {
        eControlForm newForm = eControlForm.disable;
        
        EPlayerSkin playerSkin = LevelAttributes.instance.PlayerSkin;
        switch(playerSkin)
        {
            case EPlayerSkin.Man:
                newForm = eControlForm.boarAndEagle;
                break;
                
            case EPlayerSkin.Eagle:
                if(GameInput.inputStyle == eInputStyle.eisAcceleration || GameInput.inputStyle == eInputStyle.eisAcceleration2)
                {
                    newForm = eControlForm.boarAndEagle;
                }
                else
                {
                    newForm = eControlForm.EagleAndFly;
                }
                break;
                
            case EPlayerSkin.Star:
                if(GameInput.inputStyle == eInputStyle.eisAcceleration || GameInput.inputStyle == eInputStyle.eisAcceleration2)
                {
                    newForm = eControlForm.disable;
                }
                else
                {
                    newForm = eControlForm.onlyFly;
                }
                break;
                
            case EPlayerSkin.Ghost:
                newForm = eControlForm.disable;
                break;
                
            case EPlayerSkin.Boar:
                newForm = eControlForm.boarAndEagle;
                break;
        }
        
        return newForm;
    }

    /// <summary>
    /// Per-frame game HUD step. It counts down the unlock text, refreshes the control form,
    /// re-seeds the stick when fly form starts, reads the touches, and then acts on the ghost and
    /// pause buttons.
    /// </summary>
    private void UpdateInGameHud()
    {
        if(unlockContentVisibleTime >= 0)
        {
            unlockContentVisibleTime -= Time.deltaTime;
            // -1 marks the text as finished, so the outer check stops counting.
            if(unlockContentVisibleTime <= 0)
            {
                unlockContentVisibleTime = -1;
                unlockContentGUI.gameObject.SetActiveRecursively(false);
            }
        }
        eControlForm newControlForm = GetControlForm();
        if(newControlForm != curControlForm)
        {
            curControlForm = newControlForm;
        }
        
        bool isNewFlyForm = LevelAttributes.instance.IsFlyForm;
        // Runs only on a change of fly form, and does its work only when the form turns on.
        // Leaving fly form just records the new value.
        if(prevFlyForm != isNewFlyForm)
        {
            prevFlyForm = isNewFlyForm;
            if(isNewFlyForm)
            {
                if(GameInput.inputStyle == eInputStyle.eisAcceleration)
                {
                    float maxFlyHeight = PlayerController.instance.eagleBehaviour.maxFlyHeight;
                    // Seeds the stick from the current height, so tilt control starts where the
                    // player already is. For example, with minFlyHeight -300 and maxFlyHeight 300,
                    // y = 0 gives (300/600)*2-1 = 0 and y = -300 gives -1.
                    joystickVertical.stickPower =
                        Mathf.Clamp(
                            (PlayerController.instance.transform.position.y-minFlyHeight)/(maxFlyHeight-minFlyHeight) * 2.0f - 1.0f, -1.0f, 1.0f);
                    joystickVertical.stickPowerBase = joystickVertical.stickPower;
                    
                    // The current tilt becomes the zero point, so entering fly form causes no
                    // jump.
                    accelParam.baseAc = GetDeviceAngle();
                }
                else
                if(GameInput.inputStyle == eInputStyle.eisAcceleration2)
                {
                    joystickVertical.stickPower = 0.0f;
                    joystickVertical.stickPowerBase = 0.0f;
                     
                    accelParam.baseAc = GetDeviceAngle();
                }
                else
                {
                    joystickVertical.stickPower = 0.0f;
                    joystickVertical.stickPowerBase = 0.0f;
                }
            }
        }

        // Must run before the checks below, because it sets and clears the activated states they
        // read.
        UpdateInputStates();

        if(!isDisableGUI)
        {
            // UpdateInputStates clears the ghost activation at the start of each frame and re-sets
            // it only while the button is touched, so this check sees a touch from this frame. The
            // power-up screen opens only after the first spawn, when the skin is not already Ghost
            // and when there are enough gems.
            if(buttonPwrUpGhost.State() == eButtonState.activated)
            {
                if(!PlayerController.IsFirstSpawn() && 
                    LevelAttributes.instance.PlayerSkin != EPlayerSkin.Ghost && 
                    GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gemSummary) >= ghostCost)
                {
                    SetGuiState(eGuiGameHudState.powerUp);
                }
            }
            
            // A pause touch or the hardware Back or Menu key pauses. The pause button is reset to
            // inactive even when SetGuiState refuses because there is no enabled pause screen.
            if(buttonPause.State() == eButtonState.activated ||
               GameInput.IsBackPressed() || GameInput.IsMenuPressed())
            {
                SetGuiState(eGuiGameHudState.pause);
                ChangeButtonState(eButtonID.pause, eButtonState.inactive);
            }
        }
    }
    
    /// <summary>
    /// The text counts down to 300 and then counts the surplus. 120 shows "180" with progress 0.4;
    /// 350 shows "Extra: 50", starts a blink and clamps progress to 1. Entering or leaving extra
    /// mode toggles the counter objects.
    /// </summary>
    public void SetGrassCounters(int curGrass, int possibleGrass)
    {
        bool isExtra = curGrass >= 300; 
        if(isExtra)
        {
            if(!isExtraPointsMode)
            {
                isExtraPointsMode = true;
                grassTextMesh.gameObject.active = true;
                berryPicture.gameObject.active = true;
            }
            grassTextMesh.text = "Extra: " + (curGrass-300);
            // Called on every update in extra mode. BerryBlink only extends a shorter remaining
            // blink.
            BerryBlink(berryBlinkTimeout);
        }
        else
        {
            if(isExtraPointsMode)
            {
                isExtraPointsMode = false;
                grassTextMesh.gameObject.active = false;
                berryPicture.gameObject.active = false;
            }
            grassTextMesh.text = "" + (300-curGrass);
        }
		if(berryProgress != null)
		{
			berryProgress.SetProgress(Mathf.Clamp01((float)curGrass/300.0f));
		}
    }
    
    /// <summary>
    /// A blink longer than the remaining time restarts the countdown. A shorter one is ignored, so
    /// an ongoing blink is never cut short.
    /// </summary>
    private void BerryBlink(float blinkTime)
    {
        if(blinkTime > berryBlinkTime)
        {
            berryBlinkTime = blinkTime;
            berryBlinkTimeMax = blinkTime;
            berryBlinkMaterial.color = berryBlinkColor;
        }
    }

    /// <summary>
    /// Binds the material's first pass and draws the shared sprite mesh with the button's matrix. A
    /// button without a material is skipped.
    /// </summary>
    private void DrawInputButtons(ButtonParams btn)
    {
        if(btn.imageMaterial)
        {
            btn.imageMaterial.SetPass(0);
            Graphics.DrawMeshNow(LevelAttributes.spriteMesh, btn.transformMatrix);
        }
    }

    /// <summary>
    /// Returns the first match in priority order: pause, ghost, up, down, the joystick half, the
    /// boar half, then the eagle half. A touch exactly at x = 0.5*width matches neither half; at
    /// width 1024, x = 512 gives none.
    /// </summary>
    private eButtonID FindButtonByPos(Vector2 touchPos)
    {
        if(buttonPause.State() != eButtonState.hidden)
        {
            if(buttonPause.IsPointIntoSquare(touchPos))
            {
                return eButtonID.pause;
            }
        }
        
        if(buttonPwrUpGhost.State() != eButtonState.hidden)
        {
            if(buttonPwrUpGhost.IsPointIntoSquare(touchPos))
            {
                return eButtonID.powerUpGhost;
            }
        }

        if(curControlForm == eControlForm.EagleAndFly || curControlForm == eControlForm.onlyFly)
        {
            if(buttonUp.State() != eButtonState.hidden)
            {
                if(buttonUp.IsPointIntoSquare(touchPos))
                {
                    return eButtonID.up;
                }
                
                // Down is tested only inside the check on up's state, so its hit test follows up's
                // hidden flag.
                if(buttonDown.IsPointIntoSquare(touchPos))
                {
                    return eButtonID.down;
                }
            }

            // In the joystick style a touch on the left half of the screen, which is the boar's
            // zone in other forms, is the vertical stick.
            if(GameInput.inputStyle == eInputStyle.eisJoystick && touchPos.x < (0.5f * guiScreenWidth))
            {
                // Returning here skips the boar test below, so in fly forms the left half goes to
                // the stick.
                return eButtonID.vertical;
            }
        }
        
        if(curControlForm == eControlForm.boarAndEagle)
        {
            // The boar zone is the whole left half of the screen, not the button's square.
            if(touchPos.x < (0.5f * guiScreenWidth))
            {
                if(buttonBoar.State() != eButtonState.hidden)
                {
                    return eButtonID.boar;
                }
            }
        }
        
        if(curControlForm == eControlForm.boarAndEagle || curControlForm == eControlForm.EagleAndFly)
        {
            if(buttonEagle.State() != eButtonState.hidden)
            {
                if(touchPos.x > (0.5f * guiScreenWidth))
                {
                    return eButtonID.eagle;
                }
            }
        }
        
        return eButtonID.none;
    }
    
    /// <summary>
    /// Returns the ButtonParams for an id, or null for none and vertical.
    /// </summary>
    public ButtonParams GetButtonParams(eButtonID btnId)
    {
        ButtonParams btnPrm = null;
        switch(btnId)
        {
            case eButtonID.eagle:
                btnPrm = buttonEagle;
                break;
               
            case eButtonID.boar:
                btnPrm = buttonBoar;
                break;

            case eButtonID.grass:
                btnPrm = buttonGrass;
                break;
                
            case eButtonID.speedup:
                btnPrm = buttonSpeedup;
                break;
                
            case eButtonID.pause:
               btnPrm = buttonPause;
                break;
                
            case eButtonID.up:
                btnPrm = buttonUp;
                break;
                
            case eButtonID.down:
                btnPrm = buttonDown;
                break;
                
            case eButtonID.powerUpGhost:
                btnPrm = buttonPwrUpGhost;
                break;
        }
        
        return btnPrm;
    } 
    
    /// <summary>
    /// Sets the state and, when a material exists, the matching texture. activated uses imageOn and
    /// disabled uses imageDisable when present; every other case, and any missing image, uses
    /// imageOff. Ids without params do nothing.
    /// </summary>
    private void ChangeButtonState(eButtonID btnId, eButtonState state)
    {
        ButtonParams btnPrm = GetButtonParams(btnId);
        if(btnPrm != null)
        {
            if(btnPrm.imageMaterial)
            {
                Texture2D img = btnPrm.imageOff;
                switch(state)
                {
                    case eButtonState.activated:
                        if(btnPrm.imageOn)
                        {
                            img = btnPrm.imageOn;
                        }
                        break;
                        
                    case eButtonState.disabled:
                        if(btnPrm.imageDisable)
                        {
                            img = btnPrm.imageDisable;
                        }
                        break;
                }
                
                btnPrm.imageMaterial.mainTexture = img;
            }
            
            btnPrm.SetState(state);
        }
    }
    
    /// <summary>
    /// Marks the zone hit by one touch. Several touches in one frame just set the same flags again.
    /// </summary>
    private void UpdateZoneByTouch(Vector2 touchPos, Vector2 touchDelta)
    {
        eButtonID btnId = FindButtonByPos(touchPos);
        switch(btnId)
        {
            case eButtonID.pause:
                ChangeButtonState(eButtonID.pause, eButtonState.activated);
                break;
                
            case eButtonID.powerUpGhost:
                // A ghost touch activates the button only from inactive, so a disabled ghost
                // button stays disabled.
                if(buttonPwrUpGhost.State() == eButtonState.inactive)
                {
                    ChangeButtonState(eButtonID.powerUpGhost, eButtonState.activated);
                }
                break;
                
            case eButtonID.grass:
            case eButtonID.speedup:
            case eButtonID.vertical:
                // Only this zone keeps the position, which the eisJoystick style compares against
                // basePos.
                zoneAction.actively = true;
                zoneAction.deltaPos = touchDelta;
                zoneAction.pos = touchPos;
            break;
            
            case eButtonID.eagle:
                zoneBird.actively = true;
            break;
            
            case eButtonID.boar:
                zoneBoar.actively = true;
            break;
            
            case eButtonID.up:
                zoneFlyUp.actively = true;
            break;
            
            case eButtonID.down:
                zoneFlyDown.actively = true;
            break;
        }
    }
    
    /// <summary>
    /// Runs once per frame. It saves the previous zone flags, clears all zones and the ghost
    /// activation, and rescans the touches. It then drives the stick for the current input style,
    /// mirrors the stick onto the up and down buttons, and picks the eagle or boar form from the
    /// zones.
    /// </summary>
    private void UpdateInputStates()
    {
        bool prevZoneActive = zoneAction.actively;
        bool prevEagleActive = zoneBird.actively;
        bool prevBoarActive = zoneBoar.actively;
        
        zoneAction.actively = false;
        zoneBird.actively = false;
        zoneBoar.actively = false;
        zoneFlyUp.actively = false;
        zoneFlyDown.actively = false;
        
        if(buttonPwrUpGhost.State() == eButtonState.activated)
        {
            ChangeButtonState(eButtonID.powerUpGhost, eButtonState.inactive);
        }
        
        // Ended and Canceled touches are ignored, so lifting a finger clears its zone on the same
        // frame.
        for(int touchNum=0; touchNum<Input.touchCount; ++touchNum)
        {
            TouchPhase phase = Input.GetTouch(touchNum).phase;
            switch(phase)
            {
                case TouchPhase.Began:
                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    UpdateZoneByTouch(Input.GetTouch(touchNum).position, Input.GetTouch(touchNum).deltaPosition);
                    break;
            }
        }
        
        float deltaTime = TimeController.instance.RealDelta;
        
        // The stick changes only while the up button is not hidden. When it is hidden, stickPower
        // keeps its last value.
        if(buttonUp.State() != eButtonState.hidden)
        {
            switch(GameInput.inputStyle)
            {
                case eInputStyle.eisAcceleration :
                {
                    float newAc = GetDeviceAngle();
                    
                    // Wraps the change into (-π, π]. For example, base 3.0 and new -3.0 give -6.0,
                    // plus 2π, which is about 0.283.
                    float dAc = newAc - accelParam.baseAc;
                    if(dAc > Mathf.PI)
                    {
                        dAc -= Mathf.PI*2;
                    }
                    else
                    if(dAc < -Mathf.PI)
                    {
                        dAc += Mathf.PI*2;
                    }
                    
                    float minDelta = accelParam.minDelta;
                    // A change of direction doubles the dead zone for this frame, which damps
                    // back-and-forth shaking; prevSign then follows the new direction.
                    if(Mathf.Sign(dAc)*accelParam.prevSign <= 0)
                    {
                        minDelta *= 2;
                        accelParam.prevSign = Mathf.Sign(dAc);
                    }
                    // Relative mode. Each step adds dAc*mul to the base and moves baseAc to the
                    // new angle, so the same tilt is not counted twice. For example, dAc 0.06 with
                    // mul 3.33 adds 0.2.
                    if(Mathf.Abs(dAc) >= minDelta) 
                    {
                        float accOffset = dAc * accelParam.mul;
                        accelParam.baseAc = newAc;                        
                        joystickVertical.stickPower = Mathf.Clamp(joystickVertical.stickPowerBase + accOffset, -1.0f, 1.0f);
                        joystickVertical.stickPowerBase = joystickVertical.stickPower;
                    }
                }
                break;

                // Absolute mode: the stick follows the tilt relative to baseAc, with a dead band
                // of minDelta2. Beyond maxDelta2 the base is pulled along, so tilting back
                // responds at once. For example, with base 0 and angle 0.5, the base becomes 0.2
                // and the stick 1; moving back to 0.35 gives dAc 0.15 and a stick of 0.25.
                case eInputStyle.eisAcceleration2 :
                {
                    float newAc = GetDeviceAngle();
                    float dAc = newAc - accelParam.baseAc;
                    
                    if(dAc > Mathf.PI)
                    {
                        dAc -= Mathf.PI*2;
                    }
                    else
                    if(dAc < -Mathf.PI)
                    {
                        dAc += Mathf.PI*2;
                    }
                    
                    if(joystickVertical.stickPower > 0.0f)
                    {
                        if(dAc > accelParam.maxDelta2)
                        {
                            accelParam.baseAc = newAc-accelParam.maxDelta2;
                            dAc = accelParam.maxDelta2;
                        }
                        if(dAc < accelParam.minDelta2)
                        {
                            joystickVertical.stickPower = 0.0f;
                        }
                        else
                        {
                            joystickVertical.stickPower = Mathf.Clamp01((dAc-accelParam.minDelta2)/(accelParam.maxDelta2-accelParam.minDelta2));
                        }
                    }
                    else
                    if(joystickVertical.stickPower < -0.0f)
                    {
                        if(dAc < -accelParam.maxDelta2)
                        {
                            accelParam.baseAc = newAc+accelParam.maxDelta2;
                            dAc = -accelParam.maxDelta2;
                        }
                        if(dAc > -accelParam.minDelta2)
                        {
                            joystickVertical.stickPower = 0.0f;
                        }
                        else
                        {
                            // The negative mirror of the formula above. dAc -0.2 with 0.1 and 0.3
                            // gives (0.1-0.2)/(0.1-0.3) = 0.5, so the stick is -0.5.
                            joystickVertical.stickPower = -Mathf.Clamp01((accelParam.minDelta2 + dAc)/(accelParam.minDelta2-accelParam.maxDelta2));
                        }
                    }
                    else
                    if(dAc > accelParam.minDelta2)
                    {
                        joystickVertical.stickPower = Mathf.Clamp01((dAc-accelParam.minDelta2)/(accelParam.maxDelta2-accelParam.minDelta2));
                    }
                    else
                    if(dAc < -accelParam.minDelta2)
                    {
                        joystickVertical.stickPower = -Mathf.Clamp01((dAc+accelParam.minDelta2)/(accelParam.minDelta2-accelParam.maxDelta2));
                    }
                    else
                    {
                        joystickVertical.stickPower = 0.0f;
                    }
                }
                break;


                case eInputStyle.eisJoystick:
                {
                    // The zone was not touched last frame, so the stick rests at zero, and the
                    // first frame of a new touch also records the anchor point. A release
                    // therefore zeroes the stick one frame later.
                    if(!prevZoneActive)
                    {
                        zoneAction.basePos = zoneAction.pos;
                        joystickVertical.stickPower = 0.0f;
                        joystickVertical.stickPowerBase = 0.0f;
                    }
                    else
                    {
                        // A swipe of more than minDelta pixels sets the target to ±1 and
                        // re-anchors at the finger. The target holds until a swipe the other way,
                        // and a reversal snaps a stick on the opposite side to 0 first.
                        float offsetY = zoneAction.pos.y - zoneAction.basePos.y;
                        if(offsetY > joystickVertical.minDelta)
                        {
                            joystickVertical.stickPowerBase = 1.0f;
                            if(joystickVertical.stickPower < 0.0f)
                            {
                                joystickVertical.stickPower = 0.0f;
                            }
                            zoneAction.basePos = zoneAction.pos;
                        }
                        else
                        if(offsetY < -joystickVertical.minDelta)
                        {
                            joystickVertical.stickPowerBase = -1.0f;
                            if(joystickVertical.stickPower > 0.0f)
                            {
                                joystickVertical.stickPower = 0.0f;
                            }
                            zoneAction.basePos = zoneAction.pos;
                        }
    
                        if(joystickVertical.stickPower != joystickVertical.stickPowerBase)
                        {
                            // With t = deltaTime*12, about 0.2 at 60 frames per second, each frame
                            // closes about a fifth of the gap to the target.
                            joystickVertical.stickPower = Mathf.Lerp(joystickVertical.stickPower,
                                    joystickVertical.stickPowerBase,
                                    deltaTime*12.0f);
                        }
                    }
                }
                break;

                case eInputStyle.eisButton:
                case eInputStyle.eisVirtualButtons:
                {
                    if(zoneFlyUp.actively)
                    {
                        // Holding up eases toward 1 and holding down toward -1. Up wins when both
                        // are touched, and releasing both snaps to 0.
                        joystickVertical.stickPower = Mathf.Lerp(joystickVertical.stickPower, 1.0f, deltaTime*4.0f);
                    }
                    else
                    if(zoneFlyDown.actively)
                    {
                        joystickVertical.stickPower = Mathf.Lerp(joystickVertical.stickPower, -1.0f, deltaTime*4.0f);
                    }
                    else
                    {
                        joystickVertical.stickPower = 0.0f;
                    }
                }
                break;
            }

            // Mirrors the stick onto the up and down images, with ±0.05 as the neutral band. Only
            // inactive and activated are swapped, so disabled and hidden states are kept.
            if(joystickVertical.stickPower > 0.05f)
            {
                if(buttonUp.State() == eButtonState.inactive)
                {
                    ChangeButtonState(eButtonID.up, eButtonState.activated);
                }
                if(buttonDown.State() == eButtonState.activated)
                {
                    ChangeButtonState(eButtonID.down, eButtonState.inactive);
                }
            }
            else
            if(joystickVertical.stickPower < -0.05f)
            {
                if(buttonUp.State() == eButtonState.activated)
                {
                    ChangeButtonState(eButtonID.up, eButtonState.inactive);
                }
                if(buttonDown.State() == eButtonState.inactive)
                {
                    ChangeButtonState(eButtonID.down, eButtonState.activated);
                }
            }
            else
            {
                if(buttonUp.State() == eButtonState.activated)
                {
                    ChangeButtonState(eButtonID.up, eButtonState.inactive);
                }
                if(buttonDown.State() == eButtonState.activated)
                {
                    ChangeButtonState(eButtonID.down, eButtonState.inactive);
                }
            }
        }
        
        // With both zones touched, the newly pressed one wins: eagle if it was not touched last
        // frame, otherwise boar if it is new. If neither is new the choice is kept. The eisButton
        // style always picks eagle here.
        if(zoneBird.actively == true && zoneBoar.actively == true)
        {
            if(!prevEagleActive || GameInput.inputStyle == eInputStyle.eisButton)
            {
                SetFormChoosed(eFormChoosed.eagle);
            }
            else
            if(!prevBoarActive)
            {
                SetFormChoosed(eFormChoosed.boar);
            }
        }
        else
        if(zoneBird.actively == true && zoneBoar.actively == false)
        {
            SetFormChoosed(eFormChoosed.eagle);
        }
        else
        if(zoneBird.actively == false && zoneBoar.actively == true)
        {
            SetFormChoosed(eFormChoosed.boar);
        }
        else
        {
            SetFormChoosed(eFormChoosed.none);
        }
        
        // Brings the eagle and boar buttons in line with the chosen form. Only inactive and
        // activated are swapped, so disabled and hidden states are kept.
        if(formChoosed != eFormChoosed.eagle)
        {
            if(buttonEagle.State() == eButtonState.activated)
            {
                ChangeButtonState(eButtonID.eagle, eButtonState.inactive);
            }
        }
        if(formChoosed == eFormChoosed.eagle)
        {
            if(buttonEagle.State() == eButtonState.inactive)
            {
                ChangeButtonState(eButtonID.eagle, eButtonState.activated);
            }
        }

        if(formChoosed != eFormChoosed.boar)
        {
            if(buttonBoar.State() == eButtonState.activated)
            {
                ChangeButtonState(eButtonID.boar, eButtonState.inactive);
            }
        }
        if(formChoosed == eFormChoosed.boar)
        {
            if(buttonBoar.State() == eButtonState.inactive)
            {
                ChangeButtonState(eButtonID.boar, eButtonState.activated);
            }
        }
    }
    
    /// <summary>
    /// Writes the form choice. Repeating the same value changes nothing.
    /// </summary>
    private void SetFormChoosed(eFormChoosed newForm)
    {
        if(formChoosed == newForm)
        {
            return;
        }
        
        formChoosed = newForm;
    }

    /// <summary>
    /// Only flyVertical has a value, the current stickPower. Any other id, or no HUD instance,
    /// gives 0.
    /// </summary>
    public static float GetJoystickValue(eGameInputButton btnId)
    {
        if(!_singleton)
        {
            return 0.0f;
        }

        float value = 0.0f;
        switch (btnId)
        {
            case eGameInputButton.flyVertical:
                value = _singleton.joystickVertical.stickPower;
                break;
        }
        return value;
    }
    
    /// <summary>
    /// flyVertical, growing and speedup share one answer: any of grass, speedup, up or down
    /// activated. Up and down are activated whenever the stick is outside ±0.05.
    /// </summary>
    public static bool GetButtonState(eGameInputButton btnId)
    {
        if(_singleton == null)
        {
            return false;
        } 

        bool isPressed = false;
        switch (btnId)
        {
            case eGameInputButton.flyVertical:
            case eGameInputButton.growing:
            case eGameInputButton.speedup:
                if( _singleton.buttonGrass.State() == eButtonState.activated 
                    || _singleton.buttonSpeedup.State() == eButtonState.activated
                    || _singleton.buttonUp.State() == eButtonState.activated 
                    || _singleton.buttonDown.State() == eButtonState.activated )
                {
                    isPressed = true;
                }
            break;

            case eGameInputButton.skinBoar:
                isPressed = (_singleton.buttonBoar.State() == eButtonState.activated);
                break;

            case eGameInputButton.skinEagle:
                isPressed = (_singleton.buttonEagle.State() == eButtonState.activated);
                break;

            case eGameInputButton.powerUp:
                isPressed = (_singleton.buttonPwrUpGhost.State() == eButtonState.activated);
                break;
        }
        
        return isPressed;
    }
    
    /// <summary>
    /// Ids without ButtonParams read as hidden.
    /// </summary>
    private static eButtonState GetButtonStateByID(eButtonID btnId)
    {
        ButtonParams btnPrm = _singleton.GetButtonParams(btnId);
        if(btnPrm != null)
        {
            return btnPrm.State();
        }
        
        return eButtonState.hidden;
    }
     
    /// <summary>
    /// Ids without a HUD button map to none. ChangeButtonState ignores none, so hiding one of them
    /// does nothing.
    /// </summary>
    private static eButtonID GIBtnToButtonID(eGameInputButton eGIB)
    {
        eButtonID eBtn = eButtonID.none;
        switch(eGIB)
        {
          case eGameInputButton.growing: 
            eBtn = eButtonID.grass;
          break;
          
          case eGameInputButton.speedup: 
            eBtn = eButtonID.speedup;
          break;
          
          case eGameInputButton.skinBoar: 
            eBtn = eButtonID.boar;
          break;
            
          case eGameInputButton.skinEagle: 
            eBtn = eButtonID.eagle;
          break;

          case eGameInputButton.powerUp:
            eBtn = eButtonID.powerUpGhost;
          break;
        }
        return eBtn;
    }
    
    /// <summary>
    /// Switches between disabled and inactive. A hidden button stays hidden.
    /// </summary>
    private static void DisableButton(eButtonID btnId, bool isDisable)
    {
        ButtonParams btnPrm = _singleton.GetButtonParams(btnId);
        if(btnPrm == null)
        {
            return;
        }
        
        if(btnPrm.State() != eButtonState.hidden)
        {
            eButtonState newState = isDisable ? eButtonState.disabled : eButtonState.inactive;
            _singleton.ChangeButtonState(btnId, newState);
        }
    }
    
    /// <summary>
    /// Works on the static instance, not on the object it is called on. Hiding applies to any
    /// mapped button. Showing grass needs the Man skin, and showing speedup the Boar skin, each
    /// only from hidden. Showing boar, eagle or ghost sets inactive whatever the current state,
    /// which also replaces activated or disabled.
    /// </summary>
    public void HideButton(eGameInputButton btnId, bool hideFlag)
    {
        if(hideFlag)
        {
            _singleton.ChangeButtonState(GIBtnToButtonID(btnId), eButtonState.hidden);
        }
        else
        {
            switch(btnId)
            {
                case eGameInputButton.growing:
                    if(LevelAttributes.instance.PlayerSkin == EPlayerSkin.Man &&
                       _singleton.buttonGrass.State() == eButtonState.hidden)
                    {
                        _singleton.ChangeButtonState(eButtonID.grass, eButtonState.inactive);
                    }
                    break;
                    
                case eGameInputButton.speedup:
                    if(LevelAttributes.instance.PlayerSkin == EPlayerSkin.Boar &&
                       _singleton.buttonSpeedup.State() == eButtonState.hidden)
                    {
                        _singleton.ChangeButtonState(eButtonID.speedup, eButtonState.inactive);
                    }
                    break;
                    
                case eGameInputButton.skinBoar:
                    _singleton.ChangeButtonState(eButtonID.boar, eButtonState.inactive);
                    break;
                    
                case eGameInputButton.skinEagle:
                    _singleton.ChangeButtonState(eButtonID.eagle, eButtonState.inactive);
                    break;

                case eGameInputButton.powerUp:
                    _singleton.ChangeButtonState(eButtonID.powerUpGhost, eButtonState.inactive);
                    break;
            }    
        }
    }

    public void UnlockContent()
    {
        unlockContentGUI.material.color = Color.yellow;
        unlockContentGUI.text = "Unlock new concept art screen";
        unlockContentGUI.gameObject.SetActiveRecursively(true);
        // Counted down in UpdateInGameHud, so the three seconds elapse only in the game and
        // tutorial states.
        unlockContentVisibleTime = 3.0f;
    }
    
    public static void SetScoreCounter(int score)
    {
        if( _singleton != null && _singleton.scoreCounter != null )
        {
            _singleton.scoreCounter.SetCounter(score);
        }
    }
    
    /// <summary>
    /// Enables the ghost button when at least one ghost is affordable and disables it otherwise.
    /// Re-enabling happens only from disabled, so activated and hidden are kept. The progress
    /// counter and fill come from the gem total.
    /// </summary>
    public static void UpdateCrystalProgress()
    {
        if( _singleton != null && instance.ghostProgress != null )
        {
            int summCrystals = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gemSummary);
            // affordableGhosts is how many ghost power-ups can be bought, and the progress shows the
            // part left over. Example: 120 gems with a cost of 50 gives a counter of 2 and progress
            // 20/50 = 0.4.
            int affordableGhosts = summCrystals/GuiGameHud.ghostCost;
            if(affordableGhosts > 0)
            {
                if(_singleton.buttonPwrUpGhost.State() == eButtonState.disabled)
                {
                    DisableButton(eButtonID.powerUpGhost, false);
                } 
            }
            else
            {
                DisableButton(eButtonID.powerUpGhost, true);
            }
            
            // Gems beyond the last whole ghost, as a float so the division below is fractional.
            float crystalsLeft = summCrystals - affordableGhosts*GuiGameHud.ghostCost;
            _singleton.ghostProgress.SetCounter(affordableGhosts);
            _singleton.ghostProgress.SetProgress(crystalsLeft/GuiGameHud.ghostCost);
        }
    }
    
    public GuiGameHud.eGuiGameHudState GetGuiState()
    {
        return menuState;
    }

    /// <summary>
    /// Works in two phases. First the entry step for the target state runs, and it may refuse by
    /// resetting state to menuState. Then, if the state changed, menuState is set and the leave
    /// step for the old state runs. Entering game always proceeds: it resumes time, re-enables the
    /// player and restores the saved button visibility.
    /// </summary>
    public void SetGuiState(GuiGameHud.eGuiGameHudState state)
    {
        if(state == menuState)
        {
            return;
        }

        eGuiGameHudState oldState = menuState;
        switch(state)
        {
        case eGuiGameHudState.pause:
            if(pauseScreen != null && pauseScreen.Enabled())
            {
                pauseScreen.StartShow(camera);
            }
            else
            {
                // Refusal: with state equal to menuState, the second phase does nothing.
                state = menuState;
            }
            break;

        case eGuiGameHudState.game:
            if( levelProgress )
            {
                levelProgress.gameObject.SetActiveRecursively(true);
            }

            TimeController.StartPause(false);
            PlayerController.instance.DisableController(false);

                // Before any leave from game has run, all three flags are false, so these calls
                // unhide the buttons.
                GameInput.instance.HideControl(eGameInputButton.powerUp, storedButton.isHiddenGhost);
                GameInput.instance.HideControl(eGameInputButton.skinBoar, storedButton.isHiddenBoar);
                GameInput.instance.HideControl(eGameInputButton.skinEagle, storedButton.isHiddenEagle);

            if(messageString.state != MessageString.eMessageStringState.disable && messageString.textMesh)
            {
                messageString.textMesh.gameObject.active = true;
            }
            
            if(!grassDontShow)
            {
                // The grass counter returns only in extra mode, at 300 grass or more, matching
                // SetGrassCounters.
                if(GrassGifManager.instance.GetGrassCount() >= 300)
                {
                    grassTextMesh.gameObject.active = true;
                    berryPicture.gameObject.active = true;
                }
            }

            break;

        case eGuiGameHudState.levelComplete:
            if(levelCompleteScreen != null && levelCompleteScreen.Enabled())
            {
                levelCompleteScreen.StartShow(camera);
            }
            else
            {
                state = menuState;
            }
            break;
            
        case eGuiGameHudState.powerUp:
            // Entering powerUp from qte is refused.
            if(oldState != eGuiGameHudState.qte && powerUpScreen != null && powerUpScreen.Enabled())
            {
                powerUpScreen.StartShow(camera);
            }
            else
            {
                state = menuState;
            }
            break;

        case eGuiGameHudState.qte:
            if(qteScreen != null && qteScreen.Enabled())
            {
                if(oldState == eGuiGameHudState.powerUp)
                {
                    powerUpScreen.StopShow();
                    oldState = menuState;
                }   
                qteScreen.StartShow(camera);
            }
            else
            {
                state = menuState;
            }
            break;
        }

        if(menuState != state)
        {
            menuState = state;
            // Leave actions. Leaving game hides the HUD pieces, saves the hidden flags and then
            // hides boar, eagle and, unless going to powerUp, the ghost button. Leaving powerUp
            // clears a ghost activation, and leaving qte sets a timeout on the power-up screen.
            switch(oldState)
            {
                case eGuiGameHudState.game:
                    grassTextMesh.gameObject.active = false;
                    berryPicture.gameObject.active = false;

                    if(levelProgress)
                    {
                        levelProgress.gameObject.SetActiveRecursively(false);
                    }
                
                    if(messageString.textMesh)
                    {
                        messageString.textMesh.gameObject.active = false;
                    }

                    // Saved before the hides below, so a return to game restores the visibility
                    // from before this switch.
                    storedButton.isHiddenBoar = GameInput.IsHiddenButton(eGameInputButton.skinBoar);
                    storedButton.isHiddenEagle = GameInput.IsHiddenButton(eGameInputButton.skinEagle);
                    storedButton.isHiddenGhost = GameInput.IsHiddenButton(eGameInputButton.powerUp);

                    if(state != eGuiGameHudState.powerUp){
                        GameInput.instance.HideControl(eGameInputButton.powerUp, true);
                    }

                    GameInput.instance.HideControl(eGameInputButton.skinBoar, true);
                    GameInput.instance.HideControl(eGameInputButton.skinEagle, true);

                    break;
                    
                case eGuiGameHudState.powerUp:
                    if(GetButtonStateByID(eButtonID.powerUpGhost) == eButtonState.activated)
                    {
                        ChangeButtonState(eButtonID.powerUpGhost, eButtonState.inactive);
                    }
                    break;
                
                case eGuiGameHudState.qte:
                    powerUpScreen.SetDisableTimeout(1.0f);
                    break;
            }
        }
    }

    /// <summary>
    /// Forwards the tap count only when the qte screen is a ScreenQTE. Otherwise the call does
    /// nothing.
    /// </summary>
    public static void SetQteTapCounter(int val)
    {
        if(_singleton != null && _singleton.qteScreen != null)
        {
           ScreenQTE qscr = _singleton.qteScreen as ScreenQTE;
           if(qscr != null)
           {
              qscr.SetQteTapCounter(val);
           }
        }
    }

    /// <summary>
    /// Returns null when there is no instance, no qte screen, or a screen of another type.
    /// </summary>
    public static ScreenQTE GetQteScreen()
    {
        if(_singleton != null && _singleton.qteScreen != null)
        {
           return _singleton.qteScreen as ScreenQTE;
        }

        return null;
    }

    /// <summary>
    /// Does nothing without an instance or an assigned death help message.
    /// </summary>
    public static void ShowDeathHelp()
    {
        if(_singleton != null && _singleton.deathMsgHelp != null)
        {
            _singleton.deathMsgHelp.ShowMessage();
        }
    }

}
