// The scenes, as Unity's scene files would hold them: the objects the scripts use and their wired fields.
// Screen pixels are world units: (0,0) is the bottom left of the 1280x720 screen. Art is blank placeholders.
using System;
using System.IO;
using UnityEngine;

public static class Scenes
{
	public static string BroadcastAddress;

	private class Shared
	{
		public ConnectionFader fader;
		public NetworkLookup lookup;
		public Client client;
		public CanvasCommunication communication;
		public CanvasManager canvas;
		public TextMesh[] info;
	}

	public static void Register()
	{
		Host.AddScene("Benchmark", () =>
		{
			// This scene has no ButtonBack.
			AddShared();
			BenchmarkManager benchmark = new GameObject("BenchmarkManager").AddComponent<BenchmarkManager>();
			benchmark.TexturesToBenchmark = new[] { new Texture2D(256, 256), new Texture2D(512, 512), new Texture2D(1024, 1024), new Texture2D(2048, 2048) };
			// With four textures, index 2 is the 1024x1024 one.
			benchmark.firstIndexToBenchmark = 2;
		});

		Host.AddScene("TitleScreen", () =>
		{
			AddCamera();
			AddSoundEffect();
			// The title screen fader has no client to watch.
			AddFader(null);
			Text("Title", 640, 580, 600, 80, "Paint Splash");
			TitleScreenManager title = new GameObject("TitleScreenManager").AddComponent<TitleScreenManager>();
			title.ButtonPaintMode = Button("ButtonPaintMode", 640, 420, 300, 70, "Paint mode").transform;
			title.ButtonCredits = Button("ButtonCredits", 640, 240, 300, 70, "Credits").transform;
			GameObject debugButton = Quad("ButtonEnableDebug", 1230, 670, 100, 100); // Hidden: no renderer.
			debugButton.AddComponent<Collider>();
			title.ButtonEnableDebug = debugButton.transform;
			title.fadeUpTime = 1f;
			title.fadeDownTime = 1f;
			new GameObject("VersionInfo").AddComponent<VersionInfo>().VersionNumber = "1.0";
		});

		Host.AddScene("PaintMode", () =>
		{
			Shared shared = AddShared(true);
			PaintModeManager manager = new GameObject("PaintModeManager").AddComponent<PaintModeManager>();
			manager.myLookup = shared.lookup;
			manager.fadeTime = 1f;

			// There is one brush per PEN_TYPE value, stacked 100 units apart downward from y 640.
			// The third brush sits at y 440. SOLID is the default.
			PenState.PEN_TYPE[] pens = (PenState.PEN_TYPE[])Enum.GetValues(typeof(PenState.PEN_TYPE));
			for (int i = 0; i < pens.Length; i++)
			{
				Text("BrushSample " + pens[i], 100, 640 - i * 100, 160, 80, pens[i].ToString(), 1);
				GameObject brush = Quad("Brush " + pens[i], 100, 640 - i * 100, 160, 80);
				brush.AddComponent<Renderer>().material.color = new Color(1f, 1f, 0.6f);
				brush.AddComponent<Collider>();
				Host.AddClip(brush.AddComponent<Animation>(), "Selected", 0.3f);
				BrushSelector selector = brush.AddComponent<BrushSelector>();
				selector.PenType = pens[i];
				selector.IsDefault = pens[i] == PenState.PEN_TYPE.SOLID;
			}

			GameObject sizer = Button("BrushSizer", 100, 50, 180, 30, null);
			BrushSizer brushSizer = sizer.AddComponent<BrushSizer>();
			brushSizer.minBrushSize = 0.005f;
			brushSizer.maxBrushSize = 0.05f;
			// The marker is a child of the sizer, so its scale is relative: 0.05 x 1.4 of the
			// 180x30 sizer is 9 x 42 world units, at the sizer's centre.
			GameObject marker = Quad("BrushSizeMarker", 0, 0, 0.05f, 1.4f, -1, sizer.transform);
			marker.AddComponent<Renderer>().material.color = Color.black;
			brushSizer.currentSizeMarker = marker.transform;

			GameObject colors = new GameObject("ColorSelectorStart");
			colors.AddComponent<ColorSelectorStart>();
			Color32[] penColors = { new Color32(230, 40, 40, 255), new Color32(245, 140, 30, 255), new Color32(250, 220, 40, 255),
				new Color32(60, 180, 75, 255), new Color32(40, 190, 220, 255), new Color32(40, 80, 220, 255),
				new Color32(150, 60, 190, 255), new Color32(130, 80, 40, 255), new Color32(20, 20, 20, 255) };
			for (int i = 0; i < penColors.Length; i++)
			{
				// Three columns 100 apart from x 960 and rows 100 apart down from y 650. Color5 (i
				// = 4) is at (1060, 550). Only the first seven are start options.
				ColorSelectorNew color = ColorButton("Color" + (i + 1), 960 + i % 3 * 100, 650 - i / 3 * 100, 80, penColors[i], colors.transform);
				color.IsStartOption = i < 7;
			}
			ColorSelectorSubColors subColors = new GameObject("ColorSelectorSubColors").AddComponent<ColorSelectorSubColors>();
			// The array length must match the five shades made below. Every shade starts white.
			subColors.subColorTransform = new Transform[5];
			for (int i = 0; i < 5; i++)
			{
				ColorSelectorNew shade = ColorButton("Shade" + (i + 1), 960 + i * 70, 340, 60, new Color32(255, 255, 255, 255), null);
				shade.IsSubColor = true;
				subColors.subColorTransform[i] = shade.transform;
			}

			for (int i = 0; i < 4; i++)
				Button("QualityButton" + (i + 1), 960 + i * 90, 240, 80, 50, "Quality " + (i + 1)).AddComponent<SetQualitySetting>().MyQualitySetting = i;

			GameObject hello = new GameObject("Communication");
			hello.AddComponent<NetworkView>();
			Communication communication = hello.AddComponent<Communication>();
			communication.myClient = shared.client;
			communication.info1 = Text("HelloWorldText", 1090, 170, 340, 30, string.Empty);

			new GameObject("VersionInfo").AddComponent<VersionInfo>().VersionNumber = "1.0";

			Material shadowMaterial = new Material { color = new Color(0.2f, 0.2f, 0.2f) };
			// Every fader text gets its own TextShadow, but all of them share the one shadow
			// material.
			foreach (TextMesh text in shared.fader.screenTexts)
			{
				TextShadow shadow = text.gameObject.AddComponent<TextShadow>();
				shadow.shadowMaterial = shadowMaterial;
				shadow.offsetX = 0.003f;
				shadow.offsetY = -0.05f;
				shadow.offsetZ = 0.5f;
			}
			RenderQueues renderQueues = new GameObject("RenderQueues").AddComponent<RenderQueues>();
			// All five fader texts share one material (see AddFader), so index 0 stands for all of
			// them. Materials and numbers pair by index: texts get 3100, shadows 3000.
			renderQueues.Materials = new[] { shared.fader.screenTexts[0].GetComponent<Renderer>().material, shadowMaterial };
			renderQueues.RenderQueueNumbers = new[] { 3100, 3000 };
		});

		Host.AddScene("Credits", () =>
		{
			Shared shared = AddShared(true);
			string recording = Path.Combine(AppContext.BaseDirectory, "Recordings", "Credits.txt");
			// ReadAllText throws if Recordings/Credits.txt is absent beside the executable, and
			// the scene is not built.
			shared.communication.Recordings = new[] { new TextAsset(File.ReadAllText(recording)) };
		});
	}

