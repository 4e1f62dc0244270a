/*
 * Score is the gem, addition, seed and berry parts minus the subScore statistic, floored at zero;
 * UpdateScores pushes it to the HUD, and GetStarQuantity turns it into 0 to 3 stars using the
 * level's thresholds. The death and time parts are only reachable through CalculatePartOfScore.
 */
using UnityEngine;

public class ScoreManager
{
	public enum eScorePart{
		grass = 0,
		berry,
		seed,
		addition,
		gem,
		death,
		time,
		allComplete,
		none = -1
	}

	public static void UpdateScores()
	{
		// Skips the update when no GrassGifManager exists, since the berry part reads from it.
		if(GrassGifManager.instance == null) return;

		GuiGameHud.SetScoreCounter(CalculateScore());
	}

	public static int CalculateScore()
	{
		int finalScore = 0;

		finalScore += CalculatePartOfScore(eScorePart.gem);
		finalScore += CalculatePartOfScore(eScorePart.addition);
		finalScore += CalculatePartOfScore(eScorePart.seed);
		finalScore += CalculatePartOfScore(eScorePart.berry);
		finalScore -= GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.subScore);
		
		finalScore = Mathf.Max(0,finalScore);
		return finalScore;
	}

	public static int CalculatePartOfScore(eScorePart partId)
	{
		int partScore = 0;
		
		switch(partId){
		case eScorePart.grass:
			partScore = 0;
			break;
		case eScorePart.berry:
			// Only grass above 300 counts: 350 grass with berryScore 10 gives 500.
			if(GrassGifManager.instance.GetGrassCount() > 300){
				partScore = (GrassGifManager.instance.GetGrassCount() - 300) * GameSettings.gameSettings.scoreItem.berryScore;
			}
			break;
		case eScorePart.addition:
			partScore = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.addScore);
			break;
		case eScorePart.seed:
			partScore = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.seed) * GameSettings.gameSettings.scoreItem.seedScore;
			break;
		case eScorePart.gem:
			partScore = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gem) * GameSettings.gameSettings.scoreItem.gemScore;
			break;
		case eScorePart.death:
			partScore = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.deathCount) * 50;
			break;
		case eScorePart.time: 
			partScore = Mathf.FloorToInt(GameSettings.GetLevelCompleteData().timer);
			// E.g. a timer of 120.7 floors to 120 and gives 42000 / 120 = 350; under one second
			// gives 0.
			if(partScore > 0){
				partScore = 42000 / partScore;
			}
			break;
		case eScorePart.allComplete:
			partScore = CalculateScore();
			break;
		}
		
		return partScore;
	}

	public static int GetStarQuantity()
	{
		int starQuantity = 0;
		int currentScore = CalculatePartOfScore(eScorePart.allComplete);
		
		// No level or no thresholds means 0 stars.
		if(LevelAttributes.instance != null && LevelAttributes.instance.scoreForStars != null && LevelAttributes.instance.scoreForStars.Length > 0){
			// Missing thresholds repeat the previous one, so [1000] puts all three stars at 1000
			// and any score from 1000 up earns 3.
			int score1star = 0;
			if(LevelAttributes.instance.scoreForStars.Length > 0) score1star = LevelAttributes.instance.scoreForStars[0];
			int score2star = score1star;
			if(LevelAttributes.instance.scoreForStars.Length > 1) score2star = LevelAttributes.instance.scoreForStars[1];
			int score3star = score2star;
			if(LevelAttributes.instance.scoreForStars.Length > 2) score3star = LevelAttributes.instance.scoreForStars[2];
			
			if(currentScore >= score3star) starQuantity = 3;
			else if(currentScore >= score2star) starQuantity = 2;
			else if(currentScore >= score1star) starQuantity = 1;
		}
		
		return starQuantity;
	}
}
