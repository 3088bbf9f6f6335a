/*
 * Holds a cloud's speed and saves its starting anchor height on Initialise.
 */
using UnityEngine;

public class UICloud : MonoBehaviour {

  public float Speed = 0.15f;

  [System.NonSerialized]
  public float InitialY;

  public void Initialise() {
    var rt = (RectTransform)transform;
    InitialY = rt.anchorMin.y;
  }
}
