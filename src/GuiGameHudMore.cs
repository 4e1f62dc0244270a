/*
 * Holds four HUD components that poll or drive game state each frame. ItemCounter reads a
 * statistic from GameStatistic and pushes it to a CounterUI only when it changes. LiftupMessage
 * keeps a fixed pool of text entries that rise and fade, reached through a static ShowMessage that
 * relies on the component's Awake having set its instance. PauseScreen and PowerUpScreen are
 * GuiScreen subclasses opened by StartShow. The pause screen steps through fade-in, form setup and
 * input states on real time while the game is paused, and the power-up screen runs under slow
 * motion, watching for a rightward swipe that buys the Ghost skin with gems until its timeout
 * closes it.
 */
using UnityEngine;

/// <summary>
/// Polls every frame rather than reacting to events; the counter is touched only when the value
/// differs from the last one sent.
/// </summary>
public class ItemCounter : MonoBehaviour
{
    public enum RoundType
    {
        none,
        ghostCost,
    }

    public CounterUI counter;
    public GameStatistic.eStatisticItem itemId;

    /// <summary>
    /// none, and any value other than ghostCost, shows the raw item count; ghostCost shows the gems
    /// left over toward the next ghost purchase.
    /// </summary>
    public RoundType round;
    /// <summary>
    /// Starts at 0, so a count that is already 0 on the first frame never triggers SetCounter; the
    /// counter keeps its scene value until the count first changes.
    /// </summary>
    private int oldCount = 0;

    // Use this for initialization
    void Awake()
    {
        // An inspector reference wins; only a missing one falls back to a CounterUI on the same
        // object.
        if (counter == null)
        {
            counter = GetComponent<CounterUI>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        var cVal = oldCount;
        switch (round)
        {
            default:
                cVal = GameStatistic.instance.ItemCount(itemId);
                break;
            case RoundType.ghostCost:
                // Remainder after whole purchases: with 23 gems and a ghostCost of 10 this shows
                // 3.
                cVal = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gemSummary) % GuiGameHud.ghostCost;
                break;
        }

        // Comparing against the last shown value keeps SetCounter to one call per change instead
        // of one per frame.
        if (cVal != oldCount)
        {
            oldCount = cVal;
            if (counter != null)
            {
                counter.SetCounter(cVal);
            }
        }
    }
}

/// <summary>
/// Pool of floating text entries; ShowMessage goes through the static instance, so only the last
/// LiftupMessage to run Awake receives messages.
/// </summary>
public class LiftupMessage : MonoBehaviour
{
    /// <summary>
    /// One pooled text; timeFollow below zero marks it free, and Start and Stop move it between
    /// running and free.
    /// </summary>
    [System.Serializable]
    public class LiftupMessageEntity
    {
        public TextMesh textMesh;

        private Vector3 begPos = Vector3.zero;
        private Vector3 offset = 100f * Vector3.up;
        private float timeFollow = -1f;
        /// <summary>
        /// Reciprocal of the lifetime, so timeFollow * timeMul runs from 0 to 1 over the message's
        /// life.
        /// </summary>
        private float timeMul = 1f;
        [System.NonSerialized]
        public LiftupMessageEntity next = null;

        public bool IsEmpty()
        {
            return timeFollow < 0f;
        }

        public void Start(string msg, Vector3 pos, Vector2 vOffset, float time)
        {
            begPos = pos;
            offset = new Vector3(vOffset.x, vOffset.y, 0f); ;
            timeFollow = 0f;
            // Example: time 2 gives 0.5, ending after 2 seconds. A non-positive time maps to 1000,
            // so the message ends after about a millisecond, in practice on its first Update.
            timeMul = (time > 0f) ? 1f / time : 1000f;

            textMesh.gameObject.SetActiveRecursively(true);
            GUtils.SetRendererAlpha(textMesh.renderer, 1f);
            textMesh.text = msg;
            textMesh.transform.position = begPos;

            if (Camera.main)
            {
                // Clip and volume come from the static instance; the clip plays at the main
                // camera's position rather than the message's, and is skipped when there is no
                // main camera.
                AudioSource.PlayClipAtPoint(instance.sound, Camera.main.transform.position, instance.soundVolume);
            }
        }

