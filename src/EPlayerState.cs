/// <summary>
/// Behaviour state of the player, grouped by form.
/// </summary>
public enum EPlayerState
{
	manRun,
	manFall,
	manGround,
	manAction,
	manGroundAction,
	manDying,
	manDeath,
	eagleFly,
	eagleUp,
	eagleDown,
	eagleDeath,
	boarRun,
	boarPrepare,
	boarSpeedup,
	boarAttack,
	boarFall,
	boarGround,
	boarDeath,
	starFly,
	starDeath,
	ghostStart,
	ghostFly
}