	// Camera, sound, fader, network lookup, client, server, the canvas and the info texts; ButtonBack where the scene has it.
	private static Shared AddShared(bool withButtonBack = false)
	{
		Shared shared = new Shared();
		AddCamera();
		AddSoundEffect();
		// These three texts are shared. NetworkLookup, Client, Server, CanvasManager and
		// CanvasCommunication all write into them, so the last writer in a frame shows.
		shared.info = new[] { Text("DebugInfo1", 1090, 110, 340, 24, string.Empty), Text("DebugInfo2", 1090, 80, 340, 24, string.Empty),
			Text("DebugInfo3", 1090, 50, 340, 24, string.Empty) };

		GameObject network = new GameObject("NetworkLookup");
		LANBroadcastService broadcaster = network.AddComponent<LANBroadcastService>();
		broadcaster.broadcastAddress = BroadcastAddress;
		shared.lookup = network.AddComponent<NetworkLookup>();
		shared.lookup.myBroadcaster = broadcaster;
		(shared.lookup.info1, shared.lookup.info2, shared.lookup.info3) = (shared.info[0], shared.info[1], shared.info[2]);

		shared.client = new GameObject("Client").AddComponent<Client>();
		shared.client.myLookup = shared.lookup;
		(shared.client.info1, shared.client.info2, shared.client.info3) = (shared.info[0], shared.info[1], shared.info[2]);
		Server server = new GameObject("Server").AddComponent<Server>();
		server.myLookup = shared.lookup;
		(server.info1, server.info2) = (shared.info[0], shared.info[1]);

		// The canvas spans x 220 to 900 and y 20 to 700.
		GameObject canvas = Quad("Canvas", 560, 360, 680, 680);
		canvas.AddComponent<Renderer>();
		canvas.AddComponent<Collider>();
		canvas.AddComponent<NetworkView>();
		shared.canvas = canvas.AddComponent<CanvasManager>();
		shared.communication = canvas.AddComponent<CanvasCommunication>();
		shared.canvas.myCommunication = shared.communication;
		shared.canvas.textureOriginal = new Texture2D(1024, 1024);
		shared.canvas.info1 = shared.info[2];
		shared.communication.myLookup = shared.lookup;
		shared.communication.myClient = shared.client;
		shared.communication.myServer = server;
		shared.communication.myCanvas = shared.canvas;
		shared.communication.info1 = shared.info[0];

		if (withButtonBack) AddButtonBack(shared); // Before the fader: ButtonBack updates first, as the game's script execution order sets.
		shared.fader = AddFader(shared.client);
		Text("FpsCounter", 1090, 140, 340, 24, string.Empty).gameObject.AddComponent<FpsCounter>();
		return shared;
	}

