// The level scenes: the objects every level holds (settings, path, player, camera, HUD, managers).
// Jobs that need dangers, pickups or triggers add them through the fields and helpers here.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one level's scene in code. BuildAll creates the objects every level holds in a fixed
/// order and keeps the main components in fields; Make then hands the builder and the level index
/// to the job classes, which add their own content through those fields. The ground comes from
/// length and heights: Path turns them into timeline nodes, and LevelDangers.Ground reads the same
/// heights, so both agree on the path's height at any x. Player runs late because it reads the
/// camera, grass and spawn point built before it.
/// </summary>
public class LevelBuilder
{
	/// <summary>
	/// The path's length; the level ends when the player passes it.
	/// </summary>
	public float length = 9000;

	/// <summary>
	/// The ground height at x = 1000 * i; from there it moves to the next height over 500 units.
	/// </summary>
	public float[] heights = { 0, 0, 60, 60, -40, 20, 20, 100, 40, 0, 0, 0 };

	/// <summary>
	/// The components the job classes reach through this builder; BuildAll sets each of them, so
	/// they are only usable after it has run.
	/// </summary>
	public LevelAttributes attributes;
	public PathTimeline path;
	public PlayerController player;
	public Transform spawnPoint;
	public ScrollingCamera cam;
	public GuiGameHud hud;
	public GrassGifManager grass;
	public DangerHelper dangers;

	public static LevelBuilder Make(int index)
	{
		// BuildAll runs before any job, so every field is set when a job reads it; each job gets
		// the index and decides for itself whether it applies (LevelDangers returns at once
		// outside 16 to 22).
		LevelBuilder level = new LevelBuilder();
		level.BuildAll();
		LevelPlayerJobs.Add(level, index);
		LevelDangers.Add(level, index);
		LevelScreens.Add(level, index);
		LevelTriggers.Add(level, index);
		return level;
	}

	public void BuildAll()
	{
		// The order below matters: spawnPoint, grass and the main camera must exist before Player,
		// which reads all three, and Hud must exist before Achievements, which parents its popup
		// to the HUD.
		Scenes.Settings();
		// The slow-motion list is an empty array, not null.
		new GameObject("TimeController").AddComponent<TimeController>().slowmoList = new TimeController.SlowMoEntity[0];
		Attributes();
		Path();
		spawnPoint = Build.Obj("SpawnPoint", null, 100, 0).transform;
		new GameObject("SoundEnvironment").AddComponent<SoundEnvironment>();
		Managers();
		Grass();
		new GameObject("LevelCompleteEvent").AddComponent<LevelCompleteEvent>();
		MainCamera();
		Hud();
		Player();
		// These links need both the player and the objects they point from, so they can only
		// follow Player.
		path.player = player;
		path.cam = cam.camera;
		grass.target = player.transform;
		Liftup();
		Achievements();
	}

	/// <summary>
	/// The rising score messages (a respawn with points left shows one).
	/// </summary>
	void Liftup()
	{
		LiftupMessage liftup = Build.Add<LiftupMessage>("LiftupMessage", null, 0, 0);
		liftup.sound = Build.Sound("liftup");
		// The list's size comes from LiftupMessage's own field; each slot gets a fresh entry and a
		// hidden text mesh under the message object.
		for (int i = 0; i < liftup.list.Length; i++)
		{
			liftup.list[i] = new LiftupMessage.LiftupMessageEntity();
			liftup.list[i].textMesh = Build.Text("Liftup" + i, liftup.transform, 0, 0);
			liftup.list[i].textMesh.gameObject.active = false;
		}
	}

