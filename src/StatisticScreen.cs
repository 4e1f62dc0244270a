/*
 * Drives the end-of-level results screen as a state machine that Update advances frame by frame.
 * StartShow enters finalizeLevel, and the flow then runs through the background fade, form setup
 * and save, an animated score count that lights stars as their thresholds are passed, and the
 * result text. After that come the record and unlock stamp animations, and finally the growing
 * fern buttons for next, replay and menu, which UpdateInGUI draws. ChangeState is the single place
 * where entry work for each state runs. The chosen level index is held in _lvlIndexForLoading
 * while an optional rate prompt finishes, and then loading starts.
 */
using UnityEngine;

public class StatisticScreen : GuiScreen 
{
	//	GuiScreen
	public float 		fadeinTime = 1.0f;
	/// <summary>
	/// Size of each GUI button at a 768-pixel-high screen; Start scales it by the actual camera
	/// height.
	/// </summary>
	public Vector2 		buttonsSize = 128.0f*Vector2.one;
	/// <summary>
	/// Indexed by the star count from ScoreManager, so 0 stars maps to the first entry; counts past
	/// the end clamp to the last entry.
	/// </summary>
	public string[] 	resultStrings = new string[] {"poorly","average","great","perfect"};

	/// <summary>
	/// Pause in seconds between the new-record stamp landing and the unlock stamp appearing.
	/// </summary>
	public float		stampInterval = 0.25f;
	/// <summary>
	/// Seconds each stamp takes to shrink from scale 384 to 128.
	/// </summary>
	public float		stampAnimatedTime = 0.25f;
	public ECameraShakeType		stampCamShake = ECameraShakeType.ground;

	/// <summary>
	/// Each fern's grow time in seconds; the offsets below delay each fern's start, so the menu
	/// fern starts first (0), then replay (0.4), then next (0.8).
	/// </summary>
	public float		fernScaleLength = 0.6f;
	public float		nextFernScaleOffset = 0.8f;
	public float		replayFernScaleOffset = 0.4f;
	public float		menuFernScaleOffset = 0.0f;
	/// <summary>
	/// A negative value means no fern animation is running; StartButtonsShowing sets it to 0 to
	/// start one.
	/// </summary>
	private float		fernUpdateTime = -1.0f;

	/// <summary>
	/// Placeholder rectangles; Start replaces them with rectangles centred on the fern positions.
	/// </summary>
	private Rect		rectButtonNext = new Rect(896,736,128,32);
	private Rect		rectButtonReplay = new Rect(448,736,128,32);
	private Rect		rectButtonMenu = new Rect(0,736,128,32);

	/// <summary>
	/// Score count timing: a delay of scoreCounterTimePrev, then the count up over
	/// scoreCounterTimeCalc seconds.
	/// </summary>
	public float		scoreCounterTimePrev = 0.5f;
	public float		scoreCounterTimeCalc = 0.6f;
	/// <summary>
	/// Reciprocal of scoreCounterTimeCalc, recomputed in Awake so each frame can multiply instead
	/// of divide.
	/// </summary>
	private float		scoreCounterTimeCalcInv = 1.6666666f;
	/// <summary>
	/// Gap between counter tick sounds; the gap grows by soundTimeIntervalIncrement after every
	/// tick, so the ticks slow down.
	/// </summary>
	public float		soundTimeInterval = 0.2f;
	public float		soundTimeIntervalIncrement = 0.1f;
	public float		scoreCounterTimePost = 1.0f;

	private float		soundNextTime;
	private float		soundNextInterval;

	public Texture2D 	buttonNextImage;
	public Texture2D 	buttonReplayImage;
	public Texture2D 	buttonMenuImage;
	public Texture2D 	buttonNextImageSelected;
	public Texture2D 	buttonReplayImageSelected;
	public Texture2D 	buttonMenuImageSelected;

	//	EndLevelFx
	public Animation	endLevelFx;

	//	FXStatistic
	public StatisticNodes	nodeList;

	public StatisticSounds	sounds;

