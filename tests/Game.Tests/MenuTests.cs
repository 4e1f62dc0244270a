using System;
using System.IO;
using System.Runtime.CompilerServices;
using com.valsarix.iap;
using UnityEngine;
using Xunit;

// The menu jobs 2-11, each run from the start on its input file in menu/ (the same files the host
// runs), read through the trace: scene loads, stand-in lines and the menu's "menu STATE at x X: ..."
// lines of what the camera shows.
public class MenuTests
{
	static string Dir([CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "menu");
	}

	static Session Run(string file, int frames, string prefsPath = null)
	{
		return RunScript(File.ReadAllText(Path.Combine(Dir(), file)), frames, prefsPath);
	}

	// Sets the prefs the "# prefs:" line names, feeds the taps and runs from the start-up scene.
	static Session RunScript(string script, int frames, string prefsPath = null)
	{
		Session s = new Session(prefsPath);
		GameSettings.sound = new GameSettings.SoundParameters(1, 1);
		GameInput.inputStyle = eInputStyle.eisButton;
		foreach (string line in script.Split('\n'))
		{
			if (line.StartsWith("# prefs:"))
			{
				foreach (string kv in line.Substring(8).Split(new char[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] p = kv.Split('=');
					PlayerPrefs.SetInt(p[0], int.Parse(p[1]));
				}
			}
		}
		s.Input(script);
		s.Load("0");
		s.Run(frames);
		return s;
	}

	// Each part is found in a later trace line than the one before.
	static void InOrder(Session s, params string[] parts)
	{
		int at = 0;
		foreach (string part in parts)
		{
			while (at < s.trace.Count && !s.trace[at].Contains(part))
			{
				at++;
			}
			Assert.True(at < s.trace.Count, "not seen in order: " + part + "\n" + string.Join("\n", s.trace));
			at++;
		}
		Assert.Empty(s.errors);
	}

	static ChooseLevelGUI.eStateGUI State()
	{
		return ChooseLevelGUI.instance.GetGUIState();
	}

	[Fact]
	public void LevelSelectShowsRecordsAndLocksAndLoadsOnlyAnOpenLevel()
	{
		Session s = Run("levels.txt", 400);
		InOrder(s, "common at x 3200: Level 1 open 2 stars | Level 2 open 0 stars | Level 3 locked | Level 4 locked | Forest | Level1_1 | Score: 1234 | Level1_2 | x 5",
			"common at x 2000: LevelTutorial open 3 stars | Tutorial | Tutorial | Score: 800",
			"common at x 3200", "common at x 4400: Level 1 locked | Level 2 locked | Level 3 locked | Level 4 locked | Hills | x 5 | x 0 | Full version required",
			"common at x 5600:", "common at x 4400:", "common at x 3200:", "loading at x 3200", "[frame 384] scene Level1_2 (index 5)");
		Assert.Equal(3, s.trace.FindAll(l => l.Contains("] scene ")).Count);
	}

	[Fact]
	public void OptionsCycleShowTheirValuesAndAreReadBackByANewRun()
	{
		string prefs = Path.GetTempFileName();
		File.Delete(prefs);
		Session s = Run("options.txt", 160, prefs);
		InOrder(s, "options at x 0: Loud | Loud | Button | Normal", "options at x 0: Off | Loud | Button | Normal",
			"Off | Off | Button", "Off | Quiet | Button", "Off | Quiet | Acceleration |", "Off | Quiet | Acceleration2 | Normal",
			"Off | Quiet | Acceleration2 | Hard", "titleScreen");
		s = Run("options-again.txt", 80, prefs);
		InOrder(s, "options at x 0: Off | Quiet | Acceleration2 | Hard", "titleScreen");
		Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume", -1));
		Assert.Equal(2, PlayerPrefs.GetInt("InputStyle", -1));
		File.Delete(prefs);
	}

	[Fact]
	public void AchievementsListShowsEachWithItsCheckMarkAndScrolls()
	{
		Session s = Run("achievements.txt", 90);
		Transform panel = GameObject.Find("AchievementsView").transform.Find("VertPanel");
		Assert.True(panel.Find("line32") != null && panel.Find("line33") == null);
		Assert.Equal("Achievement 46", panel.Find("line26/TopText").GetComponent<TextMesh>().text);
		Assert.True(panel.Find("line26/Check").renderer.enabled);
		Assert.False(panel.Find("line25/Check").renderer.enabled);
		float y = panel.localPosition.y;
		s.Run(30);
		Assert.Equal(y + 164, panel.localPosition.y, 1);
		s.Run(380);
		InOrder(s, "achievements at x 0: Title | [v] Boost Master |", "Title | [v] Harvester |", "Title | [v] Gems Master |", "Title | Collector |",
			"titleScreen", "achievements", "titleScreen");
	}

	[Fact]
	public void HerbariumSwitchesSeedsKeepsTheLastOnAndSaves()
	{
		Session s = Run("herbarium.txt", 320);
		InOrder(s, "grassScreen at x -2000: Grass1 on | Grass2 on | Grass3 on | GrassSuper on", "Grass1 off | Grass2 on",
			"Grass1 off | Grass2 off | Grass3 off | GrassSuper on", "Grass1 on | Grass2 off | Grass3 off | GrassSuper on", "common at x 2000");
		Assert.DoesNotContain(s.trace, l => l.Contains("GrassSuper off"));
		Assert.Equal(12, PlayerPrefs.GetInt("HerbariumDisableMask", -1));
	}

	[Fact]
	public void StoreRequestsAreRefusedSoNoGemsAndTheLockHolds()
	{
		Session s = Run("store.txt", 340);
		InOrder(s, "buyMenu at x 0: Title | Buy Full Version for n/a", "buy request for product 3", "InAppPurshase: refused",
			"titleScreen", "common at x 4400", "buyMenu at x 4400", "InAppPurshase: refused", "common at x 4400: Level 1 locked");
		Assert.EndsWith("Full version required", s.trace.FindLast(l => l.StartsWith("menu ")));
		Assert.False(PlayerPrefs.HasKey("unlockfull") || PlayerPrefs.HasKey("CrystalSummary"));
	}

	// Only this test makes the billing stand-in answer "ok": the full version, then a gem pack.
	[Fact]
	public void ABoughtFullVersionOpensTheBlocksAndABoughtPackAddsGems()
	{
		InAppPurshase.testResponse = "ok";
		try
		{
			// Store, buy the full version, exit, Play, two blocks right, the gem counter's buy
			// button, the small pack, exit.
			Session s = RunScript("# prefs: block1_lock=0 level1_0_lock=1 block2_lock=0 level2_0_lock=1\n20 click 480 300\n50 click 480 320\n"
				+ "90 click 880 520\n120 click 480 400\n150 click 910 320\n200 click 910 320\n250 click 580 575\n280 click 480 420\n310 click 880 520", 340);
			Assert.Equal(1, PlayerPrefs.GetInt("unlockfull", 0));
			Assert.Equal(5 * GuiGameHud.ghostCost, PlayerPrefs.GetInt("CrystalSummary", 0));
			InOrder(s, "InAppPurshase: ok", "common at x 4400: Level 1 open 0 stars | Level 2 locked | Level 3 locked | Level 4 locked | Hills | Level2_1 | x 0 | x 0",
				"buyMenu at x 4400: Level 1 open", "InAppPurshase: ok", "common at x 4400: Level 1 open 0 stars | Level 2 locked | Level 3 locked | Level 4 locked | Hills | Level2_1 | x 0 | x 5");
		}
		finally
		{
			InAppPurshase.testResponse = null;
		}
	}

	[Fact]
	public void ResetAsksNoKeepsAllYesClearsProgressAndKeepsPurchases()
	{
		Session s = Run("reset.txt", 100);
		Assert.Equal(999, PlayerPrefs.GetInt("level1_0_record", 0));
		s.Run(140);
		InOrder(s, "all progress data?", "options at x 0: Loud | Loud | Button | Normal", "all progress data?", "common at x 2000: LevelTutorial open 0 stars | Tutorial | Tutorial | x 0 | x 3");
		Assert.False(PlayerPrefs.HasKey("level1_0_record") || PlayerPrefs.HasKey("ach_0"));
		Assert.False(GameSettings.gameSettings.achievements[0].isReach);
		Assert.Equal(3, PlayerPrefs.GetInt("buyGems", 0));
		Assert.Equal(3 * GuiGameHud.ghostCost, PlayerPrefs.GetInt("CrystalSummary", 0));
		Assert.Equal(1, PlayerPrefs.GetInt("unlockfull", 0));
	}

	[Fact]
	public void AboutLinksSocialPostAndGameCentreGoThroughTheStandIns()
	{
		Session s = Run("about.txt", 300);
		InOrder(s, "aboutMenu at x 0", "HttpBrowser: http://legal.example/legalapp/mobileeula/", "HttpBrowser: http://legal.example/legalapp/WEBPRIVACY/",
			"HttpBrowser: http://legal.example/legalapp/WEBTERMS/", "titleScreen", "SocialNetPoster: post failed", "Title | Post to facebook failed",
			"titleScreen at x 0: Title", "CrystalManager: profile shown", "CrystalManager: not signed in", "Title | Game Center. | Unable to connect.");
		Assert.Equal("menu titleScreen at x 0: Title", s.trace.FindLast(l => l.StartsWith("menu ")));
		Assert.False(PlayerPrefs.HasKey("socialNetAward") || PlayerPrefs.HasKey("CrystalSummary"));
	}

	[Fact]
	public void IntroPlaysItsSceneToTheEndAndReturnsToTheTitle()
	{
		Session s = Run("intro.txt", 190);
		Assert.Equal(ChooseLevelGUI.eStateGUI.showCutScene, State());
		s.Run(40);
		Assert.Equal(ChooseLevelGUI.eStateGUI.titleScreen, State());
		InOrder(s, "IngameVideoPlayer: intro", "showCutScene at x -4000: Caption 1", "showCutScene at x -4000: Caption 2", "titleScreen at x 0");
		// A scene with no animation counts as finished: the movie starts and the title comes back.
		s = RunScript("20 click 100 60", 10);
		((CutSceneController)UnityEngine.Object.FindObjectOfType(typeof(CutSceneController))).cutScenes[0].sceneAni = null;
		s.Run(20);
		Assert.Equal(ChooseLevelGUI.eStateGUI.titleScreen, State());
		InOrder(s, "IngameVideoPlayer: intro");
	}

	[Fact]
	public void AlmanacSwipesThroughTheReachedPagesAndBackLoadsTheMenu()
	{
		Session s = Run("almanac.txt", 360);
		InOrder(s, "scene Stone_Enemy_Level (index 2)", "at x 150: enc_golem", "at x 1150: enc_star", "at x 2150: enc_poacher",
			"at x 2400", "at x 2150", "at x 1150: enc_star", "scene MainMenu (index 1)");
		Assert.DoesNotContain(s.trace, l => l.Contains("at x 3150"));
		// Job 28 (host/LevelTriggers.cs): a page's description fades in while the camera rests on
		// it, out once a swipe moves it a snap factor of 1 off, and in again after a spring-back.
		InOrder(s, "descriptions: 0 alpha 1", "snap: 0 factor 1", "descriptions: 0 alpha 0.75", "snap: 1 factor 0",
			"descriptions: 1 alpha 0.5", "descriptions: 1 alpha 1", "descriptions: 2 alpha 1", "snap: 2 factor 2",
			"descriptions: 2 alpha 0.5", "snap: 2 factor 0", "descriptions: 2 alpha 1", "snap: 1 factor 0", "descriptions: 1 alpha 1");
		Assert.DoesNotContain(s.trace, l => l.Contains("descriptions: ") && l.Contains(","));
		// With all ten encounters reached (bits 11-14 of ach_1, 0-5 of ach_2), eleven swipes left
		// stop on the last page.
		s = new Session(null);
		PlayerPrefs.SetInt("ach_1", 0x7800);
		PlayerPrefs.SetInt("ach_2", 0x3F);
		string swipes = "";
		for (int i = 10; i < 450; i += 40)
		{
			swipes += i + " touch down 0 800 320\n" + (i + 2) + " touch move 0 500 320\n" + (i + 3) + " touch up 0 350 320\n";
		}
		s.Input(swipes);
		s.Load("Stone_Enemy_Level");
		s.Run(480);
		Assert.Equal(9, Camera.main.GetComponent<TouchSlidingCamera>().GetSnapIndex());
		Assert.Empty(s.errors);
	}

	[Fact]
	public void BackOnTheTitleAsksNoStaysYesQuits()
	{
		Session s = Run("exit.txt", 300);
		InOrder(s, "Title | Are you sure, | you want to exit game?", "titleScreen at x 0: Title", "exit game?", "[frame 111] quit");
		Assert.Equal(111, s.frame);
	}

	// Lock rules: a locked block 1 asks for the tutorial, a later one for stars (full version), and
	// an open block locks the levels its records lock.
	[Theory]
	[InlineData("", 1, "Complete Tutorial To Unlock It", "Level 1 locked")]
	[InlineData("unlockfull=1 block1_lock=0", 2, "Earn 6 Stars To Unlock It", "Level 1 locked")]
	[InlineData("unlockfull=1 block1_lock=0 block2_lock=0 level2_0_lock=1", 2, "Hills | Level2_1 | x 0 | x 0", "Level 1 open 0 stars | Level 2 locked")]
	public void LockRules(string prefs, int block, string text, string tiles)
	{
		LockedBlockShows(prefs, block, text, tiles);
	}

	// The free-version gate: blocks after the second stay locked whatever their records, and a
	// finished block 1 starts the menu on block 2 with its buy button.
	[Fact]
	public void FreeVersionGate()
	{
		LockedBlockShows("block2_lock=0 level2_0_lock=1 level2_1_lock=2", 2, "Full version required", "Level 1 locked | Level 2 locked");
		Session s = new Session(null);
		PlayerPrefs.SetInt("block2_lock", 0);
		PlayerPrefs.SetInt("level1_3_lock", 2);
		s.Load("1");
		s.Run(10);
		InOrder(s, "common at x 4400: Level 1 locked | Level 2 locked | Level 3 locked | Level 4 locked | Hills | x 0 | x 0 | Full version required");
		Assert.True(ChooseLevelGUI.instance.btnBuyFullVersion.active);
	}

	static void LockedBlockShows(string prefs, int block, string text, string tiles)
	{
		Session s = new Session(null);
		foreach (string kv in prefs.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			PlayerPrefs.SetInt(kv.Split('=')[0], int.Parse(kv.Split('=')[1]));
		}
		s.Input("10 click 480 400\n40 click 910 320\n100 click 910 320");
		s.Load("1");
		s.Run(40 + 60 * block);
		string last = s.trace.FindLast(l => l.StartsWith("menu "));
		Assert.StartsWith("menu common at x " + (2000 + 1200 * block), last);
		Assert.Contains(text, last);
		Assert.Contains(tiles, last);
	}

	// Option cycling on a phone: the control style goes Keyboard, Joystick, Acceleration,
	// Acceleration2, Button, then Acceleration again (Keyboard only off a phone); an unknown style
	// goes to Button. Music goes Quiet to Loud.
	[Theory]
	[InlineData(4, eInputStyle.eisAcceleration, "Keyboard", "Joystick", "Acceleration", "Acceleration2", "Button", "Acceleration")]
	[InlineData(5, eInputStyle.eisButton, "Button", "Button")]
	public void OptionCycling(int savedStyle, eInputStyle last, params string[] styles)
	{
		Session s = new Session(null);
		PlayerPrefs.SetInt("InputStyle", savedStyle);
		PlayerPrefs.SetFloat("MusicVolume", 0.3f);
		string taps = "10 click 400 60\n20 click 330 420\n";
		for (int i = 1; i < styles.Length; i++)
		{
			taps += (20 + 10 * i) + " click 330 240\n";
		}
		s.Input(taps);
		s.Load("1");
		s.Run(30 + 10 * styles.Length);
		string[] seen = new string[styles.Length];
		for (int i = 0; i < styles.Length; i++)
		{
			seen[i] = (i == 0 ? "Quiet | Loud | " : "Loud | Loud | ") + styles[i];
		}
		InOrder(s, seen);
		Assert.Equal(last, GameInput.inputStyle);
	}
}
