// What the levels hold for level triggers, sounds, backdrop and effects (jobs 26 to 28):
// Level2_1 the triggers and event executors, Level2_2 the sounds, Level2_3 the backdrop and effects,
// each placed along the path so the running player enters them; Level2_4 the triggers again before a
// killing wall.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LevelTriggers
{
	public const int TriggerLevel = 8;
	public const int SoundLevel = 9;
	public const int BackdropLevel = 10;
	public const int RespawnLevel = 11;

	public static void Add(LevelBuilder level, int index)
	{
		if (index == TriggerLevel)
		{
			Triggers(level);
		}
		else if (index == RespawnLevel)
		{
			// The same triggers with a wall at 5500 that kills the running man: after each respawn
			// at the start the triggers before the wall fire again.
			Triggers(level);
			PathTimelineNode node = level.path.nodes[5];
			node.keys = new Vector2[] { new Vector2(0, 20), new Vector2(500, 20), new Vector2(501, 320), new Vector2(1000, 320) };
		}
		else if (index == SoundLevel)
		{
			Sounds(level);
		}
		else if (index == BackdropLevel)
		{
			Backdrop(level);
		}
	}

	/// <summary>
	/// An animated prop: its clips and a skinned mesh child, as the animated scenery holds.
	/// </summary>
	static Animation Prop(string name, float x, float y, float length, params string[] clips)
	{
		GameObject go = Build.Obj(name, null, x, y);
		Build.Obj("Mesh", go.transform).AddComponent<SkinnedMeshRenderer>().material = Build.Mat(name);
		return Build.Anim(go, length, clips);
	}

	static MeshRenderer Quad(string name, Transform parent, float x, float y)
	{
		return Build.Quad(Build.Obj(name, parent, x, y));
	}

	/// <summary>
	/// Logs "label: value" each time a watched value changes, so a run shows what the level's
	/// objects do.
	/// </summary>
	public class Watch : MonoBehaviour
	{
		public readonly List<KeyValuePair<string, Func<string>>> items = new List<KeyValuePair<string, Func<string>>>();
		readonly Dictionary<int, string> last = new Dictionary<int, string>();
		readonly Dictionary<int, Func<string>> changes = new Dictionary<int, Func<string>>();

		readonly Dictionary<string, int> every = new Dictionary<string, int>();

		public void Add(string label, Func<string> value)
		{
			items.Add(new KeyValuePair<string, Func<string>>(label, value));
		}

		/// <summary>
		/// A value logged as "label was -> now" and what tail gives then (if any), from first on.
		/// </summary>
		public void Add(string label, string first, Func<string> value, Func<string> tail)
		{
			last[items.Count] = first;
			changes[items.Count] = tail ?? (() => "");
			Add(label, value);
		}

		/// <summary>
		/// A value that changes all the time, looked at every this many frames only.
		/// </summary>
		public void Add(string label, int frames, Func<string> value)
		{
			every[label] = frames;
			Add(label, value);
		}

		void LateUpdate()
		{
			// By index, as a value may add items (they are looked at in the same frame).
			for (int i = 0; i < items.Count; i++)
			{
				KeyValuePair<string, Func<string>> item = items[i];
				int n;
				if (every.TryGetValue(item.Key, out n) && Engine.frame % n != 1)
				{
					continue;
				}
				string v = item.Value();
				string old;
				if (!last.TryGetValue(i, out old) || old != v)
				{
					last[i] = v;
					Func<string> tail;
					Debug.Log("[frame " + Engine.frame + "] " + item.Key
						+ (changes.TryGetValue(i, out tail) ? " " + old + " -> " + v + tail() : ": " + v));
				}
			}
		}
	}

	public static Watch NewWatch()
	{
		return new GameObject("Watch").AddComponent<Watch>();
	}

	static string On(GameObject go)
	{
		return go.active ? "shown" : "hidden";
	}

	static string Playing(Animation anim)
	{
		foreach (AnimationState s in anim)
		{
			if (s.enabled)
			{
				return s.name + (anim.gameObject.active ? "" : " (hidden)");
			}
		}
		return anim.gameObject.active ? "still" : "hidden";
	}

	static string Sound(AudioSource src)
	{
		return src == null ? "none" : (src.isPlaying ? "playing" : "stopped") + " vol " + src.volume.ToString("0.##");
	}

	static string Step(float v, float step)
	{
		return (Mathf.Round(v / step) * step).ToString("0.##");
	}

	static string Pos(Transform t, float step)
	{
		return Step(t.position.x, step) + "," + Step(t.position.y, step);
	}

	/// <summary>
	/// The clips playing under a folder of sound sources.
	/// </summary>
	static string Playing(Transform folder)
	{
		string s = "";
		foreach (AudioSource src in folder.GetComponentsInChildren<AudioSource>())
		{
			if (src.isPlaying)
			{
				s += (s == "" ? "" : ", ") + src.clip.name;
			}
		}
		return s == "" ? "none" : s;
	}

	// ---- job 26: triggers ----

	static void Triggers(LevelBuilder level)
	{
		Watch w = NewWatch();
		Transform player = level.player.transform;

		// An animation trigger opening two doors half a second apart; the first door's clip runs an
		// event chain: a sound, then an image switch, then a camera shake.
		AnimationTrigger doors = Build.Trigger<AnimationTrigger>("AnimationTrigger", 700);
		Animation door1 = Prop("Door1", 900, 0, 1.0f, "open");
		Animation door2 = Prop("Door2", 1000, 0, 1.0f, "open");
		doors.list = new AnimationTrigger.AnimationEntity[] { Entity(door1, "open", 0), Entity(door2, "open", 0.5f) };
		doors.sound = Build.Sound("doorCreak");
		// The eventer listens by its list of names, its single name left blank as the inspector saves it.
		AnimationEventer eventer = door1.gameObject.AddComponent<AnimationEventer>();
		eventer.listenerAnimation = door1;
		eventer.animNames = new string[] { "open" };
		LevelDangers.Serialized(eventer, 0);
		SoundExecutor soundExec = Build.Add<SoundExecutor>("SoundExecutor", door1.transform, 0, 0);
		soundExec.sound = Build.Sound("doorBang");
		SwitchImageExecutor imageExec = Build.Add<SwitchImageExecutor>("SwitchImageExecutor", null, 1100, 200);
		imageExec.refRenderer = Build.Quad(imageExec.gameObject);
		imageExec.refRenderer.material.mainTexture = Build.Tex();
		imageExec.textures = new Texture2D[] { Build.Tex(), Build.Tex() };
		imageExec.shaderForSwitcher = Shader.Find("Blend2Textures");
		CamShakerExecutor shakeExec = Build.Add<CamShakerExecutor>("CamShakerExecutor", null, 1100, 0);
		shakeExec.camShakeType = ECameraShakeType.ground;
		soundExec.nextExecutor = imageExec;
		imageExec.nextExecutor = shakeExec;
		AnimationEventer.AniEventDescribe ev = new AnimationEventer.AniEventDescribe();
		ev.timeStart = 0.2f;
		ev.executor = soundExec;
		eventer.executes = new AnimationEventer.AniEventDescribe[] { ev };
		w.Add("door1", () => Playing(door1));
		w.Add("door2", () => Playing(door2));
		w.Add("picture", () => imageExec.refRenderer.material.shader.name + " blend " + Step(imageExec.refRenderer.material.GetFloat("_Blend"), 0.5f));

		// Shakes a bush only while the man runs or grows grass.
		AnimationTriggerStateFiltred bush = Build.Trigger<AnimationTriggerStateFiltred>("AnimationTriggerStateFiltred", 1100);
		Animation bushAnim = Prop("Bush", 1200, 0, 0.5f, "shake");
		bush.list = new AnimationTrigger.AnimationEntity[] { Entity(bushAnim, "shake", 0) };
		bush.stateFilterList = new EPlayerState[] { EPlayerState.manRun, EPlayerState.manAction };
		w.Add("bush", () => Playing(bushAnim));

		// A moment after the player passes, a bird flies ahead of him for 400 units and lands, then a
		// second bird sits for half a second.
		AnimationChainTrigger chain = Build.Trigger<AnimationChainTrigger>("AnimationChainTrigger", 1500);
		Animation bird = Prop("Bird", 1500, 300, 1.0f, "fly", "land");
		bird["fly"].wrapMode = WrapMode.Loop;
		Animation bird2 = Prop("Bird2", 2100, 0, 1.0f, "sit");
		AnimationChainTrigger.AnimationEntity fly = ChainEntity(bird, "fly");
		fly.followLength = 400;
		fly.objOffset = new Vector2(0, 100);
		fly.sound = Build.Sound("wings");
		fly.soundInterval = 0.5f;
		AnimationChainTrigger.AnimationEntity sit = ChainEntity(bird2, "sit");
		sit.timeOut = 0.5f;
		chain.list = new AnimationChainTrigger.AnimationEntity[] { fly, ChainEntity(bird, "land"), sit };
		chain.timeDelay = 0.2f;
		w.Add("bird", () => Playing(bird) + " at " + Pos(bird.transform, 100));
		w.Add("bird2", () => Playing(bird2));

		// A flag that waves for a tenth of a second as the player passes, with no delay.
		AnimationChainTrigger flagChain = Build.Trigger<AnimationChainTrigger>("FlagChainTrigger", 1300);
		Animation flag = Prop("Flag", 1300, 200, 0.5f, "wave");
		AnimationChainTrigger.AnimationEntity wave = ChainEntity(flag, "wave");
		wave.timeOut = 0.1f;
		flagChain.list = new AnimationChainTrigger.AnimationEntity[] { wave };
		w.Add("flag", () => Playing(flag));

		// A shadow tied to the player, its clip scrubbed over 600 units.
		TieAnimatedObjectTrigger tie = Build.Trigger<TieAnimatedObjectTrigger>("TieAnimatedObjectTrigger", 2100);
		tie.tieToObject = player;
		tie.animatedObject = Prop("Shadow", 2100, 0, 1.0f, "idle");
		w.Add("shadow", () => Playing(tie.animatedObject) + (tie.animatedObject.gameObject.active ? " " + Step(tie.animatedObject["idle"].normalizedTime, 0.25f) : ""));

		// Two HUD lines a second apart.
		ShowMessageTrigger msg = Build.Trigger<ShowMessageTrigger>("ShowMessageTrigger", 2400);
		msg.strings = new ShowMessageTrigger.StringData[] { Line(0, "Welcome to $levelName"), Line(1.0f, "Run!") };
		msg.msgType = GuiGameHud.eMessageType.good;
		TextMesh text = level.hud.messageString.textMesh;
		w.Add("hud message", () => text.gameObject.active ? text.text : "none");

		// Three shakes 0.3 s apart, with a rumble.
		CameraShakeTrigger shake = Build.Trigger<CameraShakeTrigger>("CameraShakeTrigger", 2800);
		shake.shakeType = ECameraShakeType.boarStep;
		shake.shakeInterval = 0.3f;
		shake.shakeTimeout = 0.6f;
		shake.sound = Build.Sound("rumble");
		Transform cam = level.cam.transform;
		w.Add("camera tilt", () => cam.rotation.x == 0 ? "level" : "shaking");

		SlowmoTrigger slowmo = Build.Trigger<SlowmoTrigger>("SlowmoTrigger", 3200);
		slowmo.slowmoScale = 0.5f;
		w.Add("timeScale", () => Time.timeScale == 1 ? "1" : Time.timeScale < 0.6f ? "slow" : "changing");

		// Starts a platform going up and down, and half a second later a log rolling off, which
		// hides itself once moved.
		TurnOnBehaviourTrigger turnOn = Build.Trigger<TurnOnBehaviourTrigger>("TurnOnBehaviourTrigger", 3600);
		MovingTrackTimeline platform = Build.Add<MovingTrackTimeline>("Platform", null, 4000, 0);
		platform.track = new MovingTrackTimeline.TrackPoint[] { Point(1.0f, 0, 200), Point(1.0f, 0, -200) };
		platform.trackType = MovingTrackTimeline.eTrackType.loop;
		platform.soundClip = Build.Sound("platformHum");
		MovingTrackTimeline log = Build.Add<MovingTrackTimeline>("Log", null, 4300, 0);
		log.track = new MovingTrackTimeline.TrackPoint[] { Point(1.0f, 300, 0) };
		log.trackType = MovingTrackTimeline.eTrackType.once;
		DisableObjectByMove rolling = log.gameObject.AddComponent<DisableObjectByMove>();
		turnOn.list = new TurnOnBehaviourTrigger.BehaviourEntity[] { Behaviour(platform, 0), Behaviour(log, 0.5f) };
		w.Add("platform", () => (platform.enabled ? "moving " : "still ") + Pos(platform.transform, 100));
		w.Add("log", () => On(log.gameObject));

		// A bridge shown and a lamp's blinking script switched on.
		ActivateObjectsTrigger activate = Build.Trigger<ActivateObjectsTrigger>("ActivateObjectsTrigger", 4400);
		activate.activatedObject = Quad("Bridge", null, 4600, 0).gameObject;
		activate.activatedObject.active = false;
		TriggerMonoBehaviour script = Build.Trigger<TriggerMonoBehaviour>("TriggerMonoBehaviour", 4500);
		MaterialBlink lamp = Quad("Lamp", null, 4700, 100).gameObject.AddComponent<MaterialBlink>();
		lamp.enabled = false;
		script.enableScript = lamp;
		w.Add("bridge", () => On(activate.activatedObject));
		w.Add("lamp script", () => lamp.enabled ? "on" : "off");

		AchievementTrigger ach = Build.Trigger<AchievementTrigger>("AchievementTrigger", 4800);
		ach.achievementId = AchievementSystem.eAchievementID.enc_egg;
		w.Add("achievement enc_egg", () => GameSettings.gameSettings.achievements[(int)ach.achievementId].isReach ? "reached" : "not yet");

		// Man and boar only, as the boar.
		SkinSwitcherTrigger skins = Build.Trigger<SkinSwitcherTrigger>("SkinSwitcherTrigger", 5200);
		skins.startSkin = EPlayerSkin.Boar;
		skins.skinEnabled = new bool[] { true, false, true, false, false };
		LevelAttributes att = level.attributes;
		w.Add("forms", () => att.PlayerSkin + " allowed " + Allowed(att));

		// The star: an animation, a fade, then the player is the star at a saved checkpoint at 7000.
		SwitchSkinToStarTrigger star = Build.Trigger<SwitchSkinToStarTrigger>("SwitchSkinToStarTrigger", 5800);
		star.animObject = Prop("StarBirth", 6000, 200, 0.5f, "birth");
		star.animObject.gameObject.active = false;
		star.animName = "birth";
		star.sound = Build.Sound("starChime");
		star.teleportToObject = Build.Obj("StarCheckpoint", null, 7000, 200).transform;
		star.fader = Quad("StarFader", level.cam.transform, 0, 0);
		star.fader.gameObject.active = false;
		star.camTiedTransform = star.animObject.transform;
		star.fadeTimeLength = 0.5f;
		w.Add("star fader", () => star.fader.gameObject.active ? "alpha " + Step(star.fader.material.color.a, 0.5f) : "off");
		w.Add("player", () => (level.player.gameObject.active ? (level.player.IsEnableControl() ? "in control" : "no control") : "hidden"));

		// The evil soul dies and the level ends two seconds later.
		EvilSoulTrigger soul = Build.Trigger<EvilSoulTrigger>("EvilSoulTrigger", 8000);
		EvilSoulTrigger.LaunchAnimation dying = new EvilSoulTrigger.LaunchAnimation();
		dying.refAnimation = Prop("EvilSoul", 8300, 100, 1.5f, "die");
		dying.animationName = "die";
		soul.launchAnimations = new EvilSoulTrigger.LaunchAnimation[] { dying };
		soul.sound = Build.Sound("soulScream");
		w.Add("evil soul", () => Playing(dying.refAnimation));
		w.Add("level sounds", () => Playing(SoundEnvironment.instance.transform));
	}

	static AnimationTrigger.AnimationEntity Entity(Animation anim, string clip, float delay)
	{
		AnimationTrigger.AnimationEntity e = new AnimationTrigger.AnimationEntity();
		e.objectAnimation = anim;
		e.startAnimationName = clip;
		e.timeDelayToNext = delay;
		return e;
	}

	static AnimationChainTrigger.AnimationEntity ChainEntity(Animation anim, string clip)
	{
		AnimationChainTrigger.AnimationEntity e = new AnimationChainTrigger.AnimationEntity();
		e.objectAnimation = anim;
		e.startAnimationName = clip;
		return e;
	}

	static ShowMessageTrigger.StringData Line(float at, string text)
	{
		ShowMessageTrigger.StringData s = new ShowMessageTrigger.StringData();
		s.timeoffset = at;
		s.strText = text;
		s.timeout = 2.0f;
		return s;
	}

	static MovingTrackTimeline.TrackPoint Point(float time, float x, float y)
	{
		MovingTrackTimeline.TrackPoint p = new MovingTrackTimeline.TrackPoint();
		p.timeToNext = time;
		p.offset = new Vector2(x, y);
		return p;
	}

	static TurnOnBehaviourTrigger.BehaviourEntity Behaviour(TriggeredBehaviour b, float delay)
	{
		TurnOnBehaviourTrigger.BehaviourEntity e = new TurnOnBehaviourTrigger.BehaviourEntity();
		e.behaviour = b;
		e.timeDelayToNext = delay;
		return e;
	}

	static string Allowed(LevelAttributes att)
	{
		string s = "";
		for (int i = 0; i < att.skinEnabled.Length; i++)
		{
			if (att.skinEnabled[i])
			{
				s += (s == "" ? "" : ",") + (EPlayerSkin)i;
			}
		}
		return s;
	}

	// ---- job 27: sound ----

	static void Sounds(LevelBuilder level)
	{
		Watch w = NewWatch();
		SoundEnvironment env = (SoundEnvironment)UnityEngine.Object.FindObjectOfType(typeof(SoundEnvironment));
		env.musicSound = new AudioClip("forestMusic", 60);
		env.environmentSound = new AudioClip("forestAmbience", 20);
		env.musicVolume = 0.8f;
		env.environmentVolume = 0.5f;

		// A gong heard from half a second into its clip for one second.
		SoundTrigger gong = Build.Trigger<SoundTrigger>("SoundTrigger2D", 600);
		gong.soundType = SoundTrigger.eTriggerSoundType.sound2D;
		gong.sound = new AudioClip("gong", 2);
		gong.timeStart = 0.5f;
		gong.timeLength = 1;
		SoundTrigger owl = Build.Trigger<SoundTrigger>("SoundTrigger3D", 1000);
		owl.soundType = SoundTrigger.eTriggerSoundType.sound3D;
		owl.sound = Build.Sound("owl");
		// A danger theme over the music from 2 s into its clip, faded in, then faded out early.
		SoundTrigger theme = Build.Trigger<SoundTrigger>("SoundTriggerMusic", 1400);
		theme.soundType = SoundTrigger.eTriggerSoundType.music;
		theme.sound = new AudioClip("dangerTheme", 10);
		theme.timeStart = 2;
		theme.timeLength = 4;
		SoundTrigger fadeout = Build.Trigger<SoundTrigger>("SoundTriggerFadeout", 2000);
		fadeout.soundType = SoundTrigger.eTriggerSoundType.fadeoutMusic;
		fadeout.fadeoutTime = 1;

		// A mill whose creak loops while its wheel turns, started by a trigger.
		AnimationTrigger start = Build.Trigger<AnimationTrigger>("MillTrigger", 2400);
		Animation mill = Prop("Mill", 2700, 0, 2.0f, "spin");
		mill["spin"].wrapMode = WrapMode.Loop;
		start.list = new AnimationTrigger.AnimationEntity[] { Entity(mill, "spin", 0) };
		SoundLoopForAnimation creak = mill.gameObject.AddComponent<SoundLoopForAnimation>();
		creak.soundClip = Build.Sound("millCreak");
		creak.refAnimation = mill;
		creak.workAnimationNames = new string[] { "spin" };

		// The boar's sounds, then the man's again.
		Build.Trigger<SkinSwitcherTrigger>("SkinSwitcherBoar", 3200).startSkin = EPlayerSkin.Boar;
		Build.Trigger<SkinSwitcherTrigger>("SkinSwitcherMan", 4400).startSkin = EPlayerSkin.Man;

		// The player hides in a hollow; the camera turns to it.
		PlayerHideTrigger hide = Build.Trigger<PlayerHideTrigger>("PlayerHideTrigger", 5600);
		hide.cameraLockTarget = Build.Obj("Hollow", null, 5900, 0).transform;
		// A stone lies in the hollow's mouth, inside the trigger's volume from the start.
		Build.Obj("Stone", null, 5600, 0).AddComponent<BoxCollider>().size = new Vector3(40, 40, 40);

		Transform playerSounds = level.player.GetComponent<PlayerSoundList>().soundFolder;
		w.Add("level sounds", () => Playing(env.transform));
		w.Add("music volume", () => Volume(env, "music"));
		w.Add("ambience volume", () => Volume(env, "environment"));
		w.Add("theme volume", () => Volume(env, "music addition"));
		w.Add("gong", () => Volume(env, "gong") == "none" || !env.transform.Find("Sounds/gong").audio.isPlaying ? "silent" : "at " + Step(env.transform.Find("Sounds/gong").audio.time, 0.5f) + " s");
		w.Add("player sounds", () => Playing(playerSounds));
		w.Add("player", () => level.player.gameObject.active ? level.attributes.PlayerSkin.ToString() : "hidden");
	}

	static string Volume(SoundEnvironment env, string name)
	{
		Transform t = env.transform.Find("Sounds/" + name);
		AudioSource src = t == null ? null : t.audio;
		return src == null ? "none" : src.isPlaying ? Step(src.volume, 0.1f) : "stopped";
	}

	// ---- job 28: backdrop and effects ----

	static void Backdrop(LevelBuilder level)
	{
		Watch w = NewWatch();
		Transform cam = level.cam.transform;

		// What the camera updates after it moves, in drawing order: the sky and sun ride with the
		// camera, clouds drift across it, rain falls before it, far hills follow it at 0.8.
		SkyBackfilling sky = Build.Add<SkyBackfilling>("Sky", cam, 0, 0);
		sky.transform.localPosition = new Vector3(0, 0, 4000);
		sky.material = Build.Mat("sky");
		sky.order = 10;
		SunObject sun = Build.Add<SunObject>("Sun", cam, 300, 200);
		sun.transform.localPosition = new Vector3(300, 200, 3500);
		sun.material = Build.Mat("sun");
		sun.overlayMaterial = Build.Mat("sunOverlay");
		sun.overlaySizePercent = 50;
		sun.order = 20;
		CloudObject cloud = Build.Add<CloudObject>("Cloud", null, 0, 300);
		cloud.transform.position = new Vector3(0, 300, 3000);
		cloud.material = Build.Mat("cloud");
		cloud.relationTransform = cam;
		cloud.leftPosX = -800;
		cloud.rightPosX = 800;
		cloud.relationFactor = 0.0005f;
		cloud.order = 30;
		MovingPlane hills = Build.Add<MovingPlane>("Hills", null, 0, -100);
		hills.transform.position = new Vector3(0, -100, 2000);
		hills.moveRelation = 0.8f;
		hills.order = 40;
		Rain rain = Build.Add<Rain>("Rain", null, 0, 0);
		rain.dropMaterial = Build.Mat("drop");
		rain.order = 200;
		level.cam.afterUpdatedObjects = new AfterCameraUpdated[] { sky, sun, cloud, hills, rain };

		// A tiled fence quad and a river whose texture slides.
		Sprite3D fence = Build.Add<Sprite3D>("Fence", null, 1500, 0);
		fence.material = Build.Mat("fence");
		fence.spriteSize = new Vector2(300, 100);
		fence.tileSize = new Vector2(3, 1);
		Sprite3DSlideUV river = Build.Add<Sprite3DSlideUV>("River", null, 2500, -60);
		river.material = Build.Mat("river");
		river.spriteSize = new Vector2(1000, 60);
		river.tileSize = new Vector2(4, 1);
		river.uSpeed = 0.5f;

		// A title card that waits a second, fades in, holds a second and fades out.
		FaderByTime card = Quad("TitleCard", cam, 0, 0).gameObject.AddComponent<FaderByTime>();
		card.transform.localPosition = new Vector3(0, 0, 100);
		card.correctAspect = false;
		card.waitTimeOut = 1;
		card.fadeTimeLength = 1;

		// Colour effects: a glow blinking with its looped clip, a trail coloured by the player's
		// speed, a beacon blinking on its own.
		MeshRenderer glowQuad = Quad("Glow", null, 1200, 150);
		Animation glowAnim = Build.Anim(glowQuad.gameObject, 2.0f, "pulse");
		glowAnim["pulse"].wrapMode = WrapMode.Loop;
		glowAnim.playAutomatically = true;
		ColorBlendAniTime glow = glowQuad.gameObject.AddComponent<ColorBlendAniTime>();
		glow.minColor = Color.black;
		glow.maxColor = Color.yellow;
		MaterialBlendByPlayerSpeed trail = Quad("SpeedTrail", level.player.transform, -60, 60).gameObject.AddComponent<MaterialBlendByPlayerSpeed>();
		trail.minSpeed = 300;
		trail.maxSpeed = 1000;
		trail.minColor = new Color(1, 1, 1, 0);
		MaterialBlink beacon = Quad("Beacon", null, 3000, 200).gameObject.AddComponent<MaterialBlink>();
		beacon.maxColor = Color.red;

		// A waterfall cycling three frames while near the camera, and a torch always.
		MaterialTextureSwitcher switcher = Build.Add<MaterialTextureSwitcher>("TextureSwitcher", null, 0, 0);
		switcher.switchInterval = 0.2f;
		MaterialTextureSwitcher.MaterialTextureSwitchDescribe waterfall = new MaterialTextureSwitcher.MaterialTextureSwitchDescribe();
		waterfall.workType = MaterialTextureSwitcher.MaterialTextureSwitchDescribe.eMaterialSwitchWorkType.inCamera;
		waterfall.meshRender = Quad("Waterfall", null, 4000, 100);
		waterfall.textures = new Texture2D[] { Build.Tex(), Build.Tex(), Build.Tex() };
		MaterialTextureSwitcher.MaterialTextureSwitchDescribe torch = new MaterialTextureSwitcher.MaterialTextureSwitchDescribe();
		torch.material = Build.Mat("torch");
		torch.textures = new Texture2D[] { Build.Tex(), Build.Tex() };
		switcher.switcherList = new MaterialTextureSwitcher.MaterialTextureSwitchDescribe[] { waterfall, torch };

		// The backdrop picture for the display, with the orthographic camera that shows it.
		MeshRenderer backdrop = Quad("DisplayBackdrop", null, 0, -5000);
		Camera backdropCam = Build.Add<Camera>("BackdropCamera", null, 0, -5000);
		backdropCam.orthographic = true;
		backdropCam.orthographicSize = 100;
		backdropCam.enabled = false;
		ChooseMaterialByDisplay display = backdrop.gameObject.AddComponent<ChooseMaterialByDisplay>();
		display.refCamera = backdropCam;
		display.textures = new TextAsset[] { Png(960, 640), Png(1136, 640), Png(1024, 768), Png(2048, 1536) };

		// Rocks and bushes batched by 500-unit cells, and trees spawned by 100-unit cells.
		LevelMeshCombiner rocks = Build.Add<LevelMeshCombiner>("LevelMeshCombiner", null, 0, 0);
		rocks.meshList = new Mesh[] { QuadMesh(), TriangleMesh() };
		rocks.materialList = new Material[] { Build.Mat("rock"), Build.Mat("bush") };
		rocks.instances = new LevelMeshCombiner.InstanceEntity[] {
			Rock(0, 0, 0, 1, 300), Rock(1, 1, 1, 3, 700), Rock(0, 0, 2, 4, 1200), Rock(1, 1, 6, 8, 3200), Rock(1, 1, 10, 14, 5200) };
		LevelSkinnedMeshCombiner trees = Build.Add<LevelSkinnedMeshCombiner>("LevelSkinnedMeshCombiner", null, 0, 0);
		GameObject tree = Build.Prefab("Tree");
		Build.Anim(tree, 2.0f, "sway");
		Build.Obj("Mesh", tree.transform).AddComponent<SkinnedMeshRenderer>().material = Build.Mat("tree");
		trees.prefabList = new GameObject[] { tree };
		trees.instances = new SkinnedInstanceEntity[] { Tree(3, 12, 800), Tree(20, 30, 2500), Tree(40, 60, 5000), Tree(50, 80, 6000) };
		// A wall at 5500 that kills the running man; the camera goes on to the tree at 6000, so the
		// respawn at the start drops it and builds each tree again.
		level.path.nodes[5].keys = new Vector2[] { new Vector2(0, 20), new Vector2(500, 20), new Vector2(501, 320), new Vector2(1000, 320) };

		// The player's form-switch effect lives a second; a switcher to the boar at 3600 starts it.
		Build.Add<SpriteObject>("Sparkle", level.player.commonBehaviour.effectOfSkinSwitch.effectInstance.transform, 0, 60).material = Build.Mat("sparkle");
		Build.Trigger<SkinSwitcherTrigger>("SkinSwitcherTrigger", 3600).startSkin = EPlayerSkin.Boar;

		w.Add("sky", () => sky.mesh == null ? "none" : "mesh " + Step(sky.rect.width, 100) + "x" + Step(sky.rect.height, 100));
		w.Add("sun", () => sun.mesh == null ? "none" : "mesh " + sun.mesh.vertexCount + " overlay order " + sun.GetSecondOrder());
		w.Add("cloud from camera", 20, () => Step(cloud.transform.position.x - cam.position.x, 10));
		w.Add("hills", () => Step(hills.transform.position.x - 0.8f * cam.position.x, 1));
		w.Add("rain drops", 20, () => Step(Field<Mesh>(rain, "dropMesh").vertexCount / 4, 50));
		w.Add("fence", () => fence.mesh.vertexCount + " vertices, u to " + fence.mesh.uv[2].x);
		w.Add("river u", 20, () => river.mesh.uv[0].x.ToString("0.##"));
		w.Add("title card", () => card.renderer.enabled ? "alpha " + Step(card.renderer.material.color.a, 0.5f) : "off");
		w.Add("glow", 20, () => glow.BlendFactor.ToString("0.##"));
		w.Add("trail", () => trail.renderer.enabled ? "shown" : "hidden");
		w.Add("beacon", 20, () => beacon.BlendFactor.ToString("0.##"));
		w.Add("waterfall frame", 7, () => waterfall.curIndex.ToString());
		w.Add("backdrop", () => backdrop.material.mainTexture.width + "x" + backdrop.material.mainTexture.height + " camera size " + backdropCam.orthographicSize);
		w.Add("combined meshes", () => CombinedVertices(rocks));
		w.Add("trees", () => Places(trees.transform));
		w.Add("effect clones", () => Clones("SkinSwitchEffect(Clone)"));
	}

	/// <summary>
	/// The almanac's page descriptions: a full-screen quad a page at 0,0 (for the GUI camera), each
	/// faded in while the sliding camera rests on its page and out once a swipe moves it off.
	/// </summary>
	public static void AlmanacFaders(TouchSlidingCamera sliding)
	{
		Watch w = NewWatch();
		List<FaderBySnapFactor> faders = new List<FaderBySnapFactor>();
		for (int i = 0; i < sliding.enemyList.Length; i++)
		{
			FaderBySnapFactor fader = Quad("Description" + i, null, 0, 0).gameObject.AddComponent<FaderBySnapFactor>();
			fader.refCam = sliding;
			fader.snapIndex = i;
			faders.Add(fader);
		}
		w.Add("snap", () => sliding.GetSnapIndex() + " factor " + Step(sliding.GetSnapFactor(), 1));
		w.Add("descriptions", () => string.Join(", ", faders.FindAll(f => f.renderer.enabled).ConvertAll(f => f.snapIndex + " alpha " + Step(f.renderer.material.color.a, 0.25f))));
	}

	/// <summary>
	/// A private field of a game object, read for the trace.
	/// </summary>
	public static T Field<T>(object obj, string name)
	{
		return (T)obj.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(obj);
	}

	public static string CombinedVertices(LevelMeshCombiner comb)
	{
		string s = "";
		foreach (Mesh m in Field<Mesh[]>(comb, "perMaterialCombinedMesh"))
		{
			s += (s == "" ? "" : " + ") + m.vertexCount;
		}
		return s + " vertices";
	}

	/// <summary>
	/// The x of each child, or "none".
	/// </summary>
	static string Places(Transform t)
	{
		string s = "";
		foreach (Transform c in t)
		{
			s += (s == "" ? "" : ", ") + c.position.x;
		}
		return s == "" ? "none" : s;
	}

	static string Clones(string name)
	{
		int n = 0;
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
		{
			if (t.name == name)
			{
				n++;
			}
		}
		return n.ToString();
	}

	/// <summary>
	/// Image bytes: a PNG header giving the picture's size.
	/// </summary>
	static TextAsset Png(int width, int height)
	{
		byte[] b = new byte[24];
		byte[] sig = { 0x89, (byte)'P', (byte)'N', (byte)'G' };
		Array.Copy(sig, b, 4);
		for (int i = 0; i < 4; i++)
		{
			b[19 - i] = (byte)(width >> (8 * i));
			b[23 - i] = (byte)(height >> (8 * i));
		}
		return new TextAsset(b);
	}

	static Mesh QuadMesh()
	{
		Mesh m = new Mesh();
		m.vertices = new Vector3[] { new Vector3(-50, 100, 0), new Vector3(-50, 0, 0), new Vector3(50, 100, 0), new Vector3(50, 0, 0) };
		m.uv = new Vector2[] { Vector2.up, Vector2.zero, Vector2.one, Vector2.right };
		m.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
		return m;
	}

	static Mesh TriangleMesh()
	{
		Mesh m = new Mesh();
		m.vertices = new Vector3[] { new Vector3(-40, 0, 0), new Vector3(0, 80, 0), new Vector3(40, 0, 0) };
		m.uv = new Vector2[] { Vector2.zero, new Vector2(0.5f, 1), Vector2.right };
		m.triangles = new int[] { 0, 1, 2 };
		return m;
	}

	static LevelMeshCombiner.InstanceEntity Rock(int mesh, int material, int lGrid, int rGrid, float x)
	{
		LevelMeshCombiner.InstanceEntity e = new LevelMeshCombiner.InstanceEntity();
		e.meshId = mesh;
		e.materialId = material;
		e.lGrid = lGrid;
		e.rGrid = rGrid;
		e.mtxTransform = Matrix4x4.TRS(new Vector3(x, 0, 150), Quaternion.identity, Vector3.one);
		return e;
	}

	static SkinnedInstanceEntity Tree(int lGrid, int rGrid, float x)
	{
		SkinnedInstanceEntity e = new SkinnedInstanceEntity();
		e.prefabId = 0;
		e.lGrid = lGrid;
		e.rGrid = rGrid;
		e.mtxTransform = Matrix4x4.TRS(new Vector3(x, 0, 300), Quaternion.identity, Vector3.one);
		return e;
	}
}
