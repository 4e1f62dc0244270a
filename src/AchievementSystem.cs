/*
 * Records reached achievements in two places: in GameSettings.gameSettings.achievements, indexed
 * by ID, and as bits in PlayerPrefs. IDs of achievement type are also reported through
 * CrystalManager, and each reached ID is shown as a sliding banner. ReachAchievement is the entry
 * point: it ignores IDs already reached, saves the new one, then shows its banner at once or
 * queues it. Update then runs a four-state cycle: popup slides the object from startPosition by
 * popupDistance over popupTimeout, visible holds for visibleTimeout, popdown slides it back, and
 * invisible takes the next queued ID. All timing uses Time.realtimeSinceStartup, so it is
 * unaffected by Time.timeScale.
 */
using UnityEngine;
using System;

public class AchievementSystem : MonoBehaviour {
    public enum eMsgState {
        invisible,  //* the achievement  is not visible
        popup,      //* the achievement  is poping up now
        popdown,    //* the achievement  is closing up now
        visible,    //* the achievement  is done and now visible for player
    }

    public enum eAchievementType {
        achievement = 0,
        encounter   = 1,
    }

    /// <summary>
    /// Each numeric value indexes the achievements array and picks the saved PlayerPrefs bit, so
    /// existing values must not change. quantity equals the number of IDs.
    /// </summary>
    public enum eAchievementID {
        ach_boarSpeedup        = 0,
        ach_crystal250         = 1,
        ach_crystal500         = 2,
        ach_crystal1000        = 3,
        ach_tutorEnemyDestroy  = 4,
        ach_deathFree          = 5,
        ach_boarDeadlyJump1    = 6,
        ach_boarDeadlyJump3    = 7,
        ach_boarDeadlyJump10   = 8,
        ach_ghostPower3        = 9,
        ach_golemHunter        = 10,
        ach_yardmen            = 11,
        ach_brainExploder1     = 12,
        ach_block1Complete     = 13,
        ach_block2Complete     = 14,
        ach_block3Complete     = 15,
        ach_block4Complete     = 16,
        ach_masterRecordsmen   = 17,
        ach_crystalFree        = 18,
        ach_herbalist          = 19,
        ach_stars5             = 20,
        ach_stars10            = 21,
        ach_stars15            = 22,
        ach_stars50            = 23,
        ach_golemSlayer        = 24,
        enc_egg                = 25,
        enc_star               = 26,
        enc_golem              = 27,
        enc_poacher            = 28,
        enc_brain              = 29,
        enc_crawler            = 30,
        enc_flybomb            = 31,
        enc_hornet             = 32,
        enc_spider             = 33,
        enc_titan              = 34,
        enc_evilsoul           = 35,
        enc_test12             = 36,
        enc_test13             = 37,
        enc_test14             = 38,
        enc_test15             = 39,
        enc_test16             = 40,
        enc_test17             = 41,
        enc_test18             = 42,
        enc_test19             = 43,
        enc_test20             = 44,
        ach_terminator         = 45,
	    ach_brainExploder3     = 46,
	    ach_brainExploder10    = 47,
	    ach_ghostPower10       = 48,
	    ach_ghostPower25       = 49,
	    ach_killPoacher3       = 50,
	    ach_completeBoss       = 51,
        quantity               = 52
	}

    [Serializable]
    public class AchievementData {
        public    bool                 isReach;
        public    eAchievementType     achType;
        public    string               name    = string.Empty;
        public    string               descr   = "To reach this achievement#make something";
        public    AchievementData(string achName, eAchievementType typ) {
            name   = achName;
            isReach = false;
            achType = typ;
            descr   = "To reach this achievement#make something";
        }
    }

    /// <summary>
    /// msgState starts as invisible, the enum's zero value.
    /// </summary>
    eMsgState             msgState;
    Vector3               startPosition;
    eAchievementType      curAchType;
    public  Vector3       popupDistance = Vector3.up*100.0f;
    public  float         popupTimeout  = 0.8f;
    public  float         visibleTimeout= 2.0f;
    float                 popupSpeed;
    float                 timeBound;
    /// <summary>
    /// A stack of banners waiting to be shown, with room for 16; memorizeAchievQ is the number
    /// currently held.
    /// </summary>
    eAchievementID[]      memorizeAchiev = new eAchievementID[16];
    int                   memorizeAchievQ;
    public  TextMesh      refText;
    public  Renderer      refBackRenderer;
    public  Renderer      refCheckRenderer;
    public  Texture2D     backTextureAchievement;
    public  Texture2D     backTextureEncounter;
    public  Texture2D     backTextureEncounter2;
    
