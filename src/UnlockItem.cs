/*
 * Pickup that, when taken, unlocks the bonus content named artItemName through
 * Utilites.UnlockBonusContent.
 */
using UnityEngine;

public class UnlockItem : BonusItem {
    public string artItemName   = "art1";
    
    public override void OnSetItemState(eItemState state) {
        switch (state) {
            case eItemState.taken:
                Utilites.UnlockBonusContent(artItemName);
                break;
        }
    }
}