	/// <summary>
	/// Shared timer: it counts up during fadein and calculateScore, and counts down during
	/// showStamps.
	/// </summary>
	private float		guiTimeFollow;
	/// <summary>
	/// Stamp sequence step, read only in the showStamps state.
	/// </summary>
	private int			guiStampStep;
	/// <summary>
	/// Score computed and saved by SaveCompleteData; showStamps compares it with the previous
	/// record.
	/// </summary>
	private int			guiSavedScore;
	private int			guiTargetScore;

	/// <summary>
	/// Number of stars already shown during the count, which is also the index of the next
	/// threshold in scoreForStars.
	/// </summary>
	private int			curShowStarIndex;

	private LevelCompleteData	completeData;

	/// <summary>
	/// Level to load once any rate prompt is done; -1 means no load is pending.
	/// </summary>
	private int _lvlIndexForLoading = -1;

	/// <summary>
	/// True while the rate-app prompt is expected to be open, which holds the loading state back.
	/// </summary>
	private bool _waitForRate = false;

	/// <summary>
	/// Scene references that the states toggle, animate and fill with text; they are assigned in
	/// the inspector.
	/// </summary>
	[System.Serializable]
	public class StatisticNodes
	{
		public Renderer backFillerRenderer;
		public Animation star1;
		public Animation starFx1;
		public Transform star1Empty;
		public Animation star2;
		public Animation starFx2;
		public Transform star2Empty;
		public Animation star3;
		public Animation starFx3;
		public Transform star3Empty;
		public Transform stampNewRecord;
		public Transform stampUnlockLevel;
		public Transform  scoreLabelsFolder;
		public TextMesh scoreLabel;
		public TextMesh scoreValue;
		public TextMesh recordValue;
		public TextMesh scoreResult;
		public Transform levelFolder;
		public TextMesh	levelLabel;
		public Transform buttonNextFern;
		public Transform buttonReplayFern;
		public Transform buttonMenuFern;

		/// <summary>
		/// Text fields for the three star thresholds, filled from LevelAttributes on entering
		/// showForm.
		/// </summary>
		public TextMesh[] starLimit  = new TextMesh[3];
	}

	[System.Serializable]
	public class StatisticSounds
	{
		public AudioClip	stampSound;		//	Any record stamp
		public AudioClip	scoreCounterSound;	//	Score calculates in cycle

		public AudioClip 	starSound1; 		//	star shows up
		public AudioClip 	starSound2; 		//	star shows up
		public AudioClip 	starSound3; 		//	star shows up

		public float		scoreCounterSoundVolume = 0.6f;
		public float		starSoundVolume = 1.0f;
	}

	/// <summary>
	/// The declaration order matters, because Update compares states with &gt; and &gt;= to mean
	/// "this stage or later".
	/// </summary>
	public enum eStatisticState
	{
		disable,			//	Starting
		finalizeLevel,		//	Endlevel fx
		fadein,				//	Background appear
		showForm,			//	Showing of form
		calculateScore,		//	Score calculation
		showSummaryScore,	//	Show summary score
		showStamps,			//	Shown level unlock or new record stamp
		waitInput,			//	Endlevel stuff
		loading				//	The User want to exit from level
	}

	private eStatisticState 	state;

	/// <summary>
	/// Set in Awake, so only the most recently awakened screen is reachable through instance.
	/// </summary>
	private static StatisticScreen _singleton = null;

	public static StatisticScreen instance
	{
		get 
		{
			return StatisticScreen._singleton;
		}
	}

	void Awake()
	{
		_singleton = this;

		// The screen starts hidden and with Update off; ChangeState(finalizeLevel) turns both back
		// on.
		gameObject.SetActiveRecursively(false);

		//	Fx off
		if (endLevelFx)
		{
			endLevelFx.gameObject.SetActiveRecursively(false);
		}

		enabled = false;

		// A zero or negative count duration gives a large factor, so the count ends almost at once
		// after the delay.
		if (scoreCounterTimeCalc > 0.0f)
		{
			scoreCounterTimeCalcInv = 1.0f/scoreCounterTimeCalc;
		}
		else
		{
			scoreCounterTimeCalcInv = 100.0f;
		}

		// Reset here as well as on entering calculateScore.
		curShowStarIndex = 0;
	}
	
