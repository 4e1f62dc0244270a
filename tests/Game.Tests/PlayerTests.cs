using UnityEngine;
using Xunit;

// The player's level jobs on Level1_2 as the host builds it: gems at 700-1000, a seed at 1100,
// checkpoint 1500, unlock item 1800, score points 2000, a seed at 2300, a stump at 2600,
// checkpoint 3200, a gem at 3400, a gap 5300-5700 with fly-help points, checkpoint 6500.
public class PlayerTests
{
	// Eagle held over the stump (frames 240-290) and over the gap under its ceiling (450-505), going up.
	const string OverStumpAndGap = "240 touch down 0 900 500\n245 touch down 1 720 224\n260 touch up 1 720 224\n"
		+ "290 touch up 0 900 500\n450 touch down 0 900 500\n452 touch down 1 720 224\n475 touch up 1 720 224\n"
		+ "505 touch up 0 900 500\n";

	/// <summary>
	/// Level1_2, or as change leaves it once built, with the gems and herbs banked before.
	/// </summary>
	static Session Level(string input, int crystals = 0, int herbs = 1, System.Action<LevelBuilder> change = null)
	{
		Session s = new Session(null);
		PlayerPrefs.SetInt("CrystalSummary", crystals);
		PlayerPrefs.SetInt("HerbariumMask", herbs);
		GameInput.inputStyle = eInputStyle.eisButton;
		s.traceEvery = 0;
		s.Input(input);
		if (change != null)
		{
			Engine.RegisterScene("Level1_2", LevelPlayerJobs.Level, delegate { change(LevelBuilder.Make(LevelPlayerJobs.Level)); });
		}
		s.Load("Level1_2");
		return s;
	}

	/// <summary>
	/// Runs until the player is past the gap; his lowest y over it.
	/// </summary>
	static float LowestOverGap(Session s)
	{
		float lowest = 1000;
		while (X < 5700)
		{
			s.Run(1);
			if (X > 5300)
			{
				lowest = Mathf.Min(lowest, Y);
			}
		}
		return lowest;
	}

	static float X { get { return PlayerController.instance.transform.position.x; } }
	static float Y { get { return PlayerController.instance.transform.position.y; } }
	static EPlayerSkin Skin { get { return LevelAttributes.instance.PlayerSkin; } }
	static int Shown { get { return int.Parse(GuiGameHud.instance.scoreCounter.GetComponent<TextMesh>().text.Substring("Score: ".Length)); } }
	static int Count(GameStatistic.eStatisticItem item) { return GameStatistic.instance.ItemCount(item); }