	/// <summary>
	/// The achievement pop-up on the HUD camera, below the screen's top, and the collector of feats.
	/// </summary>
	void Achievements()
	{
		AchievementSystem popup = Build.Add<AchievementSystem>("AchievementPopup", hud.transform, 0, 220);
		// Build.Add sets only x and y, so the z of 60 is set here. It puts the popup deeper than
		// the HUD's other children, which sit at local z 0.
		popup.transform.localPosition = new Vector3(0, 220, 60);
		popup.refText = Build.Text("AchievementText", popup.transform, 0, 0);
		popup.refBackRenderer = Build.Quad(Build.Obj("AchievementBack", popup.transform));
		popup.refCheckRenderer = Build.Quad(Build.Obj("AchievementCheck", popup.transform, -200, 0));
		popup.backTextureAchievement = Build.Tex();
		popup.backTextureEncounter = Build.Tex();
		popup.backTextureEncounter2 = Build.Tex();
		new GameObject("AchievementCollector").AddComponent<AchievementCollector>();
	}

	void Attributes()
	{
		attributes = new GameObject("LevelAttributes").AddComponent<LevelAttributes>();
		// The bounds run from x -400 to x length, and from y -600 to y 1000. With length 9000 the
		// width is 9400, so xMax is 9000.
		attributes.bounds = new Rect(-400, -600, length + 400, 1600);
		// Six flags, the same count as the models Player builds.
		attributes.skinEnabled = new bool[] { true, true, true, false, true, false };
		attributes.crystalQuantity = 10;
		attributes.seedQuantity = 1;
		attributes.enemyQuantity = 1;
	}

	void Path()
	{
		path = new GameObject("PathTimeline").AddComponent<PathTimeline>();
		path.leftBoundOffset = -2000;
		path.rightBoundOffset = 2000;
		path.layer1Nodes = new PathLayerNode[0];
		path.layer2Nodes = new PathLayerNode[0];
		// One node for each 1000 units of length, plus one more. With length 9000 that makes 10
		// nodes, covering x 0 to 10000.
		int count = Mathf.CeilToInt(length / 1000) + 1;
		path.nodes = new PathTimelineNode[count];
		for (int i = 0; i < count; i++)
		{
			// Node i ramps from heights[i] to heights[i + 1] over its first 500 units, then stays
			// flat. For example, node 3 starts at x 3000 at height 60, reaches -40 at x 3500 and
			// holds -40 to x 4000.
			float h0 = Height(i);
			float h1 = Height(i + 1);
			PathTimelineNode node = new PathTimelineNode();
			node.eType = EPathNodeType.jaggy;
			node.left = i * 1000;
			node.width = 1000;
			node.keys = new Vector2[] { new Vector2(0, h0), new Vector2(500, h1), new Vector2(1000, h1) };
			path.nodes[i] = node;
		}
	}

	float Height(int i)
	{
		// Past the end of heights the last height repeats, so a node count above the array's
		// length still gets a height.
		return heights[Mathf.Min(i, heights.Length - 1)];
	}

	void Managers()
	{
		dangers = new GameObject("DangerHelper").AddComponent<DangerHelper>();
		// The list stays empty here; for levels 16 to 22 LevelDangers replaces it with its list,
		// sorted by x.
		dangers.dangerList = new DangerObject[0];
		Build.Obj("TempDangers", dangers.transform);
		new GameObject("RestartObjectsList").AddComponent<RestartObjectsList>();
	}

