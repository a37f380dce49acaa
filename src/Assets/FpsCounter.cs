using UnityEngine;

/// <summary>
/// Averages over 0.5 s windows: 30 frames in 0.5 s shows 60 FPS.
/// </summary>
public class FpsCounter : MonoBehaviour {
	const float UPDATE_INTERVAL = 0.5f;

	float textTimeLeft = UPDATE_INTERVAL;
	float textAccum = 0.0f;
	int textFrames = 0;
	float currentFPS;
	TextMesh textMesh;

	// Use this for initialization
	void Awake()
	{
		textMesh = GetComponent<TextMesh>();
	}

	void Start () {
		textMesh.text = string.Empty;
	}

	// Update is called once per frame
	void Update ()
	{
		// Text FPS
		textTimeLeft -= Time.deltaTime;
		textAccum += Time.deltaTime;
		++textFrames;
		// Interval ended - update GUI text and start new interval
		if( textTimeLeft <= 0.0 ) {
			currentFPS = textFrames/textAccum;
			string fpsText = string.Format("{0:F0}", currentFPS);
			// The text stays empty unless the debug screen is on.
			if (Config.DISPLAY_SCREEN_DEBUG) {
				textMesh.text = fpsText + " FPS, Quality: " + (QualitySettings.GetQualityLevel()+1) + "/" + QualitySettings.names.Length +", " 
					+ "Canvas width: " + CanvasManager.benchmarkedResolution;
			}
			textTimeLeft = UPDATE_INTERVAL;
			textAccum = 0.0f;
			textFrames = 0;
		}
	}
}
