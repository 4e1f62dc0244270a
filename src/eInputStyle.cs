/// <summary>
/// Control style of the player; the int value is saved as the "InputStyle" setting, so the order
/// must stay.
/// </summary>
public enum eInputStyle
{
	eisJoystick,
	eisAcceleration,
	eisAcceleration2,
	eisButton,
	eisKeyboard,
	eisVirtualButtons
}
