// Scene 1, "MainMenu": ChooseLevelGUI on an orthographic camera (one unit a pixel) and the screens it
// slides between: title and options at x 0, level blocks from x 2000, herbarium at -2000, cut scene at -4000;
// the achievements list slides in over the title from the left.
using System.Collections.Generic;
using UnityEngine;

public static class MenuScene
{
	/// <summary>
	/// Block b's root sits at BlockX + BlockStep * b, so block 0 is at x 2000 and block 2 at x
	/// 4400.
	/// </summary>
	public const float BlockX = 2000;
	public const float BlockStep = 1200;
	public const float GrassX = -2000;
	public const float CutsceneX = -4000;

	/// <summary>
	/// Builds the whole menu onto one camera object. Scenes.Settings runs before the camera is
	/// made. ChooseLevelGUI is added and given its materials before the screen builders below fill
	/// the rest of its fields. MenuWatch is added last, once every screen exists.
	/// </summary>
	public static void Create()
	{
		Scenes.Settings();
		Camera cam = Scenes.MainCamera("Main Camera", 0, 0, -100, true);
		cam.gameObject.AddComponent<TouchControllerForGUI>();
		ChooseLevelGUI gui = cam.gameObject.AddComponent<ChooseLevelGUI>();
		Transform hud = cam.transform;
		// An empty array, so the GUI gets no after-camera callbacks but the field is still set.
		gui.afterUpdatedObjects = new AfterCameraUpdated[0];
		gui.music = Build.Sound("menuMusic");
		gui.materialLevelBackPictureLock = Build.Mat("levelLock");
		gui.materialLevelBackPictureUnlock = Build.Mat("levelUnlock");
		gui.materialLevelBackPictureUncomplete = Build.Mat("levelIncomplete");
		gui.materialLabelComplete = Build.Mat("labelComplete");
		gui.materialLabelIncomplete = Build.Mat("labelIncomplete");
		gui.loadingTexture = Build.Tex();
		gui.loadingLabel = Build.Tex();

		TitleScreen(gui);
		LevelSelect(gui, hud);
		BuyMenu(gui, hud);
		AboutMenu(gui, hud);
		MessageBox(gui, hud);
		Herbarium(gui);
		CutScene(gui);
		Achievements(gui);
		cam.gameObject.AddComponent<MenuWatch>();
	}

	/// <summary>
	/// Every button here comes from this method: a quad plus a TouchReactButton with a 60 by 40
	/// touch zone that sends id as a touchButton event. Callers change zoneSize or eventType
	/// afterwards where they need to. Ids are not unique: "BayGhost", "msgNo" and "achievView" are
	/// each sent by two buttons.
	/// </summary>
	public static TouchReactButton Button(string name, Transform parent, float x, float y, string id)
	{
		GameObject go = Build.Obj(name, parent, x, y);
		Build.Quad(go);
		TouchReactButton btn = go.AddComponent<TouchReactButton>();
		btn.zoneSize = new Vector2(60, 40);
		btn.clickEvent.eventType = TouchReactButton.eTouchEventType.touchButton;
		btn.clickEvent.eventValueStr = id;
		return btn;
	}

	static void TitleScreen(ChooseLevelGUI gui)
	{
		Transform main = Build.Obj("MainScreen", null).transform;
		gui.mainScreenBlock = main;
		Build.Text("Title", main, 0, 220).text = "Title";

		Transform menu = Build.Obj("MainMenu", main).transform;
		gui.mainMenu = menu.gameObject;
		Button("Play", menu, 0, 80, "mPlay");
		Button("Store", menu, 0, -20, "mStore");
		Button("Controls", menu, 0, -120, "mControls");

		// The bottom row of title buttons lies along y -260, running from x -380 to x 380.
		gui.introButton = Button("Intro", main, -380, -260, "Intro").transform;
		gui.achViewBtn = Button("AchievementsButton", main, -230, -260, "achievView");
		gui.optionButton = Button("OptionButton", main, -80, -260, "option").gameObject;
		gui.crystalButton = Button("CrystalButton", main, 80, -260, "crystalProfile").gameObject;
		gui.aboutButton = Button("AboutButton", main, 230, -260, "about").gameObject;
		gui.GCButton = Button("GameCenterButton", main, 380, -260, "gamecenter").gameObject;
		gui.socButtonFB = Button("FacebookButton", main, 380, 260, "facebook").gameObject;
		gui.touchScreenLabel = Build.Text("TouchScreenLabel", main, 0, 150).gameObject;

		Transform options = Build.Obj("OptionButtons", main).transform;
		string[] switches = { "SwitchMusic", "SwitchSound", "SwitchControls", "SwitchDifficult" };
		string[] values = { "MusicOptionValue", "SoundOptionValue", "ControlsOptionValue", "DifficultValue" };
		// Each option takes one row, at y 100, 10, -80 and -170. The switch button sits at x -150
		// and its value text at x 100 on the same row.
		for (int i = 0; i < switches.Length; i++)
		{
			Button(switches[i], options, -150, 100 - i * 90, switches[i]);
			Build.Text(values[i], options, 100, 100 - i * 90);
		}
		Button("ResetAll", options, 300, -170, "ResetAll");
		Button("ControlsExit", options, 380, 200, "controlsExit");
	}