	void Grass()
	{
		grass = new GameObject("GrassGifManager").AddComponent<GrassGifManager>();
		grass.materials = new Material[] { Build.Mat("grass") };
		grass.grassList = new GrassGifManager.GrassGif[3];
		for (int i = 0; i < grass.grassList.Length; i++)
		{
			GrassGifManager.GrassGif gif = new GrassGifManager.GrassGif();
			// Each frame covers a quarter of the texture in both directions; Frames steps across u
			// by the same quarter.
			gif.uvWidthHeight = new Vector2(0.25f, 0.25f);
			// The third grass grows through two frames and sways through three.
			gif.growFrame = Frames(i == 2 ? 2 : 1);
			// Both frame lists come from Frames, so the third grass gets frames at u 0, 0.25 and
			// 0.5, and the others get only u 0.
			gif.idleFrame = Frames(i == 2 ? 3 : 1);
			grass.grassList[i] = gif;
		}
		// Herbal order as the herbarium masks count them: 0 usual, 1 bad, 2-5 seeds, 6 super, 7 extra.
		string[] ids = { "usual", "bad", "herbal2", "herbal3", "herbal4", "herbal5", "super", "extra" };
		grass.herbals = new GrassGifManager.HerbalSet[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			grass.herbals[i] = new GrassGifManager.HerbalSet();
			grass.herbals[i].id = ids[i];
			grass.herbals[i].butterflyMaterial = Build.Mat("butterfly_" + ids[i]);
		}
		grass.flowers = new FlowersManager();
		grass.flowers.materials = new Material[] { Build.Mat("flowers") };
		grass.flowers.sprites = new FlowersManager.FlowerSprite[0];
		grass.butterfly = new ButterflyManager();
		grass.butterfly.material = Build.Mat("butterfly");
		// The number of tracks comes from ButterflyManager's own array; every track gets the same
		// curves.
		for (int i = 0; i < grass.butterfly.tracks.Length; i++)
		{
			ButterflyManager.FlyTrack track = new ButterflyManager.FlyTrack();
			// Each curve moves linearly from its first value to its second over times 0 to 1. The
			// scale curve is flat at 20.
			track.xPos = Curve(0, 150);
			track.yPos = Curve(0, 200);
			track.zAngle = Curve(0, 0.5f);
			track.xAngle = Curve(0, 60);
			track.scale = Curve(20, 20);
			grass.butterfly.tracks[i] = track;
		}
		grass.extraGrassSound = Build.Sound("extraGrass");
	}

	static GrassGifManager.GrassGif.GrassFrame[] Frames(int count)
	{
		GrassGifManager.GrassGif.GrassFrame[] frames = new GrassGifManager.GrassGif.GrassFrame[count];
		for (int i = 0; i < count; i++)
		{
			frames[i] = new GrassGifManager.GrassGif.GrassFrame();
			// Frame i starts at u 0.25 * i on the top row. A count above 4 would run past the
			// texture's width.
			frames[i].uv = new Vector2(0.25f * i, 0);
		}
		return frames;
	}

	static AnimationCurve Curve(float from, float to)
	{
		// Two keys, at time 0 and time 1; Unity evaluates the curve between them.
		return new AnimationCurve(new Keyframe(0, from), new Keyframe(1, to));
	}

	void MainCamera()
	{
		UnityEngine.Camera camera = Scenes.MainCamera("Main Camera", 0, 0, -800, false);
		camera.gameObject.AddComponent<CameraShake>();
		cam = camera.gameObject.AddComponent<ScrollingCamera>();
		cam.afterUpdatedObjects = new AfterCameraUpdated[0];
		cam.listOfObjectsForVisibleActivation2 = new ObjectEnabledByDistance[0];
		// One template for each BaseCamera.ECameraZoomingType before none, in its order.
		float[] scales = { 1.3f, 1.1f, 0.9f, 1.2f, 1.2f, 1.2f, 0.9f, 1.2f, 1.4f };
		float[] times = { 1.0f, 0, 0, 0.3f, 0, 1.0f, 0, 0, 0 };
		cam.zooming.templates = new ScrollingCamera.CameraZoomingParams[scales.Length];
		// Template i takes the name of zooming type i, with scales[i] and times[i]. The two arrays
		// must stay the same length, or indexing times fails. For example, template 0 gets scale
		// 1.3 and time 1.0.
		for (int i = 0; i < scales.Length; i++)
		{
			ScrollingCamera.CameraZoomingParams zoom = new ScrollingCamera.CameraZoomingParams();
			zoom.id = ((BaseCamera.ECameraZoomingType)i).ToString();
			zoom.scale = scales[i];
			zoom.time = times[i];
			cam.zooming.templates[i] = zoom;
		}
	}

