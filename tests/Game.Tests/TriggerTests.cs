using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 26 to 28: the player runs through Level2_1 to Level2_4 (host/LevelTriggers.cs), whose
/// watch logs "label: value" each time a watched object changes.
/// </summary>
public class TriggerTests
{
	static Session Run(string level, int frames)
	{
		Session s = new Session(null);
		s.traceEvery = 0;
		s.Load(level);
		s.Run(frames);
		Assert.Empty(s.errors);
		return s;
	}

	/// <summary>
	/// The frame of the first watch line that is exactly "label: value", or -1.
	/// </summary>
	static int At(Session s, string line)
	{
		foreach (string t in s.trace)
		{
			if (t.EndsWith("] " + line))
			{
				return int.Parse(t.Substring(7, t.IndexOf(']') - 7));
			}
		}
		return -1;
	}

	/// <summary>
	/// Each line comes after the one before it in the trace.
	/// </summary>
	static void InOrder(Session s, params string[] lines)
	{
		int last = 0;
		foreach (string line in lines)
		{
			int at = s.trace.FindIndex(last, t => t.EndsWith("] " + line));
			Assert.True(at >= 0, "no \"" + line + "\" after \"" + s.trace[last] + "\"");
			last = at;
		}
	}

	static int Count(Session s, string line)
	{
		return s.trace.FindAll(t => t.EndsWith("] " + line)).Count;
	}

	[Fact]
	public void TriggersAlongThePathFireInTurnAndTheEvilSoulEndsTheLevel()
	{
		Session s = Run("Level2_1", 850);
		InOrder(s, "door1: open", "door2: open", "bush: shake", "bird: land at 1900,400", "bird2: sit",
			"shadow: idle 0.5", "hud message: Welcome to Level2_1", "shadow: hidden", "hud message: Run!",
			"level sounds: rumble", "timeScale: slow", "timeScale: 1", "log: hidden", "platform: moving 4000,200",
			"bridge: shown", "lamp script: on", "achievement enc_egg: reached", "forms: Man allowed Man,Boar",
			"forms: Star allowed Man,Star", "player: no control", "star fader: alpha 1", "player: in control",
			"star fader: off", "evil soul: die");
		Assert.Equal(15, At(s, "door2: open") - At(s, "door1: open"));
		// The flag's trigger has no delay: it fires once, though the player stays in it after the wave.
		Assert.Equal(1, Count(s, "flag: wave"));
		Assert.Equal(29, At(s, "hud message: Run!") - At(s, "hud message: Welcome to Level2_1"));
		// The door's clip runs its executors in chain order: the sound and the picture, then the
		// shake on the camera's next update.
		int bang = At(s, "level sounds: doorCreak, doorBang");
		Assert.Equal(bang, At(s, "picture: Blend2Textures blend 0"));
		Assert.Contains("[frame " + (bang + 1) + "] camera tilt: shaking", s.trace);
		// Three shakes 0.3 s apart.
		int from = s.trace.IndexOf("[frame " + At(s, "hud message: Run!") + "] hud message: Run!");
		int to = s.trace.FindIndex(t => t.EndsWith("timeScale: slow"));
		Assert.Equal(3, s.trace.GetRange(from, to - from).FindAll(t => t.EndsWith("camera tilt: shaking")).Count);
		// The star was teleported to the checkpoint it saved, and stopped at the evil soul.
		Assert.Equal("StarCheckpoint", LevelTriggers.Field<Transform>(PlayerController.instance, "lastSpawnPoint").name);
		Assert.InRange(PlayerController.instance.transform.position.x, 7900, 8000);
		Assert.Equal(GuiGameHud.eGuiGameHudState.levelComplete, GuiGameHud.instance.GetGuiState());
	}

	[Fact]
	public void AfterADeathAtTheWallEachTriggerBeforeItFiresAgain()
	{
		Session s = Run("Level2_4", 1000);
		Assert.Equal(1, GameStatistic.instance.ItemCount(GameStatistic.eStatisticItem.deathCount));
		foreach (string line in new string[] { "door1: open", "door2: open", "picture: Blend2Textures blend 0", "bush: shake",
			"bird: land at 1900,400", "bird2: sit", "shadow: idle 0.5", "hud message: Welcome to Level2_4", "level sounds: rumble",
			"log: hidden" })
		{
			Assert.True(Count(s, line) == 2, line);
		}
		// What the respawn put back for the second run.
		InOrder(s, "forms: Man allowed Man,Boar", "log: shown", "forms: Man allowed Man,Eagle,Boar,Ghost", "log: hidden");
	}

