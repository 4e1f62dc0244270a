/// <summary>
/// Whether a slow motion may be replaced by a later one.
/// </summary>
public enum eSlowMoMode
{
	normal,
	nonBreakable
}
