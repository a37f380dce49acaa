using UnityEngine;

public class SetQualitySetting : MonoBehaviour {
    public int MyQualitySetting = -1;

    private GameObject myCollider;

	// Use this for initialization
	void Awake() {
    }

	// Use this for initialization
	void Start() {
        // Set my collider object
        myCollider = this.transform.gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        bool fadeCompleted = ConnectionFader.IsReady();
        if (Input.GetButtonDown("Fire1") && fadeCompleted) {
            // Casting a ray to see if mouse was on the button
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 1000.0f) && hit.collider.gameObject == myCollider) {
                QualitySettings.SetQualityLevel(MyQualitySetting);
            }
        }
    }
}
