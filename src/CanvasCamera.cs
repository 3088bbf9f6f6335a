/*
 * Each frame, even in edit mode, centres this camera on the assigned canvas and fits its
 * orthographic view to the canvas height.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class CanvasCamera : MonoBehaviour
{
	Camera camera;
	public Canvas Canvas;

	public void Awake ()
	{
		camera = GetComponent<Camera> ();
	}

	public void Update ()
	{
		if (Canvas != null) {
			camera.transform.position = Canvas.transform.position.XY ().Z (camera.transform.position.z);
			// Orthographic size is half the view height, so a 1080-pixel-high canvas gives 540.
			camera.orthographicSize = Canvas.pixelRect.height / 2;
		}
	}
}
