/*
 * Turns gameplay events into achievement grants on the scene's AchievementSystem. Update polls
 * player state, player position, the kill count and the grass count every frame, and the static
 * methods are called from gameplay code at level completion, danger deaths, powerup starts, seed
 * pickups and crystal pickups. Long-running counters are loaded from PlayerPrefs in Start and
 * written back on every increment, so progress carries across scenes and sessions, and each grant
 * fires when a counter hits an exact threshold. Awake must have registered the instance before any
 * static method does work; while achCollector is null, each of them returns without doing
 * anything.
 */
using UnityEngine;

public class AchievementCollector : MonoBehaviour {
	/// <summary>
	/// Set in Awake, and cleared there when the scene has no AchievementSystem; the static entry
	/// points return early or skip work while this is null.
	/// </summary>
	private static AchievementCollector achCollector;
	
    /// <summary>
    /// Per-scene one-shot flags: Start sets them again each time the component starts, and each is
    /// cleared after its grant, so a check fires at most once per scene. ReachAchievement
    /// separately ignores IDs that are already reached.
    /// </summary>
    private bool   doCheckSpeedup = true;
    private bool   doCheckTutorEnemy = true;
	/// <summary>
	/// Persisted progress counters, each loaded in Start from its own PlayerPrefs key. For the boar
	/// jump counter, -1 marks the series as finished.
	/// </summary>
	private int    doCheckBoarJumpAttack;
	private int	   doCheckPowerup;
	private int    doCheckArcherDeath;
    private bool   doCheckYardmen = true;
	private int    doCheckBrainDeath;
	private int    doCheckPoacherDeath;
	private int    doCheckCrystalQuantity  = 0;
	
	/// <summary>
	/// A boar speed run is in progress while isBoarSpeedup is true, and boarSpeedupStartX holds the
	/// player's x at the moment the run began.
	/// </summary>
	private bool isBoarSpeedup;
	private float boarSpeedupStartX;
	/// <summary>
	/// The player state seen on the previous frame; it is only updated while the boar jump check is
	/// still active.
	/// </summary>
	private EPlayerState prevPlayerState;

	/// <summary>
	/// Static so the static entry points can reach the system through the single registered
	/// collector.
	/// </summary>
	private static AchievementSystem achSystem = null;

	/// <summary>
	/// With no AchievementSystem in the scene the component disables itself and unregisters, so
	/// neither Update nor the static entry points call into a null achSystem.
	/// </summary>
	void Awake() {
		achCollector = this;
		achSystem = AchievementSystem.Instance();
		if (!achSystem) {
			enabled = false;
			achCollector = null;
		}
	}
	
	void Start () {
        doCheckSpeedup = true;
		// The tutor enemy check is only armed when the loaded level index is 3.
		doCheckTutorEnemy = Application.loadedLevel == 3;
        // A stored value of -1 (written after the tenth jump attack) leaves the check disabled for
        // good.
        doCheckBoarJumpAttack = PlayerPrefs.GetInt ("boarJumpAttack", 0);
		doCheckPowerup = PlayerPrefs.GetInt ("powerupStarts", 0);
		doCheckArcherDeath = PlayerPrefs.GetInt ("archerDeath", 0);
        doCheckYardmen = true;
		doCheckBrainDeath = PlayerPrefs.GetInt ("brainDeath", 0);
		doCheckPoacherDeath = PlayerPrefs.GetInt ("poacherDeath", 0);
		doCheckCrystalQuantity = PlayerPrefs.GetInt ("achCrystalCount", 0);
	}
	
