using UnityEngine;
using Xunit;

public class ScreenTests
{
	static GuiGameHud.eGuiGameHudState Hud()
	{
		return GuiGameHud.instance.GetGuiState();
	}

	[Fact]
	public void PauseStopsTimeNextResumesBackPausesMenuLoadsTheMenu()
	{
		Session s = new Session(null);
		s.Input("100 click 57 588\n160 click 780 120\n200 key down Escape\n201 key up Escape\n260 click 180 120");
		s.Load("Level1_1");
		s.Run(110);
		Assert.Equal(GuiGameHud.eGuiGameHudState.pause, Hud());
		Assert.Equal(0, Time.timeScale);
		float x = PlayerController.instance.transform.position.x;
		s.Run(40);
		Assert.Equal(x, PlayerController.instance.transform.position.x);
		s.Run(30);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, Hud());
		Assert.True(PlayerController.instance.transform.position.x > x);
		s.Run(30);
		Assert.Equal(GuiGameHud.eGuiGameHudState.pause, Hud());
		s.Run(70);
		Assert.Contains(s.trace, l => l.EndsWith("scene MainMenu (index 1)"));
		Assert.Empty(s.errors);
	}

	/// <summary>
	/// Block 1 open with one star won; Level1_3 is played. Its record, stars and CrystalSummary are
	/// saved, Level1_4 opens, then block 2 by stars; Next leads to Level1_4, then (free version) to the menu.
	/// </summary>
	[Fact]
	public void LevelCompleteSavesRecordAndStarsUnlocksAndNextLoadsTheNextLevel()
	{
		Session s = new Session(null);
		CrystalManager.reports.Clear();
		PlayerPrefs.SetInt("block1_lock", 0);
		PlayerPrefs.SetInt("level1_2_lock", (int)GameRecordsData.eLockStatus.incomplete);
		PlayerPrefs.SetInt("level1_0_stars", 1);
		PlayerPrefs.SetInt("level1_2_record", 500);
		s.Input("900 click 780 120\n1800 click 780 120");
		s.Load("Level1_3");
		s.Run(880);
		Assert.Equal(GuiGameHud.eGuiGameHudState.levelComplete, Hud());
		StatisticScreen screen = StatisticScreen.instance;
		Assert.Equal("930", screen.nodeList.scoreValue.text);
		Assert.Equal("930", screen.nodeList.recordValue.text);
		Assert.True(screen.nodeList.star3.gameObject.active && screen.nodeList.stampNewRecord.gameObject.active);
		Assert.Equal(930, PlayerPrefs.GetInt("level1_2_record", -1));
		Assert.Equal(3, PlayerPrefs.GetInt("level1_2_stars", -1));
		Assert.Equal((int)GameRecordsData.eLockStatus.incomplete, PlayerPrefs.GetInt("level1_3_lock", -1));
		Assert.Equal(1, PlayerPrefs.GetInt("CrystalSummary", -1));
		Assert.Equal(1, PlayerPrefs.GetInt("block2_lock", -1));
		Assert.Contains("leaderboard common 930", CrystalManager.reports);
		s.Run(100);
		Assert.Contains("[frame 905] scene Level1_4 (index 7)", s.trace);
		s.Run(800);
		Assert.Equal(0, PlayerPrefs.GetInt("block2_lock", -1));
		Assert.True(GameSettings.GetLevelCompleteData().isUnlockBlock);
		s.Run(60);
		Assert.Contains("[frame 1805] scene MainMenu (index 1)", s.trace);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void ReplayOnTheStatisticScreenReloadsTheLevelAndALowerScoreKeepsTheRecord()
	{
		Session s = new Session(null);
		CrystalManager.reports.Clear();
		PlayerPrefs.SetInt("level1_3_record", 5000);
		s.Input("900 click 480 120");
		s.Load("Level1_4");
		s.Run(960);
		Assert.Contains("[frame 905] scene Level1_4 (index 7)", s.trace);
		Assert.Equal(5000, PlayerPrefs.GetInt("level1_3_record", -1));
		Assert.Equal(3, PlayerPrefs.GetInt("level1_3_stars", -1));
		Assert.DoesNotContain(CrystalManager.reports, r => r.StartsWith("leaderboard"));
		Assert.Empty(s.errors);
	}

	/// <summary>
	/// The 250th gem wins an achievement: pop-up, bit 1 of ach_0, a report; the encounter met just
	/// after waits until the pop-up has gone, is saved at once and not reported.
	/// </summary>
	[Fact]
	public void AchievementWonInPlayShowsThePopupSavesItsBitAndQueuesTheNext()
	{
		Session s = new Session(null);
		CrystalManager.reports.Clear();
		PlayerPrefs.SetInt("achCrystalCount", 249);
		s.Load("Level1_3");
		s.Run(130);
		AchievementSystem popup = AchievementSystem.Instance();
		Assert.Equal("Harvester", popup.refText.text);
		Assert.Equal(2, PlayerPrefs.GetInt("ach_0", -1) & 2);
		Assert.Equal(1 << 14, PlayerPrefs.GetInt("ach_1", -1));
		Assert.Equal(new[] { "achievement ach_01 100" }, CrystalManager.reports.ToArray());
		s.Run(100);
		Assert.Equal("Amenti Kara", popup.refText.text);
		Assert.True(popup.gameObject.active);
		Assert.Empty(s.errors);
		// The same level with the collector and no achievement system, finished with five stars in
		// all: the level's end wins nothing, and its stars are saved.
		s = new Session(null);
		Engine.RegisterScene("Level1_3 without pop-up", 6, delegate
		{
			LevelBuilder.Make(6);
			((AchievementSystem)Object.FindObjectOfType(typeof(AchievementSystem))).gameObject.active = false;
		});
		PlayerPrefs.SetInt("level1_0_stars", 2);
		s.Load("Level1_3 without pop-up");
		s.Run(880);
		Assert.Equal(3, PlayerPrefs.GetInt("level1_2_stars", -1));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void TutorialHintsPauseShowTheirControlAndGoOnAfterTheInputTheyAsk()
	{
		Session s = new Session(null);
		s.Input("150 click 680 320\n230 touch down 0 200 300\n240 touch up 0 200 300\n330 click 480 500\n360 click 480 500\n"
			+ "470 click 883 563\n480 touch down 0 300 300\n482 touch move 0 450 300\n483 touch up 0 450 300\n"
			+ "670 click 883 563\n680 touch down 0 300 300\n682 touch move 0 450 300\n683 touch up 0 450 300");
		PlayerPrefs.SetInt("CrystalSummary", 100);
		s.Load("Tutorial");
		s.Run(100);
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.Equal(0, Time.timeScale);
		Assert.True(GameInput.IsHiddenButton(eGameInputButton.skinBoar));
		s.Run(60);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, Hud());
		Assert.Equal((int)eInputStyle.eisAcceleration2, PlayerPrefs.GetInt("InputStyle", -1));
		s.Run(60);
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.False(GameInput.IsHiddenButton(eGameInputButton.skinBoar));
		s.Run(20);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, Hud());
		s.Run(80);
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.True(GrassGifManager.instance.GetGrassCount() >= 10);
		s.Run(25);
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.Equal(3, GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gem));
		Assert.True(GameInput.IsHiddenButton(eGameInputButton.skinEagle));
		s.Run(80);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, Hud());
		Assert.False(GameInput.IsHiddenButton(eGameInputButton.skinEagle));
		// The power-up hint tops the gems banked up to the ghost's cost; 103 banked are enough already.
		s.Run(40);
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.Equal(103, GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.gemSummary));
		// With the ghost taken away (as a skin trigger does) the ghost button and a swipe close the
		// hint with no ghost; the wall at 3400 kills the man, and back at the checkpoint (2300) he
		// meets the hint again: its ghost button shows, and buys the ghost the respawn gave back.
		LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Ghost] = false;
		s.Run(200);
		Assert.Equal(1, GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.deathCount));
		Assert.Equal(GuiGameHud.eGuiGameHudState.tutorial, Hud());
		Assert.False(GameInput.IsHiddenButton(eGameInputButton.powerUp));
		s.Run(25);
		Assert.Equal(EPlayerSkin.Ghost, LevelAttributes.instance.PlayerSkin);
		Assert.Equal(1, Time.timeScale);
		Assert.Empty(s.errors);
	}

	/// <summary>
	/// Level3_1 holds the tasks form: the goals stop time until a tap that is not the touch held when
	/// the form opened; at the end the results mark the time met and the gems missed; a tap goes on.
	/// </summary>
	[Fact]
	public void TasksFormShowsGoalsBeforeTheRunAndResultsBeforeTheStatistics()
	{
		Session s = new Session(null);
		s.Input("1 touch down 0 480 320\n20 touch up 0 480 320\n60 click 480 320\n400 click 480 320");
		s.Load("Level3_1");
		s.Run(59);
		Transform form = LevelTaskManager.instance.formTransform;
		Assert.Equal("Collect\n10 gems", form.Find("task1").GetComponent<TextMesh>().text);
		Assert.Equal("Finish\nin 02 : 30", form.Find("task2").GetComponent<TextMesh>().text);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(100, PlayerController.instance.transform.position.x);
		s.Run(90);
		Assert.False(form.gameObject.active);
		Assert.True(PlayerController.instance.transform.position.x > 100);
		s.Run(250);
		Assert.True(form.gameObject.active);
		Assert.False(form.Find("task2").renderer.enabled);
		Assert.Equal("complete", form.Find("task2/complete").GetComponent<TextMesh>().text);
		Assert.Equal("incomplete", form.Find("task1/complete").GetComponent<TextMesh>().text);
		Renderer back = StatisticScreen.instance.nodeList.backFillerRenderer;
		Assert.Equal(1, back.material.color.a);
		s.Run(10);
		Assert.False(form.gameObject.active);
		Assert.InRange(back.material.color.a, 0.1f, 0.9f);
		Assert.Empty(s.errors);
	}
}
