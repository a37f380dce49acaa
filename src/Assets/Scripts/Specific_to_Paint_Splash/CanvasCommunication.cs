using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System;

/// <summary>
/// This class controls the canvas communication. It draws to canvas, receives and broadcasts drawinformation,
/// and sends a state of the canvas to a new player when this player has joined the canvas.
/// </summary>
public class CanvasCommunication : MonoBehaviour
{

	private const float SECONDS_CONNECTED_BEFORE_RPC = 0.0f;
	private const int DRAWINFORMATION_BUFFER_SIZE = 200;
	private int nextHistoryEntryPut;
	private int nextHistoryEntrySend;
	/// <summary>
	/// This is a ring of serialized strokes. Entries from nextHistoryEntrySend up to
	/// nextHistoryEntryPut are not yet sent. Equal indices mean empty, so at most 199 wait.
	/// </summary>
	private string[] myHistory = new string[DRAWINFORMATION_BUFFER_SIZE];

	public NetworkLookup myLookup;
	public Client myClient;
	public Server myServer;
	public CanvasManager myCanvas;

	public TextMesh info1;

	public TextAsset[] Recordings;
	private string[] ActiveRecordingLines;
	private int ActiveRecordingLinesCurrentIndex;
	private int RecordingsCurrentIndex;

	private NetworkView MyNetworkView;

	private bool haveReceivedIncomingImageThisSession;
	private bool haveReceivedIncomingImageAfterReconnect;

	private bool useUdpForCanvasCommunication = false;
	private UdpClient objUDPClient;
	private List<String> lstReceivedMessages;
	private int portNumber = 34591;


	/// <summary>
	/// Initialization.
	/// </summary>
	void Awake()
	{
		useUdpForCanvasCommunication = Config.USE_UDP_FOR_CANVAS_COMMUNICATION;
		if (useUdpForCanvasCommunication)
		{
			InitializeUdpClient();
		}

		MyNetworkView = GetComponent<NetworkView>();

		if (Recordings != null && Recordings.Length > 0)
		{
			// This splits on '\n' only. A file with CRLF line ends leaves '\r' on each line.
			ActiveRecordingLines = Recordings[RecordingsCurrentIndex].text.Split("\n"[0]);
		}
	}