        public void Update()
        {
            if (timeFollow >= 0f)
            {
                // Time.deltaTime is scaled game time, so messages slow down or stop along with it.
                timeFollow += Time.deltaTime;

                // Example with time 2 and offset (0,100): after 1 second timeRel is 0.5, alpha is
                // 0.5 and the text sits 50 units above begPos.
                var timeRel = Mathf.Clamp01(timeFollow* timeMul);
                if (timeRel >= 1f)
                {
                    // At the end the entry is freed and hidden instead of being drawn at full
                    // offset and zero alpha.
                    Stop();
                }
                else
                {
                    GUtils.SetRendererAlpha(textMesh.renderer, 1f - timeRel);
                    textMesh.transform.position = begPos + offset * timeRel;
                }
            }
        }

        public void Stop()
        {
            timeFollow = -1f;
            textMesh.gameObject.active = false;
        }
    }

    public AudioClip sound;
    public Vector2 defaultOffset = 100f * Vector2.up;
    public float defaultTime = 1f;
    public float soundVolume = 1f;
    /// <summary>
    /// The array length is the pool size; each element's textMesh is used by Start, Update and
    /// Stop.
    /// </summary>
    public LiftupMessageEntity[] list = new LiftupMessageEntity[5];
    private static LiftupMessage instance = null;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        foreach (var m in list)
        {
            if (!m.IsEmpty())
            {
                m.Update();
            }
        }
    }

    private LiftupMessageEntity GetEmptyEntity()
    {
        // The first free entry in array order is reused; a running entry is never cut short for a
        // new message.
        foreach (var el in list)
        {
            if (el.IsEmpty())
            {
                return el;
            }
        }
        return null;
    }

    public static void ShowMessage(string msg, Vector3 pos)
    {
        // The public path always uses the inspector defaults; the overload taking an offset and a
        // time is private.
        ShowMessage(msg, pos, instance.defaultOffset, instance.defaultTime);
    }
    private static void ShowMessage(string msg, Vector3 pos, Vector2 vOffset, float time)
    {
        var msgEntity = instance.GetEmptyEntity();
        if (msgEntity != null)
        {
            msgEntity.Start(msg, pos, vOffset, time);
        }
        else
        {
            // When every entry is running, the new message is dropped with only a warning.
            Debug.LogWarning(Time.time + ": " + "Overflow message pool by message - " + msg);
        }
    }
}

/// <summary>
/// Pause overlay run as a state machine on real time: StartShow pauses the game and player control
/// and begins the fade-in, the form is set up once, then the fern buttons grow and wait for a
/// choice.
/// </summary>
public class PauseScreen : GuiScreen
{
    [System.Serializable]
    public class PauseNodes
    {
        public Renderer backFillerRenderer;

        public Transform star1;
        public Transform star1Empty;
        public Transform star2;
        public Transform star2Empty;
        public Transform star3;
        public Transform star3Empty;

        public TextMesh levelLabel;

        public Transform buttonNextFern;
        public Transform buttonReplayFern;
        public Transform buttonMenuFern;
    }

    /// <summary>
    /// Starts disabled; ChangeState ignores a request for the state already held.
    /// </summary>
    private StatisticScreen.eStatisticState state = StatisticScreen.eStatisticState.disable;
    public PauseNodes nodeList = null;
    public Vector2 buttonsSize = 128f * Vector2.one;
    public Texture2D buttonNextImage;
    public Texture2D buttonReplayImage;
    public Texture2D buttonMenuImage;
    public Texture2D buttonNextImageSelected;
    public Texture2D buttonReplayImageSelected;
    public Texture2D buttonMenuImageSelected;
    public float fadeinTime = 1f;
    public float fernScaleLength = 0.4f;
    /// <summary>
    /// Delays in seconds before each fern starts growing: menu first, then replay, then next.
    /// Growth runs until nextFernScaleOffset plus fernScaleLength, so the next fern's delay has to
    /// stay the largest for every fern to finish.
    /// </summary>
    public float nextFernScaleOffset = 0.4f;
    public float replayFernScaleOffset = 0.2f;
    public float menuFernScaleOffset = 0f;