	// Use this for initialization
	void Start () 
	{
		Vector2		bSize = buttonsSize;

		// Example: at a 1536-pixel height, a 128 x 128 button becomes 256 x 256.
		if (refCamera.pixelHeight != 768.0f)
		{
			bSize.y *= refCamera.pixelHeight/768.0f;
			bSize.x *= refCamera.pixelHeight/768.0f;
		}

		Vector3 nextPos = refCamera.WorldToScreenPoint(nodeList.buttonNextFern.position);
		Vector3 repPos = refCamera.WorldToScreenPoint(nodeList.buttonReplayFern.position);
		Vector3 menPos = refCamera.WorldToScreenPoint(nodeList.buttonMenuFern.position);

		// Screen points have their origin at the bottom, but GUI rectangles have it at the top, so
		// y is flipped.
		nextPos.y = refCamera.pixelHeight - nextPos.y;
		repPos.y = refCamera.pixelHeight - repPos.y;
		menPos.y = refCamera.pixelHeight - menPos.y;

		// Each rectangle is centred on its fern's projected position, so a click lands where the
		// fern is drawn.
		rectButtonNext = new Rect(nextPos.x - 0.5f*bSize.x,nextPos.y - 0.5f*bSize.y,bSize.x,bSize.y);
		rectButtonReplay = new Rect(repPos.x - 0.5f*bSize.x,repPos.y - 0.5f*bSize.y,bSize.x,bSize.y);
		rectButtonMenu = new Rect(menPos.x - 0.5f*bSize.x,menPos.y - 0.5f*bSize.y,bSize.x,bSize.y);

		fernUpdateTime = -1.0f;
	}

	//	GuiScreen
	public void LaunchAfterTask ()
	{
		ChangeState(eStatisticState.fadein);
	}

	/// <summary>
	/// Swaps the empty placeholder for the filled star, plays its animation and effect, and plays
	/// the star sound if one is set; any index other than 1 to 3 does nothing.
	/// </summary>
	private void ShowStar(int starIndex)
	{
		switch (starIndex)
		{
		case 1:
			nodeList.star1Empty.gameObject.active = false;
			nodeList.starFx1.gameObject.SetActiveRecursively(true);
			nodeList.starFx1.Play();
			nodeList.star1.gameObject.SetActiveRecursively(true);
			nodeList.star1.Play();

			if (sounds.starSound1)
			{
				AudioSource.PlayClipAtPoint(sounds.starSound1,Camera.main.transform.position,sounds.starSoundVolume);
			}
			break;
		case 2:
			nodeList.star2Empty.gameObject.active = false;
			nodeList.starFx2.gameObject.SetActiveRecursively(true);
			nodeList.starFx2.Play();
			nodeList.star2.gameObject.SetActiveRecursively(true);
			nodeList.star2.Play();

			if (sounds.starSound2)
			{
				AudioSource.PlayClipAtPoint(sounds.starSound2,Camera.main.transform.position,sounds.starSoundVolume);
			}
			break;
		case 3:
			nodeList.star3Empty.gameObject.active = false;
			nodeList.starFx3.gameObject.SetActiveRecursively(true);
			nodeList.starFx3.Play();
			nodeList.star3.gameObject.SetActiveRecursively(true);
			nodeList.star3.Play();

			if (sounds.starSound3)
			{
				AudioSource.PlayClipAtPoint(sounds.starSound3,Camera.main.transform.position,sounds.starSoundVolume);
			}
			break;
		}
	}

	// Update is called once per frame
	void Update () 
	{

		// Returns early while disabled so input and back presses are ignored.
		if(state == eStatisticState.disable)
			return;


		if (state == eStatisticState.finalizeLevel)
		{
			//	Wait end level fx finish
			if ((endLevelFx == null) || !endLevelFx.isPlaying)
			{
				// A level with a tasks form shows the results first; its tap calls LaunchAfterTask.
				if (LevelTaskManager.instance == null)
					ChangeState(eStatisticState.fadein);
				else if (!LevelTaskManager.instance.IsShowForm)
					LevelTaskManager.instance.ShowCompleteResult();
			}
 		}

		// From calculateScore onward, a tap while the buttons are hidden brings them out early;
		// the state machine keeps running meanwhile.
		if ((state > eStatisticState.showForm) && !nodeList.buttonNextFern.gameObject.active)
		{
			//	Skip to next
			bool	mouseClick = false;
			if (Input.touchCount > 0)
			{
				Touch	touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Began)
				{
					mouseClick = true;
				}
			}

			if (mouseClick)
			{
				StartButtonsShowing();
			}
		}

