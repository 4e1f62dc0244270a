/*
 * Shows a per-level goals form before play (ShowTasks) and a results form after a successful
 * finish (ShowCompleteResult). Both paths freeze the camera, deactivate WorldEvil and pause time,
 * then fill the three task slots in formTransform from curTask. Update waits for a fresh tap,
 * which calls StartExecutor and then ShowEnd. ShowEnd undoes the pause and either launches the
 * player or hands control to StatisticScreen. curTask is loaded only by ShowTasks, so
 * ShowCompleteResult reuses the goals read at level start.
 */
using UnityEngine;

public class LevelTaskManager : EventExecutor
{
	private static LevelTaskManager _singleton = null;
	public static LevelTaskManager instance { get {return _singleton;} }

	[System.Serializable]
	public class TaskTemplate
	{
		public string describe;
		public Texture2D image;
	}
	
	public enum eTaskId
	{
		gems, seeds, time, kill, berry, none=-1
	}
	
	class TasksDescribe
	{
		public eTaskId taskId=eTaskId.none;
		/// <summary>
		/// Set from a bit of the saved PlayerPrefs mask, meaning the task was already met in an
		/// earlier run.
		/// </summary>
		public bool precomplete;
		/// <summary>
		/// Target value; for time it is an upper limit in seconds, for the other tasks a minimum
		/// count.
		/// </summary>
		public int maxCount;
		public int curCount=0;
	}
	
	/// <summary>
	/// Indexed by casting eTaskId to int, so entries must follow the enum order starting at gems.
	/// </summary>
	public TaskTemplate[] tasks=new TaskTemplate[4]; // ordered by taskId
	
	public Transform formTransform; // reference on form graphics
	public Material incompleteFontMaterial;
	
	TasksDescribe[] curTask;
	/// <summary>
	/// Chooses ShowEnd's branch: true launches the player, false continues to the statistic screen.
	/// </summary>
	bool isStartForm=true;
	bool isShowForm;
	public bool IsShowForm { get {return isShowForm;} }	
	/// <summary>
	/// Stays false while a press that was already held when the form opened is still down, so that
	/// press cannot close the form.
	/// </summary>
	bool tapIsRealized;
	
	
	//-------------------------------------------------------------------
	void Awake() 
	{
		// The form starts hidden; only PrepareShow activates it.
		_singleton = this;
		if (formTransform!=null)
			formTransform.gameObject.SetActiveRecursively(false);
	}
	
	void Start()
	{
		// Exactly three slots; every loop below assumes LevelAttributes supplies at least three
		// task entries.
		curTask=new TasksDescribe[3];
		for (int i=0; i<3; i++)
			curTask[i]=new TasksDescribe();
		// The goals form stands in for the player's launch (PlayerController.Start leaves it here).
		ShowTasks();
	}
	
	//-------------------------------------------------------------------
	void Update()
	{
		if (isShowForm)
		{
			if (tapIsRealized)
			{
				if (Input.GetMouseButtonUp(0))
					StartExecutor();
			}
			else
			{ // skip realasing first tap to scrolling
				// Example: the button is held when the form appears; frames with it down are
				// ignored, the first frame with it up sets the flag, and the next button release
				// closes the form.
				if (!Input.GetMouseButton(0))
					tapIsRealized=true;
			}
		}
	}
	
	//-------------------------------------------------------------------
	int GetMaxCounter(eTaskId taskId)
	{
		// Fallback target used when the level's own counter is zero or less; berry is fixed at 10
		// and an unknown id yields 0.
		int maxCount=0;
		switch (taskId)
		{
		case eTaskId.gems : 
			maxCount=LevelAttributes.instance.crystalQuantity; 
			break;
		case eTaskId.seeds : 
			maxCount=LevelAttributes.instance.seedQuantity; 
			break;
		case eTaskId.time : 
			maxCount=LevelAttributes.instance.timeLength; 
			break;
		case eTaskId.kill : 
			maxCount=LevelAttributes.instance.enemyQuantity; 
			break;
		case eTaskId.berry : 
			maxCount=10;
			break;
		default : Debug.Log(Time.time+": Unknown task counter "+taskId);
			break;
		}
		return maxCount;
	}
	
