// Replacement for the asset-store plugin ScreenshotManager, which saves a picture into a phone's gallery.
// Here the picture is written under Application.persistentDataPath.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class ScreenshotManager
{
	public static event Action<string> ImageFinishedSaving;

	public static IEnumerator SaveExisting(byte[] bytes, string fileName, bool callback)
	{
		string path = Application.persistentDataPath + Path.DirectorySeparatorChar + fileName;
		File.WriteAllBytes(path, bytes);
		yield return null;
		if (callback && ImageFinishedSaving != null)
		{
			ImageFinishedSaving(path);
		}
	}
}
