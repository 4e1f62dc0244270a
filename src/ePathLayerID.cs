/// <summary>
/// Extra height layers of the path.
/// </summary>
public enum ePathLayerID
{
	maxFlyHight,
	disableGrass
}