	static void LevelSelect(ChooseLevelGUI gui, Transform hud)
	{
		// One block is made per records.blockData entry, and blockLine below uses the same count,
		// so both arrays index blocks alike.
		GameRecordsData records = Scenes.Records();
		gui.blockList = new Transform[records.blockData.Length];
		for (int b = 0; b < records.blockData.Length; b++)
		{
			Transform block = Build.Obj("BlockEnvironment_" + b, null, BlockX + BlockStep * b, 0).transform;
			gui.blockList[b] = block;
			Build.Text("Block Title", block, 0, 250);
			int count = records.blockData[b].level.Length;
			for (int l = 0; l < count; l++)
			{
				// Tile names: block 0's first tile is "LevelTutorial" and block 5's first tile is
				// "LevelBoss". The rest are "Level n", with n counted from 1. With fewer than six
				// blocks, no tile is named LevelBoss.
				string tile = (b == 0 && l == 0) ? "LevelTutorial" : ((b == 5 && l == 0) ? "LevelBoss" : "Level " + (l + 1));
				// The tiles are centred on the block, 220 apart. With count 4, l = 0..3 gives x
				// -330, -110, 110 and 330. The level record's name becomes the button's id.
				LevelTile(tile, block, (l - (count - 1) * 0.5f) * 220, 0, records.blockData[b].level[l].name);
			}
		}

		gui.backButton = Button("Back", hud, -400, 260, "back").transform;
		gui.grassButton = Button("Herbarium", hud, -400, -260, "grass").transform;
		gui.almanacButton = Button("Almanac", hud, 400, -260, "almanac").transform;
		// The arrows send no id. Their event type is replaced with a slide event, so they never
		// fire touchButton.
		gui.btnLeft = Button("Left", hud, -430, 0, string.Empty);
		gui.btnLeft.clickEvent.eventType = TouchReactButton.eTouchEventType.slideMenuToLeft;
		gui.btnRight = Button("Right", hud, 430, 0, string.Empty);
		gui.btnRight.clickEvent.eventType = TouchReactButton.eTouchEventType.slideMenuToRight;

		gui.starTotalControl = Build.Obj("StarTotal", hud, 300, 260).transform;
		gui.starTotalCounter = Build.Text("Counter", gui.starTotalControl, 0, 0);
		gui.ghostTotalControl = Build.Obj("GemTotal", hud, 100, 260).transform;
		gui.ghostTotalCounter = Build.Text("Counter", gui.ghostTotalControl, 0, 0);
		// This button is nested in the gem counter, 5 below it, with a smaller 50 by 20 zone. It
		// sends the same id as the full-version button at 121.
		Button("BuyGems", gui.ghostTotalControl, 0, -5, "BayGhost").zoneSize = new Vector2(50, 20);

		gui.blockLockFolder = Build.Obj("BlockLock", hud).transform;
		gui.blockLockText = Build.Text("LockText", gui.blockLockFolder, 0, 0);
		gui.blockLockSquare = Build.Obj("LockSquare", gui.blockLockFolder).transform;
		gui.btnBuyFullVersion = Button("BuyFullVersion", gui.blockLockFolder, 0, -200, "BayGhost").gameObject;
		// The lock overlay is built complete and then hidden along with all its children.
		gui.blockLockFolder.gameObject.SetActiveRecursively(false);

		Transform line = Build.Obj("BlockLine", hud, 0, -300).transform;
		gui.blockLine = new ChooseLevelGUI.BlockListLineElement[records.blockData.Length];
		for (int b = 0; b < gui.blockLine.Length; b++)
		{
			ChooseLevelGUI.BlockListLineElement e = new ChooseLevelGUI.BlockListLineElement();
			// Block b's marker is at x -150 + 60 * b, so block 0 is at -150 and block 5 at 150.
			// Its four state objects all share that one spot.
			e.openUnselected = Build.Obj("OpenUnselected" + b, line, -150 + 60 * b, 0);
			e.openSelected = Build.Obj("OpenSelected" + b, line, -150 + 60 * b, 0);
			e.closeUnselected = Build.Obj("CloseUnselected" + b, line, -150 + 60 * b, 0);
			e.closeSelected = Build.Obj("CloseSelected" + b, line, -150 + 60 * b, 0);
			gui.blockLine[b] = e;
		}
	}

