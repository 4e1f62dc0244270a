// Stands in for the device facts plug-in: display type from the screen size; no Facebook; no cheats.
using UnityEngine;

public static class PluginUtils
{
	public enum DisplayType
	{
		iPhoneIpodTouch4,
		iPhoneIpodTouch5,
		iPadSmall,
		iPadBig,
		AndroidSmall,
		AndroidBig
	}

	public static DisplayType GetDisplayType()
	{
		int w = System.Math.Max(Screen.width, Screen.height);
		int h = System.Math.Min(Screen.width, Screen.height);
		float aspect = (float)w / h;
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (aspect < 1.4f)
			{
				return h >= 1536 ? DisplayType.iPadBig : DisplayType.iPadSmall;
			}
			return aspect < 1.6f ? DisplayType.iPhoneIpodTouch4 : DisplayType.iPhoneIpodTouch5;
		}
		return aspect < 1.6f ? DisplayType.AndroidSmall : DisplayType.AndroidBig;
	}

	public static bool IsShowFacebook()
	{
		return false;
	}

	public static bool IsChits()
	{
		return false;
	}
}
