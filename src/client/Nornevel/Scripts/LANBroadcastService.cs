using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Finds the painters' server on the local network, or announces this device as the server, with UDP broadcasts.
/// </summary>
public class LANBroadcastService : MonoBehaviour {

	private const int BROADCAST_PORT = 10001;
	private const string ANNOUNCE_MESSAGE = "PaintSplashServer";
	private const float SECONDS_BETWEEN_ANNOUNCES = 1.0f;
	private const float MIN_SECONDS_SEARCHING = 3.0f;
	private const float RANDOM_EXTRA_SECONDS_SEARCHING = 2.0f; // So two devices started together don't both become server.

	public string broadcastAddress = "255.255.255.255";

	private UdpClient searchClient;
	private UdpClient announceClient;
	private System.Action<string> joinServer;
	private System.Action startServer;
	private float secondsLeftSearching;
	private float secondsUntilAnnounce;

	#region Unity Events
	void Update() {
		if (searchClient != null) {
			UpdateSearch();
		}
		if (announceClient != null) {
			secondsUntilAnnounce -= Time.deltaTime;
			if (secondsUntilAnnounce <= 0) {
				secondsUntilAnnounce = SECONDS_BETWEEN_ANNOUNCES;
				byte[] message = Encoding.ASCII.GetBytes(ANNOUNCE_MESSAGE);
				// Scenes sets broadcastAddress from --broadcast. An address that fails to parse
				// throws here.
				announceClient.Send(message, message.Length, new IPEndPoint(IPAddress.Parse(broadcastAddress), BROADCAST_PORT));
			}
		}
	}

	void OnDestroy() {
		StopBroadCasting();
	}
	#endregion

	#region Broadcasting
	// Listens for a server's announcement: one heard calls join with its address, none heard in time calls startServer.
	public void StartSearchBroadCasting(System.Action<string> join, System.Action startServer) {
		joinServer = join;
		this.startServer = startServer;
		if (searchClient != null) {
			// A second call only swaps the callbacks. The search time left is not reset.
			return; // Goes on with the search that runs.
		}
		searchClient = new UdpClient();
		// ReuseAddress is set before Bind, so several listeners on one machine can share port
		// 10001.
		searchClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		searchClient.Client.Bind(new IPEndPoint(IPAddress.Any, BROADCAST_PORT));
		// A search lasts from 3 to 5 seconds.
		secondsLeftSearching = MIN_SECONDS_SEARCHING + Random.value * RANDOM_EXTRA_SECONDS_SEARCHING;
	}

	// Announces this device as the server, every second, until stopped.
	public void StartAnnounceBroadCasting() {
		if (announceClient != null) {
			return;
		}
		// The client is bound to this device's address. Port 0 takes any free port.
		announceClient = new UdpClient(new IPEndPoint(IPAddress.Parse(Network.player.ipAddress), 0));
		announceClient.EnableBroadcast = true;
		secondsUntilAnnounce = 0;
	}

	public void StopBroadCasting() {
		StopSearch();
		if (announceClient != null) {
			announceClient.Close();
			announceClient = null;
		}
	}
	#endregion

	#region Private functions
	private void UpdateSearch() {
		while (searchClient.Available > 0) {
			IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
			string message = Encoding.ASCII.GetString(searchClient.Receive(ref sender));
			string serverIp = sender.Address.ToString();
			// Our own announcements are skipped by sender address.
			if (message.Equals(ANNOUNCE_MESSAGE) && !serverIp.Equals(Network.player.ipAddress)) {
				// Search and announcing both stop before joining.
				StopBroadCasting();
				joinServer(serverIp);
				return;
			}
		}

		// The search time counts down only as frames run.
		secondsLeftSearching -= Time.deltaTime;
		if (secondsLeftSearching <= 0) {
			StopSearch();
			startServer();
		}
	}

	private void StopSearch() {
		if (searchClient != null) {
			searchClient.Close();
			searchClient = null;
		}
	}
	#endregion
}
