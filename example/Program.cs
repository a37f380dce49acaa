// The start: does Unity's part. Sets the device, starts the game at "Benchmark", and runs frames in
// real time while typed lines (down X Y, move X Y, up, escape, pause, wait SECONDS, show) act as the player.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Game
{
	public static void Start(string[] args)
	{
		// Floats are parsed with the invariant culture, so "1.5" in a typed line or in wait reads
		// the same on any machine locale.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Host.DeviceAddress = Option(args, "--ip", "127.0.0.1");
		Scenes.BroadcastAddress = Option(args, "--broadcast", "127.255.255.255");
		// Enum.Parse throws on a platform name that RuntimePlatform does not define.
		Host.Platform = Enum.Parse<RuntimePlatform>(Option(args, "--platform", "LinuxPlayer"));
		Host.SetQualityLevels(new[] { "Fast", "Simple", "Good", "Beautiful" }, new[] { 3, 2, 1, 0 });
		Scenes.Register();
	}

	private static string Option(string[] args, string name, string fallback)
	{
		int i = Array.IndexOf(args, name);
		// A name given as the last argument, with no value after it, falls back to the default.
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
	}

	/// One typed line, on its own frame.
	public static void Type(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (words.Length > 0 ? words[0] : string.Empty)
		{
			case "down" when words.Length > 2 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y): Host.SetPointer(x, y); Host.SetButton(true); break;
			case "move" when words.Length > 2 && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y): Host.SetPointer(x, y); break;
			case "up": Host.SetButton(false); break;
			case "escape": Host.PressEscape(); break;
			case "pause": Host.Pause(); break;
			case "show": Console.Write(Host.Show()); break;
			// wait returns without the RunFrame below, because Wait has already run frames for the
			// whole time.
			case "wait" when words.Length > 1 && float.TryParse(words[1], out float seconds):
				Wait(seconds);
				return;
			case "": break;
			default: Console.WriteLine("Lines: down X Y, move X Y, up, escape, pause, wait SECONDS, show"); break;
		}
		Host.RunFrame();
	}

	public static void Wait(float seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end && !Host.QuitRequested) Host.RunFrame();
	}

	public static void Main(string[] args)
	{
		Start(args);
		Host.LoadScene("Benchmark");
		BlockingCollection<string> lines = new BlockingCollection<string>();
		// Reading on a background thread keeps frames running while nothing is typed.
		// CompleteAdding at end of input stops the main loop once the queue is empty.
		new Thread(() =>
		{
			for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (!Host.QuitRequested && !lines.IsCompleted)
		{
			if (lines.TryTake(out string line)) Type(line);
			else Host.RunFrame();
		}
	}
}
