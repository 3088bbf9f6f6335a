/*
 * Each frame, sets an icon's scale to the product of three parts: a pop-in after it is enabled, a
 * two-second sine breathe, and a fast-damped wobble every 12 seconds. The same wobble can also
 * rock the icon around z from the rotation it had when enabled.
 */
using UnityEngine;

public class UINotificationIcon : MonoBehaviour {

  private float activationTime;

  public float TimeSinceActivation { get { return Time.time - activationTime; } }

  public float BreatheIntensity = 0.1f;
  public float BubbleIntensity = 0.5f;
  public float BubbleRotationIntensity = 0f;

  private Quaternion initialRotation;

  public void OnEnable() {
    activationTime = Time.time;
    initialRotation = transform.localRotation;
  }

  public void LateUpdate() {
    var tr = transform;
    // The instance ID shifts each icon's wobble by 0 to about 9.3 seconds, so icons don't wobble
    // together.
    var bubbleTime = (Time.time + Mathf.Abs(GetInstanceID() % 150) / 16.0f) % 12.0f;

    var breatheK = Mathf.Sin(Time.time * Mathf.PI);
    var bubbleK = Mathf.Sin(bubbleTime * 6 * 4) * Mathf.Pow(0.001f, bubbleTime);
    tr.localScale = Vector3.one * Easing.BubbleEase(0, 1, 1, 3, Mathf2.Unlerp(0f, 0.8f, TimeSinceActivation)) * (1f + BreatheIntensity * breatheK) * (1f + BubbleIntensity * bubbleK);

    if (BubbleRotationIntensity > 0) {
      var rotBubble = Mathf.Sin(bubbleTime * 6 * 4) * Mathf.Pow(0.001f, bubbleTime);
      tr.localRotation = initialRotation * Quaternion.AngleAxis(BubbleRotationIntensity * rotBubble, Vector3.forward);
    }
  }
}
