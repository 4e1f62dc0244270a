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
	public void BoarBreaksTheBarrierBombsGoOffAndTheLevitatingAndMovingObstaclesKill()
	{
		Session s = Level("Level4_1", "85 key down B\n90 key down RightArrow\n200 key up B\n200 key up RightArrow\n"
			+ "300 key down E\n300 key down UpArrow\n335 key up UpArrow\n345 key up E\n");
		s.Run(200);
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
		Assert.InRange(PlayerX, 4300, 4500);
		Assert.Empty(s.errors);
	}

	[Fact]
	public void RunningBoarKillsTheArcherAndBeeAndDiesAtTheFatman()
	{
		Session s = Level("Level4_2", "85 key down B\n");
		s.Run(240);
		Assert.Equal(State.destroy, Find<EnemyArcher>("Archer").GetDangerState());
		Assert.Equal(1, PlayerPrefs.GetInt("archerDeath", 0));
		Assert.Equal(State.destroy, Find<EnemyBee>("Bee").GetDangerState());
		Assert.Equal(2, Count(GameStatistic.eStatisticItem.kill));
		Assert.Equal(State.attack, Find<EnemyFatman>("Fatman").GetDangerState());
		Assert.Equal(1, Count(GameStatistic.eStatisticItem.deathCount));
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
		Session s = Level("Level4_3", taps);
		s.Run(265);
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
}
