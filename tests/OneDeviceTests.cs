/*
 * Plays one device's scenes inside this process through Player. Each test loads a scene, clicks
 * screen points, strokes across the canvas, then reads canvas pixels or the scene text that
 * Host.Show reports. All tests share one running game and its static state, such as PenState and
 * Config. A test that changes a static flag sets it back, and each test begins by loading a scene.
 * Paint tests start with EnterPaintMode, which waits for the network scan to end before any click.
 * The comments and asserts show the layout: clicks at x 100 pick brushes, points from 960 to 1230
 * pick colours and quality, and the bar from x 15 to 185 at y 50 sets the brush size.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Player;

/// Every job one device offers, played through the example's scenes.
public class OneDeviceTests
{
	/// <summary>
	/// The colour that clicking (960, 650) selects, as the painting asserts show.
	/// </summary>
	private static readonly Color32 Red = new Color32(230, 40, 40, 255);

	[Fact]
	public void StartUpBenchmark()
	{
		// Capturing starts before the scene loads, so the benchmark's log line is caught.
		StringWriter log = CaptureConsole();
		Load("Benchmark");
		Assert.True(Until(() => Pixels(260, 60, 860, 660).Any(p => !IsWhite(p)), 5)); // It paints on its own.
		Assert.True(Until(() => Host.SceneName == "TitleScreen", 40));
		Assert.Matches("Benchmark FPS [0-9.]+ at index 2", log.ToString());
		// The benchmarked canvas width must be one of these four sizes.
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
		// Turns the static debug flag back off so later tests in this process do not show it.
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
		// The shadow copy sits 2 right and 3 up from the text, and it has no collider.
		Assert.Contains("ScreenText2(Clone) [292,407 .. 992,467] \"Scanning Wifi\"", Seen);
		Assert.Null(Find<Collider>("ScreenText2(Clone)"));
		// The two materials' render queues are expected as 3100, then 3000.
		Assert.Equal(new[] { 3100, 3000 }, Find<RenderQueues>("RenderQueues").Materials.Select(m => m.renderQueue));

		Assert.True(Until(ConnectionFader.IsReady, 15));
		Assert.True(Until(() => !Seen.Contains("Scanning Wifi"), 3));
		Assert.Contains("music paint-music", Seen);
		// With no other device found, this one runs the server.
		Assert.True(Find<NetworkLookup>("NetworkLookup").RunServerHere());
		Assert.True(PenState.colorHaveBeenSelected);
	}

	[Fact]
	public void PaintingWithEachBrushAndTheColourDropper()
	{
		EnterPaintMode();
		StringWriter log = CaptureConsole();
		Click(960, 650); // Red.
		Stroke(300, 600, 500, 600);
		// The starting brush paints the exact selected colour.
		Assert.Equal(Red, Pixel(400, 600));

		Click(100, 240); // Spray: blends towards the colour.
		Assert.Contains("Sound: brush-click", log.ToString());
		Assert.True(Sees("Brush SPRAY"));
		Assert.DoesNotContain("Brush SOLID", Seen);
		Stroke(300, 500, 500, 500);
		// Samples a 40 by 20 box around the middle of the stroke. Spray over white only moves
		// towards red, so green stays above 40 and red at or above 230.
		Color32[] sprayed = Pixels(380, 490, 420, 510).Where(p => !IsWhite(p)).ToArray();
		Assert.NotEmpty(sprayed);
		Assert.All(sprayed, p => Assert.True(p.g > Red.g && p.r >= Red.r));

		Click(100, 340); // Marker: the colour's hue over the brightness beneath.
		Stroke(300, 400, 500, 400);
		// Marker over white keeps red at 255 and lifts green and blue equally, somewhere between
		// 41 and 254.
		Assert.Equal(255, Pixel(400, 400).r);
		Assert.InRange(Pixel(400, 400).g, Red.g + 1, 254);
		Assert.Equal(Pixel(400, 400).g, Pixel(400, 400).b);

		Click(100, 540); // Blur over white greys it.
		Stroke(300, 300, 500, 300);
		Color32[] blurred = Pixels(380, 290, 420, 310).Where(p => !IsWhite(p)).ToArray();
		Assert.NotEmpty(blurred);
		Assert.All(blurred, p => Assert.True(p.r == p.g && p.g == p.b && p.r < 255));

		// Erasing the left half (300..400) of the red stroke at y 600 must remove more than half
		// of the red in that box.
		int redBefore = Pixels(300, 580, 400, 620).Count(p => p.Equals(Red));
		Click(100, 440); // Eraser brings back the white original.
		Stroke(300, 600, 400, 600);
		Assert.True(Pixels(300, 580, 400, 620).Count(p => p.Equals(Red)) < redBefore / 2);

		Click(100, 640); // Colour dropper.
		// Setting black first proves that the dropper read red from (480, 600), a part of the
		// first stroke that was not erased.
		PenState.activeColor = Color.black;
		Click(480, 600);
		Assert.Equal(Red, PenState.activeColor);
		Assert.Equal((Color)Red, Find<Renderer>("Shade3").material.color);
		// Picking a colour leaves the dropper active.
		Assert.Equal(PenState.PEN_TYPE.COLOR_DROPPER, PenState.GetActivePenType());
	}

	[Fact]
	public void BrushSizeBarSetsThePenSize()
	{
		EnterPaintMode();
		Click(15, 50);
		// The bar's left end gives the smallest pen size, and the marker follows the clicked x.
		Assert.InRange(PenState.activePenSize, 0.005f, 0.007f);
		Assert.InRange(Find<Transform>("BrushSizeMarker").position.x, 10, 30);
		Stroke(300, 600, 500, 600);
		// Counts painted pixels in a vertical column across the stroke, which measures its width.
		int thin = Pixels(400, 500, 400, 700).Count(p => !IsWhite(p));

		Click(185, 50);
		Assert.InRange(PenState.activePenSize, 0.048f, 0.05f);
		Assert.InRange(Find<Transform>("BrushSizeMarker").position.x, 170, 190);
		Stroke(300, 300, 500, 300);
		int thick = Pixels(400, 200, 400, 400).Count(p => !IsWhite(p));
		Assert.True(thick > 4 * thin, thin + " then " + thick);
	}

	[Fact]
	public void ColoursSetThePenAndAnimateTheShades()
	{
		EnterPaintMode();
		// Blur comes last, so the assert below shows that picking a colour returns to spray rather
		// than blur.
		Click(100, 240); // Spray, then blur.
		Click(100, 540);
		Color32 blue = new Color32(40, 80, 220, 255);
		Click(1160, 550);
		Assert.Equal(blue, PenState.activeColor);
		Assert.Equal(PenState.PEN_TYPE.SPRAY, PenState.GetActivePenType()); // Back to the last drawing brush.
		Assert.True(Until(() => Find<Renderer>("Shade3").material.color == blue, 2));
		float[] brightness = Enumerable.Range(1, 5).Select(i => Find<Renderer>("Shade" + i).material.color)
			.Select(c => c.r + c.g + c.b).ToArray();
		// Summed brightness must rise from Shade1 to Shade5.
		Assert.Equal(brightness.OrderBy(b => b), brightness);

		Click(960, 340); // The darkest shade.
		// The darkest shade is the colour moved 66% of the way towards black.
		Assert.Equal(Color32.Lerp(blue, Color.black, 0.66f), PenState.activeColor);
	}

	[Fact]
	public void QualityChangesTheCanvasResolutionAndKeepsThePicture()
	{
		EnterPaintMode();
		Click(960, 650);
		Stroke(300, 600, 500, 600);
		Click(960, 240); // Quality 1: an eighth of the resolution.
		Type("wait 0.2");
		// A master texture limit of 3 draws mip level 3, which is an eighth of the width, so the
		// pixels are read at level 3.
		Assert.Equal(3, QualitySettings.masterTextureLimit);
		Assert.False(IsWhite(Pixel(400, 600, 3)));
		Stroke(300, 300, 500, 300);
		Assert.False(IsWhite(Pixel(400, 300, 3)));
		// The stroke painted at quality 1 is not in level 0.
		Assert.True(IsWhite(Pixel(400, 300, 0)));

		Texture2D saved = new Texture2D(4, 4);
		saved.LoadImage(Find<CanvasManager>("Canvas").GetImageAsPNG()); // The picture saved or sent now has the stroke.
		// Column width/4 and row width*28/68 map to screen point (390, 300), which lies on the
		// stroke painted at quality 1.
		Assert.False(IsWhite(saved.GetPixels32()[saved.width / 4 + saved.width * 28 / 68 * saved.width]));

		Click(1230, 240); // Quality 4: full resolution, both strokes kept.
		Type("wait 0.2");
		// Back at full resolution, both strokes appear at level 0.
		Assert.False(IsWhite(Pixel(400, 600)));
		Assert.False(IsWhite(Pixel(400, 300)));

		Click(960, 240); // A picture an eighth of the canvas's size, red above white, received at quality 1.
		int size = Find<Renderer>("Canvas").material.mainTexture.width / 8;
		Texture2D received = new Texture2D(size, size);
		// The first half of the pixel indices is white and the second half red.
		received.SetPixels32(Enumerable.Range(0, size * size).Select(i => i < size * size / 2 ? new Color32(255, 255, 255, 255) : Red).ToArray(), 0);
		Find<CanvasManager>("Canvas").SetImage(received.EncodeToPNG());
		Type("wait 0.2");
		Assert.Equal(Red, Pixel(400, 600, 3));
		Assert.True(IsWhite(Pixel(400, 300, 3)));
		Click(1230, 240);
		Type("wait 0.2");
		// After returning to quality 4, the received picture fills the full-resolution canvas.
		Assert.Equal(Red, Pixel(800, 600));
		Assert.True(IsWhite(Pixel(400, 300)));
	}

	[Fact]
	public void OptionsSavePictureAndExitToMainMenu()
	{
		EnterPaintMode();
		Click(960, 650);
		Stroke(300, 600, 500, 600);

		Type("escape");
		Assert.True(Sees("\"Continue painting\""));
		Assert.Contains("\"OPTIONS:\"", Seen);
		Type("wait 0.5");
		Click(640, 280); // Continue painting.
		Assert.True(Until(() => !Seen.Contains("OPTIONS:"), 3));
		// Escape opens the options, and a second escape 0.6 seconds later closes them.
		Type("escape", "wait 0.6", "escape");
		Assert.True(Until(() => !Seen.Contains("OPTIONS:"), 3));
		Type("wait 1.5"); // The back key cancels it, and it stays closed.
		Assert.DoesNotContain("OPTIONS:", Seen);

		Click(1200, 40); // The on-screen back button.
		Assert.True(Sees("\"Save picture\""));
		Type("wait 0.5");
		StringWriter log = CaptureConsole();
		Click(640, 360);
		Assert.True(Sees("\"Picture saved\""));
		// 16 is the length of "Finished saving ".
		string path = Path.GetFullPath(log.ToString().Split('\n').First(l => l.StartsWith("Finished saving ")).Substring(16));
		// On this platform, pictures are saved under Pictures in the working directory.
		Assert.StartsWith(Path.GetFullPath("Pictures"), path);
		Texture2D picture = new Texture2D(4, 4);
		picture.LoadImage(File.ReadAllBytes(path));
		// Column width/4 and row width*58/68 map to screen point (390, 600), which lies on the red
		// stroke.
		Assert.Equal(Red, picture.GetPixels32()[picture.width / 4 + picture.width * 58 / 68 * picture.width]);
		Type("wait 0.5");
		Click(640, 360); // Confirms.
		Assert.True(Until(() => !Seen.Contains("Picture saved"), 3));

		// Switching to Android moves the save folder to persistent data. The platform is set back
		// straight after the click so that later tests keep Linux.
		Host.Platform = RuntimePlatform.Android;
		Type("escape", "wait 0.6");
		log = CaptureConsole();
		Click(640, 360);
		Host.Platform = RuntimePlatform.LinuxPlayer;
		Assert.True(Sees("\"Picture saved\""));
		Assert.Matches("Finished saving .*PersistentData/Paint Splash/PaintSplash_.*\\.png", log.ToString());
		Type("wait 0.5");
		log = CaptureConsole();
		Click(1200, 40); // The back button confirms too.
		// Confirming with the back button plays the colour click sound.
		Assert.Contains("Sound: color-click", log.ToString());
		Assert.True(Until(() => !Seen.Contains("Picture saved"), 3));

		Type("wait 1", "escape", "wait 0.6");
		// Clicking (640, 200) in the options exits to the main menu.
		Click(640, 200); // Exit to main menu.
		Assert.True(Until(() => Host.SceneName == "TitleScreen", 5));
		Click(640, 420);
		Assert.True(Until(() => Host.SceneName == "PaintMode", 5));
	}

	[Fact]
	public void CreditsPaintThemselvesAndReturnToTheTitle()
	{
		Load("TitleScreen");
		Click(640, 240);
		Assert.True(Until(() => Host.SceneName == "Credits", 5));
		Type("wait 0.1");
		Assert.True(Until(() => Pixels(230, 30, 890, 690).Any(p => !IsWhite(p)), 5));
		// Counts the painted pixels now, so the count a second later can show more being painted.
		int early = Pixels(230, 30, 890, 690).Count(p => !IsWhite(p));
		Type("wait 1");
		Assert.True(Pixels(230, 30, 890, 690).Count(p => !IsWhite(p)) > early); // Line by line.

		Type("escape", "wait 0.6");
		// Credits leave through the same options menu as paint mode.
		Click(640, 200);
		Assert.True(Until(() => Host.SceneName == "TitleScreen", 5));
	}
}
