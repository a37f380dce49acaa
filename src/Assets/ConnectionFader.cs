/*
 * Draws a full-screen black cover and a column of clickable 3D texts over the scene, and serves as
 * one static entry point for fades, scene changes, quitting, confirm or question dialogs and timed
 * notifications. Each frame Update turns the client's connection state and any open popup into a
 * target cover alpha, moves the alpha toward it, reads clicks on the center texts to close dialogs
 * and run their callbacks, and starts a queued notification once the texts have animated out.
 * Awake must run before any static call, because every static method goes through the last
 * instance that woke.
 */
using UnityEngine;

public class ConnectionFader : MonoBehaviour {

	/// <summary>
	/// Seconds the connection message must stay up before IsReady can turn true again; measured
	/// from when the message was triggered.
	/// </summary>
	const float CONNECTION_MIN_DISPLAY_TIME = 2f;
	const float DIALOG_MIN_TIME_BEFORE_CLICK = 0.5f;
	const float NOTIFICATION_DISPLAY_TIME = 2f;
	/// <summary>
	/// Cover alpha held while not ready, so the scene stays visible behind a dimmed cover; Update
	/// also sets audio volume to one minus alpha, giving 0.6 here.
	/// </summary>
	const float fadedDownAlpha = 0.4f;

	#region Fields
	public Client myClient;
	public Transform screenCover;
	public TextMesh[] screenTexts;
	public Animation screenTextsAnimation;
	/// <summary>
	/// Both timers start far above every threshold, so click and ready checks pass at once until
	/// something resets them to zero.
	/// </summary>
	private float TimeSincePopupTriggered = 9999f;
	private float TimeSinceMessageTriggered = 9999f;
	/// <summary>
	/// True means no popup is waiting; it also gates IsEverythingReady, so an open dialog keeps
	/// IsReady false.
	/// </summary>
	private bool IsPopupMessageConfirmed = true;
	private float currentAlpha = 1;
	private float targetAlpha = 1;
	private float currentFadeSpeed = 1f;
	/// <summary>
	/// Index of the middle text; with five texts it is 5 / 2 = 2, and the five-line SetTexts then
	/// fills slots 0 to 4.
	/// </summary>
	private int centerTextIndex;
	/// <summary>
	/// Null when no fade-out is pending; otherwise the scene to load at full cover, or the "QUIT"
	/// marker.
	/// </summary>
	private string nextSceneName;
	private string nextNotificationMessage;
	private float nextNotificationTime;
	private float currentNotificationTime;
	private bool IsEverythingReady = false;
	private bool IsConnectedToServer = false;
	private bool HaveTriggeredConnectionText = false;
	private bool isDisplayingNotification = false;
	private bool IsPopupMessageDialog = false;
	public bool resetUponPause = false;
	bool disableConnectionMessages;

	// Extra things
	ConfirmCallback confirmCallback;
	DialogCallback1 yesCallback;
	DialogCallback2 noCallback;

	// singleton-like, used from anywhere
	static ConnectionFader instance;

	public delegate void ConfirmCallback();
	public delegate void DialogCallback1();
	public delegate void DialogCallback2();
	#endregion

	#region Unity events
	// Use this for initialization
	void Awake() {
		// Static helpers read this field, so calls made before this Awake has run find no instance
		// to use.
		instance = this;

		// TextsIn plays at twice the speed of TextsOut.
		screenTextsAnimation["TextsOut"].speed = 1;
		screenTextsAnimation["TextsIn"].speed = 2;
	}

	void Start() {
		ClearTexts ();
		// Computed after ClearTexts, which does not depend on it.
		centerTextIndex = screenTexts.Length / 2;
	}
	