	/// <summary>
	/// The HUD on its own orthographic camera far below the level, with its four screens.
	/// </summary>
	void Hud()
	{
		GameObject go = Build.Obj("GuiGameHud", null);
		// The HUD object sits far below the level; the HUD camera renders everything from here.
		go.transform.position = new Vector3(0, -10000, -100);
		UnityEngine.Camera camera = go.AddComponent<UnityEngine.Camera>();
		camera.orthographic = true;
		// The orthographic size is half the view's height, so the HUD camera shows y -320 to 320
		// around the HUD. The score at y 280 and the progress bar at y 300 sit near the top.
		camera.orthographicSize = 320;
		// Depth 1 draws this camera after any camera of lower depth, so the HUD appears over them.
		camera.depth = 1;
		hud = go.AddComponent<GuiGameHud>();
		Transform t = go.transform;
		hud.accelParam = new GuiGameHud.AccelerationParameters();
		hud.joystickVertical = new GuiGameHud.JoystickParams();
		hud.buttonGrass = HudButton("grass", 12, 40);
		hud.buttonSpeedup = HudButton("speedup", 25, 15);
		hud.buttonEagle = HudButton("eagle", 88, 15);
		hud.buttonBoar = HudButton("boar", 12, 15);
		hud.buttonPause = HudButton("pause", 6, 92);
		hud.buttonUp = HudButton("up", 75, 35);
		hud.buttonDown = HudButton("down", 75, 12);
		hud.buttonPwrUpGhost = HudButton("ghost", 92, 88);
		hud.preRenderedList = new InnerRenderingObject[0];
		hud.ghostProgress = GhostProgress(t);
		// The ghost ring is both its own field and the only post-rendered object.
		hud.postRenderedList = new InnerRenderingObject[] { hud.ghostProgress };
		hud.messageString = new GuiGameHud.MessageString();
		hud.messageString.textMesh = Build.Text("Message", t, 0, 200);
		hud.messageString.textMesh.gameObject.active = false;
		hud.grassTextMesh = Build.Text("GrassCounter", t, -300, 280);
		hud.berryPicture = Build.Quad(Build.Obj("Berry", t, -380, 280));
		hud.berryBlinkMaterial = hud.berryPicture.material;
		// The score's text mesh and its CounterUI share one object.
		hud.scoreCounter = Build.Text("Score", t, 300, 280).gameObject.AddComponent<CounterUI>();
		Build.Obj("HUDUnlockContent", t).AddComponent<GUIText>();
		hud.levelProgress = LevelProgress(t);

		hud.pauseScreen = Pause(t);
		hud.levelCompleteScreen = Statistic(t);
		PowerUpScreen powerUp = Build.Add<PowerUpScreen>("PowerUpScreen", t, 0, 0);
		powerUp.refAnimation = Build.Anim(powerUp.gameObject, 1.0f, "powerUpHelp");
		hud.powerUpScreen = powerUp;
		// Created bare here; on the poacher level LevelDangers casts it back to ScreenQTE and adds
		// the tap button and the alternate player.
		hud.qteScreen = Build.Add<ScreenQTE>("QteScreen", t, 0, 0);
	}

	/// <summary>
	/// The level's progress bar at the top: a 400 by 20 back quad, whose size the bar takes.
	/// </summary>
	static ProgressBar LevelProgress(Transform hud)
	{
		ProgressBar bar = Build.Add<ProgressBar>("LevelProgress", hud, 0, 300);
		MeshFilter back = Build.Obj("Back", bar.transform).AddComponent<MeshFilter>();
		// The four corners of a 400 by 20 rectangle centred on the bar's back object, which sits
		// at y 300, so the bar spans y 290 to 310.
		back.mesh.vertices = new Vector3[] { new Vector3(-200, -10, 0), new Vector3(-200, 10, 0), new Vector3(200, -10, 0), new Vector3(200, 10, 0) };
		// Vertices must be set before triangles, since Unity checks triangle indices against the
		// vertex count. The two triangles, (0, 1, 2) and (1, 3, 2), share the diagonal from vertex
		// 1 to vertex 2.
		back.mesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
		Build.Quad(back.gameObject);
		bar.backMesh = back;
		bar.progressMaterial = Build.Mat("progress");
		return bar;
	}

