/*
 * Constant display strings for the scan, save, exit and options prompts and for the player-count
 * label.
 */
using UnityEngine;

public class Texts {
	
	// Button: Scan
	public const string scanning1 = "Scanning Wifi";
	public const string scanning2 = "";
	public const string scanning3 = "for painters";
	public const string saveDone = "Picture saved";
	public const string exit = "Exit to title screen?";
	public const string yes = "Yes";
	public const string no = "No";
	
	// Button: Options
	public const string optionsHeader = "OPTIONS:";
	public const string optionsBack = "Continue painting";
	public const string optionsSave = "Save picture";
	public const string optionsExitToMainMenu = "Exit to main menu";
	
	// Player count strings
	public const string playerConnected = " painter\nsplashing paint";
	public const string playersConnected = " painters\nsplashing paint";

	
}
