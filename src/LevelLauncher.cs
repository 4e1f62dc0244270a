/*
 * Loads the level named loadingLevelName after a few Update calls.
 */
using UnityEngine;

public class LevelLauncher : MonoBehaviour {
	public string loadingLevelName = "MainMenu";

	private int frameCounter = 3;

	void Start()
	{
		frameCounter = 3;
	}

	void Update()
	{
		// Counting down from 3, the load fires on the fourth Update and only once.
		if (frameCounter >= 0) {
			frameCounter--;
			if (frameCounter < 0) {
				Application.LoadLevel(loadingLevelName);
			}
		}
	}
}
