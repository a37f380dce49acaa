using UnityEngine;

public class ColorSelectorSubColors : MonoBehaviour {

	const float ANIM_SPEED = 2f;

	public Transform[] subColorTransform;
	Color32[] subSourceColor;
	Color32[] subDestColor;
	int amountSubColors;

	static ColorSelectorSubColors instance;

	float animTime;

	#region Unity events
	// Use this for initialization
	void Awake() {
		instance = this;

		amountSubColors = subColorTransform.Length;
		subSourceColor = new Color32[amountSubColors];
		subDestColor = new Color32[amountSubColors];
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// NO MORE IF ANIMATION IS DONE
		if (animTime > 1f) {
			return;
		}

		if (ConnectionFader.IsReady ()) {
			animTime += Time.deltaTime * ANIM_SPEED;}

		for (int i = 0; i < amountSubColors; i++) {
			subColorTransform[i].GetComponent<Renderer>().material.color = Color.Lerp(subSourceColor[i], subDestColor[i], animTime);
		}
	}
	#endregion


	public static void SetSelectedColor( Color32 newColor, bool animateSubColorChanging) {

		// HERE WE SAVE CURRENT SUBCOLORS AS SOURCE COLORS (MIGHT NOT BE USED) 
		for (int i = 0; i < instance.amountSubColors; i++) {
			instance.subSourceColor[i] = instance.subColorTransform[i].GetComponent<Renderer>().material.color;}

		// HERE WE CALCULATE RGB COMPONENTS
		instance.subDestColor[0] = Color32.Lerp (newColor, Color.black, 0.66f);
		instance.subDestColor[1] = Color32.Lerp (newColor, Color.black, 0.33f);
		instance.subDestColor[2] = newColor;
		instance.subDestColor[3] = Color32.Lerp (newColor, Color.white, 0.33f);
		instance.subDestColor[4] = Color32.Lerp (newColor, Color.white, 0.66f);

		// SET THE OBJECTS RGB VALUE
		for (int i = 0; i < instance.amountSubColors; i++) {
			instance.subColorTransform[i].GetComponent<ColorSelectorNew>().PenColor = instance.subDestColor[i];}

		// SHOULD WE ANIMATE?
		if (animateSubColorChanging) {
			instance.animTime = 0;
		} else {
			// FORCE ANIMATION TO COMPLETED
			instance.animTime = 1f;
		}
	}
}
