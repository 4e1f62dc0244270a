/// <summary>
/// Shape of a path node.
/// </summary>
public enum EPathNodeType
{
	wall,
	pit,
	jaggy
}
