/*
 * Runs the game's front-end screens by moving one camera between screen areas and switching scene
 * objects on and off. The screens are a title menu, a row of level blocks scrolled sideways, an
 * options panel, a grass (herbarium) screen, an intro cut scene, an achievements panel, an in-app
 * store, an about panel and a social posting step. A single eStateGUI value decides what Update,
 * OnGUI and the touch callbacks do. Every change of screen goes through SetGUIState, which first
 * runs the leaving actions of the old state and then the entering actions of the new one. Level
 * progress comes from the GameSettings records through ReadAllLevelData and SetupBlockLine, while
 * the full version flag, crystal totals and awards are kept in PlayerPrefs. Store, Game Center and
 * posting results are polled each frame in Update, and an open message box takes priority over all
 * other input.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using com.valsarix.iap;

// Imported some support libraries

public class ChooseLevelGUI : BaseCamera, TouchEventListener
{
    public AudioClip music;
    AudioSource musicSource;
    /// <summary>
    /// When set, a finished cut scene goes straight on to loading the Tutorial scene instead of
    /// returning to the title screen; Update reads it in the showCutScene state.
    /// </summary>
    bool afterIntroCutSceneDoLoadTutorial = false;

    /// <summary>
    /// One entry of the block indicator row: exactly one of its four objects is meant to be active,
    /// chosen by whether the block is locked (open or close) and whether it is the current block
    /// (selected or unselected). SetupBlockLine and SetCurrentBlock keep that rule.
    /// </summary>
    [Serializable]
    public class BlockListLineElement
    {
	    public GameObject openUnselected;
	    public GameObject openSelected;
	    public GameObject closeUnselected;
	    public GameObject closeSelected;
    }//class BlockListLineElement

    /// <summary>
    /// Herbarium state. The bits map as grass1 0x01, grass2 0x04, grass3 0x08, grass4 0x10, grass5
    /// 0x20 and grassSuper 0x40, and SetupGerbariumData, Update and TouchGrassIndex all use that
    /// same layout.
    /// </summary>
    [Serializable]
    public class GrassData
    {
        [Serializable]
        public class GrassObject
        {
            public Animation aniObj;
        }
	    /// <summary>
	    /// mask marks owned grasses and disableMask the owned ones that are switched off; both are
	    /// loaded on entering the grass screen, and disableMask is written back only on leaving it,
	    /// and only if it changed.
	    /// </summary>
	    public int mask;
	    public int disableMask;
	    public Material grassNoneMaterial;
	    public GrassObject grass1;
	    public GrassObject grass2;
	    public GrassObject grass3;
	    public GrassObject grass4;
	    public GrassObject grass5;
	    public GrassObject grassSuper;
    } // class GrassData


    /// <summary>
    /// Indexed by block number in step with blockList and records.blockData; SetupBlockLine loops
    /// over records.blockData and indexes this array, so it needs at least that many entries.
    /// </summary>
    public BlockListLineElement[] blockLine;

    public Transform backButton;
    public Transform grassButton;
    public Transform almanacButton;
    public Transform introButton;

    public Transform blockLockFolder;
    public TextMesh blockLockText;
    public Transform blockLockSquare;

    public Transform starTotalControl;
    public TextMesh starTotalCounter;
    public Transform ghostTotalControl;
    public TextMesh ghostTotalCounter;

    public GameObject buyMenu;
    public TextMesh[] buyProducts;
    public GameObject buyFullVersion;
    public TextMesh buyFullVerText;
    public TextMesh buyText;
    public GameObject btnBuyFullVersion;
    /// <summary>
    /// False from entering the store until InAppPurshase reports readiness; while false, purchase
    /// buttons are ignored and Update keeps polling IsPurchaseReady.
    /// </summary>
    bool buyMenuReady = false;

    public GameObject aboutMenu;

    public GameObject aboutButton;
    public GameObject socButtonFB;

    public GameObject crystalButton;

    public GameObject optionButton;
    public GameObject touchScreenLabel;
    public GameObject GCButton;

    public GameObject mainMenu;

	/// <summary>
	/// Product index of the request awaiting an answer (0..2 crystal packs, 3 the full version);
	/// Update reads it when the answer arrives to decide what to grant. Stays -1 until the first
	/// request.
	/// </summary>
	int buyIndex = -1;

    /// <summary>
    /// Where the store exits to: true when it was opened from the level row with BayGhost, false
    /// when it was opened from the title menu with mStore.
    /// </summary>
    bool buyExitToCommon = true;
	/// <summary>
	/// Target scroll speed in phase units per second; scrollingSpeedReal eases toward it, or toward
	/// multiples of it while snapping back, at a rate set by scrollingSpringiness.
	/// </summary>
	public float scrollingSpeed = 2f;
    public float scrollingSpringiness = 4f;
	/// <summary>
	/// Current speed, seeded from the swipe speed in LaunchBlockScrolling or set to 20 x
	/// scrollingSpeed on starting a snap back, then blended each frame in Update.
	/// </summary>
	float scrollingSpeedReal = 1f;

    string showMessageText = String.Empty;

    public int socialMode = 0;

    /// <summary>
    /// Screen states; guiState holds exactly one, and only SetGUIState changes it.
    /// </summary>
    public enum eStateGUI
    { 
        common, 
        scrolling, 
        returnToCommon, 
        loading, 
        options,
        controlSettings,
        soundSettings,
        chitMenu,
        titleScreen,
        grassScreen,
        showCutScene,
        achievements,
        buyMenu,
        aboutMenu,
        socialPost,
        /// <summary>
        /// Alias with the same value as common, so it compares equal to common.
        /// </summary>
        stay = common,
		/// <summary>
		/// Sentinel that matches no real state. Putting it into guiState makes the next SetGUIState
		/// call always run its entering actions, and stateChangeFromGUI starts with it.
		/// </summary>
		unused = -1
    };

    /// <summary>
    /// Starts at common; Start forces a full entry into the first real state by passing through the
    /// unused sentinel.
    /// </summary>
    eStateGUI guiState = eStateGUI.common;
    /// <summary>
    /// True while a purchase request waits for its answer; Update calls
    /// InAppPurshase.GetResponseForBuy only while this is set.
    /// </summary>
    bool isWaitAsync = false;

    public Transform[] blockList;
    /// <summary>
    /// Index into blockList and blockLine of the block the camera rests on. It starts at 1, so a
    /// first SetCurrentBlock(1) changes nothing and skips its refresh.
    /// </summary>
    int currentBlock = 1;

    public Transform mainScreenBlock;
    public Transform grassScreenBlock;
    public Transform cutsceneScreenBlock;

    public Transform cutsceneSceneFolder;

    public GrassData grassData;

	/// <summary>
	/// Has two meanings. While scrolling it is the 0..1 fraction of the way to
	/// scrollingDestinationBlock; during returnToCommon it is the camera's world x offset from the
	/// current block, driven toward zero.
	/// </summary>
	float scrollingPhase = 0;
	int scrollingDestinationBlock = 0;

    TouchControllerForGUI touchController;
    /// <summary>
    /// Set by TouchSlide when the controller reports a slide and cleared on each TouchStart;
    /// TouchFinish uses it to choose between scrolling to a neighbour and snapping back.
    /// </summary>
    bool isSlideReaction = false;

    // textures
    public Material materialLevelBackPictureLock;
    public Material materialLevelBackPictureUnlock;
    public Material materialLevelBackPictureUncomplete;

    public Material materialLabelComplete;
    public Material materialLabelIncomplete;

    public TouchReactButton btnLeft;
    public TouchReactButton btnRight;

    float showMessageTimeLeft = 0f;
    /// <summary>
    /// Pending state that LateUpdate applies when it differs from guiState; SetGUIState copies
    /// guiState into it at its end, so the two differ only if it is assigned between calls.
    /// </summary>
    eStateGUI stateChangeFromGUI = eStateGUI.unused;

    /// <summary>
    /// Set to 2 on entering the title screen and counted down once per frame while there.
    /// </summary>
    int mainScreenTouchDisableFrame = 0;

    public Transform achViewTransform;
    public TouchReactButton achViewBtn;

    public GameObject achLinePrefab;

    bool achViewPopup = true;
    /// <summary>
    /// Seconds left of the achievements slide; -1 means no slide is running.
    /// </summary>
    float achViewTime = -1f;
    /// <summary>
    /// Resting position of the achievements panel, computed in Awake; the popped-up position is
    /// this plus achViewMoveDist.
    /// </summary>
    Vector3 achViewStartPos = Vector3.zero;
    public Vector3 achViewMoveDist = Vector3.right * 512f;
    public float achViewMoveTime = 2f;

    /// <summary>
    /// Message box mode: 0 none, 1 shows Yes and No, 2 shows Ok only, 3 shows no buttons. While it
    /// is nonzero, Update and TouchButton handle only the box.
    /// </summary>
    int modMsgBox = 0;
    /// <summary>
    /// Meaning depends on modMsgBox: in mode 1, a value of 1 resets all data on Yes and 2 quits; in
    /// mode 3, 0 means waiting for the Game Center connection.
    /// </summary>
    int modMsgBoxSub = 0;
    public GameObject msgBoxRoot;
    /// <summary>
    /// Time.timeSinceLevelLoad of the last Yes answer; ResetAll taps within one second after it are
    /// ignored.
    /// </summary>
    float lastMsgBoxTime;

    [Serializable]
    public class LogoDescribe
    {
        public Transform titleSmall;
        public Transform titleBig;
        public Transform backSmall;
        public Transform backBig;
    }
    public LogoDescribe logoDescribe;
	
	
	// singleton
	static ChooseLevelGUI _singleton = null;
    /// <summary>
    /// Set in Awake to the most recently awakened instance; null before any Awake has run.
    /// </summary>
    public static ChooseLevelGUI instance
	{
		get
		{
			return _singleton;
		}
	}


    void HideMessageBox()
    {
        // The mode is cleared first, so normal input handling resumes even when msgBoxRoot is not
        // assigned.
        modMsgBox = 0;
        if (msgBoxRoot != null)
        {
            msgBoxRoot.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Activates the whole box and then hides buttons according to the mode, because
    /// SetActiveRecursively(true) turns every child back on. The text is split on '#' into at most
    /// three lines, placed in the children tl1..tl3, and unused lines are blanked. For example,
    /// "Are you sure,#you want to exit game?" fills tl1 and tl2 and clears tl3. When msgBoxRoot is
    /// null nothing changes, not even the mode.
    /// </summary>
    void ShowMessageBox(String msg, int mod, int subMod)
    {
        if (msgBoxRoot != null)
        {
            modMsgBox = mod;
            modMsgBoxSub = subMod;
            msgBoxRoot.SetActiveRecursively(true);
            Transform t = null;
            switch (modMsgBox)
            {
                // Mode 1 is a Yes/No question, so only Ok is hidden.
                case 1:
        	        t = msgBoxRoot.transform.Find("Ok");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
                    break;
                // Mode 2 is a notice with the Ok button only.
                case 2:
        	        t = msgBoxRoot.transform.Find("Yes");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
        	        t = msgBoxRoot.transform.Find("No");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
                    break;
                // Mode 3 is a status text with no buttons; Update later closes it or replaces it.
                case 3:
        	        t = msgBoxRoot.transform.Find("Ok");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
        	        t = msgBoxRoot.transform.Find("Yes");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
        	        t = msgBoxRoot.transform.Find("No");
	                if (t != null)
	                {
		                t.gameObject.SetActiveRecursively(false);
	                }
                    break;
            }
            String[] strLines = msg.Split("#".ToCharArray());
            int strLinesCnt = (strLines == null ? 0 : strLines.Length);

            // Any text after a third '#' is not shown.
            for (int i = 0; i < 3; i++)
            {
                t = msgBoxRoot.transform.Find("tl" + (i + 1));
                if (t != null)
                {
                    TextMesh tm = t.GetComponent<TextMesh>();
                    tm.text = (i < strLinesCnt) ? strLines[i] : String.Empty;
                }
            }
        }
    }

	// Use this for initialization
    public override void Awake()
    {
        // The base setup runs first, then this instance becomes the singleton before anything else
        // can read it.
        base.Awake();
		
		_singleton = this;
		
        TimeController.ResetToInit();

        // Dropping the reference makes every later null check skip the Facebook button, so it is
        // never shown or hidden.
        if (!PluginUtils.IsShowFacebook())
        {
            socButtonFB = null;
        }

        HideMessageBox();

        TitleTurnOn(true);

        // The camera starts over the main (title) screen area.
        if (mainScreenBlock != null)
        {
            GUtils.SetTransformX(transform, mainScreenBlock.position.x);
        }

        // Registers for the TouchStart, TouchMoving, TouchFinish, TouchSlide and TouchClick
        // callbacks of the shared touch controller.
        touchController = TouchControllerForGUI.instance;
        touchController.AppendListener(this);

        if (achViewTransform != null)
        {
            achViewStartPos = achViewTransform.position;
            // Moves the panel left by the distance from the camera to the right edge of the view,
            // in world units, minus 512. For example, if that edge lies 800 units right of the
            // camera, x drops by 288.
            achViewStartPos.x -= (camera.ViewportToWorldPoint(Vector3.one).x - camera.transform.position.x) - 512;
            achViewTransform.position = achViewStartPos;
            // The list is built only once here; later changes only refresh check marks through
            // UpdateAchievementList.
            InitAchievementList();
        }
    }

    void TitleTurnOn(bool isOn)
    {
    }

    /// <summary>
    /// Refreshes only the Check renderer of each line. It uses the same filter as
    /// InitAchievementList (achievement type with a non-empty description), so the counter iLine
    /// names the same lineN object that was created for each achievement.
    /// </summary>
    void UpdateAchievementList()
    {
        Transform achListPanel = achViewTransform.Find("VertPanel");
        if (achListPanel != null)
        {
            int iLine = 1;
            for (int i = 0; i < (int)AchievementSystem.eAchievementID.quantity; i++)
	        {
			    if (GameSettings.gameSettings.achievements[i].achType == AchievementSystem.eAchievementType.achievement &&
			        GameSettings.gameSettings.achievements[i].descr != null && GameSettings.gameSettings.achievements[i].descr.Length > 0)
			    {
                    Transform lineTransform = achListPanel.Find("line" + iLine);
                    if (lineTransform != null)
                    {
                        Transform t = lineTransform.Find("Check");
                        if (t != null)
                        {
                            t.gameObject.renderer.enabled = GameSettings.gameSettings.achievements[i].isReach;
                        }
                    }
				    iLine ++;
			    }
	        }
        }
    }

    /// <summary>
    /// Creates one line object under VertPanel for each achievement with a non-empty description,
    /// named line1, line2 and so on. The first line sits 300 units above the panel and each next
    /// one 164 lower. Each line gets the name, a check mark if reached, and the description split
    /// over two texts. Afterwards the panel slider's range is sized to the number of lines.
    /// </summary>
    void InitAchievementList()
    {
        if (achLinePrefab != null)
        {
            Transform achListPanel = achViewTransform.Find("VertPanel");
            if (achListPanel != null)
            {
                Vector3 pos = achListPanel.position;
                pos.y += 300;
                Quaternion rot = Quaternion.identity;
                int iLine = 1;
                String[] descrLines = new String[2];
                for (int i = 0; i < (int)AchievementSystem.eAchievementID.quantity; i++)
                {
                    if (GameSettings.gameSettings.achievements[i].achType == AchievementSystem.eAchievementType.achievement)
                    {
                        if (GameSettings.gameSettings.achievements[i].descr == null ||
                            GameSettings.gameSettings.achievements[i].descr.Length == 0)
                        {
                            continue;
                        }
				        GameObject newLine = (GameObject)Instantiate(achLinePrefab, pos, rot);
                        newLine.name = "line" + iLine;
				        newLine.transform.parent = achListPanel;
                        pos.y -= 164;
                        iLine ++;

                        TextMesh tm;

                        Transform t = newLine.transform.Find("TopText");
                        if (t != null)
                        {
					        tm = t.GetComponent<TextMesh>();
					        if (tm != null)
					        {
						        tm.text = GameSettings.gameSettings.achievements[i].name;
					        }
				        }

                        t = newLine.transform.Find("Check");
                        if (t != null)
                        {
                            t.gameObject.renderer.enabled = GameSettings.gameSettings.achievements[i].isReach;
                        }

                        // Only the first '#' splits the text: "Collect#all gems" gives "Collect"
                        // and "all gems", and text without '#' leaves the second line empty.
                        int pos2 = GameSettings.gameSettings.achievements[i].descr.IndexOf("#");
                        if (pos2 >= 0)
                        {
                            descrLines[0] = GameSettings.gameSettings.achievements[i].descr.Substring(0, pos2);
                            descrLines[1] = GameSettings.gameSettings.achievements[i].descr.Substring(pos2 + 1);
                        }
                        else
                        {
                            descrLines[0] = GameSettings.gameSettings.achievements[i].descr;
                            descrLines[1] = String.Empty;
                        }
                        t = newLine.transform.Find("BottomText1");
                        if (t != null)
                        {
                            tm = t.GetComponent<TextMesh>();
                            if (tm != null)
                            {
                                tm.text = descrLines[0];
                            }
                        }
                        t = newLine.transform.Find("BottomText2");
                        if (t != null)
                        {
                            tm = t.GetComponent<TextMesh>();
                            if (tm != null)
                            {
                                tm.text = descrLines[1];
                            }
                        }
                    }
				}
                TouchReactSlider trs = achViewTransform.GetComponent<TouchReactSlider>();
                if (trs != null)
                {
                    // iLine ends at count + 1, so maxY becomes (count - 4) * snapStepH. Ten lines
                    // give six snap steps of scroll, and a result below minY is raised to minY.
                    trs.maxY = (iLine - 5) * trs.snapStepH;
                    if (trs.maxY < trs.minY)
                    {
                        trs.maxY = trs.minY;
                    }
                }
            }
            else
            {
                Debug.LogWarning("Warning! Init Achievement List: cant find VertPanel");
            }
		}
		else
		{
			Debug.LogWarning("Warning! Init Achievement List: empty achievement line prefab");
		}
    }

    /// <summary>
    /// isHide true hides the lock overlay, and the folder is toggled only when its current state is
    /// the wrong one. When the overlay is shown on a block above 1 in the free version, the buy
    /// button appears and the square is stretched to 384 tall and lowered by 64. Otherwise the
    /// button is hidden and the square goes back to 256 tall at y 0.
    /// </summary>
    void HideBlockLocking(bool isHide)
    {
        if (blockLockFolder.gameObject.active == isHide)
        {
            blockLockFolder.gameObject.SetActiveRecursively(!isHide);
        }
        if (!isHide)
        {
            if (IsFreeVersion() && currentBlock > 1)
            {
                if (btnBuyFullVersion != null)
                {
                    btnBuyFullVersion.SetActiveRecursively(true);
                }
                if (blockLockSquare != null)
                {
                    Vector3 scale = blockLockSquare.localScale;
                    scale.y = 256f + 128f;
                    blockLockSquare.localScale = scale;

                    Vector3 pos = blockLockSquare.localPosition;
                    pos.y = 0f - 64f;
                    blockLockSquare.localPosition = pos;
                }
            }
            else
            {
                if (btnBuyFullVersion != null)
                {
                    btnBuyFullVersion.SetActiveRecursively(false);
                }
                if (blockLockSquare != null)
                {
                    Vector3 scale = blockLockSquare.localScale;
                    scale.y = 256f;
                    blockLockSquare.localScale = scale;

                    Vector3 pos = blockLockSquare.localPosition;
                    pos.y = 0f;
                    blockLockSquare.localPosition = pos;
                }
            }
        }
    }

    /// <summary>
    /// A block is locked when its record says so, or in the free version for any index above 1, so
    /// without the full version only blocks 0 and 1 can be open.
    /// </summary>
    bool IsBlockLocked(int blockIdx)
    {
        var records = GameSettings.gameSettings.records;

        if (records.blockData[blockIdx].isLock)
        {
            return true;
        }
        if (IsFreeVersion() && blockIdx > 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Picks the overlay text in priority order. A locked block 1 always gets the tutorial message,
    /// even in the free version. Other blocks get the full version message in the free version,
    /// otherwise the star requirement from the record, e.g. "Earn 40 Stars To Unlock It" for
    /// starsToUnlock 40.
    /// </summary>
    void SetupBlockLocking()
    {
        var records = GameSettings.gameSettings.records;
        if (IsBlockLocked(currentBlock))
        {
            if (currentBlock == 1)
            {
                blockLockText.text = "Complete Tutorial To Unlock It";
            }
            else if (IsFreeVersion() && currentBlock > 1)
            {
                blockLockText.text = "Full version required";
            }
            else
            {
                blockLockText.text = "Earn " + records.blockData[currentBlock].starsToUnlock + " Stars To Unlock It";
            }

            HideBlockLocking(false);
        }
        else
        {
            HideBlockLocking(true);
        }
	}
	/// <summary>
	/// Runs when leaving the level row, so that no indicator stays visible over other screens.
	/// </summary>
	void HideBlockLine()
	{
		for (int i = 0; i < blockLine.Length; i++)
		{
			blockLine[i].openUnselected.active = false;
			blockLine[i].openSelected.active = false;
			blockLine[i].closeUnselected.active = false;
			blockLine[i].closeSelected.active = false;
		}
    }
    /// <summary>
    /// Sets the indicator for blocks 1 and up, leaving blockLine[0] as it is. It also picks the
    /// block to land on: the highest unlocked block whose previous block has its last level in
    /// unlock status. Example: if blocks 1 and 2 are unlocked but only block 0's last level is
    /// done, the result is 1. It returns -1 when no block qualifies. In the free version, block 1's
    /// fourth level in unlock status forces 2, even though block 2 is locked there.
    /// </summary>
    int SetupBlockLine()
    {
        int backupBlock = 0;
        bool isChanged = false;

        var records = GameSettings.gameSettings.records;
        for (int i = 1; i < records.blockData.Length; i++)
        {
            bool isLocked = IsBlockLocked(i);
            blockLine[i].openUnselected.active = !isLocked && i != currentBlock;
            blockLine[i].openSelected.active = !isLocked && i == currentBlock;
            blockLine[i].closeUnselected.active = isLocked && i != currentBlock;
            blockLine[i].closeSelected.active = isLocked && i == currentBlock;
            if (!isLocked && records.blockData[i - 1].level[records.blockData[i - 1].level.Length - 1].lockStatus == GameRecordsData.eLockStatus.unlock)
            {
                isChanged = true;
                backupBlock = i;
            }
        }
        if (IsFreeVersion())
        {
            if (records.blockData[1].level[3].lockStatus == GameRecordsData.eLockStatus.unlock)
            {
                return 2;
            }
        }
        return isChanged ? backupBlock : -1;
    }

	// Use this for initialization
    void Start()
    {
        // Settings are loaded before any level data is read, because ReadAllLevelData and
        // SetupBlockLine both read the GameSettings records.
        GameDataStorage.LoadGameSettings();
        ReadAllLevelData();
        int selectedBlock = SetupBlockLine();
        // A player with progress lands directly on the chosen block; otherwise the title screen is
        // shown.
        if (selectedBlock >= 0)
        {
            SetCurrentBlock(selectedBlock);
            if (blockList != null)
            {
                GUtils.SetTransformX(transform, blockList[currentBlock].position.x);
            }
            // guiState already equals common, so it is first set to the sentinel; without that,
            // SetGUIState would see no change and skip the entering actions for common.
            guiState = eStateGUI.unused;
            SetGUIState(eStateGUI.common);
        }
        else
        {
            SetGUIState(eStateGUI.titleScreen);
        }

        // Music plays from a child object of the camera as a looping source with panLevel 0, at
        // the stored music volume; the cut scene state pauses and resumes this source.
        GameObject newObject = new GameObject("Music");
        newObject.transform.parent = transform;
        musicSource = newObject.AddComponent<AudioSource>();
        musicSource.clip = music;
        musicSource.loop = true;
        musicSource.panLevel = 0;
        musicSource.volume = GameSettings.sound.musicVolume;
        musicSource.Play();
    }
	
	// Update is called once per frame
	void Update()
    {
        // The message timer counts down in every state, which lets OnGuiChitMenu fade its status
        // text.
        if (showMessageTimeLeft > 0f)
        {
            showMessageTimeLeft -= Time.deltaTime;
        }
        // Nothing else is handled once loading has begun.
        if (IsLoading())
        {
            return;
        }
        // An open message box blocks the state machine: this frame only its own polling and the
        // back key are handled.
        if (modMsgBox != 0)
        {
            switch (modMsgBox)
            {
                // Polls the connection started by the gamecenter button. Once it is no longer
                // connecting, the box closes on success or becomes an Ok-only failure notice,
                // whose sub-mode -1 stops further polling.
                case 3: // connect to Game Center
                    switch (modMsgBoxSub)
                    {
                        case 0:
                            if (!CrystalManager.IsConnectingGC())
                            {
                                if (CrystalManager.IsAvailableGC())
                                {
                                    HideMessageBox();
                                }
                                else
                                {
                                    ShowMessageBox("Game Center.#Unable to connect.", 2, -1);
                                }
                            }
                            break;
                    }
                    break;
            }
            if (GameInput.IsBackPressed())
            {
                HideMessageBox();
            }
            return;
        }
		switch (guiState)
        {
            // Back on the level row returns to the title screen.
            case eStateGUI.common:
                if (GameInput.IsBackPressed())
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                break;
            // Scroll animation: the speed eases from the swipe speed toward scrollingSpeed, and
            // the phase runs from 0 to 1 between the current block's x and the destination's.
            // Example: a swipe of 0.25 of the width in 0.1 s starts at phase 0.25 with speed 2.5,
            // easing toward the default 2 per second, so the rest takes about a third of a second.
            case eStateGUI.scrolling:
				scrollingSpeedReal = Mathf.Lerp( scrollingSpeedReal, scrollingSpeed, Time.deltaTime * scrollingSpringiness );
				scrollingPhase = Mathf.Clamp01( scrollingPhase + scrollingSpeedReal * Time.deltaTime );
                float currentX = blockList[currentBlock].position.x;
				float destinationX = blockList[scrollingDestinationBlock].position.x;
                // On arrival the destination becomes the current block and the arrows are updated:
                // left is hidden on block 0 and right on the last block, and elsewhere each is
                // re-enabled only if it was hidden.
                if (scrollingPhase >= 1f)
                {
                    SetGUIState(eStateGUI.common);
					GUtils.SetTransformX(transform, destinationX);
					SetCurrentBlock(scrollingDestinationBlock);
                    if (btnLeft != null)
                    {
                        if (scrollingDestinationBlock > 0)
                        {
                            if (btnLeft.buttonState == TouchReactButton.eReactButtonState.hidden)
                            {
                                btnLeft.SetButtonState(TouchReactButton.eReactButtonState.enable);
                            }
                        }
                        else
                        {
                            if (btnLeft.buttonState != TouchReactButton.eReactButtonState.hidden)
                            {
                                btnLeft.SetButtonState(TouchReactButton.eReactButtonState.hidden);
                            }
                        }
                    }
                    if (btnRight != null)
                    {
                        if (scrollingDestinationBlock < blockList.Length - 1)
                        {
                            if (btnRight.buttonState == TouchReactButton.eReactButtonState.hidden)
                            {
                                btnRight.SetButtonState(TouchReactButton.eReactButtonState.enable);
                            }
                        }
                        else
                        {
                            if (btnRight.buttonState != TouchReactButton.eReactButtonState.hidden)
                            {
                                btnRight.SetButtonState(TouchReactButton.eReactButtonState.hidden);
                            }
                        }
                    }
                }
                else
                {
					GUtils.SetTransformX(transform, currentX + (destinationX - currentX) * scrollingPhase);
                }
                break;
            // Snap back: here the phase is the camera's world offset from the current block, moved
            // toward zero at a speed easing toward 200 x scrollingSpeed. The clamps stop exactly
            // at zero from either side, which ends the state; e.g. offset 3 at speed 40 with 0.02
            // s frames becomes 2.2 and keeps shrinking.
            case eStateGUI.returnToCommon:
				scrollingSpeedReal = Mathf.Lerp( scrollingSpeedReal, scrollingSpeed * 200, Time.deltaTime * scrollingSpringiness );
				if (scrollingPhase < 0)
				{
					scrollingPhase = Mathf.Clamp( scrollingPhase + scrollingSpeedReal * Time.deltaTime, scrollingPhase, 0 );
				}
				else
				{
					scrollingPhase = Mathf.Clamp( scrollingPhase - scrollingSpeedReal * Time.deltaTime, 0, scrollingPhase );
				}
				GUtils.SetTransformX(transform, blockList[currentBlock].position.x + scrollingPhase );
                if (scrollingPhase == 0)
                {
                    SetGUIState(eStateGUI.common);
                }
                break;
            // Back on the title screen asks whether to quit, using a Yes/No box with sub-mode 2.
            case eStateGUI.titleScreen:
                if (mainScreenTouchDisableFrame > 0)
                {
                    mainScreenTouchDisableFrame--;
                }
                if (GameInput.IsBackPressed())
                {
                    ShowMessageBox("Are you sure,#you want to exit game?", 1, 2);
                }
                break;
            // Restarts the idle loop of each visible grass whenever its clip ends, such as after a
            // toDisable or toEnable transition from TouchGrassIndex. The disabled or enabled idle
            // is chosen from that grass's disableMask bit.
            case eStateGUI.grassScreen:
                if (grassData.grass1.aniObj.gameObject.active && !grassData.grass1.aniObj.isPlaying )
                {
                    grassData.grass1.aniObj.Play((grassData.disableMask & 1) != 0 ? "idleDisabled" : "idleEnabled");
                }
                if (grassData.grass2.aniObj.gameObject.active && !grassData.grass2.aniObj.isPlaying )
                {
                    grassData.grass2.aniObj.Play((grassData.disableMask & 4) != 0 ? "idleDisabled" : "idleEnabled");
                }
                if (grassData.grass3.aniObj.gameObject.active && !grassData.grass3.aniObj.isPlaying )
                {
                    grassData.grass3.aniObj.Play((grassData.disableMask & 8) != 0 ? "idleDisabled" : "idleEnabled");
                }
                if (grassData.grass4.aniObj.gameObject.active && !grassData.grass4.aniObj.isPlaying )
                {
                    grassData.grass4.aniObj.Play((grassData.disableMask & 16) != 0 ? "idleDisabled" : "idleEnabled");
                }
                if (grassData.grass5.aniObj.gameObject.active && !grassData.grass5.aniObj.isPlaying )
                {
                    grassData.grass5.aniObj.Play((grassData.disableMask & 32) != 0 ? "idleDisabled" : "idleEnabled");
                }
                if (grassData.grassSuper.aniObj.gameObject.active && !grassData.grassSuper.aniObj.isPlaying )
                {
                    grassData.grassSuper.aniObj.Play((grassData.disableMask & 64) != 0 ? "idleDisabled" : "idleEnabled");
                }
                break;
            case eStateGUI.showCutScene:
				// Waits for the cut scene to finish; leaving showCutScene stops it and resumes the
				// music in SetGUIState.
				if (CutSceneController.IsFinishedCutScene())
				{
                    if (afterIntroCutSceneDoLoadTutorial)
                    {
                        SetGUIState( eStateGUI.loading );
    					LaunchLoading( "Tutorial" );
                    }
                    else
                    {
                        SetGUIState(eStateGUI.titleScreen);
                    }
				}
                break;
            case eStateGUI.achievements:
                // Slide timing: t = achViewTime / achViewMoveTime falls from 1 to 0. Popping up
                // moves the panel from achViewStartPos to start + achViewMoveDist, and hiding
                // moves it back. With the defaults, 0.5 s into a popup t is 0.75, which puts the
                // panel 128 units along its 512-unit path.
                if (achViewTime >= 0)
                {
                    achViewTime -= Time.deltaTime;
                    if (achViewTime > 0)
                    {
                        if (achViewPopup)
                        {
                            achViewTransform.position = Vector3.Lerp(achViewStartPos + achViewMoveDist, achViewStartPos, (achViewTime / achViewMoveTime));
                        }
                        else
                        {
                            achViewTransform.position = Vector3.Lerp(achViewStartPos, achViewStartPos + achViewMoveDist, (achViewTime / achViewMoveTime));
                        }
                    }
                    else
                    {
                        // When the slide ends the panel is snapped to its final position, and a
                        // finished hide also leaves the achievements state.
                        achViewTime = -1f;
                        if (achViewPopup)
                        {
                            achViewTransform.position = achViewStartPos + achViewMoveDist;
                        }
                        else
                        {
                            achViewTransform.position = achViewStartPos;
                            SetGUIState(eStateGUI.titleScreen);
                        }
                    }
                }
                // Back reverses the current direction, so pressing it while the panel is shown
                // slides it away.
                if (GameInput.IsBackPressed())
                {
                    MakeAchievementVisible(!achViewPopup);
                }
                break;
            case eStateGUI.buyMenu:
                // Store: back leaves at once. Otherwise the store is first polled for readiness
                // and then, while a request is pending, for its answer.
                if (GameInput.IsBackPressed())
                {
                    SetGUIState(buyExitToCommon ? eStateGUI.common : eStateGUI.titleScreen);
                }
                else
                {
                    if (buyMenuReady)
                    {
                        if (isWaitAsync)
                        {
                            string resp = InAppPurshase.GetResponseForBuy();
                            // An empty answer means still pending. Any other answer ends the wait,
                            // and only "ok" grants anything.
                            if (resp != String.Empty)
                            {
                                if (resp == "ok")
                                {
                                    int addGhost = 0;
                                    // Packs 0, 1 and 2 give 5, 15 and 30 times
                                    // GuiGameHud.ghostCost crystals. Pack 3 sets the full version
                                    // flag and re-reads level data, so blocks above 1 are no
                                    // longer locked by the free version rule.
                                    switch (buyIndex)
                                    {
                                        case 0: addGhost = 5 * GuiGameHud.ghostCost; break;
                                        case 1: addGhost = 15 * GuiGameHud.ghostCost; break;
                                        case 2: addGhost = 30 * GuiGameHud.ghostCost; break;
                                        case 3:
                                            PlayerPrefs.SetInt("unlockfull", 1);
						                    ReadAllLevelData();
                                            break;
                                    }
                                    if (addGhost > 0)
                                    {
                                        int crySumm = GameDataStorage.GetCrystalSummary();
                                        GameDataStorage.SetCrystalSummary(crySumm + addGhost);
                                        UpdateGhostCounter();
                                        
                                        // The first crystal pack bought sets
                                        // userHasBoughtSomething and logs a one-time paying-user
                                        // event.
                                        if (!PlayerPrefs.HasKey("userHasBoughtSomething"))
                                        {
                                            PlayerPrefs.SetInt("userHasBoughtSomething", 1);
                                            AnalyticsManager.LogEvent("uniquePayingUser");
                                        }
                                        // buyGems counts bought crystals in ghostCost units, so
                                        // pack 1 adds 15; ResetGameData keeps this value so bought
                                        // crystals survive a reset.
                                        int buyGems = PlayerPrefs.GetInt("buyGems", 0);
                                        buyGems += addGhost / GuiGameHud.ghostCost;
                                        PlayerPrefs.SetInt("buyGems", buyGems);
                                        // The product reported to analytics is numbered buyIndex +
                                        // 1, so pack 0 is reported as number 1.
                                        AnalyticsManager.LogEventWithParam("purchaseMade", "IAP", "com.zalrizo.totemrunner.f" + (buyIndex + 1));
                                    }
                                }
                                // After any answer the store shows its offers again, as suited to
                                // the free or full version, and the status text is hidden.
                                WaitAsyncRequest(false);
                                if (IsFreeVersion())
                                {
						            if (buyFullVersion != null)
						            {
							            buyFullVersion.SetActiveRecursively(true);
						            }
                                }
                                else
                                {
						            if (buyProducts != null)
						            {
							            for (int i = 0; i < buyProducts.Length; i++)
							            {
								            if (buyProducts[i] != null)
								            {
									            buyProducts[i].gameObject.SetActiveRecursively(true);
								            }
							            }
						            }
                                }
						        if (buyText != null)
						        {
							        buyText.gameObject.active = false;
						        }
                            }
                        }
                    }
                    else if (InAppPurshase.IsPurchaseReady())
                    {
                        // The price of product 0 serves as the store probe: if it is null or
                        // empty, the menu counts as ready but shows only the connection error.
                        buyMenuReady = true;
                        string price = InAppPurshase.GetProductPrice(0);
                        if (price == null || price == String.Empty)
                        {
                            if (buyText != null)
                            {
                                buyText.text = "Unable connect to store";
                            }
                        }
                        else
                        {
						    if (buyText != null)
						    {
							    buyText.gameObject.active = false;
						    }
                            // The free version offers only the full version product (index 3); the
                            // full version lists the crystal packs, one TextMesh per product
                            // index.
                            if (IsFreeVersion())
                            {
						        if (buyFullVersion != null)
						        {
							        buyFullVersion.SetActiveRecursively(true);
						        }
						        if (buyFullVerText != null)
						        {
							        buyFullVerText.text = GetBuyProductText(3);
						        }
                            }
                            else
                            {
						        if (buyProducts != null)
						        {
							        for (int i = 0; i < buyProducts.Length; i++)
							        {
								        if (buyProducts[i] != null)
								        {
									        buyProducts[i].gameObject.SetActiveRecursively(true);
									        buyProducts[i].text = GetBuyProductText(i);
								        }
							        }
						        }
                            }
                        }
                    }
                }
                break;
            case eStateGUI.aboutMenu:
                if (GameInput.IsBackPressed())
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                break;
            case eStateGUI.options:
                if (GameInput.IsBackPressed())
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                break;
            case eStateGUI.socialPost:
                // Posting status: -1 leaves, 0 keeps waiting, 1 grants any award and leaves, and 2
                // shows an Ok-only failure box and leaves.
                switch (SocialNetPoster.GetPostingStatus())
                {
                    case -1:
                        SetGUIState(eStateGUI.titleScreen);
                        break;
                    case 0:
                        break;
                    case 1:
                        CheckSocialNetAward();
                        SetGUIState(eStateGUI.titleScreen);
                        break;
                    case 2:
                        ShowMessageBox("Post to facebook failed", 2, -1);
                        SetGUIState(eStateGUI.titleScreen);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Grants the posting award at most once per bit of the stored socialNetAward value, which is
    /// bit 0x01 for socialMode 0. The bit is known to be clear here, so adding 1 sets it. The
    /// player gets 100 crystals, a thank-you box and a refreshed counter. PlayerPrefs.DeleteAll in
    /// a reset clears the bit again.
    /// </summary>
    void CheckSocialNetAward()
    {
        bool isAward = false;
        int award = PlayerPrefs.GetInt("socialNetAward", 0);
        switch (socialMode)
        {
        case 0:
            if ((award & 0x01) == 0x00)
            {
                isAward = true;
                award += 1;
            }
            break;
        }
        if (isAward)
        {
            PlayerPrefs.SetInt("socialNetAward", award);
            int addCrystal = 100;
            ShowMessageBox("Thanks for posting#on facebook.#get reward " + addCrystal + " gems", 2, -1);
            int crySumm = GameDataStorage.GetCrystalSummary();
            crySumm += addCrystal;
            GameDataStorage.SetCrystalSummary(crySumm);
            UpdateGhostCounter();
        }
    }

    /// <summary>
    /// Store label text: a quantity prefix for indices 0..2 or the full version caption for 3,
    /// followed by the store's price string; any other index gets the price alone.
    /// </summary>
    public static String GetBuyProductText(int productIdx)
    {
        string s = String.Empty;
        switch (productIdx)
        {
            case 0: s = "x 5 = "; break;
            case 1: s = "x 15 = "; break;
            case 2: s = "x 30 = "; break;
            case 3: s = "Buy Full Version\nfor "; break;
        }
        s += InAppPurshase.GetProductPrice(productIdx);
        return s;
    }

    public override void LateUpdate()
    {
        // Applies a pending state change before the base class's LateUpdate runs.
        if (stateChangeFromGUI != guiState)
        {
            SetGUIState(stateChangeFromGUI);
        }
        base.LateUpdate();
    }

    public override void OnGUI()
    {
        // Only the options and chitMenu states draw immediate-mode GUI here; other states draw
        // nothing beyond what the base class draws.
        base.OnGUI();
        GUI.color = Color.white;
        switch (guiState)
        {
            case eStateGUI.loading:
                break;
            case eStateGUI.options:
                // When PluginUtils.IsChits() allows it, an invisible 64x64 button in the top-left
                // corner of the options screen opens chitMenu. Alpha is set to 0 for the button
                // and restored afterwards.
                if (PluginUtils.IsChits())
                {
                    Color clr = GUI.color;
                    clr.a = 0f;
                    GUI.color = clr;
                    if (GUI.Button(new Rect(0, 0, 64, 64), String.Empty))
                    {
                        SetGUIState(eStateGUI.chitMenu);
                        showMessageTimeLeft = 0;
                    }
                    clr.a = 1f;
                    GUI.color = clr;
                }
                break;
            case eStateGUI.chitMenu:
                OnGuiChitMenu();
                break;
            case eStateGUI.titleScreen:
                break;
        }
    }

    /// <summary>
    /// Draws a centred immediate-mode menu scaled to the screen. The unlock entry appears only
    /// while the full version flag is unset. A status message shows below Back while
    /// showMessageTimeLeft is positive and fades out over its last half second.
    /// </summary>
    void OnGuiChitMenu()
    {
        float winWidth = camera.pixelWidth;
        float winHeight = camera.pixelHeight;
        float menuWidth = 300;
        float menuItemHeight = 42;
        float menuButtonGapH = 16;
        float menuHeaderHeight = 60;
        // Halves item height, gap and header once for each doubling needed to reach 480 pixels: a
        // height of 240 gives one halving (42 to 21), and 100 gives three.
        for (int i = (int)winHeight; i < 480; i = i * 2)
        {
            menuItemHeight *= .5f;
            menuButtonGapH *= .5f;
            menuHeaderHeight *= .5f;
        }
        int menuItemCount = 7;
        bool showUnlockBtn = true;
        if (PlayerPrefs.GetInt("unlockfull", 0) != 0)
        {
            showUnlockBtn = false;
        }
        if (showUnlockBtn)
        {
            menuItemCount += 1;
        }
        float menuItemStepH = menuItemHeight + menuButtonGapH;
        float posItemX = (winWidth - menuWidth) * .5f;
        // The total covers every item step plus the header and one gap; eight items at full size
        // give 8 * 58 + 60 + 16 = 540.
        float menuTotalH = menuItemStepH * menuItemCount + menuHeaderHeight + menuButtonGapH;
        float posItemY = (winHeight - menuTotalH) * .5f;
        GUI.Label(new Rect(posItemX - 20, posItemY, menuWidth + 40, menuTotalH), "Chit Menu", new GUIStyle((GUIStyle)"Box"));
        posItemY += menuHeaderHeight;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Unlock all levels"))
        {
            showMessageTimeLeft = 2f;
            showMessageText = "All levels unlocked!";
            ChitUtils.ChitUnlockAllLevels(false);
            ReadAllLevelData();
        }
        posItemY += menuItemStepH;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Complete all levels"))
        {
            showMessageTimeLeft = 2f;
            showMessageText = "All levels complete!";
            ChitUtils.ChitUnlockAllLevels(true);
            ReadAllLevelData();
        }
        posItemY += menuItemStepH;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Take all seeds"))
        {
            showMessageTimeLeft = 2f;
            showMessageText = "All seeds taken!";
            PlayerPrefs.SetInt("HerbariumMask", 125);
        }
        posItemY += menuItemStepH;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Reset all saved data"))
        {
            showMessageTimeLeft = 2f;
            showMessageText = "All saved data was reseted!";
            // Wipes every PlayerPrefs key, including the full version flag, then reloads the
            // records from the now empty storage.
            PlayerPrefs.DeleteAll();
            GameDataStorage.LoadRecords(GameSettings.gameSettings.records);
            ReadAllLevelData();
        }
        posItemY += menuItemStepH;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Add 100 Crystal"))
        {
            int currentCrystalCount = GameDataStorage.GetCrystalSummary();
            currentCrystalCount += 100;
            GameDataStorage.SetCrystalSummary(currentCrystalCount);
            showMessageTimeLeft = 2f;
            showMessageText = "Crystall quantity = " + currentCrystalCount + " now!";
            UpdateGhostCounter();
        }
        posItemY += menuItemStepH;
        int dbgKeyValue = PlayerPrefs.GetInt("dbgShowDbgText", 0);
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), (dbgKeyValue == 0) ? "On Debug" : "Off Debug"))
        {
            // dbgShowDbgText flips between 0 and 1 through 1 - value.
            dbgKeyValue = 1 - dbgKeyValue;
            PlayerPrefs.SetInt("dbgShowDbgText", dbgKeyValue);
        }
        posItemY += menuItemStepH;
        if (showUnlockBtn)
        {
            if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Unlock full version"))
            {
                PlayerPrefs.SetInt("unlockfull", 1);
                ReadAllLevelData();
            }
            posItemY += menuItemStepH;
        }

        // An extra 10 pixels separates Back from the entries above it.
        posItemY += 10f;
        if (GUI.Button(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), "Back"))
        {
            SetGUIState(eStateGUI.options);
        }
        posItemY += menuItemStepH;
        if (showMessageTimeLeft > 0)
        {
            posItemY += menuItemStepH;
            if (showMessageTimeLeft < 0.5f)
            {
                // Alpha falls linearly from 1 to 0 over the last half second; 0.25 s left gives
                // alpha 0.5.
                GUI.color = new Color(1f, 1f, 1f, showMessageTimeLeft / 0.5f);
                GUI.Label(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), showMessageText);
                GUI.color = Color.white;
            }
            else
            {
                GUI.Label(new Rect(posItemX, posItemY, menuWidth, menuItemHeight), showMessageText);
            }
            posItemY += menuItemStepH;
        }
    }

    /// <summary>
    /// Starts a scroll to the next block (sideIsRight) or the previous one, or snaps back when no
    /// block lies in that direction. The drag distance becomes the starting phase and distance over
    /// time the starting speed, so the animation carries on at the pace of the swipe.
    /// </summary>
    public void LaunchBlockScrolling( float deltaX, float deltaTime, bool sideIsRight)
    {
		scrollingDestinationBlock = sideIsRight ? currentBlock + 1 : currentBlock - 1;
		if( scrollingDestinationBlock < 0 || scrollingDestinationBlock >= blockList.Length )
		{
            SetGUIState(eStateGUI.returnToCommon);
			return;
		}
        // scrollingDestinationBlock must be set before this call, because entering scrolling
        // activates that block's objects.
        SetGUIState(eStateGUI.scrolling);
        scrollingPhase = deltaX;
		scrollingSpeedReal = deltaX/deltaTime;
    }
	
    /// <summary>
    /// Claims the touch (returns true) only on the level row; every new touch clears the slide
    /// flag.
    /// </summary>
    public bool TouchStart(Vector2 pos)
    {
        isSlideReaction = false;
        if (guiState == eStateGUI.common)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// On release after a slide, the block's x minus the camera's x, divided by the screen width in
    /// pixels, decides the direction. A positive value means the camera lies left of the block, so
    /// it scrolls to the previous block. Values within 0.01 either way leave the camera where it
    /// is. A release without a slide snaps back.
    /// </summary>
    public void TouchFinish(Vector2 posStart, Vector2 posEnd, float deltaTime)
    {
        if (guiState == eStateGUI.common)
        {
			if( isSlideReaction )
            {
                Vector2 slideOffset = Vector2.zero;
                slideOffset.x = blockList[currentBlock].position.x - transform.position.x;
		        slideOffset.x /= Camera.main.pixelWidth;
				if( slideOffset.x > 0.01f )
				{
					LaunchBlockScrolling(slideOffset.x, deltaTime, false);
				}
                else if (slideOffset.x < -0.01f)
				{
					LaunchBlockScrolling(-slideOffset.x, deltaTime, true);
				}
				isSlideReaction = false;
            }
			else
			{
                SetGUIState(eStateGUI.returnToCommon);
			}
		}
    }

    /// <summary>
    /// Drags the camera relative to the current block's x. A positive drag on block 0 and a
    /// negative drag on the last block are refused, so the row cannot be pulled past its ends.
    /// </summary>
    public void TouchMoving(Vector2 posDelta, float deltaTime)
    {
        if (guiState == eStateGUI.common)
        {
			if( posDelta.x > 0 && currentBlock == 0 )
			{
				return;
			}
			if( posDelta.x < 0 && currentBlock == blockList.Length - 1 )
			{
				return;
			}
            float newX = blockList[currentBlock].position.x - posDelta.x;
            GUtils.SetTransformX(transform, newX);
        }
    }

    public int GetZOrder()
    {
        // Fixed layer value for the touch controller's ordering.
        return 0;
    }
    public bool TouchSlide(int slideNum, Vector2 deltaPos, float deltaTime)
    {
        // Only records that a slide happened; TouchFinish makes the decision.
        isSlideReaction = true;
        return false;
    }
    public bool TouchClick(int clickNum)
    {
        // Clicks are never handled by this listener.
        return false;
	}

    //////////////////////////////////////////////////////////
    public eStateGUI GetGUIState()
    {
        return guiState;
    }

    /// <summary>
    /// When the state is unchanged, only stateChangeFromGUI is synced. Otherwise the leaving
    /// actions of the old state run, then the entering actions of the new one, and only after that
    /// is the new state stored. Entering code that tests guiState therefore still sees the old
    /// state, which the titleScreen profile check relies on.
    /// </summary>
    void SetGUIState(eStateGUI state)
    {
        if (guiState != state)
        {
            switch (guiState)
            {
                // Leaving options saves the settings, so volume, control and difficulty changes
                // are persisted here.
                case eStateGUI.options:
                    GameDataStorage.SaveGameSettings();
                    MakeOptionVisible(false);
                    if (optionButton)
                    {
                        optionButton.active = false;
                    }
                    break;
				case eStateGUI.grassScreen:
					// The herbarium disable mask is written back only if it changed.
					if (grassData.disableMask != GameDataStorage.GetHerbariumDisableMask() )
					{
						GameDataStorage.SetHerbariumDisableMask(grassData.disableMask);
					}
					if( grassScreenBlock != null )
					{
						ExecutorEnableByProfile eep = grassScreenBlock.GetComponentInChildren<ExecutorEnableByProfile>();
						if (eep != null)
						{
							eep.DisableThisObject(true);
						}
					}
					break;
				case eStateGUI.showCutScene:
					if (musicSource != null)
					{
						musicSource.Play();
					}
					// Stops the cut scene and hides its objects no matter how the state is left.
					CutSceneController.StopCutScene();
                    if (cutsceneSceneFolder != null)
                    {
                        cutsceneSceneFolder.gameObject.SetActiveRecursively(false);
                    }
					break;
                case eStateGUI.titleScreen:
                    if (introButton != null)
                    {
                        introButton.gameObject.active = false;
                    }
		            if (achViewBtn != null)
                    {
                        achViewBtn.gameObject.active = false;
                    }
                    if (aboutButton != null)
                    {
                        aboutButton.active = false;
                    }
                    if (socButtonFB != null)
                    {
                        socButtonFB.active = false;
                    }
                    if (crystalButton != null)
                    {
                        crystalButton.active = false;
                    }
                    if (optionButton != null)
                    {
                        optionButton.active = false;
                    }
                    if (touchScreenLabel != null)
                    {
                        touchScreenLabel.active = false;
                    }
                    if (GCButton != null)
                    {
                        GCButton.active = false;
                    }
                    if (mainMenu != null)
                    {
                        mainMenu.SetActiveRecursively(false);
                    }
                    // The crystal profile stays up when moving to about or social posting, in line
                    // with the entering check below, which does not show it again on return from
                    // those states.
                    if (!(state == eStateGUI.aboutMenu || state == eStateGUI.socialPost))
                    {
                        CrystalManager.ShowProfile(false);
                    }
                    break;
                case eStateGUI.achievements:
                    if (achViewTransform != null)
                    {
                        achViewTransform.gameObject.SetActiveRecursively(false);
                        achViewBtn.gameObject.SetActiveRecursively(true);
                        achViewTransform.position = achViewStartPos;
                    }
                    break;
                case eStateGUI.buyMenu:
                    if (buyMenu != null)
                    {
                        buyMenu.SetActiveRecursively(false);
                        // Leaving the store always ends the purchase session that was started on
                        // entry.
                        InAppPurshase.FinishPurchase();
                    }
                    break;
                case eStateGUI.aboutMenu:
                    if (aboutMenu != null)
                    {
                        aboutMenu.SetActiveRecursively(false);
                    }
                    break;
            }
		    // Entering actions for the new state.
		    switch (state)
			{
                case eStateGUI.common:
		            backButton.gameObject.active = true;
					if (grassButton != null)
					{
		                grassButton.gameObject.active = true;
					}
					almanacButton.gameObject.active = true;
					starTotalControl.gameObject.SetActiveRecursively(true);
					ghostTotalControl.gameObject.SetActiveRecursively(true);
					SetupBlockLocking();
		            break;
				case eStateGUI.scrolling:
					loadingLevelName = String.Empty;
					// The destination block is activated in case it was inactive, so it is visible
					// while it slides in.
					if( !blockList[scrollingDestinationBlock].gameObject.active )
					{
						blockList[scrollingDestinationBlock].gameObject.SetActiveRecursively(true);
					}
					break;
				case eStateGUI.returnToCommon:
					// Turns the current drag into a world offset for the snap back, starting at 20
					// x scrollingSpeed.
					scrollingPhase = transform.position.x - blockList[currentBlock].position.x;
					scrollingSpeedReal = scrollingSpeed * 20;
					break;
				case eStateGUI.titleScreen:
					loadingLevelName = String.Empty;

                    if (mainScreenBlock != null)
                    {
                        GUtils.SetTransformX(transform, mainScreenBlock.position.x);
                    }

					HideBlockLine();
		            HideBlockLocking(true);
		            if (backButton != null)
		            {
		                backButton.gameObject.active = false;
		            }
					if (grassButton != null)
					{
		                grassButton.gameObject.active = false;
					}
		            if (almanacButton != null)
		            {
		                almanacButton.gameObject.active = false;
		            }

                    if (aboutButton != null)
                    {
                        aboutButton.active = true;
                    }
                    if (socButtonFB != null)
                    {
                        socButtonFB.active = true;
                     }
                    if (crystalButton != null)
                    {
                        crystalButton.active = true;
                    }
                    if (optionButton != null)
                    {
                        optionButton.active = true;
                    }
                    if (touchScreenLabel != null)
                    {
                        touchScreenLabel.active = true;
                    }
                    if (GCButton != null)
                    {
                        GCButton.active = true;
                    }
                    if (mainMenu != null)
                    {
                        mainMenu.SetActiveRecursively(true);
                    }

		            starTotalControl.gameObject.SetActiveRecursively(false);
		            ghostTotalControl.gameObject.SetActiveRecursively(false);
		            if (introButton != null)
		            {
			            introButton.gameObject.active = true;
		            }
		            if (achViewBtn != null)
		            {
			            achViewBtn.gameObject.active = true;
		            }
                    // Starts the two-frame countdown handled in Update.
                    mainScreenTouchDisableFrame = 2;
                    MakeOptionVisible(false);
                    if (!(guiState == eStateGUI.aboutMenu || guiState == eStateGUI.socialPost))
                    {
                        CrystalManager.ShowProfile(true);
                    }
					break;
				case eStateGUI.grassScreen:
					loadingLevelName = String.Empty;

                    if (grassScreenBlock != null)
                    {
                        GUtils.SetTransformX(transform, grassScreenBlock.position.x);
                    }

					HideBlockLine();
		            HideBlockLocking(true);
		            backButton.gameObject.active = false;
					if (grassButton != null)
					{
		                grassButton.gameObject.active = false;
					}
		            almanacButton.gameObject.active = false;
		            starTotalControl.gameObject.SetActiveRecursively(false);
		            ghostTotalControl.gameObject.SetActiveRecursively(false);
					// Loads the masks and shows the owned grasses with their idle loops.
					SetupGerbariumData();
					break;
				case eStateGUI.showCutScene:
					if (musicSource != null)
					{
						musicSource.Pause();
					}
					HideBlockLine();
		            HideBlockLocking(true);

                    if (cutsceneScreenBlock != null)
                    {
                        GUtils.SetTransformX(transform, cutsceneScreenBlock.position.x);
                    }

                    // Music was paused above and is resumed when this state is left.
                    cutsceneSceneFolder.gameObject.SetActiveRecursively(true);
					CutSceneController.StartCutScene();
		            backButton.gameObject.active = false;
					if (grassButton != null)
					{
		                grassButton.gameObject.active = false;
					}
		            almanacButton.gameObject.active = false;
		            starTotalControl.gameObject.SetActiveRecursively(false);
		            ghostTotalControl.gameObject.SetActiveRecursively(false);
		            if (introButton != null)
		            {
			            introButton.gameObject.active = false;
		            }
					break;
				case eStateGUI.options:
                    MakeOptionVisible(true);
                    UpdateVolumeValue("MusicOptionValue", GameSettings.sound.musicVolume);
                    UpdateVolumeValue("SoundOptionValue", GameSettings.sound.soundVolume);
			        UpdateControlValue();
			        UpdateDifficultValue();
                    if (optionButton)
                    {
                        optionButton.gameObject.active = true;
                    }
					break;
                case eStateGUI.achievements:
		            if (achViewBtn != null)
		            {
			            achViewBtn.gameObject.active = true;
		            }
		            achViewBtn.gameObject.SetActiveRecursively(false);
                    // Starts the popup slide; Update moves the panel.
                    MakeAchievementVisible(true);
                    break;
                case eStateGUI.buyMenu:
                    // Store entry resets to the connecting view: offers are hidden, buyMenuReady
                    // is cleared and a new purchase session is started. Update reveals the offers
                    // once the store is ready.
                    if (buyMenu != null)
                    {
                        buyMenu.SetActiveRecursively(true);
                    }
                    if (buyProducts != null)
                    {
                        for (int i = 0; i < buyProducts.Length; i++)
                        {
                            if (buyProducts[i] != null)
                            {
                                buyProducts[i].gameObject.SetActiveRecursively(false);
                            }
                        }
                    }
                    if (buyFullVersion != null)
                    {
                        buyFullVersion.SetActiveRecursively(false);
                    }
                    if (buyText != null)
                    {
                        buyText.text = "Connecting to store";
                    }
                    buyMenuReady = false;
                    InAppPurshase.StartPurchase( false );
                    backButton.gameObject.active = false;
                    if (grassButton != null)
                    {
                        grassButton.gameObject.active = false;
                    }
                    almanacButton.gameObject.active = false;
                    break;
                case eStateGUI.aboutMenu:
                    if (aboutMenu)
                    {
                        aboutMenu.SetActiveRecursively(true);
                    }
                    aboutButton.active = true;
                    break;
                case eStateGUI.socialPost:
                    // Only socialMode 0 launches a post; Update then polls its status.
                    if (socialMode == 0)
                    {
                        if (socButtonFB != null)
                        {
                            socButtonFB.active = true;
                        }
                        SocialNetPoster.LaunchFacebookPost();
                    }
                    break;
            }
            guiState = state;
		}
        stateChangeFromGUI = guiState;
    }

    /// <summary>
    /// Starts or reverses the achievements slide. With none running, a full slide starts. With one
    /// running the other way, the remaining time is mirrored so the panel turns back from where it
    /// is: with achViewMoveTime 2 and 0.5 s left, the reverse gets 1.5 s. A repeated request in the
    /// same direction changes nothing. Hiding leaves deactivation to the state exit.
    /// </summary>
    void MakeAchievementVisible(bool doVisible)
    {
        if (achViewTime < 0)
        {
            achViewTime = achViewMoveTime;
        }
        else if (achViewPopup != doVisible)
        {
            achViewTime = Mathf.Clamp(achViewMoveTime - achViewTime, 0, achViewMoveTime);
        }
        achViewPopup = doVisible;
        if (doVisible)
        {
		    if (!achViewTransform.gameObject.active)
            {
                achViewTransform.gameObject.SetActiveRecursively(true);
            }
        }
    }

	/// <summary>
	/// Reads both masks from storage and shows each grass whose owned bit is set. Its enabled or
	/// disabled idle loop starts at a random point, so the visible grasses do not move in step.
	/// </summary>
	void SetupGerbariumData()
	{
		grassData.mask = GameDataStorage.GetHerbariumMask();
		grassData.disableMask = GameDataStorage.GetHerbariumDisableMask();
		
		bool isVis;
		bool isDis;
        isVis = (grassData.mask & 0x01) != 0;
        isDis = (grassData.disableMask & 0x01) != 0;
        grassData.grass1.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grass1.aniObj.Play(pn);
			grassData.grass1.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
        isVis = (grassData.mask & 0x04) != 0;
        isDis = (grassData.disableMask & 0x04) != 0;
        grassData.grass2.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grass2.aniObj.Play(pn);
			grassData.grass2.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
        isVis = (grassData.mask & 0x08) != 0;
        isDis = (grassData.disableMask & 0x08) != 0;
        grassData.grass3.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grass3.aniObj.Play(pn);
			grassData.grass3.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
        isVis = (grassData.mask & 0x10) != 0;
        isDis = (grassData.disableMask & 0x10) != 0;
        grassData.grass4.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grass4.aniObj.Play(pn);
			grassData.grass4.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
        isVis = (grassData.mask & 0x20) != 0;
        isDis = (grassData.disableMask & 0x20) != 0;
        grassData.grass5.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grass5.aniObj.Play(pn);
			grassData.grass5.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
        isVis = (grassData.mask & 0x40) != 0;
        isDis = (grassData.disableMask & 0x40) != 0;
        grassData.grassSuper.aniObj.gameObject.SetActiveRecursively(isVis);
		if( isVis )
		{
			var pn = isDis ? "idleDisabled" : "idleEnabled";
			grassData.grassSuper.aniObj.Play(pn);
			grassData.grassSuper.aniObj[pn].normalizedTime = UnityEngine.Random.value;
		}
	}

    void MakeOptionVisible(bool isVisible)
    {
        // Options and title share the main screen block, so the option buttons and the Title
        // object are shown alternately.
        Transform t = mainScreenBlock.Find("OptionButtons");
        if (t != null)
        {
            t.gameObject.SetActiveRecursively(isVisible);
        }
        t = mainScreenBlock.Find("Title");
        if (t != null)
        {
            t.gameObject.active = !isVisible;
        }
        TitleTurnOn(!isVisible);
    }

    public void LaunchLoading(string levelName, int launchFrameDelay)
    {
        // Loading can start only from the level row; switching to loading first makes Update
        // ignore later input.
        if (guiState == eStateGUI.common)
        {
            SetGUIState(eStateGUI.loading);
            LaunchLoading(levelName);
        }
    }

    void GotoLevelChoose()
    {
        // Enters the level row on the block SetupBlockLine picks, or on block 0 when it returns
        // -1, and moves the camera there before entering common.
        int selectedBlock = SetupBlockLine();
        if (selectedBlock < 0)
        {
            selectedBlock = 0;
        }
        SetCurrentBlock(selectedBlock);

        if (blockList != null)
        {
            GUtils.SetTransformX(transform, blockList[currentBlock].position.x);
        }

        SetGUIState(eStateGUI.common);
    }

    /// <summary>
    /// Clears all saved data but keeps purchases: buyGems and the full version flag are read before
    /// DeleteAll and written back. The crystal total is rebuilt as buyGems x ghostCost, so earned
    /// crystals are lost and bought ones remain; buyGems 20 restores 20 units' worth. Achievements
    /// are then reset and reloaded, and their check marks are refreshed.
    /// </summary>
    void ResetGameData()
    {
        int buyGems = PlayerPrefs.GetInt("buyGems", 0);
        int unlockfull = PlayerPrefs.GetInt("unlockfull", 0);
        PlayerPrefs.DeleteAll();
        CrystalManager.ResetAchievements();
        GameDataStorage.LoadRecords(GameSettings.gameSettings.records);
        if (buyGems > 0)
        {
            PlayerPrefs.SetInt("buyGems", buyGems);
            GameDataStorage.SetCrystalSummary(buyGems * GuiGameHud.ghostCost);
        }
        if (unlockfull != 0)
        {
            PlayerPrefs.SetInt("unlockfull", 1);
        }
        ReadAllLevelData();
        if (GameSettings.gameSettings != null)
        {
            GameSettings.gameSettings.LoadAchievements();
            UpdateAchievementList();
        }
    }

    public void TouchButton(string btnID)
    {
        // While a message box is open, only msgYes, msgNo or the back key are acted on, and every
        // other button id is swallowed.
        if (modMsgBox != 0)
        {
            if (GameInput.IsBackPressed())
            {
                HideMessageBox();
            }
            else
            {
                switch (btnID)
                {
                    case "msgYes":
                        // Yes acts only in the Yes/No mode, where the sub-mode picks reset or
                        // quit. The time is recorded so that the ResetAll button cannot reopen the
                        // box within one second.
                        if (modMsgBox == 1)
                        {
                            switch (modMsgBoxSub)
                            {
                                case 1: // Reset all
                                    ResetGameData();
                                    break;
                                case 2: // Exit to OS
                                    Application.Quit();
                                    break;
                            }
                        }
                        HideMessageBox();
                        lastMsgBoxTime = Time.timeSinceLevelLoad;
                        break;
                    case "msgNo":
                        HideMessageBox();
                        break;
                }
            }
            return;
        }
        switch (btnID)
        {
            case "mainscreen":
                break;
            case "option":
                if (guiState == eStateGUI.titleScreen)
                {
                    SetGUIState(eStateGUI.options);
                }
                else if (guiState == eStateGUI.options)
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                break;
            // Music volume cycles off, quiet and loud through GetNextVolume and is applied to the
            // playing music at once; it is saved when options are left.
            case "SwitchMusic":
                GameSettings.sound.musicVolume = GetNextVolume(GameSettings.sound.musicVolume);
                if (musicSource != null)
                {
                    musicSource.volume = GameSettings.sound.musicVolume;
                }
                UpdateVolumeValue("MusicOptionValue", GameSettings.sound.musicVolume);
                break;
            case "SwitchSound":
                GameSettings.sound.soundVolume = GetNextVolume(GameSettings.sound.soundVolume);
                UpdateVolumeValue("SoundOptionValue", GameSettings.sound.soundVolume);
                break;
            // Control cycle: Joystick, Acceleration, Acceleration2, Button, Keyboard, then back to
            // Joystick. On iPhone and Android, Button leads back to Acceleration, so Joystick and
            // Keyboard drop out of the loop. Any other style restarts at Button.
            case "SwitchControls":
			    switch (GameInput.inputStyle)
			    {
                    case eInputStyle.eisJoystick:
                    	GameInput.inputStyle = eInputStyle.eisAcceleration;
                        break;
                    case eInputStyle.eisAcceleration:
                    	GameInput.inputStyle = eInputStyle.eisAcceleration2;
                        break;
                    case eInputStyle.eisAcceleration2:
                    	GameInput.inputStyle = eInputStyle.eisButton;
                        break;
                    case eInputStyle.eisButton:
                        if (Application.platform == RuntimePlatform.IPhonePlayer ||
                            Application.platform == RuntimePlatform.Android )
                        {
                            GameInput.inputStyle = eInputStyle.eisAcceleration;
                        }
                        else
                        {
                            GameInput.inputStyle = eInputStyle.eisKeyboard;
                        }
                        break;
                    case eInputStyle.eisKeyboard:
                    	GameInput.inputStyle = eInputStyle.eisJoystick;
                        break;
                    default:
                    	GameInput.inputStyle = eInputStyle.eisButton;
                        break;
			    }
				UpdateControlValue();
				break;
            case "SwitchDifficult":
			    GameSettings.gameSettings.gameParam.hardMode = !GameSettings.gameSettings.gameParam.hardMode;
				UpdateDifficultValue();
				break;
            case "ResetAll":
                // Opens the reset confirmation unless a Yes was answered within the last second.
                if ((Time.timeSinceLevelLoad - lastMsgBoxTime) < 0 || (Time.timeSinceLevelLoad - lastMsgBoxTime) > 1)
                {
                    ShowMessageBox("Are you sure,#you want to reset#all progress data?", 1, 1);
                }
                break;

            case "back":
                SetGUIState(eStateGUI.titleScreen);
                break;
			
			case "backToLevelSelect":
				BackToLevelSelectBlock();
				break;

            case "grass":
                SetGUIState(eStateGUI.grassScreen);
                break;

            case "almanac":
                SetGUIState( eStateGUI.loading );
				LaunchLoading("Stone_Enemy_Level");
				break;
	
			case "Intro":
				SetGUIState(eStateGUI.showCutScene);
				break;

            case "crystalProfile":
                if (guiState == eStateGUI.titleScreen)
                {
		            CrystalManager.ShowProfile(!CrystalManager.IsCrystalUIActive());
                }
                break;

            case "achievView":
                // Opens achievements from the title screen and toggles the slide while they are
                // shown.
                if (guiState == eStateGUI.titleScreen)
			    {
				    SetGUIState( eStateGUI.achievements );
			    }
			    else if (guiState == eStateGUI.achievements)
			    {
                    MakeAchievementVisible(!achViewPopup);
			    }
                break;

            case "achUp":
                // achUp and achDown step the list through the panel's TouchReactSlider.
                TouchReactSlider trs = achViewTransform.GetComponent<TouchReactSlider>();
                trs.VScroll(true);
                break;
            case "achDown":
                trs = achViewTransform.GetComponent<TouchReactSlider>();
                trs.VScroll(false);
                break;

            case "touchGrass1":
                // The touchGrass buttons map to indices 0..5 for grass1..grass5 and grassSuper.
                TouchGrassIndex(0);
                break;
            case "touchGrass2":
                TouchGrassIndex(1);
                break;
            case "touchGrass3":
                TouchGrassIndex(2);
                break;
            case "touchGrass4":
                TouchGrassIndex(3);
                break;
            case "touchGrass5":
                TouchGrassIndex(4);
                break;
            case "touchGrassSuper":
                TouchGrassIndex(5);
                break;

			case "BayGhost":
				// From outside the store it opens with exit back to common; pressed inside the
				// store it drops any pending wait and leaves to common.
				if (guiState == eStateGUI.buyMenu)
				{
					if (isWaitAsync)
					{
						WaitAsyncRequest(false);
					}
					SetGUIState(eStateGUI.common);
				}
				else
				{
					buyExitToCommon = true;
					SetGUIState(eStateGUI.buyMenu);
				}
				break;
			case "buyExit":
				SetGUIState(buyExitToCommon ? eStateGUI.common : eStateGUI.titleScreen);
				break;
			case "BuyFullVersion":
                // Purchase buttons act only once the store is ready; index 3 is the full version
                // and 0, 1, 2 are the small, medium and large packs.
                if (guiState == eStateGUI.buyMenu)
                {
                    if (buyMenuReady)
                    {
	                    AddBuyedGhost(3);
                    }
                }
				break;

			case "BayGhost_lo":
                if (guiState == eStateGUI.buyMenu)
                {
                    if (buyMenuReady)
                    {
	                    AddBuyedGhost(0);
                    }
                }
				break;
			case "BayGhost_hi":
                if (guiState == eStateGUI.buyMenu)
                {
                    if (buyMenuReady)
                    {
		                AddBuyedGhost(2);
                    }
                }
				break;
			case "BayGhost_med":
                if (guiState == eStateGUI.buyMenu)
                {
                    if (buyMenuReady)
                    {
	                    AddBuyedGhost(1);
                    }
                }
				break;
            case "about":
                if (guiState == eStateGUI.aboutMenu)
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                else if (guiState == eStateGUI.titleScreen)
                {
                    SetGUIState(eStateGUI.aboutMenu);
                }
                break;
            case "show_eula":
                HttpBrowser.OpenBrowser("http://legal.example/legalapp/mobileeula/US/en/OTHER/");
                break;
            case "show_pp":
                HttpBrowser.OpenBrowser("http://legal.example/legalapp/WEBPRIVACY/US/en/PC/");
                break;
            case "show_tos":
                HttpBrowser.OpenBrowser("http://legal.example/legalapp/WEBTERMS/US/en/PC/");
                break;
            case "facebook":
                // Toggles the posting state with socialMode 0; the post itself starts on entering
                // socialPost.
                if (guiState == eStateGUI.socialPost && socialMode == 0)
                {
                    SetGUIState(eStateGUI.titleScreen);
                }
                else if (guiState == eStateGUI.titleScreen)
                {
                    socialMode = 0;
                    SetGUIState(eStateGUI.socialPost);
                }
                break;
            case "gamecenter":
                // Opens the Game Center UI plus a button-less box in mode 3, which Update closes
                // or turns into an error once connecting ends.
                if (guiState == eStateGUI.titleScreen)
                {
                    CrystalManager.LaunchGCUI();
                    ShowMessageBox("Connect to GameCenter", 3, 0);
                }
                break;
            case "mPlay":
                // mPlay enters the level row, and mStore opens the store with exit to the title
                // screen.
                GotoLevelChoose();
                break;
            case "mStore":
                buyExitToCommon = false;
                SetGUIState(eStateGUI.buyMenu);
                break;
            case "mControls":
                SetGUIState(eStateGUI.options);
                break;
            case "controlsExit":
                SetGUIState(eStateGUI.titleScreen);
                break;
            case "mReset":
                SetGUIState(eStateGUI.titleScreen);
                break;
            case "aboutExit":
                SetGUIState(eStateGUI.titleScreen);
                break;
        }
    }
    void WaitAsyncRequest(bool isWait)
    {
        isWaitAsync = isWait;
    }
    void AddBuyedGhost(int addQ)
    {
        // Indices 0..3 send a store request. Only when the store accepts it is the index
        // remembered, the wait begun and the offers replaced by a processing message. Other
        // indices and refused requests change nothing.
        switch (addQ)
        {
            case 0:
            case 1:
            case 2:
            case 3:
                if (InAppPurshase.RequestForBuy(addQ))
                {
                    buyIndex = addQ;
                    WaitAsyncRequest(true);
			        if (buyProducts != null)
			        {
				        for (int i = 0; i < buyProducts.Length; i++)
				        {
					        if (buyProducts[i] != null)
					        {
						        buyProducts[i].gameObject.SetActiveRecursively(false);
					        }
				        }
			        }
			        if (buyFullVersion != null)
			        {
				        buyFullVersion.SetActiveRecursively(false);
			        }
                    if (buyText != null)
                    {
                        buyText.text = "Purchase processing";
                        buyText.gameObject.active = true;
                    }
                }
                break;
        }
    }

    public static bool IsFreeVersion()
    {
        // The full version is recorded only as a nonzero unlockfull value, and a missing key
        // counts as free.
        return (PlayerPrefs.GetInt("unlockfull", 0) == 0);
    }

    void UpdateGhostCounter()
    {
		if (ghostTotalCounter != null)
		{
			// Shows crystals in whole ghostCost units by integer division, so a remainder below
			// ghostCost is not shown.
			ghostTotalCounter.text = "x " + (GameDataStorage.GetCrystalSummary() / GuiGameHud.ghostCost);
		}
    }
	
	void BackToLevelSelectBlock()
	{
	    // Returns to the level row on the block that was current. SetupBlockLine refreshes the
	    // indicators, but its suggested block is ignored.
	    int selectedBlock = currentBlock;
        SetupBlockLine();
		SetCurrentBlock(selectedBlock);
        if (blockList != null)
        {
            GUtils.SetTransformX(transform, blockList[currentBlock].position.x);
        }
        SetGUIState(eStateGUI.common);
  	}
    
    /// <summary>
    /// Toggles the disabled bit of an owned grass and plays the matching transition. A tap is
    /// refused when disableMask ^ mask equals exactly that bit; while disabled bits stay among
    /// owned ones, that means this grass is the last one enabled. Example: mask 0x05 and
    /// disableMask 0x04. Tapping grass1 gives 0x01 and is refused, while tapping grass2 gives 0x01,
    /// not 0x04, so grass2 is re-enabled.
    /// </summary>
    void TouchGrassIndex(int grassIdx)
    {
        bool setDis;
        switch (grassIdx)
        {
            case 0:
                if ((grassData.mask & 0x01) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x01)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x01;
                        setDis = (grassData.disableMask & 0x01) != 0;
                        grassData.grass1.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
            case 1:
                if ((grassData.mask & 0x04) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x04)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x04;
                        setDis = (grassData.disableMask & 0x04) != 0;
                        grassData.grass2.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
            case 2:
                if ((grassData.mask & 0x08) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x08)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x08;
                        setDis = (grassData.disableMask & 0x08) != 0;
                        grassData.grass3.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
            case 3:
                if ((grassData.mask & 0x10) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x10)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x10;
                        setDis = (grassData.disableMask & 0x10) != 0;
                        grassData.grass4.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
            case 4:
                if ((grassData.mask & 0x20) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x20)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x20;
                        setDis = (grassData.disableMask & 0x20) != 0;
                        grassData.grass5.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
            case 5:
                if ((grassData.mask & 0x40) != 0)
                {
                    if ((grassData.disableMask ^ grassData.mask) != 0x40)
                    {
                        grassData.disableMask = grassData.disableMask ^ 0x40;
                        setDis = (grassData.disableMask & 0x40) != 0;
                        grassData.grassSuper.aniObj.Play(setDis ? "toDisable" : "toEnable");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// A volume below 0.1 goes to 0.3, one above 0.9 goes to 0, and anything in between goes to 1,
    /// giving the cycle 0, 0.3, 1, 0.
    /// </summary>
    float GetNextVolume(float volume)
    {
        if (volume < 0.1f)
        {
            return 0.3f;
        }
        if (volume > 0.9f)
        {
            return 0;
        }
        return 1f;
    }

    void UpdateVolumeValue(string optValueName, float volume)
    {
        Transform t = mainScreenBlock.Find("OptionButtons/" + optValueName);
        if (t != null)
        {
        	TextMesh tm = t.GetComponent<TextMesh>();
        	if (tm != null)
        	{
				// Uses the same thresholds as GetNextVolume, so the cycle reads Off, Quiet, Loud.
				tm.text = (volume < 0.1f) ? "Off" : ((volume > 0.9f) ? "Loud" : "Quiet");
        	}
        }
    }
    
    void UpdateControlValue()
    {
        // The label is looked up by path under the main screen block on each call; unknown styles
        // read Button, matching the control cycle's fallback.
        Transform t = mainScreenBlock.Find("OptionButtons/ControlsOptionValue");
        if (t != null)
        {
        	TextMesh tm = t.GetComponent<TextMesh>();
        	if (tm != null)
            {
			    switch (GameInput.inputStyle)
                {
                    case eInputStyle.eisJoystick:
                        tm.text = "Joystick";
                        break;
                    case eInputStyle.eisAcceleration:
                        tm.text = "Acceleration";
                        break;
                    case eInputStyle.eisAcceleration2:
                        tm.text = "Acceleration2";
                        break;
                    case eInputStyle.eisButton:
                        tm.text = "Button";
                        break;
                    case eInputStyle.eisKeyboard:
                        tm.text = "Keyboard";
                        break;
                    default:
                        tm.text = "Button";
                        break;
			    }
            }
        }
    }
    
    void UpdateDifficultValue()
    {
        Transform t = mainScreenBlock.Find("OptionButtons/DifficultValue");
        if (t != null)
        {
        	TextMesh tm = t.GetComponent<TextMesh>();
        	if (tm != null)
            {
                // Shows the hardMode flag that SwitchDifficult toggles.
                tm.text = GameSettings.gameSettings.gameParam.hardMode ? "Hard" : "Normal";
            }
        }
    }

    /// <summary>
    /// Moves the selected highlight and does nothing when the block is unchanged. The old block's
    /// indicator goes to its unselected variant and the new block's to its selected one, each open
    /// or closed as IsBlockLocked says. Indices outside blockLine skip the indicator update. The
    /// lock overlay is refreshed at the end.
    /// </summary>
    void SetCurrentBlock(int newBlockNum)
    {
        if (currentBlock != newBlockNum)
        {
            if (currentBlock >= 0 && currentBlock < blockLine.Length)
            {
                bool isLocked = IsBlockLocked(currentBlock);
                blockLine[currentBlock].openUnselected.active = !isLocked;
                blockLine[currentBlock].openSelected.active = false;
                blockLine[currentBlock].closeUnselected.active = isLocked;
                blockLine[currentBlock].closeSelected.active = false;
            }
		    currentBlock = newBlockNum;
            if (currentBlock >= 0 && currentBlock < blockLine.Length)
            {
                bool isLocked = IsBlockLocked(currentBlock);
                blockLine[currentBlock].openUnselected.active = false;
                blockLine[currentBlock].openSelected.active = !isLocked;
                blockLine[currentBlock].closeUnselected.active = false;
                blockLine[currentBlock].closeSelected.active = isLocked;
            }
		    SetupBlockLocking();
        }
    }

    /// <summary>
    /// Refreshes every level button found in the scene from the records and totals the stars
    /// collected. Blocks are found as objects named BlockEnvironment_ followed by their index.
    /// Missing blocks or levels are skipped and add nothing to the star total. Every level of a
    /// block that IsBlockLocked reports locked is shown as locked, whatever its own status.
    /// </summary>
    void ReadAllLevelData()
    {
        var records = GameSettings.gameSettings.records;
		int cntStars = 0;
		int cntStarsMax = 0;
        for (int i = 0; i < records.blockData.Length; i++)
        {
		    GameRecordsData.BlockData blData = records.blockData[i];
    		GameObject block = GameObject.Find("BlockEnvironment_" + i);
		    if (block == null)
		    {
			    continue;
		    }
		    Transform t = block.transform.Find("Block Title");
		    if (t != null)
		    {
			    t.GetComponent<TextMesh>().text = blData.blockName;
		    }
            for (int j = 0; j < blData.level.Length; j++)
            {
				// Level child names: block 0 level 0 is LevelTutorial, block 5 level 0 is
				// LevelBoss, and the rest are Level, a space and the 1-based number, so block 2
				// level index 3 is "Level 4".
				string levName = "Level";
				if (i == 0 && j == 0)
				{
					levName += "Tutorial";
				}
                else if (i == 5 && j == 0)
				{
                    levName += "Boss";
				}
				else
				{
                    levName += " " + (j + 1);
				}
                Transform levelTransform = block.transform.Find(levName);
                if (levelTransform == null)
                {
                    continue;
                }
                GameRecordsData.LevelData levData = blData.level[j];
				GameRecordsData.eLockStatus lockStatus = levData.lockStatus;
				if (IsBlockLocked(i))
				{
					lockStatus = GameRecordsData.eLockStatus.locked;
				}
				cntStars += levData.stars;
				cntStarsMax += 3;
                TouchReactButton tBtn = levelTransform.gameObject.GetComponentInChildren<TouchReactButton>();
                MeshRenderer levObjRndr = (tBtn) ? tBtn.GetComponent<MeshRenderer>() : null;

				t = levelTransform.Find("LevelLabel");
				TextMesh levObjText = (t) ? t.GetComponent<TextMesh>() : null;
				if (levObjText != null)
				{
					levObjText.text = levData.name;
					if (levObjText.renderer != null)
					{
						// Levels in unlock status get the complete label material, and every other
						// status the incomplete one.
						levObjText.renderer.material = (lockStatus == GameRecordsData.eLockStatus.unlock) ? materialLabelComplete : materialLabelIncomplete;
					}
				}
				t = levelTransform.Find("ScoreLabel");
				TextMesh levObjScore = (t) ? t.GetComponent<TextMesh>() : null;
				if (levObjScore != null)
				{
					levObjScore.text = "Score: " + levData.record;
				}

				Transform[] starTransform = new Transform[3];
				Transform[] emptyStarTransform = new Transform[3];
				for (int js = 0; js < emptyStarTransform.Length; js++)
				{
					starTransform[js] = levelTransform.Find("StarSlot" + (js + 1));
					emptyStarTransform[js] = levelTransform.Find("StarSlot" + (js + 1) + "_Empty");
				}

                // Locked levels disable the button and hide the text, score and stars. Incomplete
                // levels enable the button and the name but hide the score and stars. Any other
                // status shows everything.
                switch (lockStatus)
                {
                    case GameRecordsData.eLockStatus.locked:
                        if (tBtn != null)
                        {
                            tBtn.SetButtonState(TouchReactButton.eReactButtonState.disable);
                        }
                        if (levObjRndr != null)
                        {
                            levObjRndr.sharedMaterial = materialLevelBackPictureLock;
                        }
                        if (levObjText != null)
                        {
                            levObjText.gameObject.active = false;
                        }
                        if (levObjScore != null)
                        {
                            levObjScore.gameObject.active = false;
                        }
						for (int js = 0; js < emptyStarTransform.Length; js++)
						{
							if ( starTransform[js] != null )
							{
								starTransform[js].gameObject.active = false;
							}
							if ( emptyStarTransform[js] != null )
							{
								emptyStarTransform[js].gameObject.active = false;
							}
						}
                        break;
                    case GameRecordsData.eLockStatus.incomplete:
                        tBtn.SetButtonState(TouchReactButton.eReactButtonState.enable);
                        levObjRndr.sharedMaterial = materialLevelBackPictureUncomplete;
                        if (levObjText != null)
                        {
                            levObjText.gameObject.active = true;
                        }
                        if (levObjScore != null)
                        {
                            levObjScore.gameObject.active = false;
                        }
						for (int js = 0; js < emptyStarTransform.Length; js++)
						{
							if ( starTransform[js] != null )
							{
								starTransform[js].gameObject.active = false;
							}
							if ( emptyStarTransform[js] != null )
							{
								emptyStarTransform[js].gameObject.active = false;
							}
						}
                        break;
                    default:
                        tBtn.SetButtonState(TouchReactButton.eReactButtonState.enable);
                        levObjRndr.sharedMaterial = materialLevelBackPictureUnlock;
                        if (levObjText != null)
                        {
                            levObjText.gameObject.active = true;
                        }
                        if (levObjScore != null)
                        {
                            levObjScore.gameObject.active = true;
                        }
						for (int js = 0; js < emptyStarTransform.Length; js++)
						{
							if ( starTransform[js] != null )
							{
								// Filled and empty slots complement each other: stars 2 shows
								// StarSlot1 and StarSlot2 filled and StarSlot3_Empty.
								starTransform[js].gameObject.active = js < levData.stars;
							}
							if ( emptyStarTransform[js] != null )
							{
								emptyStarTransform[js].gameObject.active = js >= levData.stars;
							}
						}
                        break;
                }
            }
		}
		// The star total covers every level found in the scene, including locked ones.
		starTotalCounter.text = "x " + cntStars;
		UpdateGhostCounter();
    }
}