    static AchievementSystem _singleton = null;

    void Awake() {
        _singleton = this;
        startPosition = transform.position;
        // The guard avoids dividing by zero. With a zero timeout, popupSpeed stays 0 and the popup
        // reaches its end time on the next frame.
        if (popupTimeout > 0.0f) {
            popupSpeed = 1.0f / popupTimeout;
        }
        memorizeAchievQ = 0;
    }

    void Start() {
        // Floored distance from the HUD camera's x to the world x of its viewport's right edge.
        // The start x is then shifted by that amount minus 512.
        int halfWidth = Mathf.FloorToInt(GuiGameHud.instance.camera.ViewportToWorldPoint(Vector3.one).x - GuiGameHud.instance.camera.transform.position.x);
        startPosition.x += halfWidth - 512;
        transform.position = startPosition;
    }


    /// <summary>
    /// Reads PlayerPrefs directly rather than the in-memory flags, and being static it works
    /// without an instance. IDs are packed 15 to a key. Example: ID 45 gives key "ach_3", bit 1; ID
    /// 20 gives key "ach_1", bit 32. The 52 IDs use keys ach_0 to ach_3.
    /// </summary>
    public static bool UtiliteIsReachAchievement(eAchievementID achId) {
        int intId = (int)achId;
        int idx   = intId/15;
        int pos   = intId - idx*15;
        int v     = PlayerPrefs.GetInt("ach_"+idx, 0);
        int p     = 1;
        for (int i=0; i<pos; i++) {
            p *= 2;
        }
        return ((v & p) != 0);
    }
    
    /// <summary>
    /// Read-modify-write of a single bit in the same layout, set or cleared to match the in-memory
    /// isReach flag, so the other 14 IDs stored in that key are kept.
    /// </summary>
    void SaveAchievement(eAchievementID achId) {
        int intId = (int)achId;
        int idx   = intId/15;
        int pos   = intId - idx*15;
        int v     = PlayerPrefs.GetInt("ach_"+idx, 0);
        int p     = 1;
        for (int i=0; i<pos; i++) {
            p *= 2;
        }
        if (GameSettings.gameSettings.achievements[intId].isReach) {
            v |= p;
        } else {
            v &= ~p;
        }
        PlayerPrefs.SetInt("ach_"+idx, v);
    }


    /// <summary>
    /// Falls back to a scene search when nothing has registered yet; returns null when the scene
    /// has no AchievementSystem.
    /// </summary>
    public static AchievementSystem Instance() {
        if (!_singleton) {
            _singleton = FindObjectOfType(typeof(AchievementSystem)) as AchievementSystem;
        }
        return _singleton;
    } 


    /// <summary>
    /// Asking for the current state does nothing. Leaving invisible first reactivates the whole
    /// hierarchy and hides the check mark, so every banner starts without it.
    /// </summary>
    public void State(eMsgState state) {
        if (state == msgState) {
            return;
        }
		switch (msgState) {
			case eMsgState.invisible:	// set active during all program	
		    	gameObject.SetActiveRecursively(true);
				if (refCheckRenderer) {
					refCheckRenderer.gameObject.active = false;
				}
       			break;
			default:
				break;
		}
        switch (state) {
            case eMsgState.invisible:
                // The object stays active while banners are queued, because Unity does not call
                // Update on an inactive object, and Update is what shows the next one.
                if (memorizeAchievQ == 0) {
                    gameObject.SetActiveRecursively(false);
                }
                transform.position = startPosition;
                break;
            case eMsgState.popup:
                timeBound = Time.realtimeSinceStartup + popupTimeout;
                break;
            case eMsgState.popdown:
                timeBound = Time.realtimeSinceStartup + popupTimeout;
                break;
            case eMsgState.visible:
                timeBound = Time.realtimeSinceStartup + visibleTimeout;
                // The visible state snaps the banner to its full offset, swaps in the second
                // encounter background for encounter IDs, and shows the check mark only for
                // achievement-type IDs.
                transform.position = startPosition + popupDistance;
				if (curAchType == eAchievementType.encounter && refBackRenderer) {
					refBackRenderer.material.mainTexture = backTextureEncounter2;
				}
				if (refCheckRenderer && (curAchType == eAchievementType.achievement)) {
					refCheckRenderer.gameObject.active = true;
				}
                break;
        }
        msgState = state;
    }

