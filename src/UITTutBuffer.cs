using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extra buffer thing for the tut. Lets us move the top bar around. Yuck spaghetti "optimisation"
/// </summary>
public class UITTutBuffer : MonoBehaviour {
	public LayoutElement LayoutElement;

	/// <summary>
	/// The height we want to be
	/// </summary>
	private float height = -1f;
	/// <summary>
	/// When we set out height
	/// </summary>
	private float heightTime = -1f;
	/// <summary>
	/// How long since we set our height
	/// </summary>
	public float TimeSinceHeight { get { return heightTime != -1f ? Time.time - heightTime : -1f; } }
	/// <summary>
	/// Sets the height of us
	/// </summary>
	/// <param name="_height">Height.</param>
	public void SetHeight(float _height) {
		height = _height;
		// Before the level has run any time, -100 makes TimeSinceHeight large so the easing jumps
		// straight to the target height.
		heightTime = Time.timeSinceLevelLoad > 0 ? Time.time : -100;
		Scene.Instance.TimeQuality.Require(0.8f,0);
		
		// Re-enabled here because LateUpdate turns the component off while no height has been set.
		enabled = true;
	}
	public void LateUpdate() {
		if (height == -1) {
			enabled = false; //not initialised, so disable
			return;
		}
		if (LayoutElement != null) {
			// Stateful easing over 0.6s; Lerping toward the target each frame keeps it smooth if
			// the height changes mid-move.
			LayoutElement.preferredHeight = Mathf.Lerp(LayoutElement.preferredHeight, height, Easing.StatefulPowerInOut(TimeSinceHeight, Time.deltaTime, 0.6f, 3f));


			var rt = (RectTransform)transform;
			// Keeps the rect's own top edge in step with the layout height, so things above follow
			// during the animation.
			rt.offsetMax = rt.offsetMax.Y(rt.offsetMin.y + LayoutElement.preferredHeight);
		}
	}
}
