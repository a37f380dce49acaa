using UnityEngine;

public class Server : MonoBehaviour {

    private const int MAX_CONNECTIONS_TO_SERVER = 8;

    public NetworkLookup myLookup;

    public TextMesh info1;
    public TextMesh info2;

    private bool serverInitializedHere;
	private int amountPlayersConnected;
	
	// This exists because Network.connections only shows 1 on android
	public static int AmountOtherPlayersSeenThisSession = 0;
	
	void Awake() {
		Network.incomingPassword = string.Empty;
		Network.sendRate = 5.0f; // Help unity make dashes more smooth
		
		AmountOtherPlayersSeenThisSession = 0;
	}
	
    // Use this for initialization
    void Start () {
        // Reset debug output on startup
        info1.text = string.Empty;
        info2.text = string.Empty;
    }

    // Update is called once per frame
    void Update () {

        // Handle server, only if server has been discovered
        if (myLookup.IsServerIpFound()) {

            // Start server on this device if it's not the server, and the server hasn't already been initialized here
            if (myLookup.RunServerHere() && !serverInitializedHere && !Config.CONNECT_TO_LOCALHOST) {

                // Actually start the server in the world
                NetworkConnectionError connectionError = Network.InitializeServer(MAX_CONNECTIONS_TO_SERVER, myLookup.GetServerPort(), myLookup.UseNat());
                if (connectionError != NetworkConnectionError.NoError) {

                    // Report error, and set correct state
                    if (Config.DISPLAY_SCREEN_DEBUG) {
                        info1.text = myLookup.GetDebugTimestamp() + "Device failed to initialize server (" + connectionError + ")";
                    }
                    serverInitializedHere = false;
                }
            }

            // Make sure we shut down server if this device is no longer supposed to be running it
            if (!myLookup.RunServerHere() && serverInitializedHere) {
                if (Config.DISPLAY_SCREEN_DEBUG) {
                    info1.text = myLookup.GetDebugTimestamp() + "Called Network.Disconnect on previously running server (me: '" + myLookup.GetMyIp() + "', server: '" + myLookup.GetServerIp() + "')";
                }

                // Disconnect, in case we're running as server
                Network.Disconnect();

                // Set correct state
                serverInitializedHere = false;
                myLookup.SetReloadServerList(true);
            }

            // Debug network connection
            if (myLookup.RunServerHere()) {
                if (Config.DISPLAY_SCREEN_DEBUG) {
                    info2.text = "TestConnection=" + Network.TestConnection() + ", connections=" + GetAmountPlayersConnected();
                }
            } else {
                if (Config.DISPLAY_SCREEN_DEBUG) {
                    info2.text = string.Empty;
                }
            }
        }
    }

    // Called locally on the server, after server is initialized
    void OnServerInitialized() {
        if (Config.DISPLAY_SCREEN_DEBUG) {
            info1.text = myLookup.GetDebugTimestamp() + "Server.OnServerInitialized (the server is now running here)";
        }

        // Make sure client stops trying to make Network.Connect if this device has been initialized server-side
        serverInitializedHere = true;
		amountPlayersConnected = 0;
		
		// This function isn't called on remote devices that connects later if you're server. But it calls OnPlayerConnected, so you
		// CAN listen to that by replacing Network.connections.Length from within OnPlayerConnected. But you should only do it within 
		// OnPlayerConnected, because that function is also called on android for every already-connected player after connecting later
		// (OnConnectedToServer() can also probably fix since it's called on android though...)
		AmountOtherPlayersSeenThisSession = Mathf.Max(AmountOtherPlayersSeenThisSession, Network.connections.Length);
    }
	
	//
	// Called locally on the client, after the failed to connect
	//
	// Note: This is always called even when using Network.Disconnect() on my own (client/server) device.
	//
    void OnDisconnectedFromServer(NetworkDisconnection failReason) {
        bool runServerHere = myLookup.RunServerHere();
        if (Config.DISPLAY_SCREEN_DEBUG) {
            info1.text = myLookup.GetDebugTimestamp() + "Server.OnDisconnectedFromServer (" + failReason + "), runServerHere: " + runServerHere;
        }
        if (runServerHere) {
            serverInitializedHere = false;
			amountPlayersConnected = 0;
        }
    }
	
	
	//
	// Called locally on the client, after a successfull connection
	//
	void OnConnectedToServer() {
		serverInitializedHere = false;
		amountPlayersConnected = 0;
		
		// As guide lines says, You should only calculate Network.connections.Length within OnPlayerConnected, 
		// because that function is also called on android for every (already-connected) player after connecting later
		AmountOtherPlayersSeenThisSession = Mathf.Max(AmountOtherPlayersSeenThisSession, Network.connections.Length);
	}
	
	//
	// Called locally on the server, after a player has successfully connected
	//
	void OnPlayerConnected(NetworkPlayer player) {
		amountPlayersConnected++;
		
		AmountOtherPlayersSeenThisSession = Mathf.Max(AmountOtherPlayersSeenThisSession, Network.connections.Length);
	}
	
	void OnPlayerDisconnected(NetworkPlayer player) {
		amountPlayersConnected--;
	}
	
	void OnApplicationPause() {
        if (Config.DISPLAY_SCREEN_DEBUG) {
            info1.text = myLookup.GetDebugTimestamp() + "Server.OnApplicationPause";
        }
		serverInitializedHere = false;
		amountPlayersConnected = 0;
		
		// Reset indicator that recorded that you've been in a networked painting session before
		AmountOtherPlayersSeenThisSession = 0;
	}
	
    void OnDestroy() {
        if (Config.DISPLAY_SCREEN_DEBUG) {
            info1.text = myLookup.GetDebugTimestamp() + "Server.OnDestroy";
        }
        Network.Disconnect();
	}
	
	public int GetAmountPlayersConnected() {
		return amountPlayersConnected;
	}

}