    /// <summary>
    /// Real-time seconds spent in the current state; reset on entering fadein and waitInput.
    /// </summary>
    private float guiTimeFollow = 0f;
    /// <summary>
    /// Replaced in Start by rectangles centred on the fern buttons.
    /// </summary>
    private Rect rectButtonNext = new Rect(896f, 736f, 128f, 32f);
    private Rect rectButtonReplay = new Rect(448f, 736f, 128f, 32f);
    private Rect rectButtonMenu = new Rect(0f, 736f, 128f, 32f);

    void Awake()
    {
        // Hidden until StartShow; disabling the component also keeps Update from running
        // meanwhile.
        gameObject.SetActiveRecursively(false);
        enabled = false;
    }

    void Start()
    {
        // Because Awake deactivates the object, Start first runs only after StartShow activates
        // it; the rectangles are computed once, from refCamera and the fern positions at that
        // moment.
        RecalculateButtonsRectangle();
    }

    void Update()
    {
        if (StatisticScreen.eStatisticState.disable == state)
        {        
        }
        else if(StatisticScreen.eStatisticState.fadein == state)
        {
            // Real delta time is used because StartShow has paused the game.
            guiTimeFollow += GameSettings.realDeltaTime;
            if (nodeList.backFillerRenderer)
            {
                if (fadeinTime > 0f)
                {
                    // Alpha rises linearly: with fadeinTime 1 and 0.25 s elapsed it is 0.25.
                    nodeList.backFillerRenderer.material.color = new Color(1f, 1f, 1f, Mathf.Clamp01(guiTimeFollow / fadeinTime));
                }
                else
                {
                    // With no fade time the filler goes opaque at once, and the check below moves
                    // to showForm in the same frame.
                    nodeList.backFillerRenderer.material.color = Color.white;
                }
            }

            if (guiTimeFollow >= fadeinTime)
            {
                ChangeState(StatisticScreen.eStatisticState.showForm);
            }
        }
        else if (StatisticScreen.eStatisticState.showForm == state)
        {
            // showForm does all its work inside ChangeState, so it lasts a single frame before
            // input is awaited.
            ChangeState(StatisticScreen.eStatisticState.waitInput);
        }
        else if (StatisticScreen.eStatisticState.waitInput == state)
        {
            if (guiTimeFollow <= nextFernScaleOffset + fernScaleLength)
            {
                guiTimeFollow += GameSettings.realDeltaTime;
                // Each fern's time is shifted by its delay and divided by fernScaleLength;
                // negative values clamp to 0, keeping the fern at its rest size until its delay
                // has passed.
                float fernAddition = CalculateFernSizeByScaleTime(Mathf.Clamp01((guiTimeFollow - nextFernScaleOffset) / fernScaleLength));
                nodeList.buttonNextFern.localScale = new Vector3(fernAddition, fernAddition, 1f);
                fernAddition = CalculateFernSizeByScaleTime(Mathf.Clamp01((guiTimeFollow - replayFernScaleOffset) / fernScaleLength));
                nodeList.buttonReplayFern.localScale = new Vector3(fernAddition, fernAddition, 1f);
                fernAddition = CalculateFernSizeByScaleTime(Mathf.Clamp01((guiTimeFollow - menuFernScaleOffset) / fernScaleLength));
                // The menu fern keeps a negative x scale, which mirrors it horizontally, as in the
                // waitInput setup.
                nodeList.buttonMenuFern.localScale = new Vector3(-fernAddition, fernAddition, 1f);
            }

            // The back or menu key closes the pause and returns the HUD to game state, the same as
            // the next button.
            if (GameInput.IsBackPressed() || GameInput.IsMenuPressed())
            {
                ChangeState(StatisticScreen.eStatisticState.disable);
                GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);
            }
        }
    }

    /// <summary>
    /// Maps normalised time to an overshooting size: 128 at 0, 320 at the midpoint, settling to 256
    /// at 1. Example: 0.25 gives 128 + round(192 * 0.5) = 224, and 0.75 gives 256 + floor(64 * 0.5)
    /// = 288. The integer is used directly as localScale.
    /// </summary>
    int CalculateFernSizeByScaleTime(float timeRel)
    {
        int fernDef = 128;
        int fernOffset = 320;
        int fernBig = 256;
        if (timeRel <= 0f)
        {
            return fernDef;
        }
        if (timeRel >= 1f)
        {
            return fernBig;
        }
        if (timeRel < 0.5f)
        {
            return fernDef + Mathf.RoundToInt((fernOffset - fernDef) * 2f * timeRel);
        }
        return fernBig + Mathf.FloorToInt((fernOffset - fernBig) * 2f * (1f - timeRel));
    }

    public override void UpdateInGUI()
    {
        if (!isEnabled)
            return;
        if (StatisticScreen.eStatisticState.loading == state)
            return;
        // Buttons are drawn only while waiting for input, so there is nothing to click during the
        // fade-in or after a choice has moved the screen to loading.
        if (StatisticScreen.eStatisticState.waitInput != state)
            return;

        // One style is reused; its backgrounds are swapped before each GUI.Button, which reads the
        // style at the moment it is called.
        var fernButtonGuiStyle = new GUIStyle();
        fernButtonGuiStyle.normal.background = buttonNextImage;
        fernButtonGuiStyle.active.background = buttonNextImageSelected;
        if (GUI.Button(rectButtonNext, string.Empty, fernButtonGuiStyle))
        {
            ChangeState(StatisticScreen.eStatisticState.disable);
            GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);
        }
        fernButtonGuiStyle.normal.background = buttonReplayImage;
        fernButtonGuiStyle.active.background = buttonReplayImageSelected;
        if (GUI.Button(rectButtonReplay, string.Empty, fernButtonGuiStyle))
        {
            // In the loading state no buttons are drawn and Update has no branch for it, so no
            // further input is handled here.
            ChangeState(StatisticScreen.eStatisticState.loading);
            // Reloads the current level by its index; the menu button below loads scene index 1
            // instead.
            BaseCamera.GLaunchLoading(Application.loadedLevel);
        }
        fernButtonGuiStyle.normal.background = buttonMenuImage;
        fernButtonGuiStyle.active.background = buttonMenuImageSelected;
        if (GUI.Button(rectButtonMenu, string.Empty, fernButtonGuiStyle))
        {
            ChangeState(StatisticScreen.eStatisticState.loading);
            BaseCamera.GLaunchLoading(1);
        }
    }

    public override void StartShow(Camera cam)
    {
        base.StartShow(cam);

        // The pause and the controller block come before fadein, so the game is halted for the
        // whole fade.
        TimeController.StartPause(true);

        PlayerController.instance.DisableController(true);

        ChangeState(StatisticScreen.eStatisticState.fadein);
    }

    public override void StopShow()
    {
        ChangeState(StatisticScreen.eStatisticState.disable);
    }

    void RecalculateButtonsRectangle()
    {
        Vector2 curSize = buttonsSize;
        // Button size follows screen height against a 768-pixel reference: 128 px becomes 256 px
        // at 1536 pixels high.
        if (refCamera.pixelHeight != 768f)
        {
            curSize.y *= refCamera.pixelHeight / 768f;
            curSize.x *= refCamera.pixelHeight / 768f;
        }

        var screenPointNext = refCamera.WorldToScreenPoint(nodeList.buttonNextFern.position);
        var screenPointReplay = refCamera.WorldToScreenPoint(nodeList.buttonReplayFern.position);
        var screenPointMenu = refCamera.WorldToScreenPoint(nodeList.buttonMenuFern.position);
        // WorldToScreenPoint counts y from the bottom and GUI rectangles count from the top, so y
        // is flipped before use.
        screenPointNext.y = refCamera.pixelHeight - screenPointNext.y;
        screenPointReplay.y = refCamera.pixelHeight - screenPointReplay.y;
        screenPointMenu.y = refCamera.pixelHeight - screenPointMenu.y;

        // Each rectangle is centred on its fern: a fern at (500, 700) with a size of 128 gives a
        // rectangle starting at (436, 636).
        rectButtonNext = new Rect(screenPointNext.x - 0.5f * curSize.x, screenPointNext.y - 0.5f * curSize.y, curSize.x, curSize.y);
        rectButtonReplay = new Rect(screenPointReplay.x - 0.5f * curSize.x, screenPointReplay.y - 0.5f * curSize.y, curSize.x, curSize.y);
        rectButtonMenu = new Rect(screenPointMenu.x - 0.5f * curSize.x, screenPointMenu.y - 0.5f * curSize.y, curSize.x, curSize.y);
    }

    void ChangeState(StatisticScreen.eStatisticState newState)
    {
        // The state is stored only after the switch, so the case code still sees the previous
        // state.
        if (state != newState)
        {
            switch (newState)
            {
                case StatisticScreen.eStatisticState.disable:
                    {
                        gameObject.SetActiveRecursively(false);
                        enabled = false;
                    }
                    break;
                case StatisticScreen.eStatisticState.fadein:
                    {
                        enabled = true;
                        // Only the root and the filler are activated, not their children, so
                        // children left hidden by Awake or by disable stay hidden and only the
                        // filler fades in.
                        gameObject.active = true;
                        if (nodeList.backFillerRenderer)
                        {
                            nodeList.backFillerRenderer.gameObject.active = true;
                            nodeList.backFillerRenderer.material.color = new Color(1f, 1f, 1f, 0f);
                        }
                        guiTimeFollow = 0f;
                    }
                    break;
                case StatisticScreen.eStatisticState.showForm:
                    {
                        // Everything is shown first, then the fern buttons are hidden again until
                        // waitInput, and one star of each pair is hidden below.
                        gameObject.SetActiveRecursively(true);

                        nodeList.buttonNextFern.gameObject.active = false;
                        nodeList.buttonReplayFern.gameObject.active = false;
                        nodeList.buttonMenuFern.gameObject.active = false;

                        // Thresholds of 100, 200 and 300 grass choose filled or empty stars; for
                        // example, 250 shows two filled stars and one empty star.
                        int itemCount = GrassGifManager.instance.GetGrassCount();
                        if (itemCount < 100)
                        {
                            nodeList.star1.gameObject.active = false;
                        }
                        else
                        {
                            nodeList.star1Empty.gameObject.active = false;
                        }
                        if (itemCount < 200)
                        {
                            nodeList.star2.gameObject.active = false;
                        }
                        else
                        {
                            nodeList.star2Empty.gameObject.active = false;
                        }
                        if (itemCount < 300)
                        {
                            nodeList.star3.gameObject.active = false;
                        }
                        else
                        {
                            nodeList.star3Empty.gameObject.active = false;
                        }

                        nodeList.levelLabel.text = GameSettings.GetLevelCompleteData().levelName;
                    }
                    break;
                case StatisticScreen.eStatisticState.waitInput:
                    {                        
                        // The timer restarts so the fern growth delays count from this moment.
                        guiTimeFollow = 0f;

                        nodeList.buttonNextFern.gameObject.active = true;
                        nodeList.buttonReplayFern.gameObject.active = true;
                        nodeList.buttonMenuFern.gameObject.active = true;

                        // The ferns start at the rest size of 128, matching the start of the
                        // growth curve.
                        var fernSize = CalculateFernSizeByScaleTime(0f);
                        nodeList.buttonNextFern.localScale = new Vector3(fernSize, fernSize, 1f);
                        nodeList.buttonReplayFern.localScale = new Vector3(fernSize, fernSize, 1f);
                        nodeList.buttonMenuFern.localScale = new Vector3(-fernSize, fernSize, 1f);
                    }
                    break;
                case StatisticScreen.eStatisticState.loading:
                    {
                    }
                    break;
            }

            state = newState;
        }
    }
}

