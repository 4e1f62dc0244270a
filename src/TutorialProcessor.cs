/*
 * Drives the tutorials that do not come from triggers. At start it hides four HUD controls, then
 * reveals each one when the player's x position first crosses its configured distance. It shows
 * the grass and crystal messages once when their counts reach thresholds. It also shows a message
 * queued by TutorialMessage after a frame delay. Awake publishes the instance for the other
 * scripts.
 */
using UnityEngine;

public class TutorialProcessor : MonoBehaviour {
  
    public int           beginGrassQuantity = 10;
    public TutorialMessage  beginGrassMessage;
    /// <summary>
    /// -1 means no message is set or it was already shown; otherwise it holds the last polled grass
    /// count.
    /// </summary>
    private int          nGrassCount;

    public int           beginCrystalQuantity = 3;
    public TutorialMessage  beginCrystalMessage;
    private int          nCrystalCount;

    // Each enable button!
    public float        enableButtonDistance_SkinBoar;
    public float        enableButtonDistance_SkinEagle;
    public float        enableButtonDistance_GrowGrass;
    public float        enableButtonDistance_PowerUp;
    /// <summary>
    /// Starts at -10000, so any threshold the player is already at or past fires on the first
    /// Update.
    /// </summary>
    private float       prevPlayerDistance; 

    private bool        enableGrass = false;
    public  bool        IsEnableGrass {
		get {
			return enableGrass;
		}
        set { 
            enableGrass = value;
        }
    }

    // Delayed call tutorial message!
    private int nextTimeTutorCountdown = -1;
    private TutorialMessage nextTimeTutor;

    private static TutorialProcessor _singleton = null;
    public static TutorialProcessor instance
    {
    	get
        {
            return _singleton;
        }
    }
    

    void Awake() {
        _singleton  = this;
        prevPlayerDistance = -10000;

        nGrassCount = (beginGrassMessage != null) ? 0 : -1;
        nCrystalCount = (beginCrystalMessage != null) ? 0 : -1;
    }

    // Use this for initialization
    void Start () {
         GameInput.instance.HideControl(eGameInputButton.growing, true);
         GameInput.instance.HideControl(eGameInputButton.skinBoar, true);
         GameInput.instance.HideControl(eGameInputButton.skinEagle, true);
         GameInput.instance.HideControl(eGameInputButton.powerUp, true);   
    }

    /// <summary>
    /// Replaces any queued message. With framedelay 2 the countdown goes 2→1 on one Update and 1→0
    /// on the next, which shows the message; with 0 it shows on the next Update.
    /// </summary>
    public void SetNextTimeTutor(TutorialMessage tutMsg, int framedelay) {
        nextTimeTutorCountdown = framedelay;
        nextTimeTutor = tutMsg;
    }
    
    // Update is called once per frame
    void Update () {

        if (nextTimeTutorCountdown >= 0) {
            nextTimeTutorCountdown--;
            if (nextTimeTutorCountdown <= 0) {
                nextTimeTutorCountdown = -1;
                if (nextTimeTutor != null) {
                    nextTimeTutor.ShowMessage();
                }
            }
        }

        // Determine, if begins "GRASS" tutor?
        if (nGrassCount >= 0 && nGrassCount < beginGrassQuantity) {
            // Polls every frame until the count reaches the threshold, then sets -1 so the message
            // launches only once.
            nGrassCount = GrassGifManager.instance.GetGrassCount();
            if (nGrassCount >= beginGrassQuantity) {
                nGrassCount = -1;
                LaunchTutorialEvent(beginGrassMessage);
            }
        }
        
        // Determine, if begins "CRYSTAL" tutor?
        if (nCrystalCount >= 0 && nCrystalCount < beginCrystalQuantity) {
            nCrystalCount = GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gem);
            if (nCrystalCount >= beginCrystalQuantity) {
                nCrystalCount = -1;
                LaunchTutorialEvent(beginCrystalMessage);
            }
        }

        // Update enable buttons!
        float curPlayerDistance = PlayerController.instance.transform.position.x;
        // Each test fires on a forward crossing from below the threshold to at or above it. Moving
        // back and crossing again repeats the reveal, which only shows an already visible control.
        if ((prevPlayerDistance < enableButtonDistance_SkinBoar) && curPlayerDistance >= enableButtonDistance_SkinBoar) {
            GameInput.instance.HideControl(eGameInputButton.skinBoar, false);
        }

        if ((prevPlayerDistance < enableButtonDistance_SkinEagle) && curPlayerDistance >= enableButtonDistance_SkinEagle) {
            GameInput.instance.HideControl(eGameInputButton.skinEagle, false);
        }

        if ((prevPlayerDistance < enableButtonDistance_GrowGrass) && curPlayerDistance >= enableButtonDistance_GrowGrass) {
            GameInput.instance.HideControl(eGameInputButton.growing, false);
        }

        if ((prevPlayerDistance < enableButtonDistance_PowerUp) && curPlayerDistance >= enableButtonDistance_PowerUp) {
            GameInput.instance.HideControl(eGameInputButton.powerUp, false);
        }
        prevPlayerDistance = curPlayerDistance;
    }

    /// <summary>
    /// A missing message is skipped.
    /// </summary>
    public void LaunchTutorialEvent(TutorialMessage tutorMsg) {
         if (tutorMsg) {
            tutorMsg.ShowMessage();
         }
    }

}
