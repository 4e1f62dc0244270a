using UnityEngine;
using Xunit;
using State = DangerObject.eDangerObjectState;

public class DangerTests
{
	/// <summary>
	/// A level in the keyboard style (B boar, Right speed-up, E eagle, Up rise) with the script fed in.
	/// </summary>
	static Session Level(string scene, string input)
	{
		Session s = new Session(null);
		PlayerPrefs.SetInt("InputStyle", (int)eInputStyle.eisKeyboard);
		s.traceEvery = 0;
		s.Input(input);
		s.Load(scene);
		return s;
	}

	static T Find<T>(string name) where T : DangerObject
	{
		return (T)System.Array.Find(DangerHelper.instance.dangerList, d => d.name == name);
	}

	static int Count(GameStatistic.eStatisticItem item)
	{
		return GameStatistic.instance.ItemCount(item);
	}

	static float PlayerX { get { return PlayerController.instance.transform.position.x; } }

	[Fact]
	public void BoarBreaksTheBarrierBombsGoOffAndEachOtherDangerKillsAndIsPassedFromItsCheckpoint()
	{
		Session s = Level("Level4_1", "85 key down B\n90 key down RightArrow\n200 key up B\n200 key up RightArrow\n"
			+ "300 key down E\n300 key down UpArrow\n335 key up UpArrow\n345 key up E\n"
			+ "570 key down E\n570 key down UpArrow\n600 key up UpArrow\n700 key up E\n"
			+ "845 key down E\n845 key down UpArrow\n875 key up UpArrow\n940 key up E\n"
			+ "1068 key down E\n1068 key down UpArrow\n1098 key up UpArrow\n1143 key up E\n");
		// The barrier's entry point is also the obstacle's above the path: the boar's attack plays all the same.
		s.Run(129);
		Assert.Equal(EPlayerState.boarAttack, LevelAttributes.instance.GetPlayerState());
		s.Run(71);
		Assert.Equal(State.destroy, Find<DangerBarrier>("Barrier").GetDangerState());
		Assert.Equal(State.destroy, Find<DangerBomb>("BombByDistance").GetDangerState());
		Assert.Equal(State.destroy, Find<DangerBomb>("BombByTimer").GetDangerState());
		Assert.Equal(3, Count(GameStatistic.eStatisticItem.kill));
		s.Run(20);
		Assert.Equal(State.attack, Find<DangerLevitate>("Levitate").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(90);
		// Respawned at the checkpoint before the levitating obstacle.
		Assert.InRange(PlayerX, 3100, 3400);
		Assert.Equal(State.destroy, Find<DangerBarrier>("Barrier").GetDangerState());
		s.Run(170);
		DangerMovingObstacle moving = Find<DangerMovingObstacle>("MovingObstacle");
		Assert.Equal(State.attack, moving.GetDangerState());
		Assert.True(moving.transform.position.x < 5600, "rolled in: " + moving.transform.position.x);
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(90);
		Assert.InRange(PlayerX, 4100, 4300);
		// From the checkpoint before its entry the moving obstacle rolls in again and the eagle flies
		// over it; each of the rest kills the man as he lands in front of it, and the eagle takes him
		// over it from its checkpoint.
		s.Run(60);
		Assert.Equal(State.wait, moving.GetDangerState());
		s.Run(140);
		Assert.Equal(State.attack, Find<DangerObstacle>("Obstacle").GetDangerState());
		Assert.Equal(3, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(225);
		Assert.Equal(State.attack, Find<DangerObstacleWithTiedCollider>("TiedObstacle").GetDangerState());
		Assert.Equal(4, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(196);
		Assert.Equal(State.destroy, Find<DangerBomb>("BombByTouch").GetDangerState());
		Assert.Equal(5, Count(GameStatistic.eStatisticItem.deathCount));
		// From the checkpoint past every danger's entry point the bomb ahead waits again and kills again.
		s.Run(125);
		Assert.Equal(6, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void FlowersSetOffABombWhileTheManGrowsGrassButTheBoarSetsItOffByTouch()
	{
		Session s = Level("Level5_3", "240 key down B\n");
		s.Run(211);
		// The flower front (x + offsetX 100 + rangeX 200 - 130) reaches the bomb before the man does.
		Assert.Equal(State.destroy, Find<DangerBomb>("BombByFlowers2000").GetDangerState());
		Assert.True(PlayerX < 2000 - 70, "touching at " + PlayerX);
		Assert.Equal(0, Count(GameStatistic.eStatisticItem.deathCount));
		// The moving obstacle above the path has a box collider and no sphere: it prepares all the same.
		Assert.Equal(State.prepare, Find<DangerMovingObstacle>("MovingBox").GetDangerState());
		s.Run(79);
		DangerBomb bomb = Find<DangerBomb>("BombByFlowers4000");
		Assert.Equal(EPlayerSkin.Boar, LevelAttributes.instance.PlayerSkin);
		Assert.True(PlayerX + 170 > 4000, "front short of the bomb at " + PlayerX);
		Assert.Equal(State.wait, bomb.GetDangerState());
		s.Run(2);
		Assert.Equal(State.destroy, bomb.GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void ArrowBouncesOffTheBoarWhoKillsArcherAndBeeTheBeeKillsTheManAndOnlyASpeedingBoarBeatsTheFatman()
	{
		Session s = Level("Level4_2", "85 key down B\n");
		s.Run(166);
		Assert.Equal("mirror", DangerTrace.Arrow(Find<EnemyArcher>("Archer")));
		s.Run(114);
		Assert.Equal(State.destroy, Find<EnemyArcher>("Archer").GetDangerState());
		Assert.Equal(1, PlayerPrefs.GetInt("archerDeath", 0));
		Assert.Equal(State.destroy, Find<EnemyBee>("Bee").GetDangerState());
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.kill));
		// The boar's speed-up (2 s from becoming the boar) is long over: the fatman kills it.
		s.Run(50);
		Assert.Equal(State.attack, Find<EnemyFatman>("Fatman").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		// Back at the checkpoint the held key makes a fresh, speeding boar.
		s.Run(110);
		Assert.Equal(State.destroy, Find<EnemyFatman>("Fatman").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		// Past it a crawler explodes and another runs its 450 units left into the explosion and stops:
		// only the boar entering the explosion is hurt.
		s.Run(60);
		Assert.InRange(Find<EnemyCrawler>("RunningCrawler").transform.position.x, 7530, 7550);
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(10);
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
		// The man again once the archer is down: the bee's dive meets him and kills him.
		s = Level("Level4_2", "85 key down B\n175 key up B\n");
		s.Run(300);
		Assert.Equal(State.attack, Find<EnemyBee>("Bee").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void SpiderBombsAndAttacksTurnskinShootsAndTurnsCrawlerRunsDigsAndExplodes()
	{
		Session s = Level("Level5_1", "600 key down B\n625 key up B\n800 key down B\n");
		s.Run(200);
		Assert.Equal(2, DangerHelper.tempDangersFolder.GetComponentsInChildren<DangerBomb>().Length);
		s.Run(115);
		Assert.Equal(State.attack, Find<EnemySpider>("Spider").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(295);
		Assert.Equal(State.destroy, Find<EnemySpider>("Spider").GetDangerState());
		EnemyTurnskin turnskin = Find<EnemyTurnskin>("Turnskin");
		s.Run(95);
		Assert.Equal("tie Arrow_Joint", DangerTrace.Arrow(turnskin));
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(40);
		Assert.Equal("star", DangerTrace.Model(turnskin));
		s.Run(80);
		Assert.Equal(State.destroy, turnskin.GetDangerState());
		s.Run(70);
		Assert.Equal(State.destroy, Find<EnemyCrawler>("Crawler").GetDangerState());
		Assert.Equal(3, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
		// Level5_3's star keeps ahead of the boar; when he dies it rises from where it is.
		s = Level("Level5_3", "240 key down B\n");
		s.Run(291);
		turnskin = Find<EnemyTurnskin>("Star");
		Vector3 ahead = turnskin.transform.position;
		Assert.True(ahead.x > PlayerX + 300, "star at " + ahead.x);
		s.Run(60);
		Assert.Equal(ahead + new Vector3(0, 200, 0), turnskin.transform.position);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void BrainTeleportsAheadAndCatchesThePlayer()
	{
		Session s = Level("Level5_2", "420 key down E\n420 key down UpArrow\n450 key up UpArrow\n");
		s.Run(145);
		Assert.Equal(State.teleport, Find<EnemyBrain>("Brain").GetDangerState());
		s.Run(60);
		Assert.Equal(State.maneuver, Find<EnemyBrain>("Brain").GetDangerState());
		Assert.True(Find<EnemyBrain>("Brain").transform.position.x > PlayerX);
		s.Run(120);
		Assert.Equal(State.attackAlternative, Find<EnemyBrain>("Brain").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		// From the checkpoint the eagle flies over the second brain, which chases, teleports ahead,
		// is flown over again, chases and catches.
		EnemyBrain brain = Find<EnemyBrain>("Brain2");
		s.Run(255);
		Assert.Equal(State.chase, brain.GetDangerState());
		s.Run(100);
		Assert.Equal(State.maneuver, brain.GetDangerState());
		s.Run(80);
		Assert.Equal(State.chase, brain.GetDangerState());
		s.Run(80);
		Assert.Equal(State.attack, brain.GetDangerState());
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
		// The brain past Level5_3's second bomb is reset by the respawn late in its teleport: its model,
		// moved to the out point, is back on it.
		s = Level("Level5_3", "240 key down B\n");
		s.Run(380);
		brain = Find<EnemyBrain>("LateBrain");
		Transform model = brain.transform.Find("Brain_Monster");
		Assert.Equal(State.teleport, brain.GetDangerState());
		Assert.True(model.position.x > brain.transform.position.x + 200, "model at " + model.position.x);
		s.Run(1);
		Assert.Equal(State.inactive, brain.GetDangerState());
		Assert.Equal(brain.transform.position, model.position);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void EnoughTapsOnTheQteScreenTurnThePlayerIntoTheBoarWhoKillsThePoacher()
	{
		string taps = "";
		for (int i = 0; i < 18; i++)
		{
			taps += (266 + 2 * i) + " click 480 320\n";
		}
		// The eagle grows no grass, so the world evil is moving in when the screen opens: it draws
		// back from where it is (GAPS E).
		Session s = Level("Level4_3", "85 key down E\n300 key up E\n" + taps);
		s.Run(261);
		Assert.Equal("move", DangerTrace.WorldEvilState());
		float near = WorldEvil.instance.transform.position.x - PlayerX;
		s.Run(2);
		Assert.Equal("awayOneShot", DangerTrace.WorldEvilState());
		Assert.InRange(WorldEvil.instance.transform.position.x - PlayerX, near - 20, near + 20);
		s.Run(2);
		Assert.Equal(GuiGameHud.eGuiGameHudState.qte, GuiGameHud.instance.GetGuiState());
		Assert.Equal(State.prepare, Find<EnemyPoacher>("Poacher").GetDangerState());
		s.Run(50);
		Assert.Equal(State.destroy, Find<EnemyPoacher>("Poacher").GetDangerState());
		Assert.Equal(EPlayerSkin.Boar, LevelAttributes.instance.PlayerSkin);
		Assert.Equal(1, PlayerPrefs.GetInt("poacherDeath", 0));
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.kill));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void TooFewTapsLetThePoacherKillAndThePlayerStartsAgain()
	{
		Session s = Level("Level4_3", "270 click 480 320\n");
		s.Run(350);
		Assert.Equal(State.inactive, Find<EnemyPoacher>("Poacher").GetDangerState());
		Assert.True(GuiGameHud.GetQteScreen().IsDeath());
		s.Run(70);
		Assert.Equal(GuiGameHud.eGuiGameHudState.game, GuiGameHud.instance.GetGuiState());
		Assert.InRange(PlayerX, 100, 900);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void WorldEvilComesDrawsBackWhileGrassGrowsAndLeavesAtItsTrigger()
	{
		Session s = Level("Level4_4", "60 key down B\n200 key up B\n260 key down B\n");
		s.Run(180);
		Assert.Equal("move", DangerTrace.WorldEvilState());
		s.Run(30);
		Assert.Equal("away", DangerTrace.WorldEvilState());
		s.Run(120);
		Assert.Equal("move", DangerTrace.WorldEvilState());
		s.Run(40);
		Assert.Equal("awayFinal", DangerTrace.WorldEvilState());
		Assert.Equal(0, Count(GameStatistic.eStatisticItem.deathCount));
		Assert.Empty(s.errors);
	}

	[Fact]
	public void WorldEvilKillsABoarThatGrowsNoGrass()
	{
		Session s = Level("Level4_4", "60 key down B\n");
		s.Run(330);
		Assert.Equal("attack", DangerTrace.WorldEvilState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
		s.Run(100);
		Assert.Equal("wait", DangerTrace.WorldEvilState());
		Assert.Empty(s.errors);
	}

	class Node : SortableByInt
	{
		public int order;
		public int GetOrder() { return order; }
	}

	/// <summary>
	/// A danger that drops another behind itself (the spider's bomb) while the visible list is being
	/// walked, or a danger inserted before the node walked in the ring's last slot: the walk goes on
	/// from the node it was on.
	/// </summary>
	[Fact]
	public void AnInsertWhileWalkingTheVisibleListKeepsTheWalkOnItsNode()
	{
		OrderListLoop list = new OrderListLoop(10);
		list.InsertNod(new Node { order = 20 });
		list.InsertNod(new Node { order = 40 });
		list.StartEnum();
		list.InsertNod(new Node { order = 10 });
		System.Collections.Generic.List<int> seen = new System.Collections.Generic.List<int>();
		while (list.IsHaveEnum())
		{
			seen.Add(list.GetEnum().GetOrder());
			list.NextEnum();
		}
		Assert.Equal(new int[] { 20, 40 }, seen);
		// The walked node moves from the ring's last slot to its first.
		list = new OrderListLoop(3);
		list.InsertNod(new Node { order = 10 });
		list.InsertNod(new Node { order = 20 });
		list.InsertNod(new Node { order = 30 });
		list.ShiftNod();
		list.StartEnum();
		list.NextEnum();
		list.InsertNod(new Node { order = 25 });
		Assert.Equal(30, list.GetEnum().GetOrder());
	}
}