/// <summary>
/// Power-up offer shown under slow motion: it loops an animation on real time, tracks one touch,
/// and a rightward swipe buys the Ghost skin. Each way out goes through StopShow, which undoes the
/// input block and the slow motion.
/// </summary>
public class PowerUpScreen : GuiScreen
{
    public Animation refAnimation;
    /// <summary>
    /// Extra real-time pause after the clip's length before it replays.
    /// </summary>
    public float timeoutAnimation;
    /// <summary>
    /// Real-time seconds until the screen closes; a negative value turns off the automatic close.
    /// </summary>
    public float timeout = 2f; //2 seconds

    /// <summary>
    /// Touch count when tracking began; any change counts as the end of the tracked touch, since
    /// touch indices can shift.
    /// </summary>
    private int startTouchCount = 0;
    private float prevAnimationTime = 1f;
    private float startRealTime = -100f;
    /// <summary>
    /// -1 means no touch is tracked; otherwise it is an index into the current touches.
    /// </summary>
    private int touchIndex = -1;
    private Vector2 startTouchPoint = Vector2.zero;

    void Awake()
    {
        gameObject.SetActiveRecursively(false);
    }

    public override void StartShow(Camera refCam)
    {
        base.StartShow(refCam);

        gameObject.SetActiveRecursively(true);

        if (refAnimation)
        {
            refAnimation.Play();
            prevAnimationTime = Time.realtimeSinceStartup;
        }

        PlayerController.instance.DisableInput(true);
        TimeController.StartSlowMo(0.2f, 0f, 1000f, 0f, eSlowMoMode.nonBreakable);

        startRealTime = Time.realtimeSinceStartup;
        // Clears any touch left over from a previous showing.
        touchIndex = -1;
    }

