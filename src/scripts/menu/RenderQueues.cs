using UnityEngine;

public class RenderQueues : MonoBehaviour {
	
	public Material[] Materials;
	public int[] RenderQueueNumbers;
	
	
	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		if (Materials != null) {
			for (int i = 0; i < Materials.Length; i++) {
				Materials[i].renderQueue = RenderQueueNumbers[i];
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
	
}
