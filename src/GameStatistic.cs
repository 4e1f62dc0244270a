/*
 * Counts per-level items and score parts in an array indexed by eStatisticItem, through a
 * singleton set in Awake. Adding or incrementing an item refreshes ScoreManager. SaveOnCheckpoint
 * and LoadFromCheckpoint copy six counters to and from an in-memory snapshot. Only gemSummary, the
 * running crystal total, is loaded from and saved to storage.
 */
using UnityEngine;

public class GameStatistic : MonoBehaviour
{
	public enum eStatisticItem
	{
		gem,
		kill,
		addScore,
		subScore,
		deathCount,
		seed,
		gemSummary,
		/// <summary>
		/// itemCount sizes the counter array, so it must stay equal to the number of real items
		/// before it.
		/// </summary>
		itemCount = 7,
		none = -1
	}
	
	/// <summary>
	/// deathCount has no field here, so reloading a checkpoint leaves it unchanged.
	/// </summary>
	class SavedData
	{
		public int gem = 0;
		public int kill = 0;
		public int addScore = 0;
		public int subScore = 0;
		public int gemSummary = 0;
		public int seed = 0;
	}
	
	static GameStatistic _singleton = null;
	public static GameStatistic instance {get {return _singleton;}}
	
	int[] itemCounter = new int[(int)eStatisticItem.itemCount];
	SavedData   save = new SavedData();
	
	void Awake()
	{
		_singleton = this;
		LoadOnStart();
	}
	
	void Start()
	{
		ScoreManager.UpdateScores();
	}
	
	void LoadOnStart()
	{
		for (int i = 0; i < (int)eStatisticItem.itemCount; i++)
		{
			itemCounter[i] = 0;
		}
		// All other counters start at zero for each level, but the crystal total carries over from
		// storage.
		itemCounter[(int)eStatisticItem.gemSummary] = GameDataStorage.GetCrystalSummary();
	}
	
	public int ItemCount(eStatisticItem itemId)
	{
		return itemCounter[(int)itemId];
	}

	/// <summary>
	/// Unlike AddItem and Increment, this does not refresh the scores.
	/// </summary>
	public void TakeItem(eStatisticItem item, int count)
	{
		itemCounter[(int)item] -= count;
	}
	
	public void AddItem(eStatisticItem item, int count)
	{
		itemCounter[(int)item] += count;
		ScoreManager.UpdateScores();
	}

	public void Increment(eStatisticItem item)
	{
		itemCounter[(int)item] += 1;
		switch (item)
		{
		case eStatisticItem.gem:
			// Every collected gem also raises the running crystal total.
			++itemCounter[(int)eStatisticItem.gemSummary];
			break;
		}
		ScoreManager.UpdateScores();
	}
	
	public void SaveOnCheckpoint()
	{
		save.gem = itemCounter[(int) eStatisticItem.gem];
		save.kill = itemCounter[(int) eStatisticItem.kill];
		save.addScore = itemCounter[(int) eStatisticItem.addScore];
		save.subScore = itemCounter[(int) eStatisticItem.subScore];
		save.gemSummary = itemCounter[(int) eStatisticItem.gemSummary];
		save.seed = itemCounter[(int) eStatisticItem.seed];
	}
	
	public void LoadFromCheckpoint()
	{
		itemCounter[(int) eStatisticItem.gem] = save.gem;
		itemCounter[(int) eStatisticItem.kill] = save.kill;
		itemCounter[(int) eStatisticItem.addScore] = save.addScore;
		itemCounter[(int) eStatisticItem.subScore] = save.subScore;
		itemCounter[(int) eStatisticItem.gemSummary] = save.gemSummary;
		itemCounter[(int) eStatisticItem.seed] = save.seed;
		ScoreManager.UpdateScores();
	}
	
	public void SaveInStorage()
	{
		GameDataStorage.SetCrystalSummary(itemCounter[(int) eStatisticItem.gemSummary]);
	}
	
	/// <summary>
	/// Adds to the checkpoint copy as well, so reloading a checkpoint does not remove purchased
	/// gems.
	/// </summary>
	public void PurshaseGems(int gemsCount)
	{
		AddItem(eStatisticItem.gemSummary, gemsCount);
		save.gemSummary += gemsCount;
	}
}