	/// <summary>
	/// Setting up GUI stuff.
	/// </summary>
	void Start()
	{
		info1.text = string.Empty;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update()
	{
		// A recording plays one line per frame, and only while the fader is ready. An empty line
		// still uses up a frame.
		if (ActiveRecordingLines != null && ConnectionFader.IsReady())
		{
			if (ActiveRecordingLinesCurrentIndex < ActiveRecordingLines.Length)
			{
				string activeLine = ActiveRecordingLines[ActiveRecordingLinesCurrentIndex];
				if (activeLine != null && activeLine.Length > 0)
				{
					myCanvas.Draw(new DrawInformation(activeLine));
				}
				ActiveRecordingLinesCurrentIndex++;
			}
			else // Loop to next recording.
			{
				// Moving to the next recording takes a frame of its own. The modulo wraps back to
				// the first recording.
				RecordingsCurrentIndex = (RecordingsCurrentIndex + 1)%Recordings.Length;
				ActiveRecordingLines = Recordings[RecordingsCurrentIndex].text.Split("\n"[0]);
				ActiveRecordingLinesCurrentIndex = 0;
			}
		}

		//In the unthinkable case you want to avoid RPC and switch to a UDP broadcast solution
		if (useUdpForCanvasCommunication)
		{
			// The lock is needed because EndAsyncReceive adds messages from another thread.
			lock (lstReceivedMessages)
			{
				while (lstReceivedMessages.Count > 0)
				{
					String strMessage = lstReceivedMessages[0];
					lstReceivedMessages.RemoveAt(0);
					ClientPlotDrawInformation(strMessage);
				}
			}
		}
	}

	/// <summary>
	/// Update speed is fixed. So that players with different senderate DrawInformations take effect at the same time.
	/// </summary>
	void FixedUpdate()
	{

		// At most one stroke is sent per fixed step. Sending waits until the canvas image has
		// arrived since the last (re)connect, and the history is kept until then.
		if (nextHistoryEntryPut != nextHistoryEntrySend && myClient.IsConnectedToServer() && myClient.GetSecondsConnected() >= SECONDS_CONNECTED_BEFORE_RPC && haveReceivedIncomingImageAfterReconnect)
		{
			string serializedData = myHistory[nextHistoryEntrySend];
			MyNetworkView.RPC("ClientPlotDrawInformation", RPCMode.Server, serializedData);
			nextHistoryEntrySend = (nextHistoryEntrySend + 1) % DRAWINFORMATION_BUFFER_SIZE;
		}
	}

	/// <summary>
	/// Sends a Drawinformation to the two local time sources (server, client) and broadcasts it to other players.
	/// (Or simply draw locally if offline)
	/// </summary>
	/// <param name="info">DrawInformation to plot in this canvas and broadcast to other clients.</param>
	public void PlotPointLocalAndBroadcast(DrawInformation info)
	{
		if (ConnectionFader.IsReady())
		{
			// Receivers compare SourceClient with their own address to drop strokes that come back
			// to their sender.
			info.SourceClient = myLookup.GetMyIp();
			string serializedInfo = info.ToString();
			
			if (useUdpForCanvasCommunication)
			{
				UdpBroadcastMessage(serializedInfo);
			}
			else if (!myLookup.RunServerHere()) // This means that we are connected to a server run by another computer.
			{
				BroadcastToOthers(serializedInfo);
			}
			else // We are our own server.
			{
				if (!Config.CONNECT_TO_LOCALHOST) // If we were to connect to localhost, we shouldn't broadcast.
				{
					BroadcastToOthers(serializedInfo);
				}
			}

			// Drawing locally happens in every branch, before any echo could come back.
			myCanvas.Draw(info);
		}
	}

	// Game started as a server.
	void OnServerInitialized()
	{
		// A server has no snapshot to wait for, so both flags become true at once.
		haveReceivedIncomingImageThisSession = true;
		haveReceivedIncomingImageAfterReconnect = true;
		ConnectionFader.DisableConnectionMessagesFromNowOn();

		StartCoroutine(TriggerUpdateAmountPlayers());
	}

	void OnPlayerConnected(NetworkPlayer player)
	{
		StartCoroutine(TriggerUpdateAmountPlayers());

		// Send a snapshot of our canvas to the new player.
		MyNetworkView.RPC("ClientPlotPNGImage", player, myCanvas.GetImageAsJPG());
	}

	void OnPlayerDisconnected(NetworkPlayer player)
	{
		StartCoroutine(TriggerUpdateAmountPlayers());
	}

	private IEnumerator TriggerUpdateAmountPlayers()
	{
		yield return new WaitForEndOfFrame();
		// Others get the count of connected players plus the server.
		MyNetworkView.RPC("ClientUpdateAmountPlayers", RPCMode.Others, myServer.GetAmountPlayersConnected() + 1); // +1 to include server.
	}

	void OnApplicationPause()
	{
		// After a pause, the next image counts as the first of a session, so the history is not
		// replayed over it.
		haveReceivedIncomingImageThisSession = false;
		haveReceivedIncomingImageAfterReconnect = false;
	}

	void OnDisconnectedFromServer()
	{
		haveReceivedIncomingImageAfterReconnect = false;
	}

	[RPC]
	private void ClientUpdateAmountPlayers(int totalAmountPlayers)
	{
		if (Config.DISPLAY_SCREEN_DEBUG)
		{
			info1.text = myLookup.GetDebugTimestamp() + "Amount players online: " + totalAmountPlayers;
		}

		if (totalAmountPlayers == 1)
		{
			ConnectionFader.TriggerNotification(totalAmountPlayers + " painter\nsplashing paint");
		}
		else
		{
			ConnectionFader.TriggerNotification(totalAmountPlayers + " painters\nsplashing paint");
		}
	}

	/// <summary>
	/// Networking recieving of DrawInformation
	/// </summary>
	/// <param name="info">String with DrawInformation to draw on local client</param>
	[RPC]
	private void ClientPlotDrawInformation(string info)
	{
		DrawInformation parsedInfo = new DrawInformation(info);

		if (parsedInfo.SourceClient.Equals(myLookup.GetMyIp()))
		{
			return;
		}

		myCanvas.Draw(parsedInfo);
	}

	/// <summary>
	/// Setting a new canvas. Usually when initializing or when receiving an update from another client.
	/// </summary>
	/// <param name="encodedImage">Encoded image of the network canvas.</param>
	[RPC]
	private void ClientPlotPNGImage(byte[] encodedImage)
	{
		ConnectionFader.DisableConnectionMessagesFromNowOn();

		// A later snapshot may predate our unsent strokes, so they are redrawn on top of it. The
		// first image of a session only replaces the canvas.
		if (haveReceivedIncomingImageThisSession)
		{
			myCanvas.SetImage(encodedImage);

			// Saved drawinformations that should override saved snapshot.
			for (int i = nextHistoryEntrySend; i != nextHistoryEntryPut; i = (i + 1) % DRAWINFORMATION_BUFFER_SIZE)
			{
				myCanvas.Draw(new DrawInformation(myHistory[i]));
			}
		}
		else
		{
			haveReceivedIncomingImageThisSession = true;
			myCanvas.SetImage(encodedImage);
		}
		haveReceivedIncomingImageAfterReconnect = true;
	}


	private void InitializeUdpClient()
	{
		lstReceivedMessages = new List<string>();
		// This binds the fixed port 34591 without ReuseAddress, so a second instance on the same
		// machine gets a SocketException.
		objUDPClient = new UdpClient(portNumber);
		objUDPClient.EnableBroadcast = true;
		BeginAsyncReceive();
	}

	private void UdpBroadcastMessage(String msg)
	{
		// Characters outside ASCII are sent as '?'.
		Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(msg);
		objUDPClient.Send(sendData, sendData.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, portNumber));
	}