	/// <summary>
	/// The ring over the ghost button: the banked gems towards the next ghost, and its text the
	/// ghosts they buy.
	/// </summary>
	static ProgressOnButton GhostProgress(Transform hud)
	{
		// Build.Text supplies the renderer and the text mesh, and the ring sits on the same
		// object.
		ProgressOnButton ring = Build.Text("GhostProgress", hud, 0, 0).gameObject.AddComponent<ProgressOnButton>();
		// Ties the ring to the ghost button, whose button parameters are set in Hud.
		ring.buttonId = GuiGameHud.eButtonID.powerUpGhost;
		ring.progressMaterial = Build.Mat("ghostProgress");
		ring.backMaterial = Build.Mat("ghostBack");
		return ring;
	}

	static GuiGameHud.ButtonParams HudButton(string name, float x, float y)
	{
		GuiGameHud.ButtonParams btn = new GuiGameHud.ButtonParams();
		// The button's position is stored as given; this method applies no conversion to it.
		btn.pos = new Vector2(x, y);
		btn.imageMaterial = Build.Mat("button_" + name);
		btn.imageOff = Build.Tex();
		btn.imageOn = Build.Tex();
		btn.imageDisable = Build.Tex();
		return btn;
	}

	static PauseScreen Pause(Transform hud)
	{
		PauseScreen screen = Build.Add<PauseScreen>("PauseScreen", hud, 0, 0);
		Transform t = screen.transform;
		PauseScreen.PauseNodes nodes = new PauseScreen.PauseNodes();
		nodes.backFillerRenderer = Build.Quad(Build.Obj("BackFiller", t));
		// Each filled star shares its position with its empty counterpart: -100 and 100 at height
		// 100, and 0 at height 120.
		nodes.star1 = Build.Obj("Star1", t, -100, 100).transform;
		nodes.star1Empty = Build.Obj("Star1Empty", t, -100, 100).transform;
		nodes.star2 = Build.Obj("Star2", t, 0, 120).transform;
		nodes.star2Empty = Build.Obj("Star2Empty", t, 0, 120).transform;
		nodes.star3 = Build.Obj("Star3", t, 100, 100).transform;
		nodes.star3Empty = Build.Obj("Star3Empty", t, 100, 100).transform;
		nodes.levelLabel = Build.Text("LevelLabel", t, 0, 200);
		nodes.buttonMenuFern = Fern("MenuFern", t, -300);
		nodes.buttonReplayFern = Fern("ReplayFern", t, 0);
		nodes.buttonNextFern = Fern("NextFern", t, 300);
		screen.nodeList = nodes;
		screen.buttonNextImage = Build.Tex();
		screen.buttonReplayImage = Build.Tex();
		screen.buttonMenuImage = Build.Tex();
		return screen;
	}

	/// <summary>
	/// A screen's menu, replay or next button, which the screen scales as it shows.
	/// </summary>
	static Transform Fern(string name, Transform screen, float x)
	{
		return Build.Quad(Build.Obj(name, screen, x, -200)).transform;
	}