	/// <summary>
	/// A level tile: its button launches the scene named sceneName; labels and star slots show the record.
	/// </summary>
	static void LevelTile(string name, Transform block, float x, float y, string sceneName)
	{
		Transform tile = Build.Obj(name, block, x, y).transform;
		TouchReactButton btn = Button("Picture", tile, 0, 0, sceneName);
		btn.zoneSize = new Vector2(90, 90);
		btn.clickEvent.eventType = TouchReactButton.eTouchEventType.launchLevel;
		Build.Text("LevelLabel", tile, 0, -120);
		Build.Text("ScoreLabel", tile, 0, -150);
		// Each slot s sits at x (s - 2) * 60, that is -60, 0 and 60, with a filled object and an
		// "_Empty" object in the same place. MenuWatch counts only the active filled ones.
		for (int s = 1; s <= 3; s++)
		{
			Build.Obj("StarSlot" + s, tile, (s - 2) * 60, 120);
			Build.Obj("StarSlot" + s + "_Empty", tile, (s - 2) * 60, 120);
		}
	}

	static void BuyMenu(ChooseLevelGUI gui, Transform hud)
	{
		Transform menu = Build.Obj("BuyMenu", hud).transform;
		gui.buyMenu = menu.gameObject;
		// Each product text is placed at y 100, 0 and -100. Its Buy button is a child of the text,
		// so it moves with it.
		string[] ids = { "BayGhost_lo", "BayGhost_med", "BayGhost_hi" };
		gui.buyProducts = new TextMesh[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			gui.buyProducts[i] = Build.Text("Product" + i, menu, 0, 100 - i * 100);
			Button("Buy", gui.buyProducts[i].transform, 0, 0, ids[i]);
		}
		gui.buyFullVersion = Build.Obj("FullVersion", menu, 0, 0);
		gui.buyFullVerText = Build.Text("Text", gui.buyFullVersion.transform, 0, 60);
		Button("Buy", gui.buyFullVersion.transform, 0, 0, "BuyFullVersion");
		gui.buyText = Build.Text("BuyText", menu, 0, 200);
		Button("Exit", menu, 400, 200, "buyExit");
		// The buy menu starts hidden, children included.
		menu.gameObject.SetActiveRecursively(false);
	}

	static void AboutMenu(ChooseLevelGUI gui, Transform hud)
	{
		Transform menu = Build.Obj("AboutMenu", hud).transform;
		gui.aboutMenu = menu.gameObject;
		Button("Eula", menu, 0, 100, "show_eula");
		Button("Privacy", menu, 0, 0, "show_pp");
		Button("Terms", menu, 0, -100, "show_tos");
		Button("Exit", menu, 400, 200, "aboutExit");
		// Hidden at start, like the buy menu.
		menu.gameObject.SetActiveRecursively(false);
	}

	static void MessageBox(ChooseLevelGUI gui, Transform hud)
	{
		Transform box = Build.Obj("MessageBox", hud).transform;
		gui.msgBoxRoot = box.gameObject;
		// "Ok" and "No" both send msgNo. All three buttons get zOrder 10.
		Button("Ok", box, 0, -120, "msgNo").zOrder = 10;
		Button("Yes", box, -150, -120, "msgYes").zOrder = 10;
		Button("No", box, 150, -120, "msgNo").zOrder = 10;
		// The three message lines tl1 to tl3 fall at y 60, 10 and -40.
		for (int i = 1; i <= 3; i++)
		{
			Build.Text("tl" + i, box, 0, 110 - i * 50);
		}
	}

	static void Herbarium(ChooseLevelGUI gui)
	{
		Transform screen = Build.Obj("GrassScreen", null, GrassX, 0).transform;
		gui.grassScreenBlock = screen;
		gui.grassData = new ChooseLevelGUI.GrassData();
		gui.grassData.grassNoneMaterial = Build.Mat("grassNone");
		// The six herbs are spaced 150 apart, from x -375 to x 375, all on y 0.
		gui.grassData.grass1 = Grass("Grass1", screen, -375, "touchGrass1");
		gui.grassData.grass2 = Grass("Grass2", screen, -225, "touchGrass2");
		gui.grassData.grass3 = Grass("Grass3", screen, -75, "touchGrass3");
		gui.grassData.grass4 = Grass("Grass4", screen, 75, "touchGrass4");
		gui.grassData.grass5 = Grass("Grass5", screen, 225, "touchGrass5");
		gui.grassData.grassSuper = Grass("GrassSuper", screen, 375, "touchGrassSuper");
		Button("Back", screen, -400, 260, "backToLevelSelect");
	}

