using UnityEngine;

/// <summary>
/// The game's input front. The touch and tilt styles read the HUD's buttons and stick; the
/// keyboard style reads keys. The device Back and Menu keys come as Escape and Menu.
/// </summary>
public class GameInput : MonoBehaviour
{
	public static GameInput instance = null;

	public static eInputStyle inputStyle = eInputStyle.eisButton;

	private static int keyFrame = -1;
	private static bool backDown;
	private static bool menuDown;
	private static bool backPressed;
	private static bool menuPressed;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// True only in the frame the key goes down, however often it is asked in that frame.
	/// </summary>
	public static bool IsBackPressed()
	{
		PollDeviceKeys();
		return backPressed;
	}

	public static bool IsMenuPressed()
	{
		PollDeviceKeys();
		return menuPressed;
	}

	private static void PollDeviceKeys()
	{
		if (keyFrame == Time.frameCount)
		{
			return;
		}
		keyFrame = Time.frameCount;

		bool back = Input.GetKey(KeyCode.Escape);
		bool menu = Input.GetKey(KeyCode.Menu);
		backPressed = back && !backDown;
		menuPressed = menu && !menuDown;
		backDown = back;
		menuDown = menu;
	}

	/// <summary>
	/// As a hidden HUD button cannot be touched, a hidden form or power-up control does not answer
	/// to its key either.
	/// </summary>
	public static bool GetButton(eGameInputButton btnId)
	{
		if (inputStyle != eInputStyle.eisKeyboard)
		{
			return GuiGameHud.GetButtonState(btnId);
		}

		switch (btnId)
		{
			case eGameInputButton.flyVertical:
				return Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow);
			case eGameInputButton.growing:
				return Input.GetKey(KeyCode.Space);
			case eGameInputButton.speedup:
				return Input.GetKey(KeyCode.RightArrow);
			case eGameInputButton.skinBoar:
				return Input.GetKey(KeyCode.B) && !IsHiddenButton(btnId);
			case eGameInputButton.skinEagle:
				return Input.GetKey(KeyCode.E) && !IsHiddenButton(btnId);
			case eGameInputButton.powerUp:
				return Input.GetKey(KeyCode.G) && !IsHiddenButton(btnId);
		}
		return false;
	}

	/// <summary>
	/// -1..1; up is positive. The HUD turns touches and tilt into its stick value.
	/// </summary>
	public static float GetButtonValue(eGameInputButton btnId)
	{
		if (inputStyle != eInputStyle.eisKeyboard)
		{
			return GuiGameHud.GetJoystickValue(btnId);
		}

		float value = 0.0f;
		if (btnId == eGameInputButton.flyVertical)
		{
			if (Input.GetKey(KeyCode.UpArrow))
			{
				value += 1.0f;
			}
			if (Input.GetKey(KeyCode.DownArrow))
			{
				value -= 1.0f;
			}
		}
		return value;
	}

	public static bool IsHiddenButton(eGameInputButton btnId)
	{
		GuiGameHud hud = GuiGameHud.instance;
		if (hud == null)
		{
			return false;
		}

		GuiGameHud.ButtonParams btnPrm = hud.GetButtonParams(ToHudButton(btnId));
		return btnPrm != null && btnPrm.State() == GuiGameHud.eButtonState.hidden;
	}

	public void HideControl(eGameInputButton btnId, bool hideFlag)
	{
		GuiGameHud hud = GuiGameHud.instance;
		if (hud != null)
		{
			hud.HideButton(btnId, hideFlag);
			// A shown power-up button is disabled again while too few gems are banked for the ghost.
			if (!hideFlag && btnId == eGameInputButton.powerUp)
			{
				GuiGameHud.UpdateCrystalProgress();
			}
		}
	}

	private static GuiGameHud.eButtonID ToHudButton(eGameInputButton btnId)
	{
		switch (btnId)
		{
			case eGameInputButton.growing:
				return GuiGameHud.eButtonID.grass;
			case eGameInputButton.speedup:
				return GuiGameHud.eButtonID.speedup;
			case eGameInputButton.skinBoar:
				return GuiGameHud.eButtonID.boar;
			case eGameInputButton.skinEagle:
				return GuiGameHud.eButtonID.eagle;
			case eGameInputButton.powerUp:
				return GuiGameHud.eButtonID.powerUpGhost;
		}
		return GuiGameHud.eButtonID.none;
	}
}
