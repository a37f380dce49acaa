/*
 * Every five to ten seconds, while the client counts as connected, sends a greeting as an RPC to
 * the server, which rebroadcasts it to every peer to show in info1.
 */
using UnityEngine;

public class Communication : MonoBehaviour {

	NetworkView MyNetworkView;
	public TextMesh info1;
	public Client myClient;

	#region Unity Events
	// Use this for initialization
	void Awake () {
		MyNetworkView = GetComponent<NetworkView>();
	}
	void Start () {
		// START TRIGGERING HELLO WORLD
		Invoke ("TriggerHelloWorld", Random.value * 5 + 5);

		info1.text = string.Empty;
	}
	void Update () {}
	#endregion

	#region Misc

	/// <summary>
	/// Reschedules itself before the connection check, so the timer keeps running while
	/// disconnected.
	/// </summary>
	void TriggerHelloWorld() {

		// QUEUE NEW ONE
		Invoke ("TriggerHelloWorld", Random.value * 5 + 5);

		// TEST FOR CONNECTION
		if (!myClient.IsConnectedToServer ()) {
			return;}

		// SAY HELLO WORLD
		MyNetworkView.RPC("InitiateHelloWorld", RPCMode.Server, "Hello World from "+Network.player.ipAddress);
	}
	#endregion

	#region RPC Events
	[RPC]
	public void InitiateHelloWorld(string helloText) {
		MyNetworkView.RPC("BroadcastHelloWorld", RPCMode.All, helloText);
	}

	[RPC]
	public void BroadcastHelloWorld(string helloText) {
		info1.text = helloText;
	}
	#endregion
}
