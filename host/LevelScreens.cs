// What the levels hold for what the pause, level-complete, achievement and tutorial jobs need (jobs 22 to 25).
// Tutorial (3): the tutorial processor and its hints; a checkpoint, and a wall past the power-up hint.
// Level1_3 (6) and Level1_4 (7): score points worth three stars; Level1_3 also a gem and just after it an
// encounter trigger, so when the gem wins an achievement the encounter waits its turn.
// Level3_1 (12): the level tasks form, its goals before the start and their results at the end, and a
// world evil that waits out the level (the form switches it off and on).
using System;
using UnityEngine;

public static class LevelScreens
{
	public const int Tutorial = 3;
	public const int ScoreLevelA = 6;
	public const int ScoreLevelB = 7;
	public const int TasksLevel = 12;

	public static void Add(LevelBuilder level, int index)
	{
		if (index == ScoreLevelA || index == ScoreLevelB)
		{
			for (int i = 0; i < 3; i++)
			{
				Build.Trigger<ScorePointTrigger>("ScorePoint" + i, 800 + 400 * i).score = 300;
			}
			if (index == ScoreLevelA)
			{
				Pickup<CrystalBonus>(level, "Gem", 500, 40);
				Build.Trigger<AchievementTrigger>("AchievementBrain", 560).achievementId = AchievementSystem.eAchievementID.enc_brain;
			}
		}
		if (index == Tutorial)
		{
			EndAt(level, 3600);
			Tutorials(level);
		}
		if (index == TasksLevel)
		{
			EndAt(level, 3000);
			Tasks(level);
		}
	}

	/// <summary>
	/// The goals form on the HUD: task1 to task3, each a text with an image and a "complete" text with
	/// its own image; one template a task id (gems, seeds, time, kill). The trace shows each task's text.
	/// </summary>
	static void Tasks(LevelBuilder level)
	{
		Build.Add<WorldEvil>("WorldEvil", null, 900, 300).behaviour.waitTimeout = 1000;
		LevelTaskManager manager = Build.Add<LevelTaskManager>("LevelTaskManager", null, 0, 0);
		string[] describe = { "Collect#/n gems", "Find#/n seeds", "Finish#in /t", "Defeat#/n enemies" };
		for (int i = 0; i < describe.Length; i++)
		{
			manager.tasks[i] = new LevelTaskManager.TaskTemplate();
			manager.tasks[i].describe = describe[i];
			manager.tasks[i].image = Build.Tex();
		}
		manager.incompleteFontMaterial = Build.Mat("incompleteFont");
		Transform form = Build.Obj("TasksForm", level.hud.transform).transform;
		LevelTriggers.Watch watch = LevelTriggers.NewWatch();
		for (int i = 1; i <= 3; i++)
		{
			TextMesh task = Build.Text("task" + i, form, 0, 200 - 100 * i);
			Build.Quad(Build.Obj("image", task.transform, -200, 0));
			TextMesh complete = Build.Text("complete", task.transform, 0, 0);
			complete.text = "complete";
			Build.Quad(Build.Obj("image", complete.transform, -200, 0));
			watch.Add("task" + i, delegate
			{
				if (!form.gameObject.active)
				{
					return "closed";
				}
				return (task.renderer.enabled ? task.text.Replace("\n", " ") : "(hidden)")
					+ (complete.gameObject.active ? ", " + complete.text : "");
			});
		}
		manager.formTransform = form;
	}

	/// <summary>
	/// The camera ends the level once the player passes the level bounds (and 150 more).
	/// </summary>
	static void EndAt(LevelBuilder level, float end)
	{
		Rect b = level.attributes.bounds;
		level.attributes.bounds = new Rect(b.x, b.y, end - b.x, b.height);
	}

	static void Tutorials(LevelBuilder level)
	{
		Transform hud = level.hud.transform;
		TutorialProcessor processor = new GameObject("TutorialProcessor").AddComponent<TutorialProcessor>();
		processor.enableButtonDistance_SkinBoar = 1000;
		processor.enableButtonDistance_SkinEagle = 2600;
		processor.enableButtonDistance_GrowGrass = 1600;
		processor.enableButtonDistance_PowerUp = 100000;

		TutorialMessageChoose choose = Hint<TutorialMessageChoose>("HintChooseControl", 300, hud, TutorialMessage.eBreakTutorialType.chooseControl);
		choose.refMessageRender.transform.localPosition = new Vector3(-200, 0, 50);
		choose.refOtherRender = Picture("HintChooseTilt", hud, 200);
		choose.refOtherRender.gameObject.active = false;

		Hint<TutorialMessage>("HintBoar", 1000, hud, TutorialMessage.eBreakTutorialType.boarForm);

		// The seed lets the man grow grass; the grass hint comes at 10 grass, the gem hint at 3 gems.
		Pickup<HerbalSeed>(level, "Seed", 1400, 100).herbariumName = "herbal2";
		processor.beginGrassQuantity = 10;
		processor.beginGrassMessage = Hint<TutorialMessage>("HintGrass", null, hud, TutorialMessage.eBreakTutorialType.touchScreen);
		for (int i = 0; i < 3; i++)
		{
			Pickup<CrystalBonus>(level, "Gem" + i, 2000 + 100 * i, 40);
		}
		processor.beginCrystalQuantity = 3;
		processor.beginCrystalMessage = Hint<TutorialMessage>("HintGems", null, hud, TutorialMessage.eBreakTutorialType.touchScreen);
		Hint<TutorialMessage>("HintPowerUp", 3200, hud, TutorialMessage.eBreakTutorialType.powerUp);

		// A checkpoint past the gems, and past the power-up hint a wall that kills the man: back at the
		// checkpoint he meets that hint again.
		LevelPlayerJobs.CheckPoint("CheckPoint", 2300);
		level.path.nodes[3].keys = new Vector2[] { new Vector2(0, 60), new Vector2(400, 20), new Vector2(401, 320), new Vector2(1000, 320) };
	}

	/// <summary>
	/// A hint whose trigger stands at x on the path (none when the processor starts it), and its picture
	/// on the HUD, hidden until shown.
	/// </summary>
	static T Hint<T>(string name, float? x, Transform hud, TutorialMessage.eBreakTutorialType action) where T : TutorialMessage
	{
		T hint = x.HasValue ? Build.Trigger<T>(name, x.Value) : Build.Add<T>(name, null, 0, 0);
		hint.breakAction = action;
		hint.backPictList = new TextAsset[0];
		hint.refMessageRender = Picture(name + "Picture", hud, 0);
		hint.refMessageRender.gameObject.active = false;
		return hint;
	}

	/// <summary>
	/// A 300-unit picture on the HUD, whose mesh bounds a tap is tested against.
	/// </summary>
	static MeshRenderer Picture(string name, Transform hud, float x)
	{
		GameObject go = Build.Obj(name, hud, x, 0);
		go.transform.localPosition = new Vector3(x, 0, 50);
		go.transform.localScale = new Vector3(300, 300, 1);
		go.AddComponent<MeshFilter>().mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
		return Build.Quad(go);
	}

	/// <summary>
	/// A pickup the camera switches on by distance, with its idle and take clips.
	/// </summary>
	static T Pickup<T>(LevelBuilder level, string name, float x, float y) where T : BonusItem
	{
		T item = Build.Bonus<T>(name, x, y);
		ObjectEnabledByDistance[] list = level.cam.listOfObjectsForVisibleActivation2;
		Array.Resize(ref list, list.Length + 1);
		list[list.Length - 1] = item;
		Array.Sort(list, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
		level.cam.listOfObjectsForVisibleActivation2 = list;
		return item;
	}
}
