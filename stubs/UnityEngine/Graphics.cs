// Stand-in for the Unity engine: rendering, the camera, raycasts, animations, textures and the GUI.
// Nothing is drawn: every quad is a rectangle facing the camera, one world unit to one screen pixel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		public Texture2D mainTexture;
		public int renderQueue;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
	}

	public class AnimationState
	{
		public float speed = 1f;
		internal float length, time;
		internal Vector3? from, to; // A placeholder clip moves nothing.
	}

	public class Animation : Behaviour
	{
		internal readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		private AnimationState playing;

		public AnimationState this[string name] => states[name];

		public void Play() { Play(states.Keys.First()); }
		public void Play(string animation) { playing = states[animation]; playing.time = 0; }
		/// <summary>
		/// fadeLength is ignored and the clip starts at once, unlike Unity, which blends the clips
		/// over that time.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { playing = null; }

		internal void Advance(float deltaTime)
		{
			if (playing == null) return;
			playing.time = Math.Min(playing.time + deltaTime * playing.speed, playing.length);
			if (playing.from is Vector3 from && playing.to is Vector3 to)
				transform.localPosition = from + (to - from) * (playing.time / playing.length);
			if (playing.time >= playing.length) playing = null;
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Takes the first object with any Camera component, unlike Unity, which returns the first
		/// enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public Ray ScreenPointToRay(Vector3 position)
		{
			// Always points straight along +z from the screen point at the camera's depth, unlike
			// Unity, which casts through the camera's projection.
			return new Ray(new Vector3(position.x, position.y, transform.position.z), new Vector3(0, 0, 1));
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float nearest = float.MaxValue;
			// Treats each enabled collider as a rectangle of its lossy scale centred on its
			// position and ignores ray.direction, unlike Unity, which tests the real collider
			// shape along the ray and gives textureCoord only for mesh colliders.
			foreach (Collider collider in Engine.objects.SelectMany(o => o.GetComponents<Collider>()).Where(c => c.enabled))
			{
				Vector3 position = collider.transform.position, size = collider.transform.lossyScale;
				float u = (ray.origin.x - position.x) / size.x + 0.5f;
				float v = (ray.origin.y - position.y) / size.y + 0.5f;
				float hitDistance = position.z - ray.origin.z;
				if (u < 0 || u > 1 || v < 0 || v > 1 || hitDistance < 0 || hitDistance > distance || hitDistance >= nearest) continue;
				nearest = hitDistance;
				hitInfo.collider = collider;
				hitInfo.textureCoord = new Vector2(u, v);
			}
			return hitInfo.collider != null;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size, unlike Unity, which reports the current screen resolution.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
	}

	public class GUIStyle
	{
		public int fontSize;
	}

	public static class GUI
	{
		internal static readonly List<string> labels = new List<string>();
		public static Color color = Color.white;
		public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
	}

	public static class QualitySettings
	{
		internal static int[] textureLimits = { 0 };
		private static int level;
		public static string[] names { get; internal set; } = { "Default" };
		public static int masterTextureLimit => textureLimits[level];
		public static int GetQualityLevel() => level;
		public static void SetQualityLevel(int index) { level = index; }
		internal static void SetLevels(string[] levelNames, int[] limits) { names = levelNames; textureLimits = limits; level = limits.Length - 1; }
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public enum TextureFormat { ARGB32 = 5 }

	/// Pixels are kept per mip level; row 0 is the bottom row.
	public class Texture2D : Object
	{
		private Color32[][] levels;
		public int width { get; private set; }
		public int height { get; private set; }
		public int mipmapCount => levels.Length;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Resize(width, height, mipmap); }

		private void Resize(int newWidth, int newHeight, bool mipmap)
		{
			width = newWidth;
			height = newHeight;
			int count = mipmap ? 1 + (int)Math.Log2(Math.Max(newWidth, newHeight)) : 1;
			levels = new Color32[count][];
			for (int i = 0; i < count; i++)
			{
				levels[i] = new Color32[LevelWidth(i) * LevelHeight(i)];
				Array.Fill(levels[i], new Color32(255, 255, 255, 255));
			}
		}

		private int LevelWidth(int level) => Math.Max(1, width >> level);
		private int LevelHeight(int level) => Math.Max(1, height >> level);

		public Color32[] GetPixels32(int miplevel = 0) => (Color32[])levels[miplevel].Clone();
		public Color[] GetPixels(int miplevel = 0) => levels[miplevel].Select(c => (Color)c).ToArray();
		public void SetPixels32(Color32[] colors, int miplevel = 0) { Array.Copy(colors, levels[miplevel], levels[miplevel].Length); }
		public void SetPixels(Color[] colors, int miplevel = 0) { SetPixels32(colors.Select(c => (Color32)c).ToArray(), miplevel); }

		public void Apply(bool updateMipmaps = true)
		{
			if (!updateMipmaps) return;
			for (int level = 1; level < levels.Length; level++)
			{
				Color32[] source = levels[level - 1];
				int sourceWidth = LevelWidth(level - 1), sourceHeight = LevelHeight(level - 1), w = LevelWidth(level);
				for (int y = 0; y < LevelHeight(level); y++)
					for (int x = 0; x < w; x++)
					{
						int x0 = Math.Min(2 * x, sourceWidth - 1), x1 = Math.Min(2 * x + 1, sourceWidth - 1);
						int y0 = Math.Min(2 * y, sourceHeight - 1) * sourceWidth, y1 = Math.Min(2 * y + 1, sourceHeight - 1) * sourceWidth;
						Color32 a = source[x0 + y0], b = source[x1 + y0], c = source[x0 + y1], d = source[x1 + y1];
						levels[level][x + y * w] = new Color32((byte)((a.r + b.r + c.r + d.r + 2) / 4), (byte)((a.g + b.g + c.g + d.g + 2) / 4),
							(byte)((a.b + b.b + c.b + d.b + 2) / 4), (byte)((a.a + b.a + c.a + d.a + 2) / 4));
					}
			}
		}

		public byte[] EncodeToPNG() => Encode((writer, data, stream) => writer.WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream));
		public byte[] EncodeToJPG() => Encode((writer, data, stream) => writer.WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75));

		private byte[] Encode(Action<ImageWriter, byte[], Stream> write)
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = levels[0][x + (height - 1 - y) * width];
					int i = (x + y * width) * 4;
					data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
				}
			using MemoryStream stream = new MemoryStream();
			write(new ImageWriter(), data, stream);
			return stream.ToArray();
		}

		public bool LoadImage(byte[] data)
		{
			ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			Resize(image.Width, image.Height, levels.Length > 1);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = (x + (height - 1 - y) * width) * 4;
					levels[0][x + y * width] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			Apply(true);
			return true;
		}
	}
}
