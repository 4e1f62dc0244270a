/// <summary>
/// How a danger kills the player.
/// </summary>
public enum PlayerDeathType
{
	fall,
	impact,
	thorn,
	weak
}