	private void BeginAsyncReceive()
	{
		objUDPClient.BeginReceive(new AsyncCallback(EndAsyncReceive), null);
	}

	private void EndAsyncReceive(IAsyncResult objResult)
	{
		IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
		UdpClient client = objUDPClient;
		if (client == null) // Closed in OnDestroy while the receive was pending.
		{
			return;
		}
		byte[] returnData;
		try
		{
			returnData = client.EndReceive(objResult, ref remoteEndPoint);
		}
		catch (ObjectDisposedException)
		{
			return;
		}

		// Empty packets and our own broadcasts are dropped. Receiving restarts after every packet
		// that arrives without error.
		if (returnData.Length > 0 && !remoteEndPoint.Address.ToString().Equals(myLookup.GetMyIp()))
		{
			String strMessage = System.Text.Encoding.ASCII.GetString(returnData);
			lock (lstReceivedMessages)
			{
				lstReceivedMessages.Add(strMessage);
			}
		}

		BeginAsyncReceive();
	}

	void OnDestroy()
	{
		if (objUDPClient != null)
		{
			objUDPClient.Close();
			objUDPClient = null;
		}
	}

	private void BroadcastToOthers(string serializedInfo)
	{
		myHistory[nextHistoryEntryPut] = serializedInfo;
		nextHistoryEntryPut = (nextHistoryEntryPut + 1)%DRAWINFORMATION_BUFFER_SIZE;
		// When the put index catches up with the send index, the oldest unsent stroke is dropped,
		// so equal indices still mean empty. With size 200, the 200th unsent entry drops the
		// first.
		if (nextHistoryEntryPut == nextHistoryEntrySend) // => buffer overflow.
		{
			nextHistoryEntrySend = (nextHistoryEntrySend + 1)%DRAWINFORMATION_BUFFER_SIZE; // The oldest gets removed.
		}
	}
}