	static StatisticScreen Statistic(Transform hud)
	{
		StatisticScreen screen = Build.Add<StatisticScreen>("StatisticScreen", hud, 0, 0);
		Transform t = screen.transform;
		StatisticScreen.StatisticNodes nodes = new StatisticScreen.StatisticNodes();
		nodes.backFillerRenderer = Build.Quad(Build.Obj("BackFiller", t));
		// Each star, its effect and its empty outline share a position; the star and the effect
		// each get one half-second clip.
		nodes.star1 = Build.Anim(Build.Obj("Star1", t, -100, 100), 0.5f, "star");
		nodes.starFx1 = Build.Anim(Build.Obj("StarFx1", t, -100, 100), 0.5f, "fx");
		nodes.star1Empty = Build.Obj("Star1Empty", t, -100, 100).transform;
		nodes.star2 = Build.Anim(Build.Obj("Star2", t, 0, 120), 0.5f, "star");
		nodes.starFx2 = Build.Anim(Build.Obj("StarFx2", t, 0, 120), 0.5f, "fx");
		nodes.star2Empty = Build.Obj("Star2Empty", t, 0, 120).transform;
		nodes.star3 = Build.Anim(Build.Obj("Star3", t, 100, 100), 0.5f, "star");
		nodes.starFx3 = Build.Anim(Build.Obj("StarFx3", t, 100, 100), 0.5f, "fx");
		nodes.star3Empty = Build.Obj("Star3Empty", t, 100, 100).transform;
		nodes.stampNewRecord = Build.Obj("StampNewRecord", t, 250, 0).transform;
		nodes.stampUnlockLevel = Build.Obj("StampUnlockLevel", t, 250, 0).transform;
		// The four score texts are children of this folder, so moving or disabling the folder
		// carries them all.
		nodes.scoreLabelsFolder = Build.Obj("ScoreLabels", t).transform;
		nodes.scoreLabel = Build.Text("ScoreLabel", nodes.scoreLabelsFolder, -100, 0);
		nodes.scoreValue = Build.Text("ScoreValue", nodes.scoreLabelsFolder, 100, 0);
		nodes.recordValue = Build.Text("RecordValue", nodes.scoreLabelsFolder, 100, -50);
		nodes.scoreResult = Build.Text("ScoreResult", nodes.scoreLabelsFolder, 0, -100);
		nodes.levelFolder = Build.Obj("LevelFolder", t).transform;
		nodes.levelLabel = Build.Text("LevelLabel", nodes.levelFolder, 0, 200);
		nodes.buttonMenuFern = Fern("MenuFern", t, -300);
		nodes.buttonReplayFern = Fern("ReplayFern", t, 0);
		nodes.buttonNextFern = Fern("NextFern", t, 300);
		// The number of limits comes from StatisticNodes' own array; limit i sits at x -100 + 100
		// * i, so -100, 0 and 100, below the stars at y 60.
		for (int i = 0; i < nodes.starLimit.Length; i++)
		{
			nodes.starLimit[i] = Build.Text("StarLimit" + (i + 1), t, -100 + 100 * i, 60);
		}
		screen.nodeList = nodes;
		screen.sounds = new StatisticScreen.StatisticSounds();
		screen.sounds.stampSound = Build.Sound("stamp");
		screen.sounds.scoreCounterSound = Build.Sound("scoreCounter");
		screen.sounds.starSound1 = Build.Sound("star1");
		screen.sounds.starSound2 = Build.Sound("star2");
		screen.sounds.starSound3 = Build.Sound("star3");
		screen.buttonNextImage = Build.Tex();
		screen.buttonReplayImage = Build.Tex();
		screen.buttonMenuImage = Build.Tex();
		return screen;
	}