		// The back key sends the player to level index 1, treated as the main menu, after the rate
		// check.
		if (GameInput.IsBackPressed())
		{
			_waitForRate = IsNeedRate();
			if (_waitForRate) 
			{
				PluginRateApp.ShowRatePromt();
			}
			_lvlIndexForLoading = 1;//main menu
			ChangeState(eStatisticState.loading);
		}

		switch (state)
		{
		case eStatisticState.fadein:
			guiTimeFollow += Time.deltaTime;
			if (nodeList.backFillerRenderer)
			{
				if (fadeinTime > 0.0f)
				{
					// The alpha rises linearly: with fadeinTime 1, half a second gives alpha 0.5.
					nodeList.backFillerRenderer.material.color = new Color(1.0f,1.0f,1.0f,Mathf.Clamp01(guiTimeFollow/fadeinTime));
				}
				else
				{
					nodeList.backFillerRenderer.material.color = new Color(1.0f,1.0f,1.0f,1.0f);
				}
			}
			if (guiTimeFollow >= fadeinTime)
			{
				ChangeState(eStatisticState.showForm);
			}
			break;
		
		// showForm lasts a single frame, since its setup is done in ChangeState.
		case eStatisticState.showForm:
			ChangeState(eStatisticState.calculateScore);
			break;
		
		case eStatisticState.calculateScore:
			guiTimeFollow += Time.deltaTime;
			float	scl = 0.0f;
			// Once the full prev + calc + post time has passed, scl is forced to 1; before that it
			// ramps from 0 to 1. With the defaults, at 0.8 s scl = (0.8 - 0.5) * 1.667 = 0.5,
			// showing half the target.
			if (guiTimeFollow >= (scoreCounterTimePrev + scoreCounterTimeCalc + scoreCounterTimePost)) 
			{
				scl = 1.0f;
			}
			else
			{
				scl = Mathf.Clamp01((guiTimeFollow - scoreCounterTimePrev)*scoreCounterTimeCalcInv);
			}

			// With the defaults the tick sounds play at 0.5, 0.7, 1.0, 1.4 s and so on, as the gap
			// grows by 0.1 each time.
			if (guiTimeFollow >= soundNextTime)
			{
				AudioSource.PlayClipAtPoint(sounds.scoreCounterSound,Camera.main.transform.position,sounds.scoreCounterSoundVolume);

				soundNextTime += soundNextInterval;
				soundNextInterval += soundTimeIntervalIncrement;
			}

			int	lerpScore = Mathf.FloorToInt(Mathf.Lerp(0,guiTargetScore,scl));

			nodeList.scoreValue.text = string.Empty + lerpScore;
			// At most one star is shown per frame; the pre-increment turns threshold index 0 into
			// star 1.
			if ((LevelAttributes.instance.scoreForStars != null) && (LevelAttributes.instance.scoreForStars.Length > curShowStarIndex)
					&& (lerpScore >= LevelAttributes.instance.scoreForStars[curShowStarIndex])) 
			{
				ShowStar(++curShowStarIndex);
			}
			// When the count reaches 1, the last frame has already shown the exact target score.
			if (scl >= 1.0f)
			{
				ChangeState(eStatisticState.showSummaryScore);
			}
			break;
		
		case eStatisticState.showSummaryScore:
			ChangeState(eStatisticState.showStamps);
			break;
		
		// guiStampStep values are 0 = new-record stamp shrinking, 1 = wait stampInterval before
		// the unlock stamp, 2 = unlock stamp shrinking, 3 = done. Anything at 3 or above leaves
		// for waitInput.
		case eStatisticState.showStamps:
			if (guiStampStep < 3)
			{
				guiTimeFollow -= Time.deltaTime;
				if (guiTimeFollow <= 0.0f)
				{
					if (guiStampStep == 0x00)
					{
						nodeList.stampNewRecord.localScale = new Vector3(128,128,1.0f);
						CameraShake.instance.LaunchShake(stampCamShake,1.0f);
						AudioSource.PlayClipAtPoint(sounds.stampSound,Camera.main.transform.position,1.0f);
						if (completeData.isUnlockBlock || completeData.isUnlockLevel)
						{
							guiStampStep = 0x01;
							guiTimeFollow = stampInterval;
						}
						else
						{
							guiStampStep = 3;
						}
					}
					else if (guiStampStep == 1)
					{
						nodeList.stampUnlockLevel.gameObject.active = true;
						nodeList.stampUnlockLevel.localScale = new Vector3(384,384,1.0f);
						guiStampStep = 2;
						guiTimeFollow = stampAnimatedTime;
					}
					else
					{
						nodeList.stampUnlockLevel.localScale = new Vector3(128,128,1.0f);
						CameraShake.instance.LaunchShake(stampCamShake,1.0f);
						AudioSource.PlayClipAtPoint(sounds.stampSound,Camera.main.transform.position,1.0f);
						guiStampStep = 3;
					}
				}
				else
				{
					// The timer counts down, so the scale shrinks from 384 to 128; halfway through
					// stampAnimatedTime it is 256.
					int		curScale = Mathf.FloorToInt(Mathf.Clamp(128 + 256*guiTimeFollow/stampAnimatedTime,128,384));
					if (guiStampStep == 0x00)
					{
						nodeList.stampNewRecord.localScale = new Vector3(curScale,curScale,1.0f);
					}
					else if (guiStampStep == 2)
					{
						nodeList.stampUnlockLevel.localScale = new Vector3(curScale,curScale,1.0f);
					}
				}
			}
			if (guiStampStep >=3)
			{
				ChangeState(eStatisticState.waitInput);
			}
			break;
		
		// Waits for a button press in UpdateInGUI; nothing advances here.
		case eStatisticState.waitInput:
			break;
		
		case eStatisticState.loading:
			// Polls the plugin until the rate process ends, and only then acts on the pending
			// level.
			if (_waitForRate)
			{
				_waitForRate = PluginRateApp.IsRateProcess();
			}
			if (!_waitForRate)
			{
				if (_lvlIndexForLoading >= 0)
				{
					// If the stored rateDid flag is nonzero, the screen goes back to waitInput
					// instead of loading.
					if (PlayerPrefs.GetInt("rateDid",0) != 0)
					{
						ChangeState(eStatisticState.waitInput);
					}
					else
					{
						BaseCamera.GLaunchLoading(_lvlIndexForLoading);
						_lvlIndexForLoading = -1;
					}
				}
			}
			break;
		}

