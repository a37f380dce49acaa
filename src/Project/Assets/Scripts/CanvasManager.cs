/*
 * Turns pointer positions over this object's collider, or random positions in benchmark mode, into
 * brush strokes painted into CPU-side pixel arrays of a runtime copy of a texture. Update gathers
 * texture-coordinate points into a short line buffer and passes it to
 * myCommunication.PlotPointLocalAndBroadcast at most every 0.1 s or when the buffer fills; Draw
 * renders a DrawInformation as straight segments or cubic B-spline pieces, each stamped by one of
 * five brushes. Painting works on the arrays of the mip level that the quality setting selects,
 * holding each pixel as both Color and Color32, and the Color32 array is uploaded into that level
 * of textureCopy every 0.05 s. When the level changes or an image is exported, RecalculateMipMaps
 * scales the painted level up to full resolution and rebuilds the smaller levels, and
 * UpdateQualitySettings must follow it to re-point the current arrays.
 */
using UnityEngine;

public class CanvasManager : MonoBehaviour {
	
	/// <summary>
	/// Highest slot index a buffered line may fill before it is sent; currentLine has two more
	/// entries than this, so slot 16 exists when the buffer-full test fires.
	/// </summary>
	private const int MAX_AMOUNT_INTERPOLATION_POINTS 	= 15;
	private const float MIN_SECS_BETWEEN_BROADCASTS		= 0.1f;
	private const float SECS_BETWEEN_CANVAS_UPDATE		= 0.05f;
	
	/// <summary>
	/// Draw also uses this as its threshold: lines with fewer than this plus one (4) points are
	/// drawn as straight segments.
	/// </summary>
	private const int AMOUNT_SPLINE_PART_PLOT_POINTS 	= 3;		// Must always be larger than 0
					
	/// <summary>
	/// Stamps per pixel along the longer axis of a segment: at 1/2 a 40-pixel move gives 21 stamps,
	/// at 1/4 it gives 11.
	/// </summary>
	private const float DRAW_DENSITY_BLUR	 			= 1.0f / 4.0f;
	private const float DRAW_DENSITY_ERASER 			= 1.0f / 2.0f;
	private const float DRAW_DENSITY_MARKER 			= 1.0f / 2.0f;
	private const float DRAW_DENSITY_SPRAY 				= 1.0f / 4.0f;
	private const float DRAW_DENSITY_SOLID  			= 1.0f / 2.0f;
	
	/// <summary>
	/// Static, so values survive this component: a texture set here replaces textureOriginal in
	/// Start, and Start records the width actually used.
	/// </summary>
	public static int benchmarkedResolution = 0;
	public static Texture2D benchmarkedTexture = null;

	public CanvasCommunication myCommunication;
	public Texture2D textureOriginal;
	public TextMesh info1;
	
	/// <summary>
	/// Brush radius as a fraction of texture width; recomputed at every stroke start and after
	/// every broadcast.
	/// </summary>
	private float myPlotRadius	= 0.0f;

	private Texture2D textureCopy;

	/// <summary>
	/// Each level is held twice: Color arrays for blending math and Color32 arrays for upload.
	/// Every brush writes both at the same index, so they stay equal; the current* fields point at
	/// one level's pair.
	/// </summary>
	private Color32[] pixelsFullRes32;
	private Color32[] pixelsHalfRes32;
	private Color32[] pixelsQuarterRes32;
	private Color32[] pixelsEighthRes32;
	private Color32[] currentPixels32;

	private Color[] pixelsFullRes;
	/// <summary>
	/// Set only in Start and never painted, so the eraser always blends back toward the starting
	/// texture.
	/// </summary>
	private Color[] pixelsOriginalFullRes;
	private Color[] pixelsHalfRes;
	private Color[] pixelsOriginalHalfRes;
	private Color[] pixelsQuarterRes;
	private Color[] pixelsOriginalQuarterRes;
	private Color[] pixelsEighthRes;
	private Color[] pixelsOriginalEighthRes;
	private Color[] currentPixels;
	private Color[] currentPixelsOriginal;
	
	/// <summary>
	/// Sized for full resolution, so it is large enough for any level; marks pixels the marker has
	/// already tinted in the current segment.
	/// </summary>
	private bool[] stencilBuffer = null;

	private int currentMipMapIndex			= 0;
	private int currentTextureDimension		= 0;
	private float timeSinceLastCanvasUpdate = 0.0f;
	private int benchmarkingBrushType		= 0;

	private Vector2[] currentLine						= new Vector2[MAX_AMOUNT_INTERPOLATION_POINTS+2];
	private int currentLineAmountPoints					= 0;
	
	/// <summary>
	/// Counts broadcasts in the current stroke; CalculatePenSize uses it to taper the stroke's
	/// start.
	/// </summary>
	private int currentTotalLineAmountBroadcasts		= 0;
	
	/// <summary>
	/// Uniform cubic B-spline basis weights, one entry per sub-point, filled in Awake.
	/// </summary>
	private float[] splineWeight0 = new float[AMOUNT_SPLINE_PART_PLOT_POINTS];
	private float[] splineWeight1 = new float[AMOUNT_SPLINE_PART_PLOT_POINTS];
	private float[] splineWeight2 = new float[AMOUNT_SPLINE_PART_PLOT_POINTS];
	private float[] splineWeight3 = new float[AMOUNT_SPLINE_PART_PLOT_POINTS];

