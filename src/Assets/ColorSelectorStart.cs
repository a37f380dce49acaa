using UnityEngine;

public class ColorSelectorStart : MonoBehaviour {

	#region Unity events
	// Use this for initialization
	void Start () {

		// GET ALL STARTUP COLORS
		ColorSelectorNew[] allColors = GetComponentsInChildren<ColorSelectorNew>();

		// COUNT THEM
		int startupCount = 0;
		for (int i = 0; i < allColors.Length; i++) {
			if( allColors[i].IsStartOption ) {
				startupCount++;
			}
		}

		int randomColorIndex = Random.Range (0, startupCount);

		// FIND RANDOM ONE AND TRIGGER IT
		for (int i = 0; i < allColors.Length; i++) {
			if( allColors[i].IsStartOption ) {
				if( randomColorIndex == 0) {
					allColors[i].ChangeColor();
					break;
				}
				else {
					randomColorIndex--;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	#endregion
}
