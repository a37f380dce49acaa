/*
 * Shows the brush sample only while its pen type is the active one. A click that raycasts onto
 * this quad selects its type, shows it, animates it and plays a sound. Every selector hides itself
 * each frame when another type is active, so the types stay in step through the shared PenState.
 */
using UnityEngine;

/// <summary>
/// Should be attached to a quad textured with a brush sample.
/// </summary>
public class BrushSelector : MonoBehaviour
{
	public PenState.PEN_TYPE PenType;

	public bool IsDefault = false;

	private Renderer MyRenderer;
	private Animation MyAnimation;

	/// <summary>
	/// Initialization.
	/// </summary>
	void Awake()
	{
		MyRenderer = GetComponent<Renderer>();
		MyAnimation = GetComponent<Animation>();

		if (IsDefault)
		{
			PenState.SetActivePenType(PenType);
			MyRenderer.enabled = true;
		}
		else
		{
			MyRenderer.enabled = false;
		}
	}

	void Start()
	{
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update()
	{
		// Input handling.
		bool controlsReady = ConnectionFader.IsReady();
		// True when this quad is hidden but its type is already active without a click, so it is
		// revealed, once controls are ready, with the same animation a click gives.
		bool isDefaultEnabled = !MyRenderer.enabled && PenState.GetActivePenType() == PenType;
		if (isDefaultEnabled || Input.GetButtonDown("Fire1"))
		{
			if (controlsReady)
			{
				if (isDefaultEnabled)
				{
					MyRenderer.enabled = true;
					MyAnimation.Play();
				}
				else
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo = new RaycastHit();
					if (Physics.Raycast(ray, out hitInfo, 1000.0f) && hitInfo.collider.gameObject == this.gameObject)
					{
						PenState.SetActivePenType(PenType);

						MyRenderer.enabled = true;
						MyAnimation.Play();

						SoundEffect.BrushTypeClicked();
					}
				}

			}
		}

		// Runs every frame regardless of input, hiding this sample as soon as another selector
		// changes the active type.
		if (PenState.GetActivePenType() != PenType)
		{
			MyRenderer.enabled = false;
		}
	}
}