	[Fact]
	public void MusicAmbienceAndSoundsPlayAtTheSavedVolumesAndStop()
	{
		Session s = new Session(null);
		s.traceEvery = 0;
		PlayerPrefs.SetFloat("MusicVolume", 0.5f);
		PlayerPrefs.SetFloat("SoundVolume", 0.4f);
		s.Load("Level2_2");
		s.Run(520);
		Assert.Empty(s.errors);
		GameSettings.sound = new GameSettings.SoundParameters(1, 1);
		// Only the player hides: the stone lying in the hollow's trigger did not hide him.
		Assert.Equal(490, At(s, "player: hidden"));
		InOrder(s, "level sounds: forestMusic, forestAmbience", "music volume: 0.4", "ambience volume: 0.2",
			"player sounds: grassGrow",
			// The 2D gong from 0.5 s into its clip for 1 s, at the sound volume.
			"level sounds: forestMusic, forestAmbience, gong", "gong: at 0.5 s", "gong: at 1.5 s", "gong: silent",
			"level sounds: forestMusic, forestAmbience, owl",
			// The added theme fades in to the music volume and the fade-out trigger ends it early.
			"level sounds: forestMusic, forestAmbience, dangerTheme", "theme volume: 0", "theme volume: 0.5",
			"theme volume: 0", "level sounds: forestMusic, forestAmbience, millCreak", "theme volume: none",
			"player sounds: grassGrow, skinSwitchToBoar, skinSwitchToMan",
			// The mill's loop stops once the camera has left it behind.
			"level sounds: forestMusic, forestAmbience", "player sounds: none", "player: hidden");
		Assert.Equal(At(s, "level sounds: forestMusic, forestAmbience, gong"), At(s, "gong: at 0.5 s"));
		Assert.Equal(0, Count(s, "theme volume: 0.6"));
		Assert.Equal(75, int.Parse(s.trace.FindLast(t => t.EndsWith("theme volume: none")).Substring(7, 3)) - At(s, "level sounds: forestMusic, forestAmbience, dangerTheme"));
		// The camera turned to the hollow and stays there.
		s.Run(60);
		Assert.InRange(ScrollingCamera.instance.transform.position.x, 6200, 6210);
	}

	[Fact]
	public void BackdropFollowsTheCameraAndEffectsBuildTheirMeshesAndColours()
	{
		Session s = Run("Level2_3", 960);
		// Past the trees the wall kills the man: the respawn drops the tree still standing and builds
		// each tree again, once; the bush still batched is dropped too, the first rock batched again.
		InOrder(s, "sky: mesh 5500x3600", "sun: mesh 4 overlay order 80", "hills: 0", "fence: 4 vertices, u to 3",
			"backdrop: 960x640 camera size 320", "combined meshes: 4 + 0 vertices", "trees: 800",
			"rain drops: 50", "title card: alpha 0", "title card: alpha 1", "title card: off", "combined meshes: 4 + 3 vertices",
			"trees: none", "combined meshes: 4 + 0 vertices", "trees: 2500", "combined meshes: 0 + 0 vertices",
			"combined meshes: 0 + 3 vertices", "trees: none", "effect clones: 1", "trees: 5000", "effect clones: 0",
			"trees: 5000, 6000", "trees: 6000", "combined meshes: 4 + 0 vertices", "trees: 800", "trees: 2500", "trees: 5000, 6000");
		Assert.Equal(1, Count(s, "hills: 0"));
		Assert.Equal(1, Count(s, "trail: shown"));
		// The cloud drifts across the camera, the river slides, the colours and frames change.
		foreach (string label in new string[] { "cloud from camera", "river u", "glow", "beacon", "waterfall frame" })
		{
			Assert.True(s.trace.FindAll(t => t.Contains("] " + label + ": ")).Count > 3, label);
		}
		// The waterfall is animated only near the camera.
		Assert.InRange(At(s, "waterfall frame: 1"), 250, 350);
	}
}