	/// <summary>
	/// The player: one model a form (EPlayerSkin order) with the clips PlayerController names.
	/// </summary>
	void Player()
	{
		GameObject go = Build.Obj("Player", null);
		// The spawn point has no parent, so its world position is (100, 0, 0).
		go.transform.position = spawnPoint.position;
		go.tag = "Player";
		CharacterController controller = go.AddComponent<CharacterController>();
		// The capsule spans y 0 to 180 above the player's origin, so the player's feet are at the
		// origin. Model gives Man the same 180 and half-height center.
		controller.radius = 30;
		controller.height = 180;
		controller.center = new Vector3(0, 90, 0);
		player = go.AddComponent<PlayerController>();
		PlayerAnimation animation = go.AddComponent<PlayerAnimation>();
		ModelSwaper swaper = go.AddComponent<ModelSwaper>();
		PlayerSoundList sounds = go.AddComponent<PlayerSoundList>();
		Transform t = go.transform;
		CameraShake shaker = cam.GetComponent<CameraShake>();

		player.spawnPoint = spawnPoint;
		player.cameraShaker = shaker;
		player.grassManager = grass;
		player.commonBehaviour = new PlayerController.CommonBehaviour();
		player.eagleBehaviour = new PlayerController.EagleBehaviour();
		player.starBehaviour = new PlayerController.StarBehaviour();
		player.ghostBehaviour = new PlayerController.GhostBehaviour();
		player.manBehaviour = new PlayerController.ManBehaviour();
		player.boarBehaviour = new PlayerController.BoarBehaviour();
		player.timing = new PlayerController.Timing();
		player.whiteTex = Build.Tex();
		player.startLevelSound = Build.Sound("startLevel");
		player.startLevelFx = Build.Obj("StartLevelFx", t);
		player.endLevelFx = Build.Obj("EndLevelFx", t);
		// The black screen is a child of the camera, so it follows the camera.
		player.blackScreen = Build.Quad(Build.Obj("BlackScreen", cam.transform)).gameObject;

		EffectControl skinFx = Build.Add<EffectControl>("SkinSwitchFx", t, 0, 0);
		// The effect is a template kept outside the scene, as Build.Prefab makes.
		skinFx.effectInstance = Build.Prefab("SkinSwitchEffect");
		skinFx.transformForPosition = t;
		player.commonBehaviour.effectOfSkinSwitch = skinFx;

		PlayerController.ManBehaviour man = player.manBehaviour;
		GameObject particles = Build.Obj("GrowParticles", t, 40, 60);
		// A legacy emitter; the animator added next must sit on the same object to act on its
		// particles.
		man.growParticleSystem = particles.AddComponent<ParticleEmitter>();
		particles.AddComponent<ParticleAnimator>();
		man.glowSprite1 = Build.Add<SpriteObject>("HandGlow1", t, 40, 80);
		man.glowSprite2 = Build.Add<SpriteObject>("HandGlow2", t, 40, 80);
		man.glowSprite1Material = Build.Mat("handGlow");
		// The first glow sprite uses the same material object that is stored for the man; the
		// second gets its own.
		man.glowSprite1.material = man.glowSprite1Material;
		man.glowSprite2.material = Build.Mat("handGlow2");
		man.dyingSpriteMaterial = Build.Mat("dying");
		man.dyingBegColor = Color.green;
		man.dyingEndColor = Color.black;
		player.boarBehaviour.attackTrailRoot = Build.Obj("AttackTrail", t, 60, 40).transform;
		player.boarBehaviour.slowMoAttackSound = Build.Sound("slowMoAttack");

		swaper.playerController = player;
		swaper.cameraShaker = shaker;
		swaper.models = new ModelSwaper.ModelDescribe[] {
			Model(t, EPlayerSkin.Man, EPlayerState.manRun, 1.5f, "run", "action", "dying", "fall", "ground",
				"manGroundAction", "firstSpawn", "death", "manDeathThorn", "manDeathImpact", "manWeakDeath"),
			Model(t, EPlayerSkin.Eagle, EPlayerState.eagleFly, 1.0f, "EagleFly", "EagleUp", "EagleDown", "EagleDeath",
				"EagleDeathThorn"),
			Model(t, EPlayerSkin.Boar, EPlayerState.boarRun, 0.8f, "boarRun", "boarPrepare", "boarSpeedup",
				"boarAttack", "boarFall", "boarGround", "boarDeathThorn", "boarDeathFall", "boarDeathImpact"),
			Model(t, EPlayerSkin.Dragon, EPlayerState.manRun, 1.0f, "dragonFly"),
			Model(t, EPlayerSkin.Ghost, EPlayerState.ghostStart, 1.0f, "ghostStart", "ghostFly"),
			Model(t, EPlayerSkin.Star, EPlayerState.starFly, 1.0f, "starFly", "starDeath"),
		};

		// The looped clips; the rest play once (the intro waits for "firstSpawn" to end).
		string[] loops = { "run", "action", "dying", "fall", "manGroundAction", "EagleFly", "EagleUp", "EagleDown",
			"boarRun", "boarPrepare", "boarSpeedup", "boarFall", "dragonFly", "ghostFly", "starFly" };
		// Iterating an Animation yields its clip states, so each model's clips become one
		// describer each: 30 in all, since no two forms share a clip name. A clip name in loops
		// gets Loop ("run", for example); any other name gets Once ("death", for example).
		List<PlayerAnimation.AnimationDescriber> set = new List<PlayerAnimation.AnimationDescriber>();
		foreach (ModelSwaper.ModelDescribe model in swaper.models)
		{
			foreach (AnimationState state in model.skinObj.animation)
			{
				PlayerAnimation.AnimationDescriber d = new PlayerAnimation.AnimationDescriber();
				d.animationName = state.name;
				d.wrapMode = Array.IndexOf(loops, state.name) >= 0 ? WrapMode.Loop : WrapMode.Once;
				d.toAnim = new PlayerAnimation.Ani2Ani[0];
				set.Add(d);
			}
		}
		animation.animSet = set.ToArray();

		sounds.soundFolder = Build.Obj("Sounds", t).transform;
		// One entry for each id below none, placed at the id's index. The name comes from
		// PlayerSoundList, and the clip is named after the enum value.
		sounds.soundList = new SoundDescribe[(int)ePlayerSoundID.none];
		for (int i = 0; i < sounds.soundList.Length; i++)
		{
			ePlayerSoundID id = (ePlayerSoundID)i;
			sounds.soundList[i] = new SoundDescribe();
			sounds.soundList[i].id = PlayerSoundList.GetSoundNameFromId(id);
			sounds.soundList[i].sound = Build.Sound(id.ToString());
			// Only these three ids loop.
			sounds.soundList[i].loop = id == ePlayerSoundID.grassGrow || id == ePlayerSoundID.vasyaFly || id == ePlayerSoundID.manPoison;
		}
	}

