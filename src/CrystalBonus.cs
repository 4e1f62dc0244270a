/*
 * Crystal pickup, hidden when it awakes. Taking it increments the gem statistic, refreshes the HUD
 * crystal progress, and adds to the crystal achievement counter.
 */
using UnityEngine;

public class CrystalBonus : BonusItem {
    public  int scorePoints = 10;
    
    public override void ObjectAwake() {
        base.ObjectAwake();
        gameObject.SetActiveRecursively(false);
    }
    
    public override void OnSetItemState(eItemState state) {
        switch (state) {
            case eItemState.taken:
                GameStatistic.instance.Increment(GameStatistic.eStatisticItem.gem);
                GuiGameHud.UpdateCrystalProgress();
				AchievementCollector.AddCrystal();
                break;
        }
    }
}
