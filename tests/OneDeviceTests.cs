using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Player;

/// Every job one device offers, played through the example's scenes.
public class OneDeviceTests
{
	private static readonly Color32 Red = new Color32(230, 40, 40, 255);

	[Fact]
	public void StartUpBenchmark()
	{
		StringWriter log = CaptureConsole();
		Load("Benchmark");
		Assert.True(Until(() => Pixels(260, 60, 860, 660).Any(p => !IsWhite(p)), 5)); // It paints on its own.
		Assert.True(Until(() => Host.SceneName == "TitleScreen", 40));
		Assert.Matches("Benchmark FPS [0-9.]+ at index 2", log.ToString());
		Assert.Contains(CanvasManager.benchmarkedTexture.width, new[] { 256, 512, 1024, 2048 });
	}

	[Fact]
	public void TitleScreenFadesUpTurnsOnDebugAndQuitsOnEscape()
	{
		Load("TitleScreen");
		Assert.Contains("music title-music", Seen);
		Assert.True(Until(() => !Seen.Contains("ScreenCover"), 3));

		for (int i = 0; i < 12; i++) Click(1230, 670); // Quick clicks: the count falls by one a second.
		Assert.True(Sees("label \"v1.0 (DEBUG)\""));
		Config.DISPLAY_SCREEN_DEBUG = false;

		Type("escape");
		Assert.True(Until(() => Host.QuitRequested, 3));
	}

	[Fact]
	public void PaintModeAloneScansThenServesWithTextShadowsAndRenderQueues()
	{
		Load("TitleScreen");
		Click(640, 420);
		Assert.True(Until(() => Host.SceneName == "PaintMode", 3));
		Assert.True(Sees("ScreenText2 [290,410 .. 990,470] \"Scanning Wifi\""));
		Assert.Contains("ScreenText2(Clone) [292,407 .. 992,467] \"Scanning Wifi\"", Seen);
		Assert.Null(Find<Collider>("ScreenText2(Clone)"));
		Assert.Equal(new[] { 3100, 3000 }, Find<RenderQueues>("RenderQueues").Materials.Select(m => m.renderQueue));

		Assert.True(Until(ConnectionFader.IsReady, 15));
		Assert.True(Until(() => !Seen.Contains("Scanning Wifi"), 3));
		Assert.Contains("music paint-music", Seen);
		Assert.True(Find<NetworkLookup>("NetworkLookup").RunServerHere());
		Assert.True(PenState.colorHaveBeenSelected);
	}
}
