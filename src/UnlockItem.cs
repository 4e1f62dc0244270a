using UnityEngine;

public class UnlockItem : BonusItem {
    public string artItemName   = "art1";
    
    /// <summary>
    /// Deliberately empty, so taking an unlock item has no side effects here beyond the base
    /// animation and sound.
    /// </summary>
    public override void OnSetItemState(eItemState state) {
    }
}