    public override void StopShow()
    {
        PlayerController.instance.DisableInput(false);
        TimeController.StopSlowMo(true);

        if (refAnimation)
        {
            refAnimation.Stop();
        }

        gameObject.SetActiveRecursively(false);
        GuiGameHud.instance.SetGuiState(GuiGameHud.eGuiGameHudState.game);
    }

    void Update()
    {
        // Once the timeout passes, the screen closes either way: a tracked touch that now counts
        // as a swipe closes it through CheckPowerUpOn, and anything else closes it through the
        // direct StopShow.
        if (timeout >= 0f && (Time.realtimeSinceStartup - startRealTime) >= timeout)
        {
            if (touchIndex < 0 || touchIndex >= Input.touchCount || !CheckPowerUpOn(GetTouchPoint(touchIndex)))
            {
                StopShow();
            }
        }
        else
        {
            if (refAnimation)
            {
                // The clip is advanced by hand with real time so it plays at normal speed under
                // slow motion, restarting after its length plus timeoutAnimation.
                AnimationState state = refAnimation[refAnimation.clip.name];
                state.time += Time.realtimeSinceStartup - prevAnimationTime;
                prevAnimationTime = Time.realtimeSinceStartup;
                if (state.time >= state.length + timeoutAnimation)
                {
                    state.time = 0f;
                    refAnimation.Play();
                }
            }

            if (touchIndex < 0)
            {
                // Only one touch is tracked: the first touch in its Began phase starts tracking
                // and fixes the swipe's start point.
                touchIndex = GetTouchStart();
                if (touchIndex >= 0)
                {
                    startTouchPoint = GetTouchPoint(touchIndex);
                }
            }
            else if (IsTouchEnd(touchIndex))
            {
                // A finished touch that was not a swipe just clears tracking, so a new touch can
                // start. A lifted finger can leave the index past the touches: nothing to check then.
                if (touchIndex < Input.touchCount)
                {
                    CheckPowerUpOn(GetTouchPoint(touchIndex));
                }
                touchIndex = -1;
            }
        }
    }

