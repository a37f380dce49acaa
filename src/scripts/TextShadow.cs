using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextShadow : MonoBehaviour {

	public Material shadowMaterial;
	public float offsetX;
	public float offsetY;
	public float offsetZ;
	
	private GameObject shadowClone;
	private bool isCopy;
	private bool haveUpdatedParentReference;
	private TextMesh parentTextMesh;
	private TextMesh myTextMesh;

	// Use this for initialization
	void Start () {
		if (!isCopy) {
			shadowClone = (GameObject)Instantiate(this.gameObject, this.gameObject.transform.position, this.gameObject.transform.rotation);
		
			// Make copy set flag so it doesn't make clones of itself
			TextShadow[] cloneScripts = shadowClone.GetComponents<TextShadow>();
			for (int s=0; s<cloneScripts.Length; s++) {
				// Must be set before the clone's Start runs; otherwise the clone would clone
				// itself again without end.
				cloneScripts[s].isCopy = true;
			}
			
		}
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (isCopy) {
			// Skip one frame, to make sure parent settings work out before doing offset
			if (haveUpdatedParentReference) {
				
				// Keep syncing string, required since my score field updates the current score string
				if (myTextMesh == null) {
					myTextMesh = this.gameObject.GetComponent<TextMesh>();
					parentTextMesh = this.gameObject.transform.parent.GetComponent<TextMesh>();
				}
				myTextMesh.text = parentTextMesh.text;

			}
		}
		else {
			if (!haveUpdatedParentReference) {
				// Move clone behind me and make it a child of me
				shadowClone.transform.parent = this.gameObject.transform;
				shadowClone.transform.localPosition = new Vector3(offsetX, offsetY, offsetZ);
				// Reparenting keeps world scale; setting one makes the shadow match the parent's
				// size exactly.
				shadowClone.transform.localScale = Vector3.one;
				shadowClone.transform.GetComponent<Renderer>().material = shadowMaterial;
				// Enables the clone's text sync only once it has a parent; before this,
				// transform.parent is null and the lookup below would fail.
				shadowClone.GetComponent<TextShadow>().haveUpdatedParentReference = true;
				
				// Destroy colliders on shadow node
				Destroy(shadowClone.GetComponent<Collider>());
				
				haveUpdatedParentReference = true;
			}
		}
	}
}
