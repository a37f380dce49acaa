/*
 * Opens an options dialog on Escape or a tap of the on-screen back button, offering to save the
 * canvas as a PNG or to fade back to the title screen. On Android and iOS the save goes through a
 * ScreenshotManager coroutine with a relative path, and a "Picture saved" dialog follows through
 * the ImageFinishedSaving event. On other platforms the file is written at once and the same
 * dialog is raised directly.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Handles image saving to file.
/// </summary>
public class ButtonBack : MonoBehaviour
{
	public CanvasManager myCanvas;

	public Transform OnScreenBackButton;

	/// <summary>
	/// Cleared at the start of this object's Update and set only when a click ray hits the
	/// on-screen button, so it holds for at most that frame.
	/// </summary>
	public static bool OnScreenBackButtonClicked = false; // Set to false at end of frame.


	/// <summary>
	/// Initialization.
	/// </summary>
	void Awake()
	{
	}

	void Start()
	{
		// Paired with the removal in OnDestroy, so the event holds no handler of a destroyed
		// button.
		ScreenshotManager.ImageFinishedSaving += ImageAssetSaved;
	}

	void OnDestroy()
	{
		ScreenshotManager.ImageFinishedSaving -= ImageAssetSaved;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update()
	{
		bool controlsReady = ConnectionFader.IsReady();

		OnScreenBackButtonClicked = false;

		// If clicking on onscreen back button
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hitInfo = new RaycastHit();
		if (Input.GetButtonDown("Fire1") && OnScreenBackButton != null &&
		    Physics.Raycast(ray, out hitInfo, 1000.0f) &&
		    hitInfo.collider.gameObject == OnScreenBackButton.gameObject)
		{
			OnScreenBackButtonClicked = true;
		}

		// Input handling within painting mode.
		if (Input.GetKeyDown(KeyCode.Escape) || OnScreenBackButtonClicked)
		{
			// Skipped while a popup is open, so repeated presses don't stack dialogs.
			if (!ConnectionFader.IsShowingPopupMessage())
			{
				SoundEffect.BackButtonClicked();

				ConnectionFader.TriggerQuestionDialog("OPTIONS:", "Save picture", "Exit to main menu", SavePicture,
				                                      ExitToMainMenu);

			}
		}
	}

	public void SavePicture()
	{
		SoundEffect.SaveClicked();
		SaveHelper();
	}

	public void ExitToMainMenu()
	{
		SoundEffect.ExitYes();
		ConnectionFader.TriggerFadeDownAndChangeScene(1.0f / PaintModeManager.fadeTimeCopy, "TitleScreen");
	}

	private void SaveHelper()
	{
		// The timestamp has one-second resolution, so two saves within the same second get the
		// same name.
		string fileName = "PaintSplash_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";

		if (Application.platform == RuntimePlatform.Android ||
		    Application.platform == RuntimePlatform.IPhonePlayer) // Assets are managed.
		{
			string RELATIVE_PATH_TO_FILE = "Paint Splash" + Path.DirectorySeparatorChar;
			// GetDirectoryName drops the trailing separator, so this creates the "Paint Splash"
			// folder itself under persistentDataPath.
			Directory.CreateDirectory(
				Path.GetDirectoryName(Application.persistentDataPath + Path.DirectorySeparatorChar +
				                      RELATIVE_PATH_TO_FILE));

			string fullPath = RELATIVE_PATH_TO_FILE + fileName;
			StartCoroutine(ScreenshotManager.SaveExisting(myCanvas.GetImageAsPNG(), fullPath, true));
		}
		else
		{
			string PATH_TO_FILE;
			if (Application.platform == RuntimePlatform.OSXPlayer)
			{
				// On macOS dataPath is the bundle's Contents folder, so two levels up reach the
				// folder holding the app; elsewhere one level up leaves the data folder.
				PATH_TO_FILE = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "Pictures" + Path.DirectorySeparatorChar;
			}
			else
			{
				PATH_TO_FILE = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "Pictures" + Path.DirectorySeparatorChar;
			}
			Directory.CreateDirectory(
				Path.GetDirectoryName(PATH_TO_FILE));

			// Created pictures are stored in the same level as project.
			string fullPath = PATH_TO_FILE + fileName; 
			File.WriteAllBytes(fullPath, myCanvas.GetImageAsPNG());

			ImageAssetSaved(fullPath);
		}
	}

	public void ImageAssetSaved(string path)
	{
		ConnectionFader.TriggerDialog("Picture saved", Confirmed);
		Debug.Log("Finished saving " + path);
	}

	public void Confirmed()
	{
		SoundEffect.SaveConfirmed();
	}
}
