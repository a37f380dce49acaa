/*
 * A component that only holds a canvas reference, with no behavior.
 */
using UnityEngine;

public class ButtonSave : MonoBehaviour
{
	public CanvasManager myCanvas;
}
