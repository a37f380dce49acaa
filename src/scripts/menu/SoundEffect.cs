/*
 * Static sound calls routed through one scene instance, which registers itself in Awake. Music
 * plays only if not already playing, and clicks play a random clip at the main camera's position.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour {
	
	private static SoundEffect instance;
	
	public AudioSource musicTitleScreen;
	public AudioSource musicPaintMode;
	
	public AudioClip[] brushClicked;
	public AudioClip[] colorClicked;
	
	// Use this for initialization
	void Awake () {
		// Every static method dereferences this, so the last SoundEffect to wake is the one used.
		instance = this;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public static void PlayMusicTitleScreen() {
		// The isPlaying guard lets callers request music every frame without restarting the track.
		if (!instance.musicTitleScreen.isPlaying) {
			instance.musicTitleScreen.Play();
		}
	}
	
	public static void PlayMusicPaintMode() {
		if (!instance.musicPaintMode.isPlaying) {
			instance.musicPaintMode.Play();
		}
	}
	
	public static void StopMusic() {
		if (instance.musicTitleScreen.isPlaying) {
			instance.musicTitleScreen.Stop();
		}
		if (instance.musicPaintMode.isPlaying) {
			instance.musicPaintMode.Stop();
		}
	}
	
	public static void BrushTypeClicked() {
		// The integer Random.Range excludes its maximum, so an array of length 3 yields indices 0
		// to 2. Brush clicks play at half volume, while colour clicks play at full volume.
		AudioSource.PlayClipAtPoint(instance.brushClicked[Random.Range(0, instance.brushClicked.Length)], Camera.main.transform.position, 0.5f);
	}
	
	public static void PrimaryColorClicked() {
		AudioSource.PlayClipAtPoint(instance.colorClicked[Random.Range(0, instance.colorClicked.Length)], Camera.main.transform.position, 1f);
	}
	
	/// <summary>
	/// This and every overlay or title-screen click below reuse the colour click sound.
	/// </summary>
	public static void SubColorClicked() {
		PrimaryColorClicked();
	}
	
	// Overlay
	public static void BackButtonClicked() {
		PrimaryColorClicked();
	}
	public static void SaveClicked() {
		PrimaryColorClicked();
	}
	public static void SaveConfirmed() {
		PrimaryColorClicked();
	}
	public static void ExitClicked() {
		PrimaryColorClicked();
	}
	public static void ExitYes() {
		PrimaryColorClicked();
	}
	public static void ExitNo() {
		PrimaryColorClicked();
	}
	
	// Title screen
	public static void TitleScreenButtonClicked() {
		PrimaryColorClicked();
	}
}