	[Fact]
	public void EagleRisesAndSinksInEachControlStyleAndTheBoarSideMakesTheBoar()
	{
		string hold = "100 touch down 0 900 500\n";
		string release = "200 touch up 0 900 500\n215 touch down 0 100 500\n245 touch up 0 100 500\n";
		string buttons = "130 touch down 1 720 224\n160 touch up 1 720 224\n161 touch down 1 720 76\n190 touch up 1 720 76\n";
		string[] styles = {
			buttons,
			"130 key down UpArrow\n160 key up UpArrow\n161 key down DownArrow\n190 key up DownArrow\n",
			"130 touch down 1 300 300\n132 touch move 1 300 360\n160 touch move 1 300 200\n190 touch up 1 300 200\n",
			"1 tilt 0 0 -1\n130 tilt 0.2955 0 -0.9553\n160 tilt -0.2955 0 -0.9553\n190 tilt 0 0 -1\n",
			"1 tilt 0 0 -1\n130 tilt 0.2955 0 -0.9553\n160 tilt -0.2955 0 -0.9553\n190 tilt 0 0 -1\n",
			buttons,
		};
		eInputStyle[] kinds = { eInputStyle.eisButton, eInputStyle.eisKeyboard, eInputStyle.eisJoystick,
			eInputStyle.eisAcceleration, eInputStyle.eisAcceleration2, eInputStyle.eisVirtualButtons };
		try
		{
			for (int i = 0; i < kinds.Length; i++)
			{
				Session s = new Session(null);
				GameInput.inputStyle = kinds[i];
				s.Input(i == 1 ? "100 key down E\n130 key down UpArrow\n160 key up UpArrow\n161 key down DownArrow\n"
					+ "190 key up DownArrow\n200 key up E\n215 key down B\n245 key up B\n" : hold + styles[i] + release);
				s.Load("Level1_1");
				s.Run(99);
				Quaternion still = Camera.main.transform.rotation;
				s.Run(2);
				Assert.Equal(EPlayerSkin.Eagle, Skin);
				AudioSource change = PlayerSoundList.instance.soundList[(int)ePlayerSoundID.skinSwitchToEagle].soundSource;
				Assert.True(change != null && change.isPlaying, kinds[i] + " change sound");
				Assert.NotEqual(still, Camera.main.transform.rotation);
				float low = Y;
				s.Run(57);
				float high = Y;
				Assert.True(high > low + 200 && high <= PlayerController.instance.eagleBehaviour.maxFlyHeight, kinds[i] + " up " + low + " -> " + high);
				s.Run(30);
				Assert.True(Y < high - 150, kinds[i] + " down " + high + " -> " + Y);
				s.Run(12);
				Assert.Equal(EPlayerSkin.Man, Skin);
				s.Run(15);
				Assert.Equal(EPlayerSkin.Boar, Skin);
				s.Run(35);
				Assert.Equal(EPlayerSkin.Man, Skin);
				Assert.Empty(s.errors);
			}
		}
		finally
		{
			GameInput.inputStyle = eInputStyle.eisButton;
		}
	}

