/// <summary>
/// Result of the level being played, read by the statistics screen.
/// </summary>
public class LevelCompleteData
{
	public int score;
	public int prevScore;
	public int masterRecord;
	public bool isNewRecord;
	public string levelName;
	public bool isStopTimer;
	public float timer;
	public int allStarQuantity;
	public bool isUnlockBlock;
	public bool isUnlockLevel;
}