	private float timeSinceLastBroadcast				= 0.0f;
	
	void Awake() {	
		for (int i=0; i<AMOUNT_SPLINE_PART_PLOT_POINTS; i++) {
			// With 3 sub-points t is 0, 1/3, 2/3. At t=0 the weights are 1/6, 4/6, 1/6, 0; at
			// t=1/3 about 0.049, 0.574, 0.370, 0.006. They sum to 1 for each t, so each curve
			// point is a weighted average of the four control points.
			float t = (float)i/AMOUNT_SPLINE_PART_PLOT_POINTS;
			splineWeight0[i] = (1-t)*(1-t)*(1-t)/6;
			splineWeight1[i] = ((t+2.0f)*(1-t)*(1-t)+(t+1.0f)*(1-t)*(2-t)+t*(2-t)*(2-t))/6.0f;
			splineWeight2[i] = ((t+1.0f)*(t+1.0f)*(1-t)+t*(t+1.0f)*(2-t)+t*t*(3-t))/6.0f;
			splineWeight3[i] = t*t*t/6;
		}
	}

	// Use this for initialization
	void Start () {
		if (benchmarkedTexture != null) {
			textureOriginal = benchmarkedTexture;
		}
		benchmarkedResolution = textureOriginal.width;
		// Mip levels are created only if the source has them, so the smaller-level arrays exist
		// only in that case.
		textureCopy = new Texture2D(textureOriginal.width, textureOriginal.height, TextureFormat.ARGB32, (textureOriginal.mipmapCount > 1));
		stencilBuffer = new bool[textureOriginal.width*textureOriginal.height];

		pixelsFullRes32 = textureOriginal.GetPixels32();
		pixelsFullRes = textureOriginal.GetPixels();
		pixelsOriginalFullRes = (Color[])pixelsFullRes.Clone();
		
		// Levels 1 to 3 are read here, which assumes the source has at least four mip levels.
		if (textureOriginal.mipmapCount > 1) {
			pixelsHalfRes32 = textureOriginal.GetPixels32(1);
			pixelsHalfRes = textureOriginal.GetPixels(1);
			pixelsOriginalHalfRes = (Color[])pixelsHalfRes.Clone();
			
			pixelsQuarterRes32 = textureOriginal.GetPixels32(2);
			pixelsQuarterRes = textureOriginal.GetPixels(2);
			pixelsOriginalQuarterRes = (Color[])pixelsQuarterRes.Clone();
			
			pixelsEighthRes32 = textureOriginal.GetPixels32(3);
			pixelsEighthRes = textureOriginal.GetPixels(3);
			pixelsOriginalEighthRes = (Color[])pixelsEighthRes.Clone();
		}

		// The renderer shows the copy, so painting never changes textureOriginal's pixels.
		this.transform.GetComponent<Renderer>().material.mainTexture = textureCopy;
		this.transform.GetComponent<Renderer>().material.renderQueue = 1;
		info1.text = string.Empty;
		
		UpdateQualitySettings();
	}
	
	private void UpdateQualitySettings() {
		// The level index is masterTextureLimit capped at the last mip. Levels 1 to 3 select the
		// half, quarter and eighth arrays; any other value selects full resolution.
		currentMipMapIndex = Mathf.Min(QualitySettings.masterTextureLimit, textureOriginal.mipmapCount-1);
		if (currentMipMapIndex == 3) {
			currentPixels32 = pixelsEighthRes32;
			currentPixels = pixelsEighthRes;
			currentPixelsOriginal = pixelsOriginalEighthRes;
		} else if (currentMipMapIndex == 2 ) {
			currentPixels32 = pixelsQuarterRes32;
			currentPixels = pixelsQuarterRes;
			currentPixelsOriginal = pixelsOriginalQuarterRes;
		} else if (currentMipMapIndex == 1) {
			currentPixels32 = pixelsHalfRes32;
			currentPixels = pixelsHalfRes;
			currentPixelsOriginal = pixelsOriginalHalfRes;
		} else {
			currentPixels32 = pixelsFullRes32;
			currentPixels = pixelsFullRes;
			currentPixelsOriginal = pixelsOriginalFullRes;
		}
		// Side length of the active arrays, e.g. 1024 >> 2 = 256.
		currentTextureDimension = textureOriginal.width >> currentMipMapIndex;
	}
	
	/// <summary>
	/// Upsamples the painted level into level 0 by copying each pixel into a square block of
	/// 2^level pixels per side. At level 2 on a 1024 texture, pixel (x, y) of the 256 array fills
	/// the 4x4 block starting at (4x, 4y).
	/// </summary>
	private void RecalculateMipMaps() {
		int densityMultiplier = (int)Mathf.Pow(2, currentMipMapIndex);
		for (int y=0; y<currentTextureDimension; y++) {
			int yValue = y*currentTextureDimension;
			int yValueDensityMult = y*densityMultiplier*textureOriginal.width;
			for (int x=0; x<currentTextureDimension; x++) {
				// The Color is converted implicitly to Color32.
				Color32 c = currentPixels[x + yValue];
				for (int dy=0; dy<densityMultiplier; dy++) {
					for (int dx=0; dx<densityMultiplier; dx++) {
						pixelsFullRes32[x*densityMultiplier + dx + yValueDensityMult + dy * textureOriginal.width] = c;
					}
				}
			}
		}
		
		textureCopy.SetPixels32(pixelsFullRes32, 0);
		// Apply(true) regenerates every smaller mip level from the rebuilt level 0.
		textureCopy.Apply(true);
		
		timeSinceLastCanvasUpdate = 0.0f;
		
		// GetPixels returns new arrays, so the current* fields still reference the old ones until
		// UpdateQualitySettings runs; every caller here calls it right after.
		pixelsFullRes32 = textureCopy.GetPixels32(0);
		pixelsFullRes = textureCopy.GetPixels(0);
		
		pixelsHalfRes32 = textureCopy.GetPixels32(1);
		pixelsHalfRes = textureCopy.GetPixels(1);
		
		pixelsQuarterRes32 = textureCopy.GetPixels32(2);
		pixelsQuarterRes = textureCopy.GetPixels(2);
		
		pixelsEighthRes32 = textureCopy.GetPixels32(3);
		pixelsEighthRes = textureCopy.GetPixels(3);
	}

