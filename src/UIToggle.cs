/*
 * Mirrors a Toggle's state as an animated switch. The background colour, the icon's horizontal
 * anchors and pivot, and the text margins ease toward the on or off layout, while the icon and
 * label swap a moment later.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggle : MonoBehaviour {

  public Toggle Toggle;
  public Graphic Background;

  public Image Icon;
  public Text Text;

  public Color BGOn = Color.white;
  public Color BGOff = Color.black;

  public Sprite ImgOn;
  public Sprite ImgOff;

  public string TxtOn = "On";
  public string TxtOff = "Off";

  private bool value;
  private float toggleTime = -1;

  public float TimeSinceToggle { get { return Time.time - toggleTime; } }

  public bool Value { get { return value; } }

  public void Update() {
    // -1 marks the first Update: the current state is adopted without animation, and -100 makes
    // the last toggle look long past.
    if (toggleTime == -1) {
      value = Toggle.isOn;
      toggleTime = -100;
    }

    if (value != Toggle.isOn) {
      toggleTime = Time.time;
      value = Toggle.isOn;
    }

    // For the first 0.125 s after a change, the XOR keeps showing the old icon and text.
    var dispVal = Value ^ (TimeSinceToggle < 0.125f);

    var lerp = Easing.StatefulPowerInOut(TimeSinceToggle, Time.deltaTime, 0.25f, 3f);

    Background.color = Color.Lerp(Background.color,
      Value ? BGOn : BGOff, lerp);

    var iconRT = Icon.rectTransform;

    iconRT.anchorMin = LerpXTo(
      iconRT.anchorMin, Value ? 1 : 0, lerp);
    iconRT.anchorMax = LerpXTo(
      iconRT.anchorMax, Value ? 1 : 0, lerp);
    iconRT.pivot = LerpXTo(
      iconRT.pivot, Value ? 1 : 0, lerp);

    Icon.sprite = dispVal ? ImgOn : ImgOff;
    Text.text = dispVal ? TxtOn : TxtOff;

    var txtRT = Text.rectTransform;

    // The text gives up 50 units on the icon's side: on the right when on, and on the left when
    // off.
    txtRT.offsetMin = LerpXTo(
      txtRT.offsetMin, Value ? 0 : 50, lerp);

    txtRT.offsetMax = LerpXTo(
      txtRT.offsetMax, Value ? -50 : 0, lerp);
  }

  private Vector2 LerpXTo(Vector2 value, float target, float lerp) {
    value.x = Mathf.Lerp(value.x, target, lerp);
    return value;
  }
}
