// What the levels hold for what the pause, level-complete, achievement and tutorial jobs need (jobs 22 to 25).
// Tutorial (3): the tutorial processor and its hints.
// Level1_3 (6) and Level1_4 (7): score points worth three stars; Level1_3 also a gem and just after it an
// encounter trigger, so when the gem wins an achievement the encounter waits its turn.
using System;
using UnityEngine;

public static class LevelScreens
{
	public const int Tutorial = 3;
	public const int ScoreLevelA = 6;
	public const int ScoreLevelB = 7;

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