	// Update is called once per frame
	void Update () {

		// TRACK IF EVERYTHING IS READY
		IsEverythingReady = IsConnectedToServer && IsPopupMessageConfirmed;

		// With no client the game is never treated as connected, and no connection text or target
		// alpha change happens here.
		if (myClient == null) {
			IsConnectedToServer = false;
		} else {
			// Once DisableConnectionMessagesFromNowOn is called, the connection counts as present
			// whether or not the client reports one.
			IsConnectedToServer = myClient.IsConnectedToServer() || disableConnectionMessages;


			// TEXTS FOR CONNECTION
			if (nextSceneName == null) {
				// The scanning text is shown only once per disconnection, and the reset timer
				// keeps IsReady false for at least two seconds after it appears.
				if(!IsConnectedToServer && !HaveTriggeredConnectionText && !Config.BENCHMARK_MODE) {
					SetTexts("Scanning Wifi", string.Empty, "for painters");
					HaveTriggeredConnectionText = true;
					TimeSinceMessageTriggered = 0; // when activated, we should wait minimum amount of time
				}
				// WHEN WE ARE CONNECTED, REMOVE TEXT
				if (IsReady()) {
					// Ready lifts the cover fully; the texts move out only when the scanning text
					// was the one on screen.
					targetAlpha = 0;
					if( HaveTriggeredConnectionText) {
						HaveTriggeredConnectionText = false;
						MoveTextsOut();
					}
				}
				// IF NOT THEN KEEP AT FADED DOWN
				else {
					targetAlpha = fadedDownAlpha;
				}
			}
		}

		// Both timers grow every frame, whatever else happens, and are reset only by the
		// triggering calls.
		TimeSincePopupTriggered += Time.deltaTime;
		TimeSinceMessageTriggered += Time.deltaTime;

		// IF WE ARE SHOWING POPUP, CHECK IF IT IS CLICKED
		if (!IsPopupMessageConfirmed) {

			// Question dialog: a click on the center text confirms, on center+1 it only closes, on
			// center+2 it declines; each check needs half a second since the dialog opened.
			if(IsPopupMessageDialog) {
				if(Input.GetButtonUp ("Fire1") && TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
					Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					RaycastHit hit = new RaycastHit();
					if (Physics.Raycast(ray, out hit, 1000f)) {
						if( hit.collider.gameObject == this.screenTexts[centerTextIndex].gameObject) {
							IsPopupMessageConfirmed = true;
							MoveTextsOut();
							yesCallback.Invoke();
						}
					}
				}
				// The middle option holds the "Continue painting" text set by
				// TriggerQuestionDialog and closes the dialog without a callback.
				if(Input.GetButtonUp ("Fire1") && TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
					Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					RaycastHit hit = new RaycastHit();
					if (Physics.Raycast(ray, out hit, 1000f)) {
						if( hit.collider.gameObject == this.screenTexts[centerTextIndex+1].gameObject) {
							IsPopupMessageConfirmed = true;
							MoveTextsOut();
						}
					}
				}
				if(Input.GetButtonUp ("Fire1") && TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
					Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					RaycastHit hit = new RaycastHit();
					if (Physics.Raycast(ray, out hit, 1000f)) {
						if( hit.collider.gameObject == this.screenTexts[centerTextIndex+2].gameObject) {
							IsPopupMessageConfirmed = true;
							MoveTextsOut();
							noCallback.Invoke();
						}
					}
				}
				// BACK BUTTON SHOULD ALSO CANCEL DIALOG
				if( Input.GetKeyDown(KeyCode.Escape) || ButtonBack.OnScreenBackButtonClicked) {
					// In a question dialog, back closes the popup without running either callback.
					if(TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
						IsPopupMessageConfirmed = true;
						MoveTextsOut();}
				}
			}
			else {
				// Confirm dialog: only the center text, which holds the message, accepts the
				// click.
				if(Input.GetButtonUp ("Fire1") && TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
					Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
					RaycastHit hit = new RaycastHit();
					if (Physics.Raycast(ray, out hit, 1000f)) {
						if( hit.collider.gameObject == this.screenTexts[centerTextIndex].gameObject) {
							IsPopupMessageConfirmed = true;
							MoveTextsOut();
							confirmCallback.Invoke();
						}
					}
				}
				// BACK BUTTON IS ACCEPTED AS CLICK
				if( Input.GetKeyDown(KeyCode.Escape) || ButtonBack.OnScreenBackButtonClicked) {
					// Here back counts as confirming, so the confirm callback runs just as for a
					// click.
					if(TimeSincePopupTriggered >= DIALOG_MIN_TIME_BEFORE_CLICK) {
						IsPopupMessageConfirmed = true;
						MoveTextsOut();
						confirmCallback.Invoke();}
				}
			}
		}

		// Benchmark mode overwrites both alphas every frame, so fades started elsewhere have no
		// effect and the cover stays at 0 or 0.9.
		if (Config.BENCHMARK_MODE) {
			// ALPHA SHOULD NOT BE 100 IF DEBUG SCREEN IS RUNNING, FOR BENCHMARK
			if(Config.DISPLAY_SCREEN_DEBUG) {
				targetAlpha = 0;
				currentAlpha = 0;	
			}
			else {
				targetAlpha = 0.9f;
				currentAlpha = 0.9f;	
			}
		}

		// Alpha moves linearly; at speed 2 a full fade from 0 to 1 takes half a second.
		currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, currentFadeSpeed * Time.deltaTime);