	// Update is called once per frame
	void Update () {
		// The quality level changed: carry the painting to the new level before switching arrays.
		if (currentMipMapIndex != Mathf.Min(QualitySettings.masterTextureLimit, textureOriginal.mipmapCount - 1)) {
			RecalculateMipMaps();
			UpdateQualitySettings();
		}

		timeSinceLastBroadcast += Time.deltaTime;
		bool connected = ConnectionFader.IsReady();
		
		if ((Input.GetButton("Fire1") || Config.BENCHMARK_MODE) && connected && PenState.colorHaveBeenSelected) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
				
			// && binds tighter than ||, so the test is "ray hit this object" or benchmark mode.
			if (Physics.Raycast(ray, out hit, 1000.0f) && hit.collider.gameObject == this.transform.gameObject || Config.BENCHMARK_MODE) {
				float posX = 0.0f;
				float posY = 0.0f;
				if (Config.BENCHMARK_MODE) {
					// Random points in 0.1 to 0.9 of each axis.
					posX = Random.value * 0.8f + 0.1f;
					posY = Random.value * 0.8f + 0.1f;
				} else {
					posX = hit.textureCoord.x; 
					posY = hit.textureCoord.y; 
				}
				
				// Continuing stroke: the new point goes into the next free slot.
				if (PenState.activePressType == PenState.PRESS_TYPE.CANVAS_INSIDE) {
					currentLine[currentLineAmountPoints].x = posX;
					currentLine[currentLineAmountPoints].y = posY;
					
					// Sends when slot 16 has just been filled or 0.1 s have passed; the count
					// passed is +1 because it includes the point written this frame.
					if (currentLineAmountPoints == MAX_AMOUNT_INTERPOLATION_POINTS+1 || timeSinceLastBroadcast >= MIN_SECS_BETWEEN_BROADCASTS) {
						if (Config.BENCHMARK_MODE) {
							// Each broadcast in benchmark mode cycles the pen type through enum
							// values 1 to 5.
							PenState.SetActivePenType((PenState.PEN_TYPE)(benchmarkingBrushType+1));
							benchmarkingBrushType = (benchmarkingBrushType+1)%5;
						}
						myCommunication.PlotPointLocalAndBroadcast(new DrawInformation(currentLine, currentLineAmountPoints+1, myPlotRadius, PenState.activeColor, PenState.GetActivePenType()));
						
						timeSinceLastBroadcast = 0;
						
						// Restarts the buffer with this point in slot 0 so the next piece connects
						// to this one; slot 1 is overwritten by the next frame's point.
						currentLine[0].x = posX;
						currentLine[0].y = posY;
						currentLine[1].x = posX;
						currentLine[1].y = posY;
						currentLineAmountPoints = 1;
						
						++currentTotalLineAmountBroadcasts;
						myPlotRadius = CalculatePenSize();
					} else {
						++currentLineAmountPoints;
					}
					
				} else if (PenState.activePressType == PenState.PRESS_TYPE.CANVAS_OUTSIDE) {
					// Re-entering after leaving while held starts a fresh line and resets the
					// broadcast count, so the taper starts over.
					PenState.activePressType = PenState.PRESS_TYPE.CANVAS_INSIDE;
					
					currentLine[0].x = posX;
					currentLine[0].y = posY;
					currentLine[1].x = posX;
					currentLine[1].y = posY;
					currentLineAmountPoints = 1;
					currentTotalLineAmountBroadcasts = 0;
					myPlotRadius = CalculatePenSize();
					
				} else if (PenState.activePressType == PenState.PRESS_TYPE.NONE) { // New press inside
					
					// The dropper samples the active level's pixel and leaves the press type at
					// NONE, so it samples again every frame while held and never starts a stroke.
					if (PenState.GetActivePenType() == PenState.PEN_TYPE.COLOR_DROPPER) {
						// E.g. posX 0.5 at dimension 256 gives 128; the clamp keeps a coordinate
						// of exactly 1.0 in range.
						int clampedPosX = Mathf.Clamp((int)(posX*currentTextureDimension), 0, currentTextureDimension-1);
						int clampedPosY = Mathf.Clamp((int)(posY*currentTextureDimension), 0, currentTextureDimension-1);
						Color32 newColor = currentPixels32[clampedPosX + clampedPosY * currentTextureDimension];
						PenState.activeColor = newColor;
						ColorSelectorSubColors.SetSelectedColor(newColor, false);
						PenState.colorHaveBeenSelected = true;
					} else {
						PenState.activePressType = PenState.PRESS_TYPE.CANVAS_INSIDE;
						
						currentLine[0].x = posX;
						currentLine[0].y = posY;
						currentLine[1].x = posX;
						currentLine[1].y = posY;
						currentLineAmountPoints = 1;
						myPlotRadius = PenState.activePenSize;
						currentTotalLineAmountBroadcasts = 0;
						
						myPlotRadius = CalculatePenSize();
					}
				}
				
				if (Config.DISPLAY_SCREEN_DEBUG) info1.text = "Press inside, amount points = "+(currentLineAmountPoints);
				
			} else if (PenState.activePressType == PenState.PRESS_TYPE.CANVAS_INSIDE) { // Inside to outside
				
				// Leaving the canvas flushes the buffer; the count has no +1 because no point was
				// written this frame.
				myCommunication.PlotPointLocalAndBroadcast(new DrawInformation(currentLine, currentLineAmountPoints, myPlotRadius, PenState.activeColor, PenState.GetActivePenType()));
			
				timeSinceLastBroadcast = 0;
				
				PenState.activePressType = PenState.PRESS_TYPE.CANVAS_OUTSIDE;
				if (Config.DISPLAY_SCREEN_DEBUG) info1.text = "Press outside, amount points = "+(currentLineAmountPoints);
			}
			
		} else { // Not drawing
			// Button released: flush whatever the stroke still holds.
			if (connected && PenState.activePressType == PenState.PRESS_TYPE.CANVAS_INSIDE) {
				myCommunication.PlotPointLocalAndBroadcast(new DrawInformation(currentLine, currentLineAmountPoints, myPlotRadius, PenState.activeColor, PenState.GetActivePenType()));
				timeSinceLastBroadcast = 0;
			}
			PenState.activePressType = PenState.PRESS_TYPE.NONE;
			if (Config.DISPLAY_SCREEN_DEBUG) info1.text = string.Empty;
		}
		
