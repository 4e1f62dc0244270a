/*
 * Herbal pickup. Taking it increments the seed statistic, adds herbariumName to GrassGifManager,
 * and refills the player's grassLeft to grassTimeout. If the man is dying, it clears that flag and
 * moves a manDying player back to manRun, and it enables grass in the tutorial when one exists.
 */
using UnityEngine;

public class HerbalSeed : BonusItem {
	PlayerController refPlayer;
	public string herbariumName = "usual";
	
	public override void ObjectAwake() {
		base.ObjectAwake();
		refPlayer = PlayerController.instance;
	}
	
	public override void OnSetItemState(eItemState state) {
		switch (state) {
			case eItemState.taken:
				GameStatistic.instance.Increment(GameStatistic.eStatisticItem.seed);
				GrassGifManager.AddHerbal(herbariumName);
				refPlayer.manBehaviour.grassLeft = PlayerController.instance.manBehaviour.grassTimeout;
				if (LevelAttributes.instance.isManDying) {
					LevelAttributes.instance.isManDying = false;
					if (LevelAttributes.instance.GetPlayerState() == EPlayerState.manDying) {
						PlayerController.instance.SetPlayerState(EPlayerState.manRun);
					}
				}
		        if (TutorialProcessor.instance != null) {
		            TutorialProcessor.instance.IsEnableGrass = true;
		        }
				break;
		}
	}
}
