/*
 * Converts a Unity Color to hue, saturation and brightness and back, holding both forms in one
 * struct. FromColor and UpdateHSBFromRGB fill all six fields from a colour and drop its alpha.
 * After h, s or b is edited, UpdateRGBFromHSB must be called to bring red, green and blue back in
 * step, since nothing else keeps the two sets in sync.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness (each 0..1), with its red, green and blue (each 0..1).
/// </summary>
public struct HSBColor {
	
	public float h;
	public float s;
	public float b;
	
	public float red;
	public float green;
	public float blue;
	
	public static HSBColor FromColor(Color color) {
		HSBColor hsbColor = new HSBColor();
		hsbColor.UpdateHSBFromRGB(color);
		return hsbColor;
	}
	
	public void UpdateHSBFromRGB(Color color) {
		red = color.r;
		green = color.g;
		blue = color.b;
		
		float max = Mathf.Max(red, Mathf.Max(green, blue));
		float min = Mathf.Min(red, Mathf.Min(green, blue));
		float delta = max - min;
		
		b = max;
		s = (max > 0.0f) ? delta / max : 0.0f;
		
		if (delta <= 0.0f) {
			h = 0.0f;
		} else if (max == red) {
			h = (green - blue) / delta;
		} else if (max == green) {
			h = 2.0f + (blue - red) / delta;
		} else {
			h = 4.0f + (red - green) / delta;
		}
		h /= 6.0f;
		// Magenta (1,0,1) takes the red branch first and gives (0-1)/1 = -1, so -1/6 here, and
		// adding 1 gives 0.833.
		if (h < 0.0f) {
			h += 1.0f;
		}
	}
	
	public void UpdateRGBFromHSB() {
		if (s <= 0.0f) {
			red = b;
			green = b;
			blue = b;
			return;
		}
		
		float sector = (h - Mathf.Floor(h)) * 6.0f;
		int i = (int)sector;
		float f = sector - i;
		float p = b * (1.0f - s);
		float q = b * (1.0f - s * f);
		float t = b * (1.0f - s * (1.0f - f));
		
		switch (i) {
			case 0:  { red = b; green = t; blue = p; break; }
			case 1:  { red = q; green = b; blue = p; break; }
			case 2:  { red = p; green = b; blue = t; break; }
			case 3:  { red = p; green = q; blue = b; break; }
			case 4:  { red = t; green = p; blue = b; break; }
			// Sector 5 is reached when h is 0.833: f is 0, so q equals b and magenta (1,0,1) comes
			// back.
			default: { red = b; green = p; blue = q; break; }
		}
	}
}
