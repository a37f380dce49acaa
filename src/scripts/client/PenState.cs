/*
 * Static pen state shared by all callers: colour, size, where the pen is pressed, and the active
 * tool. The class also remembers the last drawing tool (marker, spray or solid), so that after a
 * non-drawing tool (dropper, blur, eraser) UseLastDrawingPenType can switch back.
 */
using UnityEngine;

public class PenState {
	
	public enum PEN_TYPE {
		COLOR_DROPPER,
		BLUR,
		ERASER,
		MARKER,
		SPRAY,
		SOLID
	};
	
	public enum PRESS_TYPE {
		CANVAS_INSIDE,
		CANVAS_OUTSIDE,
		SIZER,
		NONE
	};
	
	public static bool colorHaveBeenSelected = false;
	public static Color32 activeColor = Color.black;
	
	public static float activePenSize = 0.02f;
	public static PRESS_TYPE activePressType = PRESS_TYPE.NONE;
	
	private static PEN_TYPE activePenType = PEN_TYPE.SOLID;
	private static PEN_TYPE lastUsedDrawingPenType = PEN_TYPE.SOLID;
	
	/// <summary>
	/// The old tool is saved first, then overwritten if the new tool also draws. For example, SOLID
	/// to COLOR_DROPPER keeps SOLID, while SOLID to SPRAY stores SPRAY.
	/// </summary>
	public static void SetActivePenType(PEN_TYPE newType) {
		if (activePenType == PEN_TYPE.MARKER ||
			activePenType == PEN_TYPE.SPRAY ||
			activePenType == PEN_TYPE.SOLID) {
			
			lastUsedDrawingPenType = activePenType;
		}
		if (newType == PEN_TYPE.MARKER ||
			newType == PEN_TYPE.SPRAY ||
			newType == PEN_TYPE.SOLID) {
			
			lastUsedDrawingPenType = newType;
		}
		
		activePenType = newType;
	}
	
	public static PEN_TYPE GetActivePenType() {
		return activePenType;
	}
	
	public static void UseLastDrawingPenType() {
		activePenType = lastUsedDrawingPenType;
	}

}