    int GetTouchStart()
    {
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                startTouchCount = Input.touchCount;
                return i;
            }
        }
        return -1;
    }

    bool IsTouchEnd(int idx)
    {
        // While the count is unchanged, idx stays below it, so the GetTouch calls below remain in
        // range.
        if (startTouchCount != Input.touchCount)
        {
            return true;
        }
        if (Input.GetTouch(idx).phase == TouchPhase.Ended || Input.GetTouch(idx).phase == TouchPhase.Canceled)
        {
            return true;
        }
        return false;

    }

    Vector2 GetTouchPoint(int idx)
    {
        return Input.GetTouch(idx).position;
    }

    bool CheckPowerUpOn(Vector2 endPos)
    {
        // A swipe means moving right by more than 10% of the camera width, for example more than
        // 102.4 px at 1024 wide; leftward or short moves return false and leave the screen open.
        if ((endPos.x - startTouchPoint.x) > 0.1f * refCamera.pixelWidth)
        {
            // Gems are taken only if the skin change succeeded; the screen closes either way.
            if (PlayerController.instance.ChangeSkin(EPlayerSkin.Ghost))
            {
                GameStatistic.instance.TakeItem(GameStatistic.eStatisticItem.gemSummary, GuiGameHud.ghostCost);
                GuiGameHud.UpdateCrystalProgress();
            }
            StopShow();
            return true;
        }
        return false;
    }
}