	/// <summary>
	/// A form's model: a child named after the form holding the clips and a skinned mesh.
	/// </summary>
	static ModelSwaper.ModelDescribe Model(Transform player, EPlayerSkin skin, EPlayerState state, float length, params string[] clips)
	{
		// The child is named after the form, so ManGroundAction clips live under "Man".
		// LevelDangers finds "Man", "Eagle" and "Boar" by these names when it adds the arrow
		// bones.
		GameObject go = Build.Obj(skin.ToString(), player);
		Build.Anim(go, length, clips);
		SkinnedMeshRenderer mesh = Build.Obj("Mesh", go.transform).AddComponent<SkinnedMeshRenderer>();
		// Material names join the form's name with the part, for example "ManBody" and "ManHead".
		mesh.materials = new Material[] { Build.Mat(skin + "Body"), Build.Mat(skin + "Head") };
		ModelSwaper.ModelDescribe model = new ModelSwaper.ModelDescribe();
		model.id = skin.ToString().ToLower();
		model.skinObj = go;
		model.playerState = state;
		model.colliderRadius = 30;
		// Man's collider is 180 tall; every other form's is 90, with its center at half the
		// height. For example, the Eagle's center is at y 45.
		model.colliderHeight = skin == EPlayerSkin.Man ? 180 : 90;
		model.colliderCenter = new Vector3(0, model.colliderHeight * 0.5f, 0);
		return model;
	}
}
