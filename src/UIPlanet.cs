/*
 * Shows a planet's sprite, slime overlay and name, looked up from the prestige planet list by
 * PlanetId.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlanet : MonoBehaviour {
    public RectTransform rectTransform { get { return (RectTransform) this.transform; } }

    public Image IMG_Planet;
    public Image IMG_Slime;
    public DynamicTextSet DynamicText;

    [System.NonSerialized]
    public int PlanetId;
    /// <summary>
    /// Indices wrap with the modulo, so with 5 planets a PlanetId of 7 shows planet 2.
    /// </summary>
    public Planet Planet { get { return Game.Instance.Prestige.Planets[PlanetId % Game.Instance.Prestige.Planets.Length]; } }

    public void Initialise(int planetId) {
        PlanetId = planetId;
        IMG_Planet.sprite = Planet.PlanetSprite;
        IMG_Slime.sprite = Planet.SlimeSprite;

        DynamicText.Initialise();
        DynamicText.SetDynamic("Name", Planet.Name);
        DynamicText.Push();
    }

    /// <summary>
    /// The slime is hidden at 0 or below, full size at 1 or above, and scaled by BubbleEase2 in
    /// between.
    /// </summary>
    public void SetSlime(float value) {
        IMG_Slime.gameObject.SetActive(value > 0f);
        IMG_Slime.transform.localScale = Vector3.one * (
            value <= 0f ? 0f
            : value >= 1f ? 1f
            : Easing.BubbleEase2(0, 1,
                1, 3,
            value)
        );
    }
}
