/// <summary>
/// Form the player is held in by an enemy.
/// </summary>
public enum eLockSkin
{
	none,
	boar
}
