/*
 * Runs the boot scene and the first level in a Session. The checks are that start-up reaches the
 * title screen on frame 4, and that after the intro the player runs forward at the path's height,
 * with the camera and HUD progress keeping pace.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartUpLoadsTheMenuOnTheFourthFrame()
	{
		Session s = new Session(null);
		s.Load("0");
		s.Run(30);
		Assert.Contains("[frame 4] scene MainMenu (index 1)", s.trace);
		Assert.Equal(ChooseLevelGUI.eStateGUI.titleScreen, ChooseLevelGUI.instance.GetGUIState());
		Assert.Empty(s.errors);
	}

	[Fact]
	public void PlayerRunsAlongThePathWithTheCameraAfterTheIntro()
	{
		Session s = new Session(null);
		s.Load("Level1_1");
		PlayerController player = (PlayerController)Object.FindObjectOfType(typeof(PlayerController));
		float startX = player.transform.position.x;
		s.Run(90);
		Assert.False(PlayerController.IsFirstSpawn());
		float x = player.transform.position.x;
		s.Run(300);
		Vector3 p = player.transform.position;
		// The player must cover more than 1000 units in 300 frames and must not fall back behind
		// the start during the intro.
		Assert.True(p.x > x + 1000 && x >= startX, "x " + startX + " -> " + x + " -> " + p.x);
		Assert.Equal(PathTimeline.instance.GetHeightByX(p.x), p.y, 0);
		ScrollingCamera cam = (ScrollingCamera)Object.FindObjectOfType(typeof(ScrollingCamera));
		// The camera stays from 0 to 400 units ahead of the player.
		Assert.InRange(cam.transform.position.x - p.x, 0, 400);
		// Progress is x over the bounds' xMax within 0.01; for example, x 2000 with xMax 10000
		// gives 0.2.
		Assert.Equal(p.x / LevelAttributes.instance.bounds.xMax, GuiGameHud.instance.levelProgress.GetProgress(), 0.01);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, GuiGameHud.instance.GetGuiState());
		Assert.Empty(s.errors);
	}
}