    void Update() {
        switch (msgState) {
            case eMsgState.invisible:
                // Queued banners are shown newest first.
                if (memorizeAchievQ > 0) {
                    memorizeAchievQ--;
                    MakeShowAchievement(memorizeAchiev[memorizeAchievQ]);
                }
                break;
            case eMsgState.popup:
                if (Time.realtimeSinceStartup >= timeBound) {
                    State(eMsgState.visible);
                } else {
                    // k rises from 0 to 1 over the popup. Example: with popupTimeout 0.8,
                    // popupSpeed is 1.25, so with 0.4 s left k = 1 - 0.5 = 0.5, halfway along
                    // popupDistance.
                    float k = 1.0f - popupSpeed*(timeBound - Time.realtimeSinceStartup);
                    transform.position = startPosition + popupDistance*k;
                }
                break;
            case eMsgState.popdown:
                if (Time.realtimeSinceStartup >= timeBound) {
                    State(eMsgState.invisible);
                } else {
                    // The mirror of popup: k falls from 1 to 0, so the banner slides back to
                    // startPosition.
                    float k = popupSpeed*(timeBound - Time.realtimeSinceStartup);
                    transform.position = startPosition + popupDistance*k;
                }
                break;
            case eMsgState.visible:
                if (Time.realtimeSinceStartup >= timeBound) {
                    State(eMsgState.popdown);
                }
                break;
        }
    }

	/// <summary>
	/// Pads IDs below 10 to two digits. Example: 5 gives "ach_05" and 45 gives "ach_45".
	/// </summary>
	public string GetGCAchId(eAchievementID achId) {
		int id = (int)achId;
		if (id < 10) {
			return ("ach_0" + id);
		} else {
			return ("ach_" + id);
		}
	}

    /// <summary>
    /// Repeated calls are harmless: only the first call for an ID sets the flag, saves it, reports
    /// it and shows it.
    /// </summary>
    public void ReachAchievement(eAchievementID achId) {
        int id = (int)achId;
        if (GameSettings.gameSettings.achievements[id].isReach) {
            return;
        }
        GameSettings.gameSettings.achievements[id].isReach = true;
        SaveAchievement(achId);
		if (GameSettings.gameSettings.achievements[id].achType == eAchievementType.achievement) {
			// Only achievement-type IDs are reported, always with the value 100; encounters are
			// only shown.
			CrystalManager.ReportAchievement (GetGCAchId (achId), 100.0f);
		}
        // A banner already on screen causes the new ID to be queued instead.
        if (msgState == eMsgState.invisible) {
            MakeShowAchievement(achId);
        } else {
            MemorizeAchievement(achId);
        }
    }

    /// <summary>
    /// Uses the registered instance without the scene search, so the request is dropped until an
    /// AchievementSystem has run Awake.
    /// </summary>
    public static void Reach(eAchievementID achId) {
        if (_singleton != null) {
            _singleton.ReachAchievement(achId);
        }
    }

    /// <summary>
    /// Sets the banner text, plus the background texture and text color by type (green for
    /// achievements, red for encounters), then starts the popup.
    /// </summary>
    void MakeShowAchievement(eAchievementID achId) {
        int id = (int)achId;
        if (refText) {
            refText.text = GameSettings.gameSettings.achievements[id].name;
        }
        if (refBackRenderer) {
            curAchType = GameSettings.gameSettings.achievements[id].achType;
            switch (curAchType) {
			    case eAchievementType.achievement:
                    refBackRenderer.material.mainTexture = backTextureAchievement;
				    refText.renderer.material.color = Color.green;
				    break;
			    case eAchievementType.encounter:
                    refBackRenderer.material.mainTexture = backTextureEncounter;
				    refText.renderer.material.color = Color.red;
				    break;
            }
        }
        State(eMsgState.popup);
    }

    void MemorizeAchievement(eAchievementID achId) {
        // With 16 banners already pending, the new banner is dropped with a warning; the
        // achievement itself was saved earlier in ReachAchievement.
        if (memorizeAchievQ < memorizeAchiev.Length) {
            memorizeAchiev[memorizeAchievQ] = achId;
            memorizeAchievQ++;
        } else {
            Debug.LogWarning("Warning! Achievement pool is overflow");
        }
    }
}
