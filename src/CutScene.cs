using UnityEngine;

public interface IEventExecutor
{
	void StartExecutor();					//start executing this unit
	void StartExecutor(string param);		//start executing with custom outside parameters
}

/// <summary>
/// Base of the event chain; subclasses do their work and then call base to trigger nextExecutor.
/// </summary>
public class EventExecutor : MonoBehaviour, IEventExecutor
{
	public EventExecutor nextExecutor = null;	//Move to the next event in the chain
	
	public virtual void StartExecutor()
	{
		if(nextExecutor)
		{
			nextExecutor.StartExecutor();
		}
	}
	
	public virtual void StartExecutor(string param)
	{
		StartExecutor();
	}
}

public class AnimationEventer : MonoBehaviour
{
	[System.Serializable]
	public class AniEventDescribe
	{
		public float timeStart;				//time of animation start that activate element
		public EventExecutor executor;
		
		[System.NonSerialized]
		public bool executed = false;
	}
	
	public Animation listenerAnimation;
	public string animName = null;				//animation to listen
	public string[] animNames = null;			//animations to listen
	
	private AnimationState animState = null;
	
	public AniEventDescribe[] executes;
	
	private bool makeExecutes = false;
	private float timeFollow = 0.0f;			//time following local to our state
	private int nCurExecute = 0;				//current execution

	public enum eTimeFollowType
	{
		byDeltaTime = 0,				//use Time.deltaTime
		fromAnimation = 1				//follow time label from animation
	};
	public eTimeFollowType timeFollowType = eTimeFollowType.byDeltaTime;
	public bool loopExecutes = false;

	bool IsPlayingAnimation()
	{
		// A null or empty animName (as the inspector leaves it blank) switches to the animNames list.
		if(!string.IsNullOrEmpty(animName))
		{
			if(listenerAnimation.IsPlaying(animName))
			{
				animState = listenerAnimation[animName];
				return true;
			}
		}
		else
		{
			for(int i = 0; i < animNames.Length; ++i)
			{
				if(listenerAnimation.IsPlaying(animNames[i]))
				{
					animState = listenerAnimation[animNames[i]];
					return true;
				}
			}
		}
		
		return false;
	}
	
	void Update()
	{
		if(!makeExecutes)
		{
			if(IsPlayingAnimation())
			{
				makeExecutes = true;
				timeFollow = animState.time;
				nCurExecute = 0;
			}
		}
		else
		{
			switch(timeFollowType)
			{
			case eTimeFollowType.byDeltaTime:
				timeFollow += Time.deltaTime;
				break;
			case eTimeFollowType.fromAnimation:
				timeFollow = animState.time;
				// When the animation loops past its length, the time wraps and the index resets so
				// the timed events fire again on each loop.
				if(timeFollow >= animState.length)
				{
					timeFollow = Mathf.Clamp(timeFollow - animState.length, 0.0f, animState.length);
					animState.time = timeFollow;
					nCurExecute = 0;
				}
				break;
			}
			
			
		}
		
		
		if(makeExecutes)
		{
			// Fires every event whose start time has passed, so one long frame can trigger
			// several; the entries must be sorted by timeStart.
			while(nCurExecute < executes.Length && executes[nCurExecute].timeStart < timeFollow)
			{
				executes[nCurExecute++].executor.StartExecutor();
			}
			
			//if animation is over we need to stop wating it for end for event adding
			if(!animState.enabled)
			{
				switch(timeFollowType)
				{
				case eTimeFollowType.byDeltaTime:
					// In delta-time mode, events still pending keep firing even after the
					// animation stops.
					if(nCurExecute >= executes.Length)
					{
						makeExecutes = false;
					}
					break;
				case eTimeFollowType.fromAnimation:
					makeExecutes = false;
					break;
				}
			}
		}
		
	}
}

[System.Serializable]
public class ExecutorsTimeFollowList
{
	[System.Serializable]
	public class ExecutionNode
	{
		public float timeStart;				//time of animation start that activate element
		public EventExecutor executor;
		
		[System.NonSerialized]
		public bool executed = false;
	}
	
	public ExecutionNode[] executes;		//list of event nodes
	
	//Private Variables
	private int nCurExecute = 0;			//current execution
	private float timeFollow = -1.0f;		//time following local 	
	
	public ExecutorsTimeFollowList()
	{
		timeFollow = -1.0f;
		nCurExecute = 0;
	}
	
	public void StartExecutes()
	{
		// A running sequence is not restarted; timeFollow below zero means idle.
		if(timeFollow < 0.0f)
		{
			timeFollow = 0.0f;
			nCurExecute = 0;
		}
	}
	
	public void Update()
	{
		if(timeFollow < 0.0f)
		{
			return;
		}
		
		timeFollow += Time.deltaTime;
		
		while(nCurExecute < executes.Length && executes[nCurExecute].timeStart < timeFollow)
		{
			executes[nCurExecute++].executor.StartExecutor();
		}
		if(nCurExecute >= executes.Length)
		{
			timeFollow = -1.0f;
		}
	}
}