		if( currentAlpha > 0) {
			Color newColor = Color.black;

			// In benchmark mode without the debug screen the cover is drawn fully opaque even
			// though the tracked alpha is 0.9.
			if (Config.BENCHMARK_MODE && !Config.DISPLAY_SCREEN_DEBUG) {
				newColor.a = 1f;
			} else {
				newColor.a = currentAlpha;
			}
			screenCover.GetComponent<Renderer>().enabled = true;
			screenCover.GetComponent<Renderer>().material.color = newColor;

			// TRIGGER LEVEL WHEN COVER IS 100%
			if( currentAlpha >= 1f && nextSceneName != null) {
				// "QUIT" is the marker set by TriggerFadeDownAndQuit; any other name is loaded as
				// a scene.
				if( nextSceneName.Equals("QUIT")) {
					Application.Quit();
				} else {
					Application.LoadLevel(nextSceneName);
				}
			}
		} else {
			screenCover.GetComponent<Renderer>().enabled = false;
		}

		// Counts down the time set from nextNotificationTime, then moves the texts out.
		if (isDisplayingNotification) {
			currentNotificationTime -= Time.deltaTime;
			if( currentNotificationTime <= 0) {
				MoveTextsOut();
				isDisplayingNotification = false;
			}
		}

		// TEXTS ARE MOVED OUT
		if (screenTextsAnimation.transform.position.y <= -30f) {

			// SHOULD A NOTIFICATION BE SHOWN
			if (nextNotificationMessage != null && !isDisplayingNotification && !HaveTriggeredConnectionText) {
				// The message goes in the bottom slot, center+2, and ClearColliders after it makes
				// the notification unclickable.
				SetTexts (string.Empty, string.Empty, string.Empty, string.Empty, nextNotificationMessage);
				ClearColliders();
				currentNotificationTime = nextNotificationTime;
				nextNotificationMessage = null;
				isDisplayingNotification = true;
			}
		}
		