	/// <summary>
	/// A herb is a button with a tall 70 by 120 zone and a one-second animation with four clips on
	/// the button's own object. MenuWatch reads on or off from whichever of these clips is playing.
	/// </summary>
	static ChooseLevelGUI.GrassData.GrassObject Grass(string name, Transform screen, float x, string id)
	{
		TouchReactButton btn = Button(name, screen, x, 0, id);
		btn.zoneSize = new Vector2(70, 120);
		ChooseLevelGUI.GrassData.GrassObject grass = new ChooseLevelGUI.GrassData.GrassObject();
		grass.aniObj = Build.Anim(btn.gameObject, 1.0f, "idleEnabled", "idleDisabled", "toEnable", "toDisable");
		return grass;
	}

	/// <summary>
	/// The intro cut scene: one scene animation with its captions; the movie, as long as the scene, goes
	/// to the player stand-in.
	/// </summary>
	static void CutScene(ChooseLevelGUI gui)
	{
		// A static field, set to the 6-second length given to the scene animation below.
		IngameVideoPlayer.movieLength = 6.0f;
		gui.cutsceneScreenBlock = Build.Obj("CutsceneScreen", null, CutsceneX, 0).transform;
		gui.cutsceneSceneFolder = Build.Obj("Scenes", gui.cutsceneScreenBlock).transform;
		CutSceneController.CutSceneDescribe scene = new CutSceneController.CutSceneDescribe();
		scene.sceneAni = Build.Anim(Build.Obj("Scene1", gui.cutsceneSceneFolder), 6.0f, "scene1");
		scene.opacityTimings = new CutSceneController.CutSceneDescribe.OpacityTiming[0];
		scene.sceneText = new CutSceneController.TextSceneDescribe();
		scene.sceneText.textMesh1 = Build.Text("Caption1", gui.cutsceneSceneFolder, 0, -200);
		scene.sceneText.textMesh2 = Build.Text("Caption2", gui.cutsceneSceneFolder, 0, -250);
		scene.sceneText.texts = new CutSceneController.TextSceneDescribe.TextString[2];
		for (int i = 0; i < 2; i++)
		{
			scene.sceneText.texts[i] = new CutSceneController.TextSceneDescribe.TextString();
			// Caption i starts at i * 3 seconds and lasts 2, so they show from 0 to 2 and from 3
			// to 5, both inside the 6-second scene.
			scene.sceneText.texts[i].startTime = i * 3.0f;
			scene.sceneText.texts[i].timeLength = 2.0f;
			scene.sceneText.texts[i].str = "Caption " + (i + 1);
			scene.sceneText.texts[i].renderIndex = i;
		}
		// The controller sits on its own unparented object and holds a single scene.
		CutSceneController controller = Build.Obj("CutSceneController", null).AddComponent<CutSceneController>();
		controller.cutScenes = new CutSceneController.CutSceneDescribe[] { scene };
		// The cut scene's contents start hidden.
		gui.cutsceneSceneFolder.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// The achievements list: a slider panel whose lines ChooseLevelGUI makes from achLinePrefab. Awake
	/// moves it right by 512 less the camera's half width (480) and the pop-up by 512 more, so it
	/// rests off screen at x -512 and shows at x 0. The drag area leaves out the arrows on the right:
	/// a touch the slider takes ends in its snap, which would undo an arrow's scroll.
	/// </summary>
	static void Achievements(ChooseLevelGUI gui)
	{
		// Starts at -544. Awake's shift of 512 - 480 = 32 brings it to the resting x of -512.
		Transform view = Build.Obj("AchievementsView", null, -544, 0).transform;
		gui.achViewTransform = view;
		TouchReactSlider slider = view.gameObject.AddComponent<TouchReactSlider>();
		// The rect covers x -480 to 340 and y -320 to 320. The Up and Down buttons at x 400 lie
		// outside it.
		slider.activeRect = new Rect(-480, -320, 820, 640);
		slider.snapStepH = 164;
		// Reference panel for the slider, 40 below the view's centre.
		slider.refTransform = Build.Obj("VertPanel", view, 0, -40).transform;
		Button("Up", view, 400, 200, "achUp").zOrder = 5;
		Button("Down", view, 400, -200, "achDown").zOrder = 5;
		// Close sends the same id as the title's AchievementsButton.
		Button("Close", view, -400, 260, "achievView").zOrder = 5;

		// Line layout: the top text is at y 40, the check quad at x -300, and the two bottom texts
		// at y 0 and -40. MenuWatch finds "Check" as a sibling of "TopText".
		GameObject line = Build.Prefab("AchievementLine");
		Build.Text("TopText", line.transform, 0, 40);
		Build.Quad(Build.Obj("Check", line.transform, -300, 0));
		Build.Text("BottomText1", line.transform, 0, 0);
		Build.Text("BottomText2", line.transform, 0, -40);
		gui.achLinePrefab = line;
		// The whole achievements view starts hidden.
		view.gameObject.SetActiveRecursively(false);
	}
}

/// <summary>
/// The host's eye on the menu and the almanac: when the menu's state or what the camera shows has changed and then
/// held for a frame (not while it slides), one trace line with the state, the camera x, each level
/// tile in view (open or locked, stars), each herb in view (on or off) and the texts in view that are
/// not faded out ("[v]" before an achievement whose check mark shows).
/// </summary>
public class MenuWatch : MonoBehaviour
{
	/// <summary>
	/// last holds the most recently logged line. previous holds the line built on the frame before.
	/// </summary>
	string last = string.Empty;
	string previous = string.Empty;

