using UnityEngine;

/// <summary>
/// Runs the benchmark.
/// </summary>
public class BenchmarkManager : MonoBehaviour
{
	private const float TIME_PER_STEP = 4.0f; // Seconds to measure before deciding.
	private const float ACCEPT_FPS = 15.0f; // If any step of the way hits at least that FPS, we accept that step.

	public Texture2D[] TexturesToBenchmark; // The textures that we want to test.
	public int firstIndexToBenchmark; // Usually the second highest quality, if uncertain what setting is used.

	/// <summary>
	/// Static so the search survives each reload of the Benchmark scene. Instance fields reset on
	/// every reload, static ones do not.
	/// </summary>
	private static int currentBenchmarkIndex = -1; // -1 means never run.
	private static int currentBenchmarkDirection = 0;

	private static Texture2D acceptedTexture = null; // The one texture to copy.

	private float timeThisStep = 0.0f;
	private int framesThisStep = 0;

	/// <summary>
	/// Initailization.
	/// </summary>
	void Awake ()
	{
		Application.targetFrameRate = 60; // Don't want to rely on default client setting.

		// Use standard brush color/size for benchmarking.
		PenState.activeColor = Color.blue;
		PenState.colorHaveBeenSelected = true;

		Config.BENCHMARK_MODE = true;

		if (currentBenchmarkIndex == -1) // Initial run.
		{
			// Index 0 is accepted up front as the fallback. The loop ends on reaching index 0, so
			// it is never measured, but it is still chosen when no step reaches ACCEPT_FPS.
			AcceptTextureIfBetter(TexturesToBenchmark[0]);
			currentBenchmarkIndex = firstIndexToBenchmark;
		}

		Config.CONNECT_TO_LOCALHOST = true;
		Texture2D newTexture = new Texture2D(TexturesToBenchmark[currentBenchmarkIndex].width, TexturesToBenchmark[currentBenchmarkIndex].height, TextureFormat.ARGB32, TexturesToBenchmark[currentBenchmarkIndex].mipmapCount > 1);
		newTexture.SetPixels(TexturesToBenchmark[currentBenchmarkIndex].GetPixels()); // A copy.
		CanvasManager.benchmarkedTexture = newTexture;
	}

	/// <summary>
	/// Additional initialization.
	/// </summary>
	void Start()
	{
		timeThisStep = 0.0f;
		framesThisStep = 0;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update()
	{
		timeThisStep += Time.deltaTime;
		framesThisStep += 1;

		if (timeThisStep >= TIME_PER_STEP)
		{
			bool break_loop = false;

			// Average over the whole step. For example, 72 frames in 4.0 s gives 18 FPS, which is
			// accepted.
			float fps = 1.0f * framesThisStep / timeThisStep;
			if (fps >= ACCEPT_FPS)
			{
				AcceptTextureIfBetter(TexturesToBenchmark[currentBenchmarkIndex]);

				// The first result fixes the direction: a pass searches upward, a failure searches
				// downward. The search stops at the first result that goes the other way.
				if (currentBenchmarkDirection == -1)
				{
					break_loop = true;
				}
				if (currentBenchmarkDirection == 0)
				{
					currentBenchmarkDirection = 1;
				}
			}
			else
			{
				if (currentBenchmarkDirection == 1)
				{
					break_loop = true;
				}
				if (currentBenchmarkDirection == 0)
				{
					currentBenchmarkDirection = -1;
				}
			}
			Debug.Log("Benchmark FPS " + fps + " at index " + currentBenchmarkIndex + ", accepted: " + (fps >= ACCEPT_FPS) + ", break: " + break_loop);

			// Stepping to next setting.
			currentBenchmarkIndex += currentBenchmarkDirection;
			// Also stops at either end of the array, keeping the best texture accepted so far.
			if(currentBenchmarkIndex >= TexturesToBenchmark.Length || currentBenchmarkIndex <= 0 || break_loop)
			{
				PenState.colorHaveBeenSelected = false; // Default to black.
				CanvasManager.benchmarkedTexture = acceptedTexture;
				Application.LoadLevel("TitleScreen"); // Done.
			}
			else
			{
				Application.LoadLevel("Benchmark"); // Reload to clean up.
			}
		}
	}

	private void AcceptTextureIfBetter(Texture2D newlyAcceptedTexture)
	{
		if (acceptedTexture == null)
		{
			acceptedTexture = newlyAcceptedTexture;
		}
		else if (newlyAcceptedTexture.width > acceptedTexture.width) // only compare width. Assuming height is same.
		{
			acceptedTexture = newlyAcceptedTexture;
		}
	}
}
