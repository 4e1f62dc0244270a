/// <summary>
/// Player forms. The value indexes LevelAttributes.skinEnabled and ModelSwaper.models; Star comes
/// after the five default skinEnabled entries.
/// </summary>
public enum EPlayerSkin
{
	Man,
	Eagle,
	Boar,
	Dragon,
	Ghost,
	Star,
	Max
}
