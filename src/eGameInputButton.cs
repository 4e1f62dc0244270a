/// <summary>
/// Game actions read through GameInput.
/// </summary>
public enum eGameInputButton
{
	flyVertical,
	growing,
	speedup,
	skinBoar,
	skinEagle,
	powerUp
}
