/*
 * Animates a single info bar that slides in with a title, text and optional currency icon, then
 * slides out after five seconds or on request. One float, showTime, holds the whole state:
 * positive means shown since that time, negative means hidden since its absolute value.
 * TimeSinceShow and IsVisible are both derived from it, and Update turns them into the pivot
 * animation. Show always ends by calling Update so the first frame is already posed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIInfoBar : MonoBehaviour
{

    public const float
        ShowDuration = 0.5f,
        HideDuration = 0.2f;

    public Image IMG_Icon;
    public Text
        TXT_Title,
        TXT_Text;
    public Button BTN_Show;

    public RectMask2D Mask;

    /// <summary>
    /// Positive while shown (the time the show began) and negative once hidden (minus the hide
    /// time); zero before the first Show reads as hidden.
    /// </summary>
    private float showTime = 0;

    public float TimeSinceShow
    {
        get
        {
            return Time.time - Mathf.Abs(showTime);
        }
    }

    public Currency Currency;

    public bool IsVisible
    {
        get
        {
            return showTime > 0;
        }
    }

    public void Show(string title, string text, Currency currency = Currency.None)
    {
        Sprite icon = null;
        if (currency != Currency.None)
        {
            icon = Game.Instance.GetResource(currency).Icon;
        }
        Show(title, text, currency, icon);
    }

    public void Show(string title, string text, Currency currency, Sprite icon)
    {
        // When hidden, a show that interrupts the hide starts part-way in: hidden 0.1 s ago gives
        // InverseLerp 0.5, so the bar is treated as shown 0.25 s ago. Same text keeps the old
        // start unless it is over 2 s old, which tops the five-second timer back up to 3 s. New
        // text restarts at now.
        showTime = Mathf.Max(showTime,
            (!IsVisible)
                ? Time.time - Mathf.Lerp(UIInfoBar.ShowDuration, 0, Mathf.InverseLerp(0, HideDuration, TimeSinceShow))
                : (TXT_Text.text == text)
                    ? Time.time - 2 // Don't reset showTime if the contents are already right.
                    : Time.time);
        gameObject.SetActive(true);
        IMG_Icon.sprite = icon;
        TXT_Title.text = title;
        TXT_Text.text = text;
        this.Currency = currency;
        if (BTN_Show != null)
        {
            BTN_Show.gameObject.SetActive(this.Currency != Currency.None);
        }
        Update();
    }

    public void Hide()
    {
        showTime = -Time.time;
    }

    public void Update()
    {
        if (!IsVisible && TimeSinceShow >= HideDuration)
        {
            gameObject.SetActive(false);
            return;
        }

        if (Mask != null)
        {
            // Clipping is only needed while sliding in; once hidden it stays on for the slide out.
            Mask.enabled = IsVisible ? TimeSinceShow < UIInfoBar.ShowDuration : true;
        }
        
        RectTransform rt = (RectTransform)transform;
        Vector2 pivot = rt.pivot;

        pivot.y = IsVisible
            ? Easing.PowerOut(0, 1, 2, Mathf.InverseLerp(0, UIInfoBar.ShowDuration, TimeSinceShow))
            : Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(0, HideDuration, TimeSinceShow));

        rt.pivot = pivot;

        // Auto-hide fires once; after Hide, TimeSinceShow restarts from the hide time and the
        // deactivate branch above takes over.
        if (TimeSinceShow > 5)
        {
            Hide();
        }

    }


    public void ShowPointer()
    {
        // Hiding last lets the bar slide out while the view moves to the UI for this Currency.
        Game.Instance.Coordinator.ShowResourcePointer(Currency);
        UIWorld ui = Game.Instance.Coordinator.GetUIForCurrency(Currency);
        if (ui != null)
        {
            ui.NavigateToSelf();
        }
        Hide();
    }

}
