// A run of the game over the engine stand-in: the scenes, the prefs file, scripted input, frames, trace.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Session
{
	public const float FrameTime = 1.0f / 30.0f;

	/// <summary>
	/// Scene loads, Debug.Log lines, script exceptions and status lines, in order.
	/// </summary>
	public readonly List<string> trace = new List<string>();

	/// <summary>
	/// A status line every this many frames; 0 for none.
	/// </summary>
	public int traceEvery = 30;

	/// <summary>
	/// Also gets each trace line as it comes (the console program prints them).
	/// </summary>
	public Action<string> echo;

	readonly List<KeyValuePair<int, Action>> input = new List<KeyValuePair<int, Action>>();

	/// <summary>
	/// Clears the engine, registers the scenes and keeps PlayerPrefs in prefsPath (in memory when null).
	/// </summary>
	public Session(string prefsPath)
	{
		Engine.Reset();
		Screen.SetResolution(960, 640, false);
		Engine.onLog = Line;
		Engine.onSceneLoaded = delegate(string name, int index)
		{
			Line("[frame " + Engine.frame + "] scene " + name + " (index " + index + ")");
		};
		if (prefsPath != null)
		{
			PlayerPrefs.SetFilePath(prefsPath);
		}
		Scenes.RegisterAll();
	}

	public List<string> errors { get { return Engine.errors; } }
	public int frame { get { return Engine.frame; } }

	/// <summary>
	/// By build index when scene is a number, else by name.
	/// </summary>
	public void Load(string scene)
	{
		int index;
		if (int.TryParse(scene, out index))
		{
			Engine.LoadScene(index);
		}
		else
		{
			Engine.LoadScene(scene);
		}
	}

	/// <summary>
	/// Lines "FRAME touch down|move|up FINGER X Y", "FRAME key down|up KEYCODE", "FRAME tilt X Y Z",
	/// "FRAME click X Y" (down that frame, up the next); '#' starts a comment. Screen pixels, origin
	/// bottom left. Each is fed to the engine just before its frame (frames count from 1).
	/// </summary>
	public void Input(string script)
	{
		int lineNo = 0;
		foreach (string raw in script.Split('\n'))
		{
			lineNo++;
			string text = raw;
			int hash = text.IndexOf('#');
			if (hash >= 0)
			{
				text = text.Substring(0, hash);
			}
			string[] w = text.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
			{
				continue;
			}
			try
			{
				AddInput(w);
			}
			catch (Exception e)
			{
				throw new FormatException("input line " + lineNo + ": \"" + raw.Trim() + "\": " + e.Message);
			}
		}
	}

	void AddInput(string[] w)
	{
		int at = int.Parse(w[0]);
		switch (w[1] + (w.Length > 2 ? " " + w[2] : ""))
		{
			case "touch down":
				At(at, delegate { UnityEngine.Input.HostTouchDown(int.Parse(w[3]), Pos(w, 4)); });
				break;
			case "touch move":
				At(at, delegate { UnityEngine.Input.HostTouchMove(int.Parse(w[3]), Pos(w, 4)); });
				break;
			case "touch up":
				At(at, delegate { UnityEngine.Input.HostTouchUp(int.Parse(w[3]), Pos(w, 4)); });
				break;
			case "key down":
			case "key up":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[3], true);
				bool down = w[2] == "down";
				At(at, delegate { UnityEngine.Input.HostKey(key, down); });
				break;
			default:
				if (w[1] == "tilt")
				{
					Vector3 tilt = new Vector3(Num(w[2]), Num(w[3]), Num(w[4]));
					At(at, delegate { UnityEngine.Input.HostAcceleration(tilt); });
				}
				else if (w[1] == "click")
				{
					Vector2 pos = Pos(w, 2);
					At(at, delegate { UnityEngine.Input.HostTouchDown(0, pos); });
					At(at + 1, delegate { UnityEngine.Input.HostTouchUp(0, pos); });
				}
				else
				{
					throw new FormatException("unknown action");
				}
				break;
		}
	}

	/// <summary>
	/// Keeps the list in frame order, and in script order within a frame.
	/// </summary>
	void At(int at, Action act)
	{
		int i = input.Count;
		while (i > 0 && input[i - 1].Key > at)
		{
			i--;
		}
		input.Insert(i, new KeyValuePair<int, Action>(at, act));
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static Vector2 Pos(string[] w, int i)
	{
		return new Vector2(Num(w[i]), Num(w[i + 1]));
	}

	/// <summary>
	/// Steps up to count frames; stops early when the game quits.
	/// </summary>
	public void Run(int count)
	{
		for (int i = 0; i < count && !Engine.quitRequested; i++)
		{
			int next = Engine.frame + 1;
			while (input.Count > 0 && input[0].Key <= next)
			{
				input[0].Value();
				input.RemoveAt(0);
			}
			Engine.Step(FrameTime);
			if (traceEvery > 0 && Engine.frame % traceEvery == 0)
			{
				Line(Status());
			}
		}
		if (Engine.quitRequested)
		{
			Line("[frame " + Engine.frame + "] quit");
		}
	}

	void Line(string text)
	{
		trace.Add(text);
		if (echo != null)
		{
			echo(text);
		}
	}

	static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
	}

	/// <summary>
	/// One line of the game's own public state, with what the current scene holds.
	/// </summary>
	public static string Status()
	{
		string s = "[frame " + Engine.frame + "] " + Engine.sceneName;
		ChooseLevelGUI menu = Find<ChooseLevelGUI>();
		if (menu != null)
		{
			s += " | menu " + menu.GetGUIState();
		}
		PlayerController player = Find<PlayerController>();
		if (player != null)
		{
			Vector3 p = player.transform.position;
			s += " | player x " + F(p.x) + " y " + F(p.y) + (PlayerController.IsFirstSpawn() ? " intro" : "");
		}
		LevelAttributes level = Find<LevelAttributes>();
		if (level != null)
		{
			s += " | form " + level.PlayerSkin + " state " + level.GetPlayerState();
		}
		ScrollingCamera cam = Find<ScrollingCamera>();
		if (cam != null)
		{
			s += " | camera x " + F(cam.transform.position.x);
		}
		GuiGameHud hud = Find<GuiGameHud>();
		if (hud != null)
		{
			s += " | hud " + hud.GetGuiState();
			if (hud.levelProgress != null)
			{
				s += " progress " + F(hud.levelProgress.GetProgress());
			}
			if (hud.ghostProgress != null)
			{
				s += " | ghost " + hud.buttonPwrUpGhost.State() + " counter " + hud.ghostProgress.GetComponent<TextMesh>().text
					+ " progress " + F(hud.ghostProgress.progressValue);
			}
		}
		GameStatistic stat = Find<GameStatistic>();
		if (stat != null && Find<GrassGifManager>() != null)
		{
			s += " | score " + ScoreManager.CalculateScore()
				+ " gems " + stat.ItemCount(GameStatistic.eStatisticItem.gem)
				+ " seeds " + stat.ItemCount(GameStatistic.eStatisticItem.seed)
				+ " kills " + stat.ItemCount(GameStatistic.eStatisticItem.kill)
				+ " deaths " + stat.ItemCount(GameStatistic.eStatisticItem.deathCount);
		}
		AchievementSystem popup = Find<AchievementSystem>();
		if (popup != null && popup.refText != null && popup.refText.text != "")
		{
			s += " | achievement " + popup.refText.text;
		}
		return s + " | timeScale " + F(Time.timeScale);
	}

	static string F(float v)
	{
		return v.ToString("0.##", CultureInfo.InvariantCulture);
	}
}