		// Audio fades in step with the cover: full cover mutes, no cover gives full volume.
		AudioListener.volume = 1-currentAlpha;
	}
	#endregion
	
	#region Internal callbacks
	void OnApplicationPause() {
		
		// Puts the fields back to their start values, so the cover is full and the connection text
		// can show again; callbacks, centerTextIndex and resetUponPause are left as they are.
		if (resetUponPause) {
			ClearTexts ();
			IsEverythingReady = false;
			IsConnectedToServer = false;
			HaveTriggeredConnectionText = false;
			IsPopupMessageConfirmed = true;
			IsPopupMessageDialog = false;
			TimeSincePopupTriggered = 9999;
			TimeSinceMessageTriggered = 9999;
			currentAlpha = 1;
			targetAlpha = 1;
			currentFadeSpeed = 1f;
			nextSceneName = null;
			nextNotificationMessage = null;
			isDisplayingNotification = false;
			disableConnectionMessages = false;
		}
	}
	#endregion
	
	#region External helpers
	
	// ALLOWS EXTERNAL OBJECTS TO QUERY IF CONNECTION IS READY
	public static bool IsReady() {
		// Uses IsEverythingReady from the start of the last Update, so a change in connection or
		// popup state shows up here one frame later.
		return instance.IsEverythingReady && instance.TimeSinceMessageTriggered >= CONNECTION_MIN_DISPLAY_TIME;
	}
	
	public static bool IsShowingPopupMessage() {
		return !instance.IsPopupMessageConfirmed;
	}
	
	public static void DisableConnectionMessagesFromNowOn() {
		instance.disableConnectionMessages = true;
	}

	/// <summary>
	/// Drops any shown or queued notification so it cannot replace the dialog text, and resets the
	/// click delay timer.
	/// </summary>
	public static void TriggerDialog(string confirmMessage, ConfirmCallback confirmCallback) {
		instance.isDisplayingNotification = false;
		instance.nextNotificationMessage = null;
		instance.confirmCallback = confirmCallback;
		instance.IsPopupMessageConfirmed = false;
		instance.IsPopupMessageDialog = false;
		instance.TimeSincePopupTriggered = 0;
		SetTexts(confirmMessage);
	}

	/// <summary>
	/// Places the question at the top slot, center-2, and the three answers at center, center+1 and
	/// center+2, matching the click checks in Update.
	/// </summary>
	public static void TriggerQuestionDialog(string question, string text1, string text2, DialogCallback1 yesCallback, DialogCallback2 noCallback) {
		instance.isDisplayingNotification = false;
		instance.nextNotificationMessage = null;
		instance.yesCallback = yesCallback;
		instance.noCallback = noCallback;
		instance.IsPopupMessageConfirmed = false;
		instance.IsPopupMessageDialog = true;
		instance.TimeSincePopupTriggered = 0;
		SetTexts(question, string.Empty, text1, "Continue painting", text2);
	}
	
	// FADE UP (REMOVE COVER)
	// speed between 0 and infinite
	public static void TriggerFadeUp(float fadeSpeed) {
		// A speed of zero leaves the alpha where it is.
		instance.currentFadeSpeed = fadeSpeed;
		instance.targetAlpha = 0;
	}
	
	// FADE DOWN, THEN LOAD SCENE WHEN FULLY COVERED
	// speed between 0 and infinite
	public static void TriggerFadeDownAndChangeScene(float fadeSpeed, string sceneName) {
		// The scene loads in Update once alpha reaches 1; until then nextSceneName also stops the
		// connection logic from changing the target alpha.
		instance.currentFadeSpeed = fadeSpeed;
		instance.targetAlpha= 1;
		instance.nextSceneName = sceneName;
	}
	
	// QUIT THE APPLICATION
	public static void TriggerFadeDownAndQuit(float fadeSpeed) {
		instance.currentFadeSpeed = fadeSpeed;
		instance.targetAlpha= 1;
		// Goes through the same full-cover check as a scene change, using the marker string.
		instance.nextSceneName = "QUIT";
	}
	
	// TRIGGER NOTIFICATION
	public static void TriggerNotification(string message) {
		// Only queued here; Update shows it once the texts are out, no notification is showing and
		// the connection text is not up, and a later call before then replaces it.
		instance.nextNotificationMessage = message;
		instance.nextNotificationTime = NOTIFICATION_DISPLAY_TIME;
	}
	
	public static void SetFadeSpeed(float fadeSpeed) {
		instance.currentFadeSpeed = fadeSpeed;
	}
	#endregion

	#region Internal helpers
	/// <summary>
	/// Also disables every collider, so empty texts can never be clicked.
	/// </summary>
	static void ClearTexts() {
		for (int i = 0; i < instance.screenTexts.Length; i++) {
			instance.screenTexts[i].text = string.Empty;
			instance.screenTexts[i].GetComponent<Collider>().enabled = false;
		}
	}
	/// <summary>
	/// Leaves the texts in place and only stops them from taking clicks.
	/// </summary>
	static void ClearColliders() {
		for (int i = 0; i < instance.screenTexts.Length; i++) {
			instance.screenTexts[i].GetComponent<Collider>().enabled = false;
		}
	}
	static void MoveTextsOut() {
		// Cross-fades over one second; Update treats the texts as gone once the animated transform
		// is at y = -30 or below.
		instance.screenTextsAnimation.CrossFade("TextsOut", 1);
	}
	
	/// <summary>
	/// Each overload skips all text changes in benchmark mode, clears every slot, fills and enables
	/// the slots around the center, then restarts TextsIn from the start.
	/// </summary>
	static void SetTexts(string text1) {
		if (Config.BENCHMARK_MODE) {
			return;
		}

		ClearTexts ();
		instance.screenTexts [instance.centerTextIndex].text = text1;
		instance.screenTexts [instance.centerTextIndex].GetComponent<Collider>().enabled = true;
		
		instance.screenTextsAnimation.Stop();
		instance.screenTextsAnimation.Play("TextsIn");
	}
	
	/// <summary>
	/// Needs at least one slot on each side of the center.
	/// </summary>
	static void SetTexts(string text1, string text2, string text3) {
		if (Config.BENCHMARK_MODE) {
			return;
		}

		ClearTexts ();
		instance.screenTexts [instance.centerTextIndex-1].text = text1;
		instance.screenTexts [instance.centerTextIndex-1].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex-0].text= text2;
		instance.screenTexts [instance.centerTextIndex-0].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex+1].text = text3;
		instance.screenTexts [instance.centerTextIndex+1].GetComponent<Collider>().enabled = true;
		
		instance.screenTextsAnimation.Stop();
		instance.screenTextsAnimation.Play("TextsIn");
	}
	
	/// <summary>
	/// Needs two slots on each side of the center, so screenTexts must have at least five entries.
	/// </summary>
	static void SetTexts(string text1, string text2, string text3, string text4, string text5) {
		if (Config.BENCHMARK_MODE) {
			return;
		}

		ClearTexts ();
		instance.screenTexts [instance.centerTextIndex - 2].text = text1;
		instance.screenTexts [instance.centerTextIndex - 2].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex - 1].text = text2;
		instance.screenTexts [instance.centerTextIndex - 1].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex - 0].text = text3;
		instance.screenTexts [instance.centerTextIndex - 0].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex + 1].text = text4;
		instance.screenTexts [instance.centerTextIndex + 1].GetComponent<Collider>().enabled = true;
		instance.screenTexts [instance.centerTextIndex + 2].text = text5;
		instance.screenTexts [instance.centerTextIndex + 2].GetComponent<Collider>().enabled = true;
		
		instance.screenTextsAnimation.Stop();
		instance.screenTextsAnimation.Play("TextsIn");
	}
	#endregion
}
