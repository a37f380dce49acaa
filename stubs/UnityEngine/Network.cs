// Stand-in for Unity's legacy networking: a small real transport over TCP. Reader threads queue what
// arrives; the player loop polls the queue once a frame, so events and RPCs run on the main loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum RPCMode { Server = 0, Others = 1, All = 2 }
	public enum NetworkConnectionError { NoError = 0, CreateSocketOrThreadFailure = -2, AlreadyConnectedToAnotherServer = -10, ConnectionFailed = 15 }
	public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
	public enum ConnectionTesterStatus { Undetermined = -1 }

	public struct NetworkPlayer
	{
		internal int id;
		public string ipAddress { get; internal set; }
	}

	public class NetworkView : Behaviour
	{
		public void RPC(string name, RPCMode mode, params object[] args) { Network.Send(name, mode, -1, args); }
		public void RPC(string name, NetworkPlayer target, params object[] args) { Network.Send(name, RPCMode.Server, target.id, args); }
	}

	public static class Network
	{
		private class Peer
		{
			public TcpClient tcp;
			public NetworkPlayer player;
		}

		internal static string address = "127.0.0.1";
		private static readonly ConcurrentQueue<(int session, Action action)> inbox = new ConcurrentQueue<(int, Action)>();
		private static int session, nextPlayerId;
		private static TcpListener listener;
		private static Peer server; // On a client: the connection to the server.
		private static readonly List<Peer> clients = new List<Peer>(); // On the server.
		private static bool connecting;
		private static ConcurrentBag<TcpClient> sockets = new ConcurrentBag<TcpClient>(); // Closed with the session.

		/// <summary>
		/// Never checked when a client connects, unlike Unity, which refuses a client whose
		/// password does not match.
		/// </summary>
		public static string incomingPassword = string.Empty;
		/// <summary>
		/// Read nowhere, as no state is synchronised, unlike Unity, which sends NetworkView state
		/// this many times a second.
		/// </summary>
		public static float sendRate = 15f;
		public static NetworkPlayer player => new NetworkPlayer { ipAddress = address };
		public static NetworkPlayer[] connections => server != null ? new[] { server.player } : clients.Select(c => c.player).ToArray();

		private static bool Busy => listener != null || server != null || connecting;

		public static bool HavePublicAddress()
		{
			byte[] ip = IPAddress.Parse(address).GetAddressBytes();
			return !(ip[0] == 10 || ip[0] == 127 || (ip[0] == 172 && ip[1] >= 16 && ip[1] < 32) || (ip[0] == 192 && ip[1] == 168));
		}

		// The NAT test needs Unity's facilitator server, which is not here.
		public static ConnectionTesterStatus TestConnection() => ConnectionTesterStatus.Undetermined;

		/// <summary>
		/// connections and useNat are ignored, so any number of clients is accepted, unlike Unity,
		/// which limits incoming connections to that count.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (Busy) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			try
			{
				listener = new TcpListener(IPAddress.Parse(address), listenPort);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			int s = session;
			TcpListener l = listener;
			Task.Run(async () =>
			{
				try
				{
					while (true)
					{
						TcpClient tcp = await l.AcceptTcpClientAsync();
						sockets.Add(tcp);
						Post(s, () => Accepted(tcp, s));
					}
				}
				catch (Exception) { }
			});
			Post(s, () => Engine.SendAll("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		private static void Accepted(TcpClient tcp, int s)
		{
			Peer peer = new Peer { tcp = tcp, player = new NetworkPlayer { id = ++nextPlayerId, ipAddress = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString() } };
			clients.Add(peer);
			Engine.SendAll("OnPlayerConnected", peer.player);
			StartReading(peer, s);
		}

		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			if (Busy) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			connecting = true;
			int s = session;
			TcpClient tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
			sockets.Add(tcp);
			tcp.ConnectAsync(IP, remotePort).ContinueWith(task => Post(s, () =>
			{
				connecting = false;
				if (task.IsFaulted)
				{
					tcp.Dispose();
					Engine.SendAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
					return;
				}
				server = new Peer { tcp = tcp, player = new NetworkPlayer { ipAddress = IP } };
				Engine.SendAll("OnConnectedToServer");
				StartReading(server, s);
			}));
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			bool wasConnected = listener != null || server != null;
			Close();
			if (wasConnected) Engine.SendAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
		}

		private static void Close()
		{
			session++; // What is still queued from this session is dropped.
			listener?.Stop();
			listener = null;
			foreach (TcpClient tcp in sockets) tcp.Dispose();
			sockets = new ConcurrentBag<TcpClient>();
			server = null;
			clients.Clear();
			connecting = false;
		}

		private static void Lost(Peer peer)
		{
			if (peer == server)
			{
				Close();
				Engine.SendAll("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
			}
			else if (clients.Remove(peer))
			{
				peer.tcp.Dispose();
				Engine.SendAll("OnPlayerDisconnected", peer.player);
			}
		}

		private static void Post(int s, Action action) { inbox.Enqueue((s, action)); }

		internal static void Poll()
		{
			while (inbox.TryDequeue(out var item))
				if (item.session == session) item.action();
		}

		private static void StartReading(Peer peer, int s)
		{
			new Thread(() =>
			{
				try
				{
					BinaryReader reader = new BinaryReader(peer.tcp.GetStream());
					while (true)
					{
						int length = reader.ReadInt32();
						byte[] message = reader.ReadBytes(length);
						if (message.Length < length) break;
						Post(s, () => Received(peer, message));
					}
				}
				catch (Exception) { }
				Post(s, () => Lost(peer));
			}) { IsBackground = true }.Start();
		}

		// An RPC message: name, mode, target player id (-1: by mode), then the arguments.
		internal static void Send(string name, RPCMode mode, int target, object[] args)
		{
			bool isServer = listener != null;
			if (!isServer && server == null) return;
			bool forServer = target == 0 || (target < 0 && mode == RPCMode.Server);
			if ((target < 0 && mode == RPCMode.All) || (isServer && forServer))
				Run(name, args);
			if (isServer && forServer) return;
			byte[] message = Encode(name, mode, target, args);
			if (!isServer) Write(server, message);
			else clients.Where(c => target < 0 || c.player.id == target).ToList().ForEach(c => Write(c, message));
		}

		private static void Received(Peer from, byte[] message)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(message));
			string name = reader.ReadString();
			RPCMode mode = (RPCMode)reader.ReadInt32();
			int target = reader.ReadInt32();
			object[] args = new object[reader.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
			{
				switch (reader.ReadByte())
				{
					case 0: args[i] = reader.ReadInt32(); break;
					case 1: args[i] = reader.ReadString(); break;
					default: args[i] = reader.ReadBytes(reader.ReadInt32()); break;
				}
			}
			if (listener != null && target > 0) // Relayed to the player it is for.
			{
				clients.Where(c => c.player.id == target).ToList().ForEach(c => Write(c, message));
				return;
			}
			Run(name, args);
			if (listener != null && target < 0 && mode != RPCMode.Server) // Unity's server relays a client's RPCs to the others.
				clients.Where(c => c != from).ToList().ForEach(c => Write(c, message));
		}

		private static byte[] Encode(string name, RPCMode mode, int target, object[] args)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(name);
			writer.Write((int)mode);
			writer.Write(target);
			writer.Write(args.Length);
			foreach (object arg in args)
			{
				switch (arg)
				{
					case int i: writer.Write((byte)0); writer.Write(i); break;
					case string text: writer.Write((byte)1); writer.Write(text); break;
					case byte[] bytes: writer.Write((byte)2); writer.Write(bytes.Length); writer.Write(bytes); break;
					// Only int, string and byte[] arguments can be sent, unlike Unity, which also
					// sends types such as float, Vector3 and NetworkPlayer.
					default: throw new ArgumentException("RPC argument of type " + arg.GetType() + " is not supported");
				}
			}
			return stream.ToArray();
		}

		private static void Write(Peer peer, byte[] message)
		{
			try
			{
				NetworkStream stream = peer.tcp.GetStream();
				stream.Write(BitConverter.GetBytes(message.Length));
				stream.Write(message);
			}
			catch (Exception) { } // The reader reports the lost connection.
		}

		// Runs the [RPC] method of that name on the scripts that sit on a NetworkView's GameObject.
		private static void Run(string name, object[] args)
		{
			// Every object with a NetworkView gets the call, not just the matching one, unlike
			// Unity, which routes an RPC to the view with the same view ID.
			foreach (GameObject o in Engine.objects.Where(o => o.GetComponent<NetworkView>() != null).ToList())
				foreach (MonoBehaviour script in o.GetComponents<MonoBehaviour>())
					if (Engine.Find(script.GetType(), name)?.IsDefined(typeof(RPC), false) == true)
						Engine.Send(script, name, args);
		}
	}
}
