/*
 * Writes pending PlayerPrefs changes to disk through one static Save call.
 */
using UnityEngine;

public static class PrefsWrapper
{
	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
