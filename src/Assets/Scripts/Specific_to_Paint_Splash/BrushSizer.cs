using UnityEngine;

/// <summary>
/// Should be attached to a quad textured with a brush sample.
/// </summary>
public class BrushSizer : MonoBehaviour
{
	public float minBrushSize;
	public float maxBrushSize;

	public Transform currentSizeMarker;

	/// <summary>
	/// Initialization.
	/// </summary>
	void Awake()
	{
	}

	void Start()
	{
		// Starts halfway between the two limits.
		PenState.activePenSize = Mathf.Lerp(minBrushSize, maxBrushSize, 0.5f); // Default.
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update()
	{
		// Input handling.
		bool controlsReady = ConnectionFader.IsReady();
		if (Input.GetButton("Fire1") && controlsReady)
		{
			if (PenState.activePressType == PenState.PRESS_TYPE.NONE)
			{
				if (CheckHit())
				{
					// The latch lets one drag keep resizing while Fire1 is held. A press that
					// started with another type never changes the size.
					PenState.activePressType = PenState.PRESS_TYPE.SIZER; // Latches on with this type only.
				}
			}
			else if (PenState.activePressType == PenState.PRESS_TYPE.SIZER)
			{
				// While latched, dragging off the quad keeps the last size. Releasing Fire1
				// unlatches.
				CheckHit(); // No 'latch check' needed.
			}
		}
		else if (PenState.activePressType == PenState.PRESS_TYPE.SIZER)
		{
			PenState.activePressType = PenState.PRESS_TYPE.NONE;
		}
	}

	/// <summary>
	/// Raycast to determine if current mouse location is on this object
	/// </summary>
	/// <returns>True if mouse is on object on most recent raycast</returns>
	private bool CheckHit()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hitInfo = new RaycastHit();
		if (Physics.Raycast(ray, out hitInfo, 1000.0f) && hitInfo.collider.gameObject == this.gameObject)
		{
			// Unity fills textureCoord only for MeshCollider hits. With sizes 2 to 10, u = 0.25
			// gives 4.
			PenState.activePenSize = Mathf.Lerp(minBrushSize, maxBrushSize, hitInfo.textureCoord.x);

			// The marker's local x spans -0.475 to 0.475, so u = 1 gives 0.475.
			currentSizeMarker.localPosition = new Vector3((hitInfo.textureCoord.x - 0.5f)*0.95f, currentSizeMarker.localPosition.y, currentSizeMarker.localPosition.z);
			return true;
		}
		return false;
	}
}