//screen cut cene event for level
public class LevelCompleteEvent : MonoBehaviour
{
	[System.NonSerialized]
	public static GameRecordsData.LevelData curLevelData = null;		

	private static LevelCompleteEvent _singleton = null;		
	private bool isWaitAni = false;										//flag that we must wait ani of ports

	public Animation completeFx = null;
	public string completeFxAnimName = string.Empty;

	
	void Awake()
	{
		enabled = false;
		_singleton = this;
		isWaitAni = false;
	}

	void Update()
	{
		if(isWaitAni)
		{
			if(completeFx == null || !completeFx.isPlaying)
			{
				isWaitAni = false;

				EndLevel();
			}
		}
	}
	
	/// <summary>
	/// Runs once per level: the enabled flag blocks repeat launches and doubles as the active
	/// marker.
	/// </summary>
	static public void Launch()
	{
		if(_singleton == null)
		{
			return;
		}
		
		if(_singleton.enabled)
		{
			return;
		}
		
		_singleton.enabled = true;
		
		PlayerController.instance.DisableController(true);
		ScrollingCamera.instance.SetZoom(BaseCamera.ECameraZoomingType.grassGrowing);
		ScrollingCamera.instance.FreezeCamera(true);

		PlayerAnimation.instance.StopCurrent();

		if(_singleton.completeFx != null)
		{
			_singleton.isWaitAni = true;
			if(_singleton.completeFxAnimName != string.Empty)
				_singleton.completeFx.Play(_singleton.completeFxAnimName);
		}
		else
		{
			_singleton.EndLevel();
		}
	}
	public void EndLevel()
	{
		PlayerSoundList.StopAllSounds();
		if(GameSettings.gameSettings && GameSettings.gameSettings.lvlCompleteSound)
		{
			SoundEnvironment.Launch2DSound(GameSettings.gameSettings.lvlCompleteSound, 1.0f, 0.0f, -1.0f);
		}
		
		//write data to static variables that is loaded in another level
		int curLvlIndex = GameSettings.GetLevelIndex(Application.loadedLevel),
			blockIndex = GameSettings.GetBlockIndex(Application.loadedLevel);
		
		// Returns before any records are touched or saved when the scene does not belong to a
		// block.
		if(blockIndex < 0)
			return;			//woops
		
		GameRecordsData records = GameSettings.gameSettings.records;
		
		curLevelData = records.blockData[blockIndex].level[curLvlIndex];
		curLevelData.lockStatus = GameRecordsData.eLockStatus.unlock;
		
		int blockNext = blockIndex;
		int lvlNext = curLvlIndex + 1;
		// After the last level of a block the next target becomes level 0 of the following block.
		if(lvlNext >= records.blockData[blockNext].level.Length)
		{
			lvlNext = 0;
			++blockNext;
		}
		
		GameSettings.gameSettings.CalculateLevelCompleteData(curLevelData);
		
		//calculate allStarQuantity
		int allStarQuantity = 0;
		for(int i = 0; i < records.blockData.Length; ++i)
		{
			for(int j = 0; j < records.blockData[i].level.Length; ++j)
			{
				allStarQuantity += records.blockData[i].level[j].stars;
			}
		}
		GameSettings.GetLevelCompleteData().allStarQuantity = allStarQuantity;
		
		//unlock another block if need
		bool isUnlockLevel = false, isUnlockBlock = false;
		// Unlocks every locked block whose star threshold the new total now reaches, before the
		// normal unlock of the next level.
		for(int i = 0; i < records.blockData.Length; ++i)
		{
			if(records.blockData[i].isLock && records.blockData[i].starsToUnlock <= allStarQuantity)
			{
				isUnlockBlock = true;
				records.blockData[i].isLock = false;
				//unlock first level in block
				if(records.blockData[i].level[0].lockStatus == GameRecordsData.eLockStatus.locked)
				{
					isUnlockLevel = true;
					records.blockData[i].level[0].lockStatus = GameRecordsData.eLockStatus.incomplete;
				}
			}
		}
		//normal unlock - next block if lvl is last in one block and complete block is not lock
		if(blockNext < records.blockData.Length && !records.blockData[blockNext].isLock)
		{
			if(records.blockData[blockNext].level[lvlNext].lockStatus == GameRecordsData.eLockStatus.locked)
			{
				isUnlockLevel = true;
				records.blockData[blockNext].level[lvlNext].lockStatus = GameRecordsData.eLockStatus.incomplete;
			}
		}
		
		if(isUnlockBlock)
		{
			GameSettings.GetLevelCompleteData().isUnlockBlock = true;
		}
		if(isUnlockLevel)
		{
			GameSettings.GetLevelCompleteData().isUnlockLevel = true;
		}
		
		GameDataStorage.SaveGrassData();
		GameDataStorage.SaveRecords(records);
		
		GuiGameHud hud = GuiGameHud.instance;
		hud.SetGuiState(GuiGameHud.eGuiGameHudState.levelComplete);
		
		AnalyticsManager.LogEventWithParam2("completeLevel",
											"level", curLevelData.name,
											"time", StatisticScreen.SecsToTimeString(Mathf.FloorToInt(GameSettings.GetLevelCompleteData().timer)));
	}
}
