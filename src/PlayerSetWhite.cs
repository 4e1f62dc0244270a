/*
 * Each time this object is enabled, the player turns white for timeOut seconds, and a timeLeft of
 * -1 marks the idle state.
 */
using UnityEngine;

public class PlayerSetWhite : MonoBehaviour
{
	public float timeOut = 0.5f;			//time length of "man is white" state
	private float timeLeft = -1.0f;


	void Awake()
	{
		timeLeft = -1.0f;
	}
	
	void OnEnable()
	{
		timeLeft = timeOut;
		PlayerController.instance.SetManWhite(true);
	}
	
	void Update()
	{
		if(timeLeft >= 0.0f)
		{
			timeLeft -= Time.deltaTime;
			if(timeLeft <= 0.0f)
			{
				timeLeft = -1.0f;
				PlayerController.instance.SetManWhite(false);
			}
		}
	}
}
