/*
 * Displays one resource's name, amount and icon, and switches to another currency with a
 * slide-and-fade. SetDesiredCurrency starts the transition, and Update runs it and swaps Currency
 * at the midpoint.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResource : MonoBehaviour {
    public Image Icon;
    public DynamicTextSet DynamicText;

    public Currency DesiredCurrency;
    public Currency Currency;

    private CanvasGroup group;
    private float zoomTime = -1f;
    private float zoomDuration = .3f;
    private Vector2 zoomDirection = new Vector2(0, 1);

    public void Awake() {
        DynamicText.Initialise();
        group = GetComponent<CanvasGroup>();
    }
    public void Update() {
        Game game = Game.Instance;

        if (Currency != Currency.Null) {
            ResourceItem resource = game.GetResource(Currency);
            if (resource == null) {
                Debug.LogError("Resource " + Currency + " not found!");
            }

            DynamicText.SetDynamic("RTitle", resource.Name);
            DynamicText.SetDynamic("RAmount", UIGame.StringifyValue(resource, false));
            DynamicText.Push();

            Icon.sprite = resource.Icon;
        }

        RectTransform rT = (RectTransform) this.transform;
        if (zoomTime >= 0) {
            float tt = Mathf.Clamp01((Time.time - zoomTime) / zoomDuration);
            // The first half eases iv from 0 to 1 and the second half from -1 to 0. The pivot
            // therefore slides out along zoomDirection and comes back in from the opposite side,
            // while alpha fades to 0 and back to 1.
            float iv = tt < 0.5f ? Easing.PowerIn(0, 1, 3, tt / 0.5f) : Easing.PowerOut(-1, 0, 3, tt / 0.5f - 1);
            rT.pivot = new Vector2(0.5f, 0.5f) + zoomDirection * iv;
            group.alpha = 1f - Mathf.Abs(iv);

            // The swap happens at the midpoint, where iv is -1 and alpha is at 0.
            if (tt >= 0.5f && DesiredCurrency != Currency) {
                Currency = DesiredCurrency;
            }

            if (tt >= 1) {
                zoomTime = -1f;
            }
        }
    }

    public void SetDesiredCurrency(Currency currency) {
        DesiredCurrency = currency;
        zoomTime = Time.time;
    }
    public void AnimateDirection(Vector2 direction, float duration) {
        zoomDirection = direction;
        zoomDuration = duration;
    }
}