		timeSinceLastCanvasUpdate += Time.deltaTime;
		// Uploads only the painted level with Apply(false), so other levels are not regenerated,
		// at most 20 times per second.
		if (timeSinceLastCanvasUpdate >= SECS_BETWEEN_CANVAS_UPDATE) {
			textureCopy.SetPixels32(currentPixels32, currentMipMapIndex);
			textureCopy.Apply(false);
			timeSinceLastCanvasUpdate = 0.0f;	
		}
	}
	
	/// <summary>
	/// Blur and eraser keep full size; other pens taper over the first broadcasts: 0 gives 2/5 of
	/// the size, 1 gives 3/5, 2 gives 4/5, and 3 or more give the full size.
	/// </summary>
	private float CalculatePenSize() {
		if (PenState.GetActivePenType() == PenState.PEN_TYPE.BLUR || PenState.GetActivePenType() == PenState.PEN_TYPE.ERASER) {
			return PenState.activePenSize;
		} else {
			return PenState.activePenSize * ((Mathf.Clamp(currentTotalLineAmountBroadcasts, 0, 3) + 2.0f) / 5.0f);
		}
	}
	
	/// <summary>
	/// E.g. 3 points are drawn as 2 straight segments, 4 or more as spline pieces.
	/// </summary>
	public void Draw(DrawInformation info) {
		if (info.AmountPoints < AMOUNT_SPLINE_PART_PLOT_POINTS+1) {
			DrawAsStraightLines(info);
		} else {
			DrawAsSpline(info);
		}
	}
	
	/// <summary>
	/// Level 0 is stale while painting below full quality, so it is rebuilt from an upscale of the
	/// painted level before encoding.
	/// </summary>
	public byte[] GetImageAsPNG() {
		if (currentMipMapIndex > 0) { RecalculateMipMaps(); UpdateQualitySettings(); } // Level 0 is only drawn to at full quality.
		return textureCopy.EncodeToPNG();
	}
	
	public byte[] GetImageAsJPG() {
		if (currentMipMapIndex > 0) { RecalculateMipMaps(); UpdateQualitySettings(); }
		return textureCopy.EncodeToJPG();
	}
	
	/// <summary>
	/// Loads an encoded image and copies it into level 0 by nearest-neighbour scaling, then
	/// regenerates the smaller levels. Only power-of-two ratios of 2, 4 or 8 in width are scaled;
	/// any other width is indexed one to one.
	/// </summary>
	public void SetImage(byte[] encodedImage) {
		Texture2D newImage = new Texture2D(4,4);
		newImage.LoadImage(encodedImage);
		Color32[] newImagePixels = newImage.GetPixels32();
		int fullTextureDimension = textureOriginal.width;
		int pow2Mult = 0;
		int pow2Div = 0;
		// E.g. full width 1024 with a 512 image sets pow2Div 1, so x maps to x >> 1; a 2048 image
		// sets pow2Mult 1, so every other source pixel is taken.
		if (newImage.width == fullTextureDimension * 2) pow2Mult = 1;
		if (newImage.width * 2 == fullTextureDimension) pow2Div = 1;
		if (newImage.width == fullTextureDimension * 4) pow2Mult = 2;
		if (newImage.width * 4 == fullTextureDimension) pow2Div = 2;
		if (newImage.width == fullTextureDimension * 8) pow2Mult = 3;
		if (newImage.width * 8 == fullTextureDimension) pow2Div = 3;
		for (int y=0; y<fullTextureDimension; y++) {
			int oy = ((y<<pow2Mult)>>pow2Div)*newImage.width;
			int cy = y * fullTextureDimension;
			for (int x=0; x<fullTextureDimension; x++) {
				Color32 pix = newImagePixels[((x<<pow2Mult)>>pow2Div) + oy];
				pixelsFullRes32[x + cy] = pix;
				pixelsFullRes[x + cy] = pix;
			}
		}
		textureCopy.SetPixels32(pixelsFullRes32);
		textureCopy.Apply(true);
		Destroy(newImage);
		
		// The original arrays are left as they were, so the eraser still restores toward
		// textureOriginal after an image is loaded.
		if (textureOriginal.mipmapCount > 1) {
			pixelsHalfRes32 = textureCopy.GetPixels32(1);
			pixelsHalfRes = textureCopy.GetPixels(1);
			pixelsQuarterRes32 = textureCopy.GetPixels32(2);
			pixelsQuarterRes = textureCopy.GetPixels(2);
			pixelsEighthRes32 = textureCopy.GetPixels32(3);
			pixelsEighthRes = textureCopy.GetPixels(3);
		}
		UpdateQualitySettings();
	}

	private void DrawAsStraightLines(DrawInformation info) {
		// Radius in pixels, e.g. 0.02 * 512 = 10. Clamping the centers to [radius, dimension -
		// radius - 1] keeps the brush square inside the texture, so row and column arithmetic
		// stays in range.
		int currentRadius = (int)(currentTextureDimension * info.PenRadius);
		// N points give N - 1 segments; a single point draws nothing.
		for (int li=0; li<info.AmountPoints-1; li++) {
			int x1 = Mathf.Clamp((int)(info.Positions[li].x*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
			int y1 = Mathf.Clamp((int)(info.Positions[li].y*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
			int x2 = Mathf.Clamp((int)(info.Positions[li+1].x*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
			int y2 = Mathf.Clamp((int)(info.Positions[li+1].y*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
		
			switch (info.PenType) {
				case PenState.PEN_TYPE.BLUR:   { DrawStraightLine_Blur(   x1, y1, x2, y2, currentRadius); 						break; }
				case PenState.PEN_TYPE.ERASER: { DrawStraightLine_Eraser( x1, y1, x2, y2, currentRadius); 						break; }
				case PenState.PEN_TYPE.MARKER: { DrawStraightLine_Marker( x1, y1, x2, y2, currentRadius, info.PaintColor); 		break; }
				case PenState.PEN_TYPE.SPRAY:  { DrawStraightLine_Spray(  x1, y1, x2, y2, currentRadius, info.PaintColor); 		break; }
				case PenState.PEN_TYPE.SOLID:  { DrawStraightLine_Solid(  x1, y1, x2, y2, currentRadius, info.PaintColor); 		break; }
			}
		}
	}

	/// <summary>
	/// Slides a window of four control points one step at a time, giving AmountPoints - 3 pieces,
	/// e.g. 17 points give 14 pieces.
	/// </summary>
	private void DrawAsSpline(DrawInformation info) {
		Vector2 p1 = info.Positions[0];
		Vector2 p2 = info.Positions[1];
		Vector2 p3 = info.Positions[2];
		Vector2 p4 = info.Positions[3];
		
		DrawSplinePart(p1, p2, p3, p4, info);

		for (int li=1; li<info.AmountPoints-AMOUNT_SPLINE_PART_PLOT_POINTS; li++) {
			p1 = p2;
			p2 = p3;
			p3 = p4;
			p4 = new Vector2(info.Positions[li+3].x, info.Positions[li+3].y);

			DrawSplinePart(p1, p2, p3, p4, info);
		}
	}
	
	/// <summary>
	/// Each piece is a polyline from the clamped p1 through the three weighted curve points to p4;
	/// pi1x and pi1y carry the end of one segment over as the start of the next.
	/// </summary>
	private void DrawSplinePart(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, DrawInformation info) {
		int currentRadius = (int)(currentTextureDimension * info.PenRadius);
		int pi1x = Mathf.Clamp((int)(p1.x * currentTextureDimension), currentRadius, currentTextureDimension - currentRadius - 1);
		int pi1y = Mathf.Clamp((int)(p1.y * currentTextureDimension), currentRadius, currentTextureDimension - currentRadius - 1);
		for (int i = 0; i<AMOUNT_SPLINE_PART_PLOT_POINTS; i++) {
			Vector2 point = Vector2.zero;
			point += p1 * splineWeight0[i];
			point += p2 * splineWeight1[i];
			point += p3 * splineWeight2[i];
			point += p4 * splineWeight3[i];
			
			int pi2x = Mathf.Clamp((int)(point.x*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
			int pi2y = Mathf.Clamp((int)(point.y*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
		
			switch (info.PenType) {
				case PenState.PEN_TYPE.BLUR:   { DrawStraightLine_Blur(pi1x, pi1y, pi2x, pi2y, currentRadius);				break; }
				case PenState.PEN_TYPE.ERASER: { DrawStraightLine_Eraser(pi1x, pi1y, pi2x, pi2y, currentRadius); 			break; }
				case PenState.PEN_TYPE.MARKER: { DrawStraightLine_Marker(pi1x, pi1y, pi2x, pi2y, currentRadius, info.PaintColor);break; }
				case PenState.PEN_TYPE.SPRAY:  {  DrawStraightLine_Spray(pi1x, pi1y, pi2x, pi2y, currentRadius, info.PaintColor); break; }
				case PenState.PEN_TYPE.SOLID:  { DrawStraightLine_Solid(pi1x, pi1y, pi2x, pi2y, currentRadius, info.PaintColor); break; }
			}
			
			pi1x = pi2x;
			pi1y = pi2y;
		}

		int pi2x_last = Mathf.Clamp((int)(p4.x*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
		int pi2y_last = Mathf.Clamp((int)(p4.y*currentTextureDimension), currentRadius, currentTextureDimension-currentRadius-1);
			
		switch (info.PenType) {
			case PenState.PEN_TYPE.BLUR:   { DrawStraightLine_Blur(pi1x, pi1y, pi2x_last, pi2y_last, currentRadius);			break; }
			case PenState.PEN_TYPE.ERASER: { DrawStraightLine_Eraser(pi1x, pi1y, pi2x_last, pi2y_last, currentRadius); 		break; }
			case PenState.PEN_TYPE.MARKER: { DrawStraightLine_Marker(pi1x, pi1y, pi2x_last, pi2y_last, currentRadius, info.PaintColor);break; }
			case PenState.PEN_TYPE.SPRAY:  { DrawStraightLine_Spray(pi1x, pi1y, pi2x_last, pi2y_last, currentRadius, info.PaintColor); break; }
			case PenState.PEN_TYPE.SOLID:  { DrawStraightLine_Solid(pi1x, pi1y, pi2x_last, pi2y_last, currentRadius, info.PaintColor); break; }
		}
	}
	
	private void DrawStraightLine_Blur(int PosX1, int PosY1, int PosX2, int PosY2, int currentRadius) {
		float drawDensity = DRAW_DENSITY_BLUR;
		// Stamping starts at numPoint 1, so the start point, already stamped as the previous
		// segment's end, is not stamped again; positions use integer division.
		int amountSinglePlot = (int)(Mathf.Max(Mathf.Abs(PosX2 - PosX1), Mathf.Abs(PosY2 - PosY1)) * drawDensity) + 1;
		for (int numPoint = 1; numPoint <= amountSinglePlot; numPoint++) {
			int DrawPositionX = PosX1 + (PosX2-PosX1)*numPoint/amountSinglePlot;
			int DrawPositionY = PosY1 + (PosY2-PosY1)*numPoint/amountSinglePlot;
			DrawSinglePoint_Blur(DrawPositionX, DrawPositionY, currentRadius);
		}
	}
	
	private void DrawStraightLine_Eraser(int PosX1, int PosY1, int PosX2, int PosY2, int currentRadius) {
		float drawDensity = DRAW_DENSITY_ERASER;
		int amountSinglePlot = (int)(Mathf.Max(Mathf.Abs(PosX2 - PosX1), Mathf.Abs(PosY2 - PosY1)) * drawDensity) + 1;
		for (int numPoint = 1; numPoint <= amountSinglePlot; numPoint++) {
			// Jitter of up to 1% of the dimension, e.g. -5 to 5 pixels at 512, followed by
			// clamping again so the jittered stamp stays inside the texture.
			int xModifier = (int)(currentTextureDimension * (Random.value*0.02f-0.01f));
			int yModifier = (int)(currentTextureDimension * (Random.value*0.02f-0.01f));
			int DrawPositionX = PosX1 + (PosX2-PosX1)*numPoint/amountSinglePlot + xModifier;
			int DrawPositionY = PosY1 + (PosY2-PosY1)*numPoint/amountSinglePlot + yModifier;
			DrawPositionX = Mathf.Clamp(DrawPositionX, currentRadius, currentTextureDimension-currentRadius-1);
			DrawPositionY = Mathf.Clamp(DrawPositionY, currentRadius, currentTextureDimension-currentRadius-1);
			DrawSinglePoint_Eraser(DrawPositionX, DrawPositionY, currentRadius);
		}
	}
	
	private void DrawStraightLine_Marker(int PosX1, int PosY1, int PosX2, int PosY2, int currentRadius, Color color) {
		// Clears the stencil over the rows this segment covers, so each pixel is tinted once per
		// segment but may be tinted again by the next one.
		this.ClearStencilBuffer(PosY1, PosY2, currentRadius);
	
		float drawDensity = DRAW_DENSITY_MARKER;
		HSBColor penColor = HSBColor.FromColor(color);

		int amountSinglePlot = (int)(Mathf.Max(Mathf.Abs(PosX2 - PosX1), Mathf.Abs(PosY2 - PosY1))*drawDensity) + 1;
		// The mean of the RGB channels serves as the pen's brightness for the marker's rules.
		float penBrightness = (color.r + color.g + color.b)/3.0f;
		for (int numPoint = 1; numPoint <= amountSinglePlot; numPoint++) {
			int DrawPositionX = PosX1 + (PosX2-PosX1)*numPoint/amountSinglePlot;
			int DrawPositionY = PosY1 + (PosY2-PosY1)*numPoint/amountSinglePlot;
			DrawSinglePoint_Marker(DrawPositionX, DrawPositionY, currentRadius, penColor, penBrightness);
		}
	}
	
	private void DrawStraightLine_Spray(int PosX1, int PosY1, int PosX2, int PosY2, int currentRadius, Color color) {
		float drawDensity = DRAW_DENSITY_SPRAY;
		int amountSinglePlot = (int)(Mathf.Max(Mathf.Abs(PosX2 - PosX1), Mathf.Abs(PosY2 - PosY1)) * drawDensity) + 1;
		for (int numPoint = 1; numPoint <= amountSinglePlot; numPoint++) {
			int xModifier = (int)(currentTextureDimension * (Random.value*0.02f-0.01f));
			int yModifier = (int)(currentTextureDimension * (Random.value*0.02f-0.01f));
			int DrawPositionX = PosX1 + (PosX2-PosX1)*numPoint/amountSinglePlot + xModifier;
			int DrawPositionY = PosY1 + (PosY2-PosY1)*numPoint/amountSinglePlot + yModifier;
			DrawPositionX = Mathf.Clamp(DrawPositionX, currentRadius, currentTextureDimension-currentRadius-1);
			DrawPositionY = Mathf.Clamp(DrawPositionY, currentRadius, currentTextureDimension-currentRadius-1);
			DrawSinglePoint_Spray(DrawPositionX, DrawPositionY, currentRadius, color);
		}

	}
	
	private void DrawStraightLine_Solid(int PosX1, int PosY1, int PosX2, int PosY2, int currentRadius, Color color) {
		float drawDensity = DRAW_DENSITY_SOLID;
		int amountSinglePlot = (int)(Mathf.Max(Mathf.Abs(PosX2 - PosX1), Mathf.Abs(PosY2 - PosY1)) * drawDensity) + 1;
		for (int numPoint = 1; numPoint <= amountSinglePlot; numPoint++) {
			int DrawPositionX = PosX1 + (PosX2-PosX1)*numPoint/amountSinglePlot;
			int DrawPositionY = PosY1 + (PosY2-PosY1)*numPoint/amountSinglePlot;
			DrawSinglePoint_Solid(DrawPositionX, DrawPositionY, currentRadius, color);
		}
	}

	/// <summary>
	/// Visits every other pixel of the square shrunk by 2 and replaces it with the sum of 8
	/// neighbours, not itself, divided by 8.1, which is about 98.8% of their mean; alpha is 1,
	/// taken from Color.black. Reads reach rows y±1 and columns x±2, so they stay inside the
	/// clamped brush square.
	/// </summary>
	private void DrawSinglePoint_Blur(int PosX, int PosY, int radius) {
		Color tempColor	 = Color.black;
		for (int y = PosY-radius+2; y <= PosY+radius-2; y+=2) {
			int yValue = y * currentTextureDimension;
			for (int x = PosX-radius+2; x <= PosX+radius-2; x+=2) {
				Color c0 = currentPixels[x		+ yValue - currentTextureDimension*1];
				Color c1 = currentPixels[x		+ yValue + currentTextureDimension*1];
				Color c2 = currentPixels[x - 1	+ yValue						];
				Color c3 = currentPixels[x + 1	+ yValue						];
				
				Color c4 = currentPixels[x - 2	+ yValue - currentTextureDimension*1];
				Color c5 = currentPixels[x + 2	+ yValue - currentTextureDimension*1];
				Color c6 = currentPixels[x - 2	+ yValue + currentTextureDimension*1];
				Color c7 = currentPixels[x + 2	+ yValue + currentTextureDimension*1];
				
				float invAmount = 8.1f;
				
				tempColor.r = (c0.r + c1.r + c2.r + c3.r + c4.r + c5.r + c6.r + c7.r)/invAmount;
				tempColor.g = (c0.g + c1.g + c2.g + c3.g + c4.g + c5.g + c6.g + c7.g)/invAmount;
				tempColor.b = (c0.b + c1.b + c2.b + c3.b + c4.b + c5.b + c6.b + c7.b)/invAmount;

				currentPixels[x + yValue] = tempColor;
				currentPixels32[x + yValue] = tempColor;
			}
		}
	}
	
	/// <summary>
	/// On every other row and column of the disc, moves each pixel 40% of the way toward the
	/// original; pixels already equal to it are skipped.
	/// </summary>
	private void DrawSinglePoint_Eraser(int PosX, int PosY, int radius) {
		for (int y = PosY-radius; y <= PosY+radius; y+=2) {
			int yValue = y * currentTextureDimension;
			int circleX = CalcCircleX(y, PosY, radius);
			for (int x = PosX-circleX; x <= PosX+circleX; x+=2) {
				Color oldColor = currentPixels[x + yValue];
				Color newColor = currentPixelsOriginal[x + yValue];
				if (oldColor != newColor) {
					Color blendedColor = Color.Lerp(oldColor, newColor, 0.4f);
					currentPixels[x + yValue] = blendedColor;
					currentPixels32[x + yValue] = blendedColor;
				}
			}
		}
	}
	
	/// <summary>
	/// The stencil keeps each pixel from being tinted twice in one segment. Dark pens (brightness
	/// under 0.15) set pixels to brightness 0.15 and keep their hue and saturation; grey pens
	/// (saturation under 0.15) set saturation to 0.15 and brightness to the pen's RGB mean; other
	/// pens take the pen's hue, saturation max(1 - pen brightness, 0.15) and at least 0.15
	/// brightness.
	/// </summary>
	private void DrawSinglePoint_Marker(int PosX, int PosY, int radius, HSBColor penColor, float penBrightness) {
		Color tempColor = Color.black;
		HSBColor tempHSBColor = new HSBColor();
		if (penColor.b < 0.15f) {
			for (int y = PosY-radius; y <= PosY+radius; y++) {
				int yValue = y * currentTextureDimension;
				for (int x = PosX-radius; x <= PosX+radius; x++) {
					int index = x + yValue;
					if (stencilBuffer[index] == false) {
						tempHSBColor.UpdateHSBFromRGB(currentPixels[index]);
						
						tempHSBColor.b = 0.15f;
						tempHSBColor.UpdateRGBFromHSB();
						
						tempColor.r = tempHSBColor.red;
						tempColor.g = tempHSBColor.green;
						tempColor.b = tempHSBColor.blue;
						
						currentPixels[index] = tempColor;
						currentPixels32[index] = tempColor;
						stencilBuffer[index] = true;
					}
				}
			}			
		} else if (penColor.s < 0.15f) {
			for (int y = PosY-radius; y <= PosY+radius; y++) {
				int yValue = y * currentTextureDimension;
				for (int x = PosX-radius; x <= PosX+radius; x++) {
					int index = x + yValue;
					if (stencilBuffer[index] == false) {
						tempHSBColor.UpdateHSBFromRGB(currentPixels[index]);
						
						tempHSBColor.s = 0.15f;
						tempHSBColor.b = penBrightness;
						tempHSBColor.UpdateRGBFromHSB();
						
						tempColor.r = tempHSBColor.red;
						tempColor.g = tempHSBColor.green;
						tempColor.b = tempHSBColor.blue;
						
						currentPixels[index] = tempColor;
						currentPixels32[index] = tempColor;
						stencilBuffer[index] = true;
					}
				}
			}
		} else {
			for (int y = PosY-radius; y <= PosY+radius; y++) {
				int yValue = y * currentTextureDimension;
				for (int x = PosX-radius; x <= PosX+radius; x++) {
					int index = x + yValue;
					if (stencilBuffer[index] == false) {
						tempHSBColor.UpdateHSBFromRGB(currentPixels[index]);
						
						tempHSBColor.h = penColor.h;
						tempHSBColor.s = Mathf.Max(1.0f - penBrightness, 0.15f);
						tempHSBColor.b = Mathf.Max(tempHSBColor.b, 0.15f);
						tempHSBColor.UpdateRGBFromHSB();
						
						tempColor.r = tempHSBColor.red;
						tempColor.g = tempHSBColor.green;
						tempColor.b = tempHSBColor.blue;
						
						currentPixels[index] = tempColor;
						currentPixels32[index] = tempColor;
						stencilBuffer[index] = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// On every other row and column of the disc, moves each pixel 8% toward the pen color, so
	/// repeated passes build up.
	/// </summary>
	private void DrawSinglePoint_Spray(int PosX, int PosY, int radius, Color color) {
		for (int y = PosY-radius; y <= PosY+radius; y+=2) {
			int yValue = y * currentTextureDimension;
			int circleX = CalcCircleX(y, PosY, radius);
			for (int x = PosX-circleX; x <= PosX+circleX; x+=2) {
				Color oldColor = currentPixels[x + yValue];
				if (oldColor != color) {
					Color blendedColor = Color.Lerp(oldColor, color, 0.08f);
					currentPixels[x + yValue] = blendedColor;
					currentPixels32[x + yValue] = blendedColor;
				}
			}
		}
	}
	
	/// <summary>
	/// Overwrites every pixel of the disc with the pen color.
	/// </summary>
	private void DrawSinglePoint_Solid(int PosX, int PosY, int radius, Color color) {
		Color32 c = color;
		for (int y = PosY-radius; y <= PosY+radius; y++) {
			int yValue = y * currentTextureDimension;
			int circleX = CalcCircleX(y, PosY, radius);
			for (int x = PosX-circleX; x <= PosX+circleX; x++) {
				currentPixels[x + yValue] = color;
				currentPixels32[x + yValue] = c;
			}
		}
	}
	
	/// <summary>
	/// Half-width of the disc on row drawY; the 1.05 keeps the arcsine argument below 1 at the top
	/// and bottom rows. With radius 10: the centre row gives 10, and a row 10 away gives
	/// asin(10/10.5) ≈ 72°, so cos * 10 + 0.5 ≈ 3.5, truncated to 3.
	/// </summary>
	private int CalcCircleX(int drawY, int centerY, int radius) {
		float angle = Mathf.Asin((drawY-centerY)/(radius*1.05f));
		int circleX = (int)(Mathf.Cos(angle)*radius+0.5f);
		return circleX;
	}
	
	private void ClearStencilBuffer(int PosY1, int PosY2, int currentRadius) {
		// Clears whole rows from the lowest to the highest row touched, clamped to the texture.
		// E.g. Y1 100, Y2 120, radius 10 at dimension 512 clears rows 90 through 130, which is 41
		// rows.
		int fromIndex = Mathf.Max(0, Mathf.Min(PosY1-currentRadius, PosY2-currentRadius)) * currentTextureDimension;
		int toIndex = Mathf.Min(currentTextureDimension-1, Mathf.Max(PosY1+currentRadius, PosY2+currentRadius)) * currentTextureDimension;
		System.Array.Clear(stencilBuffer, fromIndex, toIndex-fromIndex+currentTextureDimension);
	}
}
