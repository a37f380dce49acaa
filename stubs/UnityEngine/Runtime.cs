// Stand-in for the Unity engine: time, input, the application, logging and audio (a state, no sound device).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup => (float)Engine.clock.Elapsed.TotalSeconds;
	}

	public enum KeyCode { Escape = 27 }

	/// The pointer and its button are a state the host sets before each frame; Down and Up last one frame.
	public static class Input
	{
		internal static bool pressed, escapePressed;
		private static bool wasPressed, buttonDown, buttonUp, escapeDown;

		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// The name is ignored, so every button is the one pointer button, unlike Unity, which
		/// throws for a button name that is not set up.
		/// </summary>
		public static bool GetButton(string buttonName) => pressed;
		public static bool GetButtonDown(string buttonName) => buttonDown;
		public static bool GetButtonUp(string buttonName) => buttonUp;
		public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && escapeDown;

		internal static void NextFrame()
		{
			buttonDown = pressed && !wasPressed;
			buttonUp = !pressed && wasPressed;
			wasPressed = pressed;
			escapeDown = escapePressed;
			escapePressed = false;
		}
	}

	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
		public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "PaintSplash_Data");
		public static string persistentDataPath => Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
		public static void LoadLevel(string name) { Engine.pendingScene = name; }
		public static void Quit() { Engine.quit = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			// Prints the clip name and plays nothing, unlike Unity, which creates a temporary
			// AudioSource at that point.
			Console.WriteLine("Sound: " + clip.name);
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