	void LateUpdate()
	{
		Vector3 cam = transform.position;
		List<string> shown = new List<string>();
		// Every frame, all buttons and texts in the scene are scanned again.
		foreach (TouchReactButton btn in FindObjectsOfType(typeof(TouchReactButton)))
		{
			// launchLevel buttons are only the tile pictures, so the button's parent is the tile.
			if (btn.clickEvent.eventType == TouchReactButton.eTouchEventType.launchLevel && InView(btn.transform, cam))
			{
				Transform tile = btn.transform.parent;
				int stars = 0;
				for (int s = 1; s <= 3; s++)
				{
					// Transform.Find matches the exact name, so "StarSlot1_Empty" is never counted
					// as a star.
					Transform star = tile.Find("StarSlot" + s);
					stars += star != null && star.gameObject.active ? 1 : 0;
				}
				// A tile whose button is in the disable state reads "locked". Otherwise it reads
				// "open" with its count of active stars.
				shown.Add(tile.name + (btn.buttonState == TouchReactButton.eReactButtonState.disable ? " locked" : " open " + stars + " stars"));
			}
			else if (btn.animation != null && InView(btn.transform, cam))
			{
				shown.Add(btn.name + (btn.animation.IsPlaying("idleDisabled") || btn.animation.IsPlaying("toDisable") ? " off" : " on"));
			}
		}
		foreach (TextMesh text in FindObjectsOfType(typeof(TextMesh)))
		{
			Material mat = text.renderer.sharedMaterial;
			// Empty texts are skipped, as are texts out of view and texts whose material alpha is
			// 0. A text with no shared material counts as shown.
			if (text.text.Length > 0 && InView(text.transform, cam) && (mat == null || mat.color.a > 0))
			{
				Transform check = text.name == "TopText" ? text.transform.parent.Find("Check") : null;
				// Newlines become spaces so each report stays one log line.
				shown.Add((check != null && check.renderer.enabled ? "[v] " : "") + text.text.Replace("\n", " "));
			}
		}
		// Without a ChooseLevelGUI instance, the scene name stands in for the state.
		string state = ChooseLevelGUI.instance != null ? ChooseLevelGUI.instance.GetGUIState().ToString() : Engine.sceneName;
		string now = state + " at x " + cam.x + ": " + string.Join(" | ", shown.ToArray());
		// A line is logged only when it matches the previous frame's line and differs from the
		// last one logged. Frames A, B, B, B log B once, on the third frame. While the camera
		// slides, x changes every frame, so nothing is logged.
		if (now == previous && now != last)
		{
			last = now;
			Debug.Log("menu " + now);
		}
		previous = now;
	}

	/// <summary>
	/// True when the point lies strictly within 480 across and 320 up or down from the camera. A
	/// tile at x 2870 is in view of a camera at 3200, since 330 &lt; 480.
	/// </summary>
	static bool InView(Transform t, Vector3 cam)
	{
		Vector3 p = t.position;
		return Mathf.Abs(p.x - cam.x) < 480 && Mathf.Abs(p.y - cam.y) < 320;
	}
}
