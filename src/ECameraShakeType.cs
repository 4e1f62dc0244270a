/// <summary>
/// Camera shakes; the value indexes CameraShake.shakes ("UsualShake", "boarAttack", "ground",
/// "boarSpeedupStep", "death", "boarStep"), and none lies outside the list.
/// </summary>
public enum ECameraShakeType
{
	changeSkin,
	boarAttack,
	ground,
	boarSpeedupStep,
	death,
	boarStep,
	none
}
