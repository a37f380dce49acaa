using UnityEngine;

public class TitleScreenManager : MonoBehaviour {
	
	public Transform ButtonPaintMode;
	public Transform ButtonSplashMode;
	public Transform ButtonCredits;
	public Transform ButtonEnableDebug;
	
	// Scene transitions
	public float fadeUpTime;
	public float fadeDownTime;
	
	private float enableDebugHits;

	void Awake () {
		// Setup time to match title screen
		Application.targetFrameRate = 60; // This "caps at 30" so the game runs slower randomly when 60 doesn't work on a device
        Config.BENCHMARK_MODE = false;
        Config.CONNECT_TO_LOCALHOST = false;
	}
	
	// Use this for initialization
	void Start () {
		
		// Start music
		SoundEffect.PlayMusicTitleScreen();
		
		ConnectionFader.TriggerFadeUp(1.0f / fadeUpTime);
	}
	
	// Update is called once per frame
	void Update ()
	{
		enableDebugHits = Mathf.Max(0f, enableDebugHits - Time.deltaTime*1f);

		// Check keypress-event
		if (Input.GetKeyDown(KeyCode.Escape)) {
			ConnectionFader.TriggerFadeDownAndQuit(1.0f / fadeDownTime);
		}
	
		// Check mouse-event
		if (Input.GetButtonDown("Fire1")) {
			
			// Casting a ray to see if mouse was on the button
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(ray, out hit, 1000.0f)) {
				
				// Check if I hit anything I care about
				if (hit.collider.gameObject == ButtonPaintMode.gameObject) {
					
					ConnectionFader.TriggerFadeDownAndChangeScene(1.0f / fadeDownTime, "PaintMode");
					
					// Sound
					SoundEffect.TitleScreenButtonClicked();
					
				}
				else if (hit.collider.gameObject == ButtonCredits.gameObject) {
					
                    Config.CONNECT_TO_LOCALHOST = true;
					ConnectionFader.TriggerFadeDownAndChangeScene(1.0f / fadeDownTime, "Credits");
					
					// Sound
					SoundEffect.TitleScreenButtonClicked();
					
				}
				else if (hit.collider.gameObject == ButtonEnableDebug.gameObject) {
					
					enableDebugHits++;
					if (enableDebugHits >= 10 && !Config.DISPLAY_SCREEN_DEBUG) {
						Config.DISPLAY_SCREEN_DEBUG = true;
						SoundEffect.TitleScreenButtonClicked();
					}
					
				}
				
			}
		}
	}
}
