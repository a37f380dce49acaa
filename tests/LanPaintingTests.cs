using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// Two devices, each an example process with its own loopback address, paint together.
public class LanPaintingTests
{
	private sealed class Device : IDisposable
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();
		/// <summary>
		/// Each device gets its own temporary working directory, so the two processes never save
		/// into the same folder; Dispose deletes it.
		/// </summary>
		private readonly string folder = Directory.CreateTempSubdirectory("paintsplash").FullName;

		public Device(string ip)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet")
			{
				WorkingDirectory = folder,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "example.dll"), "--ip", ip, "--broadcast", "127.255.255.255" })
				start.ArgumentList.Add(arg);
			process = Process.Start(start);
			// The handler runs off the test thread, so appends share the lock that Sees takes
			// while reading.
			process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
			process.BeginOutputReadLine();
		}

		public void Type(params string[] lines)
		{
			foreach (string line in lines) process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		/// <summary>
		/// Returns the first output line that contains the text, checking every half second until
		/// the time runs out. If no line matches, it throws with the whole output attached.
		/// </summary>
		public string Sees(string text, int seconds)
		{
			for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(500))
			{
				lock (output)
				{
					// Searches all output so far, so a line printed before this call matches at
					// once.
					string line = output.ToString().Split('\n').FirstOrDefault(l => l.Contains(text));
					if (line != null) return line;
				}
				Type("show");
			}
			throw new Exception("Never saw \"" + text + "\" in:\n" + output);
		}

		public void Dispose()
		{
			// Closing standard input ends the process's input; if it has not exited within 5
			// seconds, the process and its children are killed.
			process.StandardInput.Close();
			if (!process.WaitForExit(5000)) process.Kill(true);
			Directory.Delete(folder, true);
		}
	}

	/// <summary>
	/// Maps a screen point to a pixel index, using the canvas span 220..900 by 20..700. For
	/// example, (400, 300) on a 1024-wide picture gives column 180/680*1024 = 271 and row
	/// 280/680*1024 = 421.
	/// </summary>
	private static Color32 PixelOfSavedPicture(string finishedSavingLine, float x, float y)
	{
		Texture2D picture = new Texture2D(4, 4);
		picture.LoadImage(File.ReadAllBytes(finishedSavingLine.Substring("Finished saving ".Length).Trim()));
		return picture.GetPixels32()[(int)((x - 220) / 680 * picture.width) + (int)((y - 20) / 680 * picture.height) * picture.width];
	}

	[Fact]
	public void TheSecondDeviceJoinsTheFirstAndTheirStrokesMeet()
	{
		using Device first = new Device("127.0.0.2");
		using Device second = new Device("127.0.0.3");
		first.Sees("Scene TitleScreen", 90);
		second.Sees("Scene TitleScreen", 90);

		// Clicking (640, 420) on the title enters paint mode.
		first.Type("down 640 420", "up");
		first.Sees("music paint-music", 30); // Nobody else: it serves.
		first.Type("down 300 600", "move 400 600", "move 500 600", "up");

		second.Type("down 640 420", "up");
		second.Sees("\"2 painters / splashing paint\"", 30);
		second.Type("down 300 300", "move 400 300", "move 500 300", "up", "wait 1");

		// Escape opens the options, and 0.6 seconds later clicking (640, 360) saves the picture.
		first.Type("wait 1", "escape", "wait 0.6", "down 640 360", "up");
		string firstPicture = first.Sees("Finished saving", 10);
		// The first picture holds the second device's stroke at y 300 as well as its own at y 600.
		Assert.False(Player.IsWhite(PixelOfSavedPicture(firstPicture, 400, 300)));
		Assert.False(Player.IsWhite(PixelOfSavedPicture(firstPicture, 400, 600)));

		second.Type("escape", "wait 0.6", "down 640 360", "up");
		string secondPicture = second.Sees("Finished saving", 10);
		Assert.False(Player.IsWhite(PixelOfSavedPicture(secondPicture, 400, 600))); // The server's canvas came with joining.
	}
}
