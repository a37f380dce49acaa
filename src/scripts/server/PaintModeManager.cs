using UnityEngine;

public class PaintModeManager : MonoBehaviour {

	public NetworkLookup myLookup;
	public float fadeTime; // per scene (fade to black and fade in another)
	
	public static float fadeTimeCopy;

	void Awake() {
		Application.targetFrameRate = 60; // This "caps at 30" so the game runs slower randomly when 60 doesn't work on a device
		fadeTimeCopy = fadeTime;
	}

	// Use this for initialization
	void Start () {
		ConnectionFader.SetFadeSpeed(1.0f / fadeTime);
	}
	
	// Update is called once per frame
	void Update () {
		
		// Set music state
		if (myLookup.RunServerHere()) {
			SoundEffect.PlayMusicPaintMode();
		} else {
			SoundEffect.StopMusic();
		}
		
	}
}
