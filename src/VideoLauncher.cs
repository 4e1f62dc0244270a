/*
 * Waits timeout seconds after start, plays the named in-game movie and polls each frame until it
 * stops. It then deactivates its own object and activates the follow-up object.
 */
using UnityEngine;
using com.valsarix.iap;

public class VideoLauncher : MonoBehaviour
{
	public float timeout = 0.0f;					//timeout before video playing 
	public string videoName = string.Empty;
	public GameObject activateObjectAfterExecution;

    bool isPlayingVideo = false;
    float timeLeft = -1.0f;                //if>=0.0f then we will wait until this timer is over
	
    void Start()
    {
        // A zero timeout plays the movie on the first Update, while a negative one never starts
        // it.
        timeLeft = timeout;
		InAppPurshase.StartPurchase(true);
    }
	
	void Update()
	{
		if(timeLeft >= 0.0f)
        {
            timeLeft -= Time.deltaTime;
            if(timeLeft <= 0.0f)
            {
                timeLeft = -1.0f;
				IngameVideoPlayer.PlayMovie(videoName);
                isPlayingVideo = true;
            }
        }
		
        if(isPlayingVideo)
        {
            isPlayingVideo = IngameVideoPlayer.IsPlaying();
            if(!isPlayingVideo)
            {
                FinishExecution();
            }
        }
	}
	
	private void FinishExecution()
	{
		// Deactivating the object also stops this Update from running.
		gameObject.active = false;
		if(activateObjectAfterExecution != null)
			activateObjectAfterExecution.SetActiveRecursively(true);
	}
}
