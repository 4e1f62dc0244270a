// Stands in for the plug-in that opens a page in the device's browser: it prints the address.
using UnityEngine;

public static class HttpBrowser
{
	public static void OpenBrowser(string url)
	{
		Debug.Log("HttpBrowser: " + url);
	}
}
