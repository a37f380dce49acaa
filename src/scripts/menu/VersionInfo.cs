/*
 * Draws the version number as a black label near the bottom-left corner, adding a debug suffix
 * whenever screen debugging is enabled.
 */
using UnityEngine;

public class VersionInfo : MonoBehaviour {

	public string VersionNumber;
	
	private string MyString;
	private string MyStringDebug;
	private GUIStyle MyStyle;
	private Rect MyRect;
	
	// Use this for initialization
	void Start () {
		// Sits 25 pixels above the bottom edge, using the screen height read once in Start.
		MyRect = new Rect(5, Screen.height - 25, 500, 20);
		MyString = "v" + VersionNumber;
		MyStringDebug = MyString + " (DEBUG)";
		MyStyle = new GUIStyle();
		MyStyle.fontSize = 20;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnGUI() {
		GUI.color = Color.black;
		if (Config.DISPLAY_SCREEN_DEBUG) {
			GUI.Label(MyRect, MyStringDebug, MyStyle);
		} else {
			GUI.Label(MyRect, MyString, MyStyle);
		}
	}
}