	[Fact]
	public void PickupsCountAndTheLevelEndSavesGemsHerbsRecordAndStars()
	{
		Session s = Level(OverStumpAndGap, 7);
		s.Run(100);
		int grass = GrassGifManager.instance.GetGrassCount();
		Assert.True(grass > 0, "grass " + grass);
		Assert.Equal((300 - grass).ToString(), GuiGameHud.instance.grassTextMesh.text);
		s.Run(60);
		Assert.True(GrassGifManager.instance.GetGrassCount() > grass);
		Assert.Equal(4, Count(GameStatistic.eStatisticItem.gem));
		Assert.Equal(11, Count(GameStatistic.eStatisticItem.gemSummary));
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.seed));
		Assert.True(GrassGifManager.instance.herbals[2].isTaken);
		Assert.Equal(4 * 30 + 50, ScoreManager.CalculateScore());
		Assert.Equal(170, GuiGameHud.instance.scoreCounter.GetCounter());
		// The HUD's counter is still rolling up to the score.
		int shown = Shown;
		s.Run(1);
		Assert.True(shown < Shown && Shown < 170, "shown " + shown + " then " + Shown);
		s.Run(54);
		UnlockItem unlock = (UnlockItem)Object.FindObjectOfType(typeof(UnlockItem));
		Assert.True(unlock.anim.IsPlaying("take"));
		GameObject first = GameObject.Find("CheckPoint1");
		s.Run(35);
		Assert.Equal(25, Count(GameStatistic.eStatisticItem.addScore));
		s.Run(200);
		// The unlock item's HUD line, shown for 3 s (two frames more for the slow motion at 290).
		Assert.Equal(new[] { "[frame 1] hud unlock: none", "[frame 204] hud unlock: Unlock new concept art screen",
			"[frame 296] hud unlock: none" }, s.trace.FindAll(t => t.Contains("] hud unlock: ")));
		float top = -1000;
		for (int i = 0; i < 60; i++)
		{
			s.Run(1);
			top = Mathf.Max(top, Y);
		}
		// The ceiling at 250 less the eagle's collider centre.
		Assert.Equal(250 - 45, top, 1);
		// Enabled in turn though the seed after them came in range first, they go once passed.
		Assert.False(unlock.gameObject.active || first.active);
		s.Run(440);
		Assert.Equal(GuiGameHud.eGuiGameHudState.levelComplete, GuiGameHud.instance.GetGuiState());
		Assert.Equal(0, Count(GameStatistic.eStatisticItem.deathCount));
		// Past 300 grass the extra mode shows and each blade adds a berry score.
		int extra = GrassGifManager.instance.GetGrassCount() - 300;
		Assert.True(extra > 0, "extra " + extra);
		Assert.Equal("Extra: " + extra, GuiGameHud.instance.grassTextMesh.text);
		int score = 5 * 30 + 2 * 50 + 25 + extra * 2;
		Assert.Equal(score, ScoreManager.CalculateScore());
		Assert.Equal(7 + 5, PlayerPrefs.GetInt("CrystalSummary", -1));
		Assert.Equal(1 | 4 | 8, PlayerPrefs.GetInt("HerbariumMask", -1));
		Assert.Equal(score, PlayerPrefs.GetInt("level1_1_record", -1));
		Assert.Equal(score >= 300 ? 2 : 1, PlayerPrefs.GetInt("level1_1_stars", -1));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void APickedSeedLeadsTheGrassForItsTimeThenAnyTakenHerbAndALevelWithNoSuperOrExtraHerbPlaysOn()
	{
		// Herbs 0 and 2 to 5 taken before; the seed at 2300 (herb 3) leads for 4 s, then each
		// restart of the grass (the man landing from the eagle's hops) picks among the five.
		string hops = OverStumpAndGap.Substring(0, OverStumpAndGap.IndexOf("450 "));
		for (int f = 320; f < 500; f += 14)
		{
			hops += f + " touch down 0 900 500\n" + (f + 4) + " touch up 0 900 500\n";
		}
		Session s = Level(hops, 0, 1 | 4 | 8 | 16 | 32);
		s.Run(355);
		Assert.Equal(3, GrassGifManager.instance.currentHerbal);
		bool other = false;
		for (int i = 0; i < 145; i++)
		{
			s.Run(1);
			other |= GrassGifManager.instance.currentHerbal != 3;
		}
		Assert.True(other);
		Assert.Empty(s.errors);
		// A level whose herbs hold no super and no extra one takes its seeds and grows on past 300.
		s = Level(OverStumpAndGap, 0, 1, l => { l.grass.herbals[6].id = "herbal6"; l.grass.herbals[7].id = "herbal7"; });
		s.Run(600);
		Assert.True(GrassGifManager.instance.GetGrassCount() > 300);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void DeathRespawnsAtTheLastCheckpointWithItsCountersHerbsAndForms()
	{
		Session s = Level("");
		s.Run(200);
		Assert.Equal(1500, PlayerController.instance.GetSpawnPointX());
		// A form taken away after the checkpoint (as a skin trigger does) comes back with it.
		LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Eagle] = false;
		s.Run(60);
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.seed));
		Assert.Equal(25, Count(GameStatistic.eStatisticItem.addScore));
		s.Run(15);
		Assert.Equal(EPlayerState.manDeath, LevelAttributes.instance.GetPlayerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(85);
		Assert.InRange(X, 1500, 1700);
		Assert.Equal(EPlayerState.manAction, LevelAttributes.instance.GetPlayerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.seed));
		Assert.Equal(0, Count(GameStatistic.eStatisticItem.addScore));
		Assert.True(GrassGifManager.instance.herbals[2].isTaken);
		Assert.False(GrassGifManager.instance.herbals[3].isTaken);
		Assert.True(LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Eagle]);
		Assert.False(LevelAttributes.instance.skinEnabled[(int)EPlayerSkin.Dragon]);
		Assert.Equal(4 * 30 + 50 - 50, ScoreManager.CalculateScore());
		LiftupMessage liftup = (LiftupMessage)Object.FindObjectOfType(typeof(LiftupMessage));
		Assert.Equal("-50 sp", liftup.list[0].textMesh.text);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void FallingBelowTheKillHeightRespawnsAtTheCheckpointPassedLast()
	{
		Session s = Level(OverStumpAndGap.Substring(0, OverStumpAndGap.IndexOf("450 ")));
		s.Run(500);
		Assert.Equal(3200, PlayerController.instance.GetSpawnPointX());
		Assert.Equal(EPlayerState.manDeath, LevelAttributes.instance.GetPlayerState());
		Assert.True(Y < GameSettings.gameSettings.level.killZoneY + 50, "y " + Y);
		Assert.Equal(5, Count(GameStatistic.eStatisticItem.gem));
		s.Run(90);
		Assert.InRange(X, 3200, 3500);
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.seed));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void GhostPowerUpCostsFiftyGemsFliesOverTheGapAndEndsAtTheNextCheckpoint()
	{
		string ghost = OverStumpAndGap.Substring(0, OverStumpAndGap.IndexOf("450 "))
			+ "345 click 883 563\n350 touch down 0 300 300\n352 touch move 0 450 300\n353 touch up 0 450 300\n";
		Session s = Level(ghost, 40);
		s.Run(347);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, GuiGameHud.instance.GetGuiState());
		// 45 banked: the button shows disabled, its ring 45/50 with no ghost to count.
		Assert.Equal(GuiGameHud.eButtonState.disabled, GuiGameHud.instance.buttonPwrUpGhost.State());
		Assert.Equal("0", GuiGameHud.instance.ghostProgress.GetComponent<TextMesh>().text);
		Assert.Equal(0.9f, GuiGameHud.instance.ghostProgress.progressValue);
		s = Level(ghost, 60);
		s.Run(347);
		Assert.Equal(GuiGameHud.eGuiGameHudState.powerUp, GuiGameHud.instance.GetGuiState());
		s.Run(8);
		Assert.Equal(EPlayerSkin.Ghost, Skin);
		Assert.Equal(60 + 5 - 50, Count(GameStatistic.eStatisticItem.gemSummary));
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, GuiGameHud.instance.GetGuiState());
		Assert.Equal(GuiGameHud.eButtonState.disabled, GuiGameHud.instance.buttonPwrUpGhost.State());
		float lowest = LowestOverGap(s);
		Assert.True(lowest > 100, "over the gap at " + lowest);
		Assert.Equal(EPlayerSkin.Ghost, Skin);
		s.Run(30);
		Assert.Equal(EPlayerSkin.Man, Skin);
		Assert.Equal(0, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
		// A finger resting since before the screen lifts while the next one is tracked (index 1): the
		// tracking ends, and a fresh swipe buys the ghost.
		s = Level(ghost.Substring(0, ghost.IndexOf("345 ")) + "343 touch down 1 480 320\n345 click 883 563\n350 touch down 0 300 300\n"
			+ "351 touch up 1 480 320\n353 touch up 0 300 300\n356 touch down 0 300 300\n358 touch move 0 450 300\n359 touch up 0 450 300\n", 60);
		s.Run(362);
		Assert.Equal(EPlayerSkin.Ghost, Skin);
		Assert.Empty(s.errors);
		// The level lifted 200, with no fly-help points: over the gap the ghost keeps to the lifted
		// ground beyond it (20 + 200), as it flies over the ground.
		s = Level(ghost, 60, 1, l =>
		{
			l.path.baseHeight = 200;
			((FlyHelpPoints)Object.FindObjectOfType(typeof(FlyHelpPoints))).points = new Vector2[0];
		});
		s.Run(355);
		lowest = LowestOverGap(s);
		Assert.True(lowest > 330, "over the lifted gap at " + lowest);
		Assert.Empty(s.errors);
	}
}