	//-------------------------------------------------------------------
	bool CheckComplete(int taskIndex)
	{
		// Returns false if called before Start has created the slots.
		if (curTask==null)
			return false;
		bool complete=false;
		switch (curTask[taskIndex].taskId)
		{
		case eTaskId.gems : 
			if (GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gem)
			    >=curTask[taskIndex].maxCount)
				complete=true;
			break;
		case eTaskId.seeds : 
			if (GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.seed)
			    >=curTask[taskIndex].maxCount)
				complete=true;
			break;
		case eTaskId.time : 
			// The timer is floored first: 60.9 becomes 60, and 60 <= 60 counts as complete.
			if (Mathf.FloorToInt(GameSettings.GetLevelCompleteData().timer)
				<=curTask[taskIndex].maxCount )
				complete=true;
			break;
		case eTaskId.kill : 
			if (GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.kill)
			    >=curTask[taskIndex].maxCount)
				complete=true;
			break;
		case eTaskId.berry : 
			// Example: a grass count of 312 gives 12, which meets a target of 10.
			if (GrassGifManager.instance.GetGrassCount()-300
				>=curTask[taskIndex].maxCount)
				complete=true;
			break;
		default : Debug.Log(Time.time+": Unknown task counter "+taskIndex);
			break;
		}
		return complete;
	}
	
	//-------------------------------------------------------------------
	void LoadTaskSettings()
	{
		int levelId=GameSettings.GetLevelIndex(Application.loadedLevel);
		int blockId=GameSettings.GetBlockIndex(Application.loadedLevel);
		
		// Example: block 1, level 2 gives key "task1_2"; bit 0 marks task 1, bit 1 task 2, bit 2
		// task 3, so a stored 5 precompletes tasks 1 and 3.
		string key="task"+blockId+"_"+levelId;
		int complete=PlayerPrefs.GetInt(key, 0);
		int mask=1;
		for (int i=0; i<3; i++)
		{
			curTask[i].taskId=LevelAttributes.instance.taskId[i].id;
			curTask[i].precomplete=(complete & mask)!=0;
			// A positive per-level counter overrides the default from GetMaxCounter.
			if (LevelAttributes.instance.taskId[i].counter>0)
				curTask[i].maxCount=LevelAttributes.instance.taskId[i].counter;
			else
				curTask[i].maxCount=GetMaxCounter(curTask[i].taskId);
			curTask[i].curCount=0;
			mask*=2;
		}
	}
	
	
	//-------------------------------------------------------------------
	string GetTaskDescribe(eTaskId taskId, int taskCounter)
	{
		// "#" becomes a line break, "/n" the counter as a number, "/t" the counter as a time
		// string; "Collect /n gems" with 15 reads "Collect 15 gems".
		return tasks[(int)taskId].describe.Replace("#", "\n").
			Replace("/n", string.Empty+taskCounter).
			Replace("/t", StatisticScreen.SecsToTimeString(taskCounter));
	}

	//-------------------------------------------------------------------
	void PrepareShow()
	{
		formTransform.gameObject.SetActiveRecursively(true);
		// The power-up button stays hidden until ShowEnd restores it after the start form.
		GuiGameHud.instance.HideButton(eGameInputButton.powerUp, true);
	}
	
	
	//-------------------------------------------------------------------
	void ShowTaskForm()
	{
		if (formTransform==null)
			return;
		PrepareShow();
		
		for(int i=0; i<3; i++)
		{
			int taskId=(int)curTask[i].taskId;
			// Slots are children named task1 to task3; a missing child is skipped.
			Transform taskTransform=formTransform.Find("task"+(i+1));
			if (taskTransform==null)
				continue;
			// set describe
			taskTransform.GetComponent<TextMesh>().text=
				GetTaskDescribe(curTask[i].taskId, curTask[i].maxCount);
			
			// set image
			Transform imageTransform=taskTransform.Find("image");
			if (imageTransform!=null)
			{
				imageTransform.renderer.material.mainTexture=tasks[taskId].image;
			}
			// Precompleted tasks hide their description; other tasks show it and hide the
			// "complete" marker child.
			if (curTask[i].precomplete)
			{
				// hide task description
				taskTransform.renderer.enabled=false;
			}
			else
			{// show describe
				taskTransform.renderer.enabled=true;
				Transform completeTransform=taskTransform.Find("complete");
				if (completeTransform!=null)
					completeTransform.gameObject.SetActiveRecursively(false);
			}
		}
	}
	
	//-------------------------------------------------------------------
	void ShowCompleteForm()
	{
		if (formTransform==null)
			return;
		PrepareShow();
		
		for (int i=0; i<3; i++)
		{
			// A completed task only hides its description; an unfinished one shows its "complete"
			// child with a status text.
			Transform taskTransform=formTransform.Find("task"+(i+1));
			if (taskTransform==null)
				continue;
			// get complete result
			if (CheckComplete(i))
			{ // complete
				taskTransform.renderer.enabled=false;
			}
			else
			{ // incomplete
				Transform completeTransform=taskTransform.Find("complete");
				taskTransform.renderer.enabled=false;
				if (curTask[i].precomplete)
				{
					completeTransform.GetComponent<TextMesh>().text="complete early";
				}
				else
				{
					// A task neither met now nor earlier shows "incomplete", drops its image and
					// switches to incompleteFontMaterial.
					completeTransform.GetComponent<TextMesh>().text="incomplete";
					Transform imageTransform=completeTransform.Find("image");
					imageTransform.gameObject.SetActiveRecursively(false);
					completeTransform.renderer.material=incompleteFontMaterial;
				}
			}
		}
	}
	
	//-------------------------------------------------------------------
	void ShowEnd()
	{
		// Reverses the freeze, pause and WorldEvil deactivation done by ShowTasks and
		// ShowCompleteResult.
		if (formTransform!=null)
			formTransform.gameObject.SetActiveRecursively(false);
		TimeController.StartPause(false);
		WorldEvil.instance.gameObject.SetActiveRecursively(true);
		ScrollingCamera.instance.FreezeCamera(false);
		isShowForm=false;
		if (isStartForm)
		{
			PlayerController.instance.LaunchPlayer();
			GuiGameHud.instance.HideButton(eGameInputButton.powerUp, false);
			GuiGameHud.UpdateCrystalProgress();
		}
		else
		{
			StatisticScreen.instance.LaunchAfterTask();
		}
	}

	//------------------------------------------------------
	public override void StartExecutor()
	{ // stop task wait
		// Ignored unless a form is up, so extra calls neither rerun the base executor nor repeat
		// ShowEnd.
		if (isShowForm)
		{
			base.	StartExecutor();
			ShowEnd();
		}
	}
	
	//------------------------------------------------------
	public void ShowTasks()
	{ // task form before level start
		isShowForm=true; 
		isStartForm=true; 
		tapIsRealized=false;
		ScrollingCamera.instance.FreezeCamera(true); 
		WorldEvil.instance.gameObject.SetActiveRecursively(false);
		TimeController.StartPause(true);
		// Must run before ShowTaskForm, which reads the slots this fills.
		LoadTaskSettings();
		ShowTaskForm();
	}
		
	//------------------------------------------------------
	public void ShowCompleteResult()
	{ // task form after success level finishing
		isShowForm=true; 
		isStartForm=false; 
		tapIsRealized=false;
		ScrollingCamera.instance.FreezeCamera(true); 
		WorldEvil.instance.gameObject.SetActiveRecursively(false);
		TimeController.StartPause(true);
		ShowCompleteForm();
	}
}
