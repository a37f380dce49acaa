/*
 * Drives this device's side of Unity's legacy networking each frame. Once the lookup reports a
 * server and this device is not the host, Update calls Network.Connect a single time. It later
 * disconnects if the lookup's address or port changes. Unity's network callbacks set or clear the
 * connection flags, and ResetNetwork clears all three so a later Update may connect again. Two
 * timers count connected and unconnected time; more than sixteen unconnected seconds force a
 * disconnect, a reset and a server-list reload.
 */
using UnityEngine;

public class Client : MonoBehaviour {

	#region Fields
	private const float SECONDS_DISCONNECTED_BEFORE_RESET = 16f;

	public NetworkLookup myLookup;
	public TextMesh info1;
	public TextMesh info2;
	public TextMesh info3;
	private bool connectedToOtherServer = false;
	/// <summary>
	/// Set after a connect attempt so Update calls Network.Connect only once until ResetNetwork
	/// clears it.
	/// </summary>
	private bool triggerConnectionDone = false;
	private bool serverIsRunningHere = false;
	private string lastServerIp;
	/// <summary>
	/// Address and port of the last attempt, compared each frame with the lookup's current values.
	/// </summary>
	private int lastServerPort;

	//timestamp
	private float secondsNotConnected;
	private float secondsConnected;
	#endregion

	#region Unity Events
	// Use this for initialization
	void Awake () {}
	void Start () {
		info1.text = string.Empty;
		info2.text = string.Empty;
		info3.text = string.Empty;
	}
	void Update () {
		if (myLookup.IsServerIpFound ()) {
			// LOOK AT ME, I WANT TO CONNECT TO THE SERVER
			if (!myLookup.RunServerHere() && !triggerConnectionDone) {
				lastServerIp = myLookup.GetServerIp();
				lastServerPort = myLookup.GetServerPort();

				NetworkConnectionError error = Network.Connect (lastServerIp, lastServerPort);
				if (Config.DISPLAY_SCREEN_DEBUG) {
					info1.text = myLookup.GetDebugTimestamp () + "Device running as client";}
				if (Config.DISPLAY_SCREEN_DEBUG) {
					info2.text = myLookup.GetDebugTimestamp () + "Attempting to connect to server (" + error + ")";}
				triggerConnectionDone = true;
			}
			// LOOK AT ME, I AM THE SERVER
			if (myLookup.RunServerHere ()) {
				if (Config.DISPLAY_SCREEN_DEBUG) {
					info1.text = string.Empty;}
				if (Config.DISPLAY_SCREEN_DEBUG) {
					info2.text = string.Empty;}
			}

			if (connectedToOtherServer) {
				if (!lastServerIp.Equals (myLookup.GetServerIp ()) || lastServerPort != myLookup.GetServerPort()) {
					if (Config.DISPLAY_SCREEN_DEBUG) {
						info2.text = myLookup.GetDebugTimestamp () + "Server IP have changed - Disconnecting";}
					Network.Disconnect();
					ResetNetwork ();
				}
			}
		}

		// NETWORK IS READY WHEN TIMESTAMP IS INCREMENTED
		if (IsConnectedToServer()) {
			// The two timers are exclusive: whichever state holds resets the other to zero, so
			// GetSecondsConnected restarts from zero after any gap.
			secondsNotConnected = 0f;
			secondsConnected += Time.deltaTime;
		}

		// CONNECTION-RESET
		if (!IsConnectedToServer()) {
			secondsNotConnected += Time.deltaTime;
			secondsConnected = 0f;

			// For example at 60 frames per second each frame adds about 0.0167, so the reset fires
			// after roughly 960 unconnected frames; the counter is zeroed first so it starts over.
			if(secondsNotConnected > SECONDS_DISCONNECTED_BEFORE_RESET) {
				if (Config.DISPLAY_SCREEN_DEBUG) {
					info2.text = myLookup.GetDebugTimestamp () + "No connection in " + SECONDS_DISCONNECTED_BEFORE_RESET + " seconds - Disconnecting";}
				secondsNotConnected = 0f;
				Network.Disconnect();
				ResetNetwork ();
				myLookup.SetReloadServerList (true);
			}
		}
	}
	#endregion

	#region Misc
	public bool IsConnectedToServer() {
		// Config.CONNECT_TO_LOCALHOST makes this always true, so the timeout branch in Update
		// never runs.
		return Config.CONNECT_TO_LOCALHOST || serverIsRunningHere || connectedToOtherServer;
	}
	public float GetSecondsConnected() {
		return secondsConnected;
	}
	#endregion

	#region RPC Events
	void OnFailedToConnect(NetworkConnectionError failReason) {
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = myLookup.GetDebugTimestamp () + "Client.OnFailedToConnect (" + failReason + ")";}
		ResetNetwork ();
		myLookup.SetReloadServerList (true);
	}

	void OnConnectedToServer() {
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = myLookup.GetDebugTimestamp () + "Client.OnConnectedToServer (this device is now connected to the server)";}
		connectedToOtherServer = true;
		myLookup.SetReloadServerList (false);
	}
	
	void OnServerInitialized() {
		serverIsRunningHere = true;
	}
	
	void OnDisconnectedFromServer(NetworkDisconnection failReason) {
		bool serverRunHere = myLookup.RunServerHere ();
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = myLookup.GetDebugTimestamp () + "Client.OnDisconnectedFromServer (" + failReason + "), runServerHere: " + serverRunHere;}
		// A host's disconnect leaves the flags and server list untouched.
		if (!serverRunHere) {
			ResetNetwork ();
			myLookup.SetReloadServerList (true);
		}
	}
	
	void OnApplicationPause(){
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = myLookup.GetDebugTimestamp () + "Client.OnApplicationPause";}
		ResetNetwork (); //Without this, the game will crash, if it is paused
	}
	#endregion

	#region Private functions
	private void ResetNetwork() {
		connectedToOtherServer = false; 
		triggerConnectionDone = false;
		serverIsRunningHere = false;
	}
	#endregion
}