		//	Fern showing frames
		if ((state >= eStatisticState.showForm) && (fernUpdateTime >= 0.0f))
		{
			fernUpdateTime += Time.deltaTime;
			int		curScale = CalculateFernSizeByScaleTime((fernUpdateTime - nextFernScaleOffset)/fernScaleLength);
			nodeList.buttonNextFern.localScale = new Vector3(curScale,curScale,1.0f);

			curScale = CalculateFernSizeByScaleTime((fernUpdateTime - replayFernScaleOffset)/fernScaleLength);
			nodeList.buttonReplayFern.localScale = new Vector3(curScale,curScale,1.0f);

			curScale = CalculateFernSizeByScaleTime((fernUpdateTime - menuFernScaleOffset)/fernScaleLength);
			// The menu fern's x scale is negated, which mirrors it horizontally.
			nodeList.buttonMenuFern.localScale = new Vector3(-curScale,curScale,1.0f);

			if (fernUpdateTime > (nextFernScaleOffset + fernScaleLength))
			{
				fernUpdateTime = -1.0f;
			}
		}
			
	}


	/// <summary>
	/// Calculates the size of the fern showing.
	/// </summary>
	/// <returns>The fern size.</returns>
	/// <param name="timeRel">Relative time.</param>
	private int CalculateFernSizeByScaleTime (float timeRel)
	{
		// Maps relative time to a pixel scale: 0 below zero, then 128 at 0, rising to 320 at 0.5
		// and settling to 256 at 1 and after. Example: 0.25 gives 128 + round(192 * 0.5) = 224,
		// and 0.75 gives 256 + floor(64 * 0.5) = 288.
		int			startSclae = 128;
		int			maxSize = 320;
		int			declSize = 256;
		int			result = startSclae;

		if (timeRel < 0.0f)
		{
			result = 0;
		}
		else
		{
			if (timeRel <= 0.0f)
			{
				result = startSclae;
			}
			else
			{
				if (timeRel >= 1.0f)
				{
					result = declSize;
				}
				else
				{
					if (timeRel < 0.5f)
					{
						result = startSclae + Mathf.RoundToInt((maxSize - startSclae)*2.0f*timeRel);
					}
					else
					{
						result = declSize + Mathf.FloorToInt((maxSize - declSize)*2.0f*(1.0f-timeRel));
					}
				}
			}
		}
		return result;
	}


	public override void UpdateInGUI()
	{
		if (state == eStatisticState.loading)
		{
			return;
		}
		// The buttons are drawn only once the ferns are active, and nothing is drawn during
		// loading.
		if (nodeList.buttonNextFern.gameObject.active)
		{
			// One style object is reused for all three buttons; its textures are swapped before
			// each button.
			GUIStyle	buttonStyle = new GUIStyle();
			buttonStyle.normal.background = buttonNextImage;
			buttonStyle.active.background = buttonNextImageSelected;

			Texture		txBack = null;
					 
			if (GUI.Button(rectButtonNext, txBack, buttonStyle)) 
			{
				_waitForRate = IsNeedRate();
				if (_waitForRate) 
				{
					PluginRateApp.ShowRatePromt();
				}
				// Next goes to the following build index, or to index 1 when GameSettings reports
				// that level as locked.
				_lvlIndexForLoading = Application.loadedLevel + 1;
				if (GameSettings.gameSettings.IsLevelLock(_lvlIndexForLoading))
				{
					_lvlIndexForLoading = 1;
				}
				ChangeState(eStatisticState.loading);
			} 

			buttonStyle.normal.background = buttonReplayImage;
			buttonStyle.active.background = buttonReplayImageSelected;
			if (GUI.Button(rectButtonReplay, txBack, buttonStyle)) 
			{
				_waitForRate = IsNeedRate();
				if (_waitForRate) 
				{
					PluginRateApp.ShowRatePromt();
				}
				_lvlIndexForLoading = Application.loadedLevel;
				ChangeState(eStatisticState.loading);
			} 

			buttonStyle.normal.background = buttonMenuImage;
			buttonStyle.active.background = buttonMenuImageSelected;
			if (GUI.Button(rectButtonMenu, txBack, buttonStyle)) 
			{
				_waitForRate = IsNeedRate();
				if (_waitForRate) 
				{
					PluginRateApp.ShowRatePromt();
				}
				_lvlIndexForLoading = 1;
				ChangeState(eStatisticState.loading);
			} 
		}


	}

	/// <summary>
	/// Returns true only when the player has not declined or rated, the loaded level index is at
	/// least 6, and the player has 3 stars or is on level 12. A positive rateLater count is also
	/// decremented and saved on each call that gets that far; for example, 2 becomes 1 and returns
	/// false, and 1 becomes 0 and returns true.
	/// </summary>
	private bool IsNeedRate()
	{
		//	Does player decline the rate?
		if (PlayerPrefs.GetInt("rateDecline",0) != 0)
			return false;

		//	Does player has already rate this game?
		if (PlayerPrefs.GetInt("rateDid",0) != 0)
			return false;

		//	Does player pass all?
		if (Application.loadedLevel < 6)
			return false;

		//	Does player have 3 stars for current level?
		if ((ScoreManager.GetStarQuantity() < 3) && (Application.loadedLevel != 12))
			return false;

		int		rateLaterCnt = PlayerPrefs.GetInt("rateLater",0);
		if (rateLaterCnt > 0)
		{
			--rateLaterCnt;
			PlayerPrefs.SetInt("rateLater",rateLaterCnt);
			if (rateLaterCnt > 0)
				return false;
		}
		return true;
	}

	//	FXStatistics
	public override void StartShow(Camera cam)
	{
		// Resets the pending load, pauses time through TimeController, disables player control and
		// starts the end-level effect.
		base.StartShow(cam);
		_lvlIndexForLoading = -1;
		TimeController.StartPause(false);
		PlayerController.instance.DisableController(true);
		ChangeState(eStatisticState.finalizeLevel);
	}

	/// <summary>
	/// Sums the stored record of every level in every block; the result is sent to the common
	/// leaderboard.
	/// </summary>
	public static int	CalculateCommonScores()
	{
		int		resultScore = 0;
		for(int blockCnt = 0;blockCnt < GameSettings.gameSettings.records.blockData.Length;++blockCnt)
		{
			var data = GameSettings.gameSettings.records.blockData[blockCnt];
			for(int levelCnt = 0;levelCnt < data.level.Length;++levelCnt)
			{
				resultScore += data.level[levelCnt].record;
			}
		}
		return resultScore;
	}

	private void ChangeState(eStatisticState newState)
	{
		// Entry work runs only on a real change, and state is updated after it, so entry code
		// still sees the old state.
		if (state != newState)
		{
			switch (newState)
			{
			case eStatisticState.disable:
				gameObject.SetActiveRecursively(false);
				enabled = false;
				break;

			case eStatisticState.finalizeLevel:

				// Re-enables Update and the object that Awake turned off.
				enabled = true;
				gameObject.active = true;
				if (endLevelFx)
				{
					endLevelFx.gameObject.SetActiveRecursively(true);
					endLevelFx.Play();
				}
				break;
			
			case eStatisticState.fadein:
				if (nodeList.backFillerRenderer)
				{
					nodeList.backFillerRenderer.gameObject.active = true;
					nodeList.backFillerRenderer.material.color = new Color(1.0f,1.0f,1.0f,0.0f);
				}
				guiTimeFollow = 0;
				GuiGameHud.instance.scoreCounter.gameObject.SetActiveRecursively(false);
				break;
			
			case eStatisticState.showForm:
				gameObject.SetActiveRecursively(true);
				nodeList.buttonNextFern.gameObject.active = false;
				nodeList.buttonNextFern.localScale = new Vector3(0.0f,0.0f,1.0f);
				nodeList.buttonReplayFern.gameObject.active = false;
				nodeList.buttonReplayFern.localScale = new Vector3(0.0f,0.0f,1.0f);
				nodeList.buttonMenuFern.gameObject.active = false;
				nodeList.buttonMenuFern.localScale = new Vector3(0.0f,0.0f,1.0f);
				// The level completion data is read here and used by the record and stamp steps
				// later.
				completeData = GameSettings.GetLevelCompleteData();
				nodeList.star1.gameObject.SetActiveRecursively(false);
				nodeList.starFx1.gameObject.SetActiveRecursively(false);
				nodeList.star1Empty.gameObject.SetActiveRecursively(true);
				nodeList.star2.gameObject.SetActiveRecursively(false);
				nodeList.starFx2.gameObject.SetActiveRecursively(false);
				nodeList.star2Empty.gameObject.SetActiveRecursively(true);
				nodeList.star3.gameObject.SetActiveRecursively(false);
				nodeList.starFx3.gameObject.SetActiveRecursively(false);
				nodeList.star3Empty.gameObject.SetActiveRecursively(true);
				nodeList.levelFolder.gameObject.SetActiveRecursively(true);
				nodeList.scoreLabelsFolder.gameObject.SetActiveRecursively(false);
				nodeList.stampNewRecord.gameObject.active = false;
				nodeList.stampUnlockLevel.gameObject.active = false;
				nodeList.scoreValue.text = "0";
				nodeList.recordValue.text = string.Empty + completeData.prevScore;
				nodeList.levelLabel.text = completeData.levelName;

				// Fills the three threshold labels from the first three entries of scoreForStars.
				for (int i = 0; i < 3; ++i)
				{
					nodeList.starLimit[i].text = string.Empty + LevelAttributes.instance.scoreForStars[i];
				}

				// Saving happens before the count starts, so the record and guiSavedScore are set
				// even if the player leaves mid-animation.
				SaveCompleteData();
				break;
			
			case eStatisticState.calculateScore:
				curShowStarIndex = 0;
				nodeList.scoreLabelsFolder.gameObject.SetActiveRecursively(true);
				nodeList.scoreResult.gameObject.SetActiveRecursively(false);


				guiTargetScore = ScoreManager.CalculatePartOfScore(ScoreManager.eScorePart.allComplete);
				guiTimeFollow = 0;

				// The first tick sound is timed to the end of the pre-count delay.
				soundNextTime = scoreCounterTimePrev;
				soundNextInterval = soundTimeInterval;


				break;
			
			case eStatisticState.showSummaryScore:
				nodeList.scoreResult.text = GetCompleteResultString();
				nodeList.scoreResult.gameObject.SetActiveRecursively(true);
				break;
			
			case eStatisticState.showStamps:


				// guiSavedScore was set by SaveCompleteData in showForm, so the record check compares
				// against the score saved at that point, not the animated counter.
				if (guiSavedScore > completeData.prevScore)
				{
					completeData.isNewRecord = true;
					nodeList.recordValue.text = string.Empty + guiSavedScore;
				}
				else
				{
					completeData.isNewRecord = false;
				}

				// Step 3 means no stamps, so the next Update goes straight to waitInput.
				guiStampStep = 3;
				guiTimeFollow = 0;
				if (completeData.isNewRecord)
				{
					nodeList.stampNewRecord.gameObject.active = true;
					nodeList.stampNewRecord.localScale = new Vector3(384,384,1.0f);
					guiStampStep = 0;
					guiTimeFollow = stampAnimatedTime;
				}
				else if (completeData.isUnlockBlock || completeData.isUnlockLevel)
				{
					nodeList.stampUnlockLevel.gameObject.active = true;
					// The unlock stamp starts wider than it is tall, but the first Update frame
					// replaces this with a uniform scale.
					nodeList.stampUnlockLevel.localScale = new Vector3(768,384,1.0f);
					guiStampStep = 2;
					guiTimeFollow = stampAnimatedTime;
				}


				break;
			
			case eStatisticState.waitInput:
				StartButtonsShowing();
				break;
			
			case eStatisticState.loading:
				// With no rate prompt pending, loading starts immediately; otherwise Update polls
				// the prompt first.
				if (!_waitForRate)
				{
					if (_lvlIndexForLoading >= 0)
					{
						BaseCamera.GLaunchLoading(_lvlIndexForLoading);
						_lvlIndexForLoading = -1;
					}
				}

				break;
			}
			state = newState;
		}
	}

	public void SaveCompleteData()
	{
		guiSavedScore = ScoreManager.CalculatePartOfScore(ScoreManager.eScorePart.allComplete);
		// A new record is written to storage and the common leaderboard is updated; statistics and
		// achievements are saved either way.
		if (guiSavedScore > completeData.prevScore)
		{
			LevelCompleteEvent.curLevelData.record = guiSavedScore;
			GameDataStorage.SaveRecords(GameSettings.gameSettings.records);

			CrystalManager.SetLeaderboardValue(CrystalManager.eLeaderBoardID.common,CalculateCommonScores());
		}

		GameStatistic.instance.SaveInStorage();
		AchievementCollector.CompleteLevelCheck();
	}

	private void StartButtonsShowing()
	{
		// The Next fern's active flag stands for all three buttons and keeps the fern animation
		// from restarting.
		if (!nodeList.buttonNextFern.gameObject.active)
		{
			fernUpdateTime = 0.0f;
			nodeList.buttonNextFern.gameObject.active = true;
			nodeList.buttonReplayFern.gameObject.active = true;
			nodeList.buttonMenuFern.gameObject.active = true;
		}
	}

	private string GetCompleteResultString()
	{
		if ((resultStrings == null) || (resultStrings.Length == 0))
		{
			return "Unknown";
		}

		int		curStars = ScoreManager.GetStarQuantity();
		if (curStars >= resultStrings.Length)
		{
			curStars = resultStrings.Length-1;
		}

		return resultStrings[curStars];
	}

	public static string SecsToTimeString(int secs)
	{
		string	resultString = string.Empty;
		// Formats with at least two digits per field: 125 gives "02 : 05".
		int		minutes = secs/60;
		if (minutes < 10)
		{
			resultString += "0";
		}
		resultString += minutes + " : ";
		int		seconds = secs - minutes*60;
		if (seconds < 10)
		{
			resultString += "0";
		}
		resultString += seconds;
		return resultString;
	}

}
