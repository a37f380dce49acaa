/*
 * Tracks this device's IP address and the chosen server IP, and uses LAN broadcasting to decide
 * whether this device joins a server or hosts one. Each Update first refreshes the device's own
 * address, then starts discovery once whenever a reload is requested. Discovery passes two
 * callbacks to the broadcaster: joining records a remote address, and starting records this
 * device's own address. RunServerHere compares the two addresses. Pausing the application
 * disconnects, clears the server IP and requests a new discovery.
 */
using UnityEngine;
using System;

public class NetworkLookup : MonoBehaviour {
	
    private const int SERVER_PORT = 10000;
    private const int RELOAD_DELAY = 10;

    public LANBroadcastService	myBroadcaster;
    public TextMesh info1;
    public TextMesh info2;
    public TextMesh info3;

    private string myIpAddress = string.Empty;
    private string serverIp = string.Empty;
    /// <summary>
    /// Starts true, so the first Update begins discovery. It is cleared after one start and set
    /// again through SetReloadServerList or ResetNetwork.
    /// </summary>
    private bool loadServerList = true;
    private bool useNat;

	private int amountServerListReloads;

    private string currentSessionId;

    void Awake() {
    }

    // Use this for initialization
	void Start () {
		// Reset debug output on startup
		info1.text = string.Empty;
		info2.text = string.Empty;
		info3.text = string.Empty;
	}

	/// <summary>
	/// Join callback passed to StartSearchBroadCasting: it records the given address as the server
	/// and stops broadcasting.
	/// </summary>
	public void myDelJoinServer(string strIP) {
		serverIp = strIP;
		
		myBroadcaster.StopBroadCasting();
		
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info1.text = GetDebugTimestamp() + "serverIp=" + serverIp;
		}
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = GetDebugTimestamp() + "NetworkLoopup.myDelJoinServer";
		}
	}
	
	/// <summary>
	/// Host callback: making serverIp equal to this device's own IP makes RunServerHere return
	/// true.
	/// </summary>
	public void myDelStartServer() {
		serverIp = GetMyIp();

       //start server stuff
       myBroadcaster.StartAnnounceBroadCasting();

		if (Config.DISPLAY_SCREEN_DEBUG) {
			info1.text = GetDebugTimestamp() + "serverIp=" + serverIp;
		}
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = GetDebugTimestamp() + "NetworkLoopup.myDelStartServer";
		}
	}
	

    // Update is called once per frame
    void Update () {
        UpdateMyIp();
        
        // Reload server list if necessary
        if (loadServerList) {

			// UpdateMyIp has already run this frame, so GetMyIp returns the current address and no
			// broadcasting is started.
			if (Config.CONNECT_TO_LOCALHOST) {
				// Pretend that this device is the server, which forces the client in "start server"
				serverIp = GetMyIp();

				if (Config.DISPLAY_SCREEN_DEBUG) {
					info1.text = GetDebugTimestamp() + "serverIp=" + serverIp + " (forced to localhost)";
				}
			}
			else {
				myBroadcaster.StartSearchBroadCasting(myDelJoinServer, myDelStartServer);
			}

            // Cleared so that discovery starts once per request, not every frame.
            loadServerList = false;
        }
    }

    public void SetReloadServerList(bool loadList) {
        loadServerList = loadList;
    }

    private void UpdateMyIp() {
        string updatedIpAddress = Network.player.ipAddress;
        // Runs only when the address changes, including the first time it differs from the initial
        // empty string, so the NAT check and debug text are not recomputed every frame.
        if (!updatedIpAddress.Equals(myIpAddress)) {
            myIpAddress = updatedIpAddress;
            useNat = !Network.HavePublicAddress();
            if (Config.DISPLAY_SCREEN_DEBUG) {
                info2.text = GetDebugTimestamp() + "useNat=" + useNat + ", myIpAddress=" + myIpAddress;
            }
        }
    }

    public bool RunServerHere() {
        if (myIpAddress == null || GetServerIp() == null || myIpAddress.Length < 7 || GetServerIp().Length < 7) {
            return false;
        }
        return myIpAddress.Equals(GetServerIp());
    }

    public bool UseNat() {
        return useNat;
    }

    public string GetServerIp() {
        return serverIp;
    }

    /// <summary>
    /// Uses the same seven-character threshold, so the empty serverIp left by ResetNetwork reads as
    /// not found.
    /// </summary>
    public bool IsServerIpFound() {
        if (serverIp != null && serverIp.Length >= 7) {
            return true;
        }
        return false;
    }

    public int GetServerPort() {
        return SERVER_PORT;
    }

    public string GetMyIp() {
        return myIpAddress;
    }

    private void ResetNetwork() {
		
		if (Config.DISPLAY_SCREEN_DEBUG) {
			info3.text = GetDebugTimestamp() + "NetworkLoopup.ResetNetwork";
		}
		
        Network.Disconnect();
        // Broadcasting is never started in localhost mode, so it is stopped only otherwise.
        if (!Config.CONNECT_TO_LOCALHOST) {
            myBroadcaster.StopBroadCasting();
        }
        // Clearing serverIp makes IsServerIpFound and RunServerHere false until discovery picks a
        // server again.
        serverIp = string.Empty;
        currentSessionId = null;

        // Reload server list
        SetReloadServerList(true);
    }

    void OnApplicationPause() {
        ResetNetwork();
    }
    public string GetDebugTimestamp() {
        return Time.realtimeSinceStartup + ": ";
    }
	
}
