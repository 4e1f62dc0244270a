/*
 * Hides this seed object at Start unless its block and level exist, both are unlocked, and the
 * herbarium mask lacks the bit for its seed type.
 */
using UnityEngine;

public class SeedChecker : MonoBehaviour {
	public enum eSeedType {
		poppy=0,
		lilac=1,
		tulip=2,
		fungus=3,
	}
	
	public int blockNum=0;
	public int levelNum=0;
	public eSeedType seedType=eSeedType.poppy;
	
	void Start () {
		if (!IsSeedVisible()) {
			gameObject.SetActiveRecursively(false);
		}
	}
	
	bool IsSeedVisible() {
		// A missing settings object or an out-of-range block or level index counts as not visible.
		if (GameSettings.gameSettings==null) {
			return false;
		}
		if ((blockNum<0) || (blockNum>=GameSettings.gameSettings.records.blockData.Length)) {
			return false;
		}
		if (GameSettings.gameSettings.records.blockData[blockNum].isLock) {
			return false;
		}
		if ((levelNum<0) || (levelNum>=GameSettings.gameSettings.records.blockData[blockNum].level.Length)) {
			return false;
		}
		
		if (GameSettings.gameSettings.records.blockData[blockNum].level[levelNum].lockStatus!=GameRecordsData.eLockStatus.unlock) {
			return false;
		}
		
		// Poppy checks bit 2, lilac bit 3, tulip bit 4 and fungus bit 5; a set bit makes this
		// method return false, so the object is hidden.
		int mask=GameDataStorage.GetHerbariumMask();
		bool ret=true;
		switch(seedType) {
			case eSeedType.poppy:
				ret=((mask&(1<<2))!=0);
				break;
			case eSeedType.lilac:
				ret=((mask&(1<<3))!=0);
				break;
			case eSeedType.tulip:
				ret=((mask&(1<<4))!=0);
				break;
			case eSeedType.fungus:
				ret=((mask&(1<<5))!=0);
				break;
		}
		return !ret;
	}
}
