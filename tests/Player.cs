/*
 * Starts the game once in this process and turns player actions into text lines passed to
 * Game.Type, the same commands a device process reads from standard input. Host.RunFrame advances
 * the game one frame. Until keeps running frames until a condition holds or time runs out, and
 * most asserts go through it. Pixels maps screen rectangles to canvas texture indices. Parallel
 * test runs are turned off because every test shares this one game and its static state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Plays the game in this process, through the example's scenes and typed lines, as a player would.
public static class Player
{
	static Player()
	{
		// The static constructor runs once, before the first use of Player.
		Game.Start(new string[0]);
	}

	public static void Type(params string[] lines)
	{
		foreach (string line in lines) Game.Type(line);
	}

	public static void Load(string scene)
	{
		// Releases any press first, so that no held pointer carries into the new scene.
		Type("up");
		Host.LoadScene(scene);
		// One frame lets the new scene's objects appear.
		Host.RunFrame();
	}

	public static void Click(float x, float y)
	{
		Type("down " + x + " " + y, "up");
	}

	public static void Stroke(float x1, float y1, float x2, float y2)
	{
		Type("down " + x1 + " " + y1);
		// Eight evenly spaced moves; for example, a stroke from 300 to 500 passes 325, 350 and on
		// up to 500.
		for (int i = 1; i <= 8; i++) Type("move " + (x1 + (x2 - x1) * i / 8) + " " + (y1 + (y2 - y1) * i / 8));
		Type("up", "wait 0.1");
	}

	public static bool Until(Func<bool> condition, float seconds)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		// The condition is checked before the deadline, so a condition that already holds passes
		// even with zero seconds.
		while (!condition())
		{
			if (DateTime.UtcNow > end) return false;
			Host.RunFrame();
		}
		return true;
	}

	public static void EnterPaintMode()
	{
		Load("PaintMode");
		Assert.True(Until(ConnectionFader.IsReady, 15));
		Assert.True(Until(() => !Seen.Contains("Scanning Wifi"), 3));
	}

	public static string Seen => Host.Show();

	public static bool Sees(string text, float seconds = 5) => Until(() => Seen.Contains(text), seconds);

	/// <summary>
	/// Takes the first object with that name and throws if there is none.
	/// </summary>
	public static T Find<T>(string name) where T : class => Host.Objects.First(o => o.name == name).GetComponent<T>();

	/// The canvas texture's pixel under a screen point (the canvas spans 220..900 by 20..700).
	public static Color32 Pixel(float x, float y, int level = 0) => Pixels(x, y, x, y, level)[0];

	public static Color32[] Pixels(float x1, float y1, float x2, float y2, int level = 0)
	{
		Texture2D canvas = Find<Renderer>("Canvas").material.mainTexture;
		// Mip level size; for example, a 1024-wide canvas at level 3 gives 128.
		int size = canvas.width >> level;
		Color32[] pixels = canvas.GetPixels32(level);
		// The count is the span plus one, so a single point yields exactly one pixel; rows step by
		// the level's size.
		return Enumerable.Range((int)((y1 - 20) / 680 * size), (int)((y2 - y1) / 680 * size) + 1)
			.SelectMany(y => Enumerable.Range((int)((x1 - 220) / 680 * size), (int)((x2 - x1) / 680 * size) + 1).Select(x => pixels[x + y * size]))
			.ToArray();
	}

	public static bool IsWhite(Color32 c) => c.r == 255 && c.g == 255 && c.b == 255;

	/// <summary>
	/// Redirects console output to a fresh writer, which holds only the text written after this
	/// call.
	/// </summary>
	public static StringWriter CaptureConsole()
	{
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		return output;
	}
}
