/*
 * A clickable pen-colour swatch: when a click ray from the main camera hits this object and
 * ConnectionFader is ready, it makes PenColor the active pen colour and plays a sound chosen by
 * IsSubColor.
 */
using UnityEngine;

public class ColorSelectorNew : MonoBehaviour {

	public Color32 PenColor;
	public bool IsStartOption = false;
	public bool IsSubColor = false;

	#region Unity events
	void Awake () {
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		bool readyForClicking = ConnectionFader.IsReady ();

		if (Input.GetButtonDown ("Fire1") && readyForClicking) {
			
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			if (Physics.Raycast(ray, out hit, 1000f)) {
				if( hit.collider.gameObject == this.gameObject) {
					ChangeColor();

					if( IsSubColor ) {
						SoundEffect.SubColorClicked();
					}
					else {
						SoundEffect.PrimaryColorClicked();
					}
				}
			}
		}
	}
	#endregion

	#region Internal functions
	public void ChangeColor() {
		PenState.activeColor = PenColor;
		if (!IsSubColor) {
			// Only primary swatches rebuild and animate the shade row from their colour, so
			// clicking a shade keeps the row as it is.
			ColorSelectorSubColors.SetSelectedColor(PenColor, true);}
		PenState.colorHaveBeenSelected = true;
		PenState.UseLastDrawingPenType ();
	}
	#endregion
}
