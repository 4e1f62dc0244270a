/// <summary>
/// Player sounds; the value indexes PlayerSoundList.soundList, and none lies outside the list.
/// </summary>
public enum ePlayerSoundID
{
	grassGrow,
	manStep,
	manStep2,
	boarStep,
	boarStep2,
	boarBreath,
	eagleWings,
	boarAttack,
	skinSwitch,
	skinSwitchToMan,
	skinSwitchToEagle,
	skinSwitchToBoar,
	ground,
	manPoison,
	vasyaStart,
	vasyaFly,
	manDeath,
	eagleDeath,
	boarDeath,
	none
}