	void Update () {		
		/// Switch option Boar Speedup
		if (doCheckSpeedup) {
			// The run must stay in boarSpeedup without a break. Example: entering at x=200 grants
			// the achievement once x reaches 1200. Any frame in another state resets
			// isBoarSpeedup, so the next run measures from its own starting x.
			if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarSpeedup) {
				if (!isBoarSpeedup) {
					isBoarSpeedup = true;
					boarSpeedupStartX = PlayerController.instance.transform.position.x;
				} else if (PlayerController.instance.transform.position.x - boarSpeedupStartX >= 1000.0f) {
					achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_boarSpeedup);
                    doCheckSpeedup = false;
				}
			} else {
				isBoarSpeedup = false;
			}
        }
		/// Switch option Tutor Enemy
		if (doCheckTutorEnemy && (GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.kill) >= LevelAttributes.instance.enemyQuantity)) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_tutorEnemyDestroy);
			doCheckTutorEnemy = false;
		}
		/// Switch option Boar Jump Attack
		if (doCheckBoarJumpAttack >= 0) {
			if (LevelAttributes.instance.GetPlayerState() == EPlayerState.boarAttack) {
				// Only the change from boarFall or boarGround into boarAttack is counted, so
				// staying in boarAttack over many frames counts once. Example: a stored count of 2
				// plus one more jump attack gives 3, which grants ach_boarDeadlyJump3.
				if (prevPlayerState == EPlayerState.boarFall || prevPlayerState == EPlayerState.boarGround) {
					doCheckBoarJumpAttack++;
					switch (doCheckBoarJumpAttack) {
						case 1: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_boarDeadlyJump1); break;
						case 3: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_boarDeadlyJump3); break;
						// Storing -1 turns off this whole block, including the prevPlayerState
						// updates, in this session and in later ones.
						case 10: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_boarDeadlyJump10); doCheckBoarJumpAttack = -1; break;
					}
					PlayerPrefs.SetInt ("boarJumpAttack", doCheckBoarJumpAttack);
				}
			}
			// Recorded after the comparison so the next frame compares against this frame's state.
			prevPlayerState = LevelAttributes.instance.GetPlayerState ();
		}
		/// Add check yardmen
		if (doCheckYardmen && GrassGifManager.instance.GetGrassCount() >= 50) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_yardmen);
			doCheckYardmen = false;
		}
	}
	
	/// <summary>
	/// Call when a level is completed; it reads the statistics of the level that just ended.
	/// </summary>
	public static void CompleteLevelCheck() {
		if (!achCollector) {
			return;
		}
		switch (Application.loadedLevel) {
			// Level index 16 finished with a death count of 0 grants ach_deathFree.
			case 16:
				if (GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.deathCount) == 0) {
					achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_deathFree);
				}
				break;
		}
		// Block N (1 to 4) is granted when levels 0 to 3 of records.blockData[N] are all unlocked.
		// The lock check is skipped when the stored PlayerPrefs bit already shows the achievement.
		switch (GameSettings.GetBlockIndex (Application.loadedLevel)) {
			case 1:
				if (!AchievementSystem.UtiliteIsReachAchievement(AchievementSystem.eAchievementID.ach_block1Complete)) {
					if (	
						GameSettings.gameSettings.records.blockData [1].level[0].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [1].level[1].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [1].level[2].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [1].level[3].lockStatus == GameRecordsData.eLockStatus.unlock
					) {
						achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_block1Complete);
					}
				}
				break;
			case 2:
				if (!AchievementSystem.UtiliteIsReachAchievement(AchievementSystem.eAchievementID.ach_block2Complete)) {
					if (	
						GameSettings.gameSettings.records.blockData [2].level[0].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [2].level[1].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [2].level[2].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [2].level[3].lockStatus == GameRecordsData.eLockStatus.unlock
					) {
						achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_block2Complete);
					}
				}
				break;
			case 3:
				if (!AchievementSystem.UtiliteIsReachAchievement(AchievementSystem.eAchievementID.ach_block3Complete)) {
					if (	
						GameSettings.gameSettings.records.blockData [3].level[0].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [3].level[1].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [3].level[2].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [3].level[3].lockStatus == GameRecordsData.eLockStatus.unlock
					) {
						achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_block3Complete);
					}
				}
				break;
			case 4:
				if (!AchievementSystem.UtiliteIsReachAchievement(AchievementSystem.eAchievementID.ach_block4Complete)) {
					if (	
						GameSettings.gameSettings.records.blockData [4].level[0].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [4].level[1].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [4].level[2].lockStatus == GameRecordsData.eLockStatus.unlock &&
						GameSettings.gameSettings.records.blockData [4].level[3].lockStatus == GameRecordsData.eLockStatus.unlock
					) {
						achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_block4Complete);
					}
				}
			break;
		}
		// Only block 1 levels finished with no gem collected count toward the crystal-free
		// achievement.
		if (GameSettings.GetBlockIndex (Application.loadedLevel) == 1 && GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gem) == 0) {
			int mask = PlayerPrefs.GetInt ("notCrystalMask", 0);
			// A mask of 0xF means all four levels are already recorded, so nothing more is
			// written.
			if (mask != 0xF) {
				// Each level index 0 to 3 sets its own bit. Example: a stored mask of 5 (levels 0
				// and 2) plus level 1 gives 7, and later adding level 3 gives 0xF, which grants
				// ach_crystalFree.
				switch (GameSettings.GetLevelIndex (Application.loadedLevel)) {
					case 0: mask = mask | 1; break;
					case 1: mask = mask | 2; break;
					case 2: mask = mask | 4; break;
					case 3: mask = mask | 8; break;
				}
				PlayerPrefs.SetInt ("notCrystalMask", mask);
				if (mask == 0xF) {
					achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_crystalFree);
				}
			}
		}
		// Every threshold at or below the total star count is requested on each call. Example: 12
		// stars requests ach_stars5 and ach_stars10; ReachAchievement ignores any that are already
		// reached.
		int allStar = GameSettings.GetLevelCompleteData ().allStarQuantity;
		if (allStar >= 5) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_stars5);
		}
		if (allStar >= 10) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_stars10);
		}
		if (allStar >= 15) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_stars15);
		}
		if (allStar >= 50) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_stars50);
		}
	}
	
	/// <summary>
	/// The else-if chain handles at most one counter per call. Once a counter reaches its cap it
	/// stops changing, so further deaths of that type add nothing.
	/// </summary>
	public static void DangerDeath(DangerObject danger) {
		if (!achCollector) {
			return;
		}
		if (achCollector.doCheckArcherDeath < 100 && danger.GetDangerType() == DangerObject.eDangerType.archer) {
			// Archer deaths are counted up to 100, with grants at 5, 25 and 100.
			achCollector.doCheckArcherDeath++;
			PlayerPrefs.SetInt ("archerDeath", achCollector.doCheckArcherDeath);
			switch (achCollector.doCheckArcherDeath) {
			case  5: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_golemHunter); break;
			case 25: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_golemSlayer); break;
			case 100: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_terminator); break;
			}
		} else if (achCollector.doCheckBrainDeath < 10 && 
			danger.GetDangerType() == DangerObject.eDangerType.brain &&
			LevelAttributes.instance.GetPlayerState() != EPlayerState.manDeath &&
			LevelAttributes.instance.GetPlayerState() != EPlayerState.eagleDeath &&
	        LevelAttributes.instance.GetPlayerState() != EPlayerState.boarDeath) {
			achCollector.doCheckBrainDeath++;
			PlayerPrefs.SetInt ("brainDeath", achCollector.doCheckBrainDeath);
			switch (achCollector.doCheckBrainDeath) {
			case 1: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_brainExploder1); break;
			case 3: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_brainExploder3); break;
			case 10: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_brainExploder10); break;
			}
		} else if (achCollector.doCheckPoacherDeath < 3 && danger.GetDangerType() == DangerObject.eDangerType.poacher) {
			achCollector.doCheckPoacherDeath++;
			PlayerPrefs.SetInt ("poacherDeath", achCollector.doCheckPoacherDeath);
			switch (achCollector.doCheckPoacherDeath) {
			case 3: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_killPoacher3); break;
			}
		}
	}
	
	public static void GhostPowerupStart() {
		// Ghost powerup starts are counted up to 25, with grants at 3, 10 and 25.
		if (achCollector && achCollector.doCheckPowerup < 25) {
			achCollector.doCheckPowerup++;
			PlayerPrefs.SetInt ("powerupStarts", achCollector.doCheckPowerup);
			switch (achCollector.doCheckPowerup) {
				case  3: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_ghostPower3); break;
				case 10: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_ghostPower10); break;
				case 25: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_ghostPower25); break;
			}
		}
	}
	
	/// <summary>
	/// The seedIdx argument is not read; the herbalist achievement depends only on whether the
	/// super grass herbal is taken (a level with no super herbal has none to take).
	/// </summary>
	public static void AddGrassSeed(int seedIdx) {
		GrassGifManager man = GrassGifManager.instance;
		// The manager null check and the superGrassIndex >= 0 check both come before herbals is
		// indexed.
		if (achCollector && man && GrassGifManager.superGrassIndex >= 0 && man.herbals[GrassGifManager.superGrassIndex].isTaken) {
			achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_herbalist);
		}
	}
	
	public static void AddCrystal() {
	    // Crystal pickups are counted across all levels up to 1000, with grants at 250, 500 and
	    // 1000.
	    if (achCollector && achCollector.doCheckCrystalQuantity < 1000) {
			achCollector.doCheckCrystalQuantity++;
			PlayerPrefs.SetInt ("achCrystalCount", achCollector.doCheckCrystalQuantity);
			switch (achCollector.doCheckCrystalQuantity) {
			case  250: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_crystal250); break;
			case  500: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_crystal500); break;
			case 1000: achSystem.ReachAchievement (AchievementSystem.eAchievementID.ach_crystal1000); break;
			}
		}
	}
}