	private static void AddCamera()
	{
		// The camera sits at the screen centre, with z apart from everything else.
		Quad("Main Camera", 640, 360, 1, 1, -100).AddComponent<Camera>();
	}

	private static void AddSoundEffect()
	{
		GameObject sound = new GameObject("SoundEffect");
		SoundEffect soundEffect = sound.AddComponent<SoundEffect>();
		soundEffect.musicTitleScreen = Music("MusicTitleScreen", "title-music", sound.transform);
		soundEffect.musicPaintMode = Music("MusicPaintMode", "paint-music", sound.transform);
		soundEffect.brushClicked = new[] { new AudioClip { name = "brush-click" } };
		soundEffect.colorClicked = new[] { new AudioClip { name = "color-click" } };
	}

	private static AudioSource Music(string name, string clip, Transform parent)
	{
		AudioSource music = Quad(name, 0, 0, 1, 1, 0, parent).AddComponent<AudioSource>();
		music.clip = new AudioClip { name = clip };
		return music;
	}

	// The black cover and five texts under one object that the TextsIn/TextsOut clips move on screen and out below y = -30.
	private static ConnectionFader AddFader(Client client)
	{
		ConnectionFader fader = new GameObject("ConnectionFader").AddComponent<ConnectionFader>();
		fader.myClient = client;
		// The cover fills the whole 1280x720 screen, at z -20. The texts are at z -10.
		GameObject cover = Quad("ScreenCover", 640, 360, 1280, 720, -20);
		cover.AddComponent<Renderer>().material.color = Color.black;
		fader.screenCover = cover.transform;

		// The text group starts at "below". The children's local y of 520 to 200 puts them at
		// world y -280 to -600, all under -30 until TextsIn plays.
		Vector3 onScreen = new Vector3(0, 0, -10), below = new Vector3(0, -800, -10);
		GameObject texts = Quad("ScreenTexts", below.x, below.y, 1, 1, below.z);
		fader.screenTextsAnimation = texts.AddComponent<Animation>();
		Host.AddClip(fader.screenTextsAnimation, "TextsIn", 1f, below, onScreen);
		Host.AddClip(fader.screenTextsAnimation, "TextsOut", 1f, onScreen, below);
		Material textMaterial = new Material();
		fader.screenTexts = new TextMesh[5];
		for (int i = 0; i < 5; i++)
		{
			fader.screenTexts[i] = Text("ScreenText" + (i + 1), 640, 520 - i * 80, 700, 60, string.Empty, 0, texts.transform);
			// One shared material, so a change to one text's material, such as its render queue,
			// applies to all five.
			fader.screenTexts[i].GetComponent<Renderer>().material = textMaterial;
			// Colliders let the raycasts used for clicks hit these texts.
			fader.screenTexts[i].gameObject.AddComponent<Collider>();
		}
		return fader;
	}

	private static void AddButtonBack(Shared shared)
	{
		ButtonBack back = new GameObject("ButtonBack").AddComponent<ButtonBack>();
		back.myCanvas = shared.canvas;
		back.OnScreenBackButton = Button("BackButton", 1200, 40, 120, 50, "Back").transform;
	}

	private static ColorSelectorNew ColorButton(string name, float x, float y, float size, Color32 color, Transform parent)
	{
		GameObject button = Quad(name, x, y, size, size, 0, parent);
		button.AddComponent<Renderer>().material.color = color;
		button.AddComponent<Collider>();
		ColorSelectorNew selector = button.AddComponent<ColorSelectorNew>();
		selector.PenColor = color;
		return selector;
	}

	private static GameObject Button(string name, float x, float y, float width, float height, string text)
	{
		// With no text, the button is a plain quad and gets a renderer here. A text button already
		// has one from Text. Both get a collider for clicks.
		GameObject button = text == null ? Quad(name, x, y, width, height) : Text(name, x, y, width, height, text).gameObject;
		if (text == null) button.AddComponent<Renderer>();
		button.AddComponent<Collider>();
		return button;
	}

	private static TextMesh Text(string name, float x, float y, float width, float height, string text, float z = 0, Transform parent = null)
	{
		GameObject o = Quad(name, x, y, width, height, z, parent);
		o.AddComponent<Renderer>();
		TextMesh mesh = o.AddComponent<TextMesh>();
		mesh.text = text;
		return mesh;
	}

	private static GameObject Quad(string name, float x, float y, float width, float height, float z = 0, Transform parent = null)
	{
		GameObject o = new GameObject(name);
		// The parent is set before localPosition, so x and y are relative to the parent. At the
		// root they are screen pixels.
		o.transform.parent = parent;
		o.transform.localPosition = new Vector3(x, y, z);
		// Width and height are carried as scale, not as a mesh size.
		o.transform.localScale = new Vector3(width, height, 1);
		return o;
	}
}
