/*
 * Drives the animated transitions of a tab panel whose Active and LastActive pages come from
 * GUISubManager. Each LateUpdate derives one timer from the incoming page's TimeSinceActivation,
 * or from the outgoing page's TimeSinceDeactivation when nothing is open. From that timer it
 * slides both pages, grows the panel rect, fades and tilts the title, moves a selection marker,
 * toggles masks and listed components, and drives a dimming tint. NotifyTransition runs on a page
 * change: it captures the new tab's anchors, restyles or reorders the tab buttons and plays a
 * sound. The anchors it captures are the ones LateUpdate offsets from.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUITabManager : GUISubManager
{
    public ColourStack DimStack;
    private ColourStack.Instance dimInstance;

    public Text TXT_Title;

    public RectTransform SelectedMarker;

    public RectMask2D TabMask;
    public ComponentEnableData[] ComponentEnable;

    public Vector2 OffsetSlide = Vector2.zero;
    public Vector2 OffsetOpen = Vector2.zero;
    
    public bool IsOccludeUI = false;

    public GUIManager[] Siblings;

    public UITab[] Tabs;
    public int ActiveTabIndex = -1;

    public SpriteData TABS_Active = SpriteData.Default;
    public SpriteData TABS_Inactive = SpriteData.Default;

    public AudioSourceRandomizer TabOpen;
    public AudioSourceRandomizer TabClose;
    public AudioSourceRandomizer TabSwitch;

    /// <summary>
    /// Clears the opaque flag so the camera manager does not keep treating this UI as occluding
    /// after it is disabled.
    /// </summary>
    public void OnDisable()
    {
        if (IsOccludeUI)
            Singleton<Scene>.Instance.CameraManager.NotifyOpaqueUI(this, false);
    }

    /// <summary>
    /// During a switch, returns the outgoing page until half the slide has passed. With the default
    /// 0.15s duration, it returns LastActive at 0.05s and Active at 0.08s.
    /// </summary>
    public UIPage GetVisibleTab()
    {
        if (LastActive == null)
            return Active;

        if (Active == null)
            return LastActive;

        var slideParams = GetSlideParameters();
        return (Active.TimeSinceActivation < slideParams.Duration / 2) ? LastActive : Active;
    }

    public bool IsOpaque()
    {
        // The 0.1s fade-in starts after a 0.1s delay, so a newly opened panel counts as opaque at
        // about 0.2s.
        var activation = GetActivation(0.1f, 0.1f, 0.1f, 0);
        return activation >= 0.99f;
    }

    /// <summary>
    /// Defaults to OffsetSlide over 0.15s. LastActive's override runs after Active's, so it wins on
    /// any field both of them set.
    /// </summary>
    public SlideParameters GetSlideParameters()
    {
        var result = new SlideParameters
        {
            Direction = OffsetSlide,
            Duration  = 0.15f
        };

        if (Active is UITab activeTab)
            activeTab.GetSlideOverride(ref result);

        if (LastActive is UITab lastActiveTab)
            lastActiveTab.GetSlideOverride(ref result);

        return result;
    }

    public float GetSlideDirection()
    {
        var direction = 0f;
        // Gives -1 when the new tab's transform comes after the old one among its siblings, +1
        // when it comes before, and 0 when no switch is in progress.
        if (LastActive != null && Active != null && Active != LastActive)
            direction = (LastActive.transform.GetSiblingIndex() < Active.transform.GetSiblingIndex()) ? -1 : 1;

        return direction;
    }

    public void LateUpdate()
    {
        foreach (var tab in Tabs)
            tab.BGUpdate();

        var slideParams = GetSlideParameters();
        var slideDir    = GetSlideDirection();

        var activeTab = Active     as UITab;
        var lastTab   = LastActive as UITab;

        // float.MaxValue when no page is involved, which clamps delta to 1 so every animation
        // reads as finished.
        var timer = Active != null ? Active.TimeSinceActivation :
                    LastActive != null ? LastActive.TimeSinceDeactivation : float.MaxValue;

        var delta = Mathf.Clamp01(timer / slideParams.Duration);

        // Keeps frames rendering while the slide is unfinished.
        if (delta < 1)
            Singleton<Scene>.Instance.TimeQuality.RequireFrame();

        foreach (var cmp in ComponentEnable)
        {
            // The raw flag is true while an opening is younger than ActiveTime, or a closing is
            // older than DeactiveTime. It is used as is only when DisableWhileActive is set, and
            // inverted otherwise.
            var enable = Active != null ? (timer < cmp.ActiveTime) : (timer > cmp.DeactiveTime);
            if (cmp.DisableWhileActive == false)
                enable = !enable;

            if (cmp.GameObject != null)
                cmp.GameObject.SetActive(enable);

            if (cmp.Component != null)
                cmp.Component.enabled = enable;
        }

        if (OffsetOpen != Vector2.zero)
        {
            var offset = Vector2.zero;
            // When closing, offset stays zero, so the eased step below moves offsetMax back toward
            // zero.
            if (Active != null)
                offset = Active.rectTransform.rect.size;

            var  rt     = (RectTransform) transform;
            var  anchor = rt.offsetMax;
            
            if (Active != null && LastActive == null)
            {
                // Opening from nothing bounces from 0 to the page size scaled by OffsetOpen over
                // 0.6s, on one axis only: y when OffsetOpen.x is zero, otherwise x.
                var powerIn  = Easing.Bounce2(0, 1, 3, 1.5f, timer / 0.6f, 0.07f);
                var openVect = Vector2.Scale(OffsetOpen, offset) * powerIn;

                if (OffsetOpen.x == 0)
                    anchor.y = openVect.y;
                else
                    anchor.x = openVect.x;
            }
            else
            {
                // Otherwise, each frame adds an eased fraction of the gap between the target size
                // and the current offsetMax.
                var powerIn = Easing.StatefulPowerInOut(timer, Time.deltaTime, 0.2f, 2);
                var openVect = Vector2.Scale(OffsetOpen, offset - rt.offsetMax);

                anchor += openVect * powerIn;
            }

            rt.offsetMax = anchor;
        }

        if (slideParams.Direction != Vector2.zero)
        {
            // slideDelta runs from 0 to 1. The outgoing page gets 0 to 1 and the incoming page
            // gets -1 to 0, so both move together and the incoming page ends in place.
            var slideDelta = Easing.PowerInOut(0, 1, 3, delta);

            if (LastActive != null)
                UpdateTabSlide(LastActive, slideDelta - 0, slideParams.Direction * slideDir);

            if (Active != null)
                UpdateTabSlide(Active, slideDelta - 1, slideParams.Direction * slideDir);
        }

        if (TXT_Title != null)
        {
            // Slides longer than 0.3s remap frac from 0..1 to -1..1, so the old title stays up for
            // the first half. For example, with a 0.4s duration, timer 0.1 gives frac -0.5 and the
            // text is unchanged; at 0.2s frac reaches 0 and the text switches.
            var statefulSlide = slideParams.Duration > 0.3f;
            var frac = Mathf.InverseLerp(0, slideParams.Duration, timer);
            if (statefulSlide)
                frac = (frac * 2) - 1;

            if (frac >= 0)
            {
                TXT_Title.text  = activeTab != null ? activeTab.Name : string.Empty;
                TXT_Title.color = TXT_Title.color.SetA(0);
            }

            // During a switch, alpha eases up from 0, or from 0.3 in stateful mode, by |frac|.
            // Stateful mode therefore fades the old title out and the new one in. Alpha is 1 when
            // no switch is happening.
            TXT_Title.color = TXT_Title.color.SetA((Active != null && Active != LastActive) ?
                                                   Easing.PowerOut(statefulSlide ? 0.3f : 0f, 1, 2, Mathf.Abs(frac)) :
                                                   1);

            var pivot = new Vector2(0.5f, 0.5f);
            // The pivot shift is largest (0.2) at frac 0 and falls to 0 at |frac| 1. The signs of
            // frac and slideDir choose the side.
            var delta2 = slideDir * Easing.PowerOut(0.2f, 0, 3, (Mathf.Abs(frac))) * Mathf.Sign(frac);

            pivot += delta2 * slideParams.Direction;

            // On horizontal slides, the pivot also follows the tab's scroll content. A NaN bias
            // from an unlaid-out rect is skipped.
            if (slideParams.Direction.y == 0 && Active is UITab tab && tab.ScrollRect != null)
            {
                var rt   = tab.ScrollRect.content;
                var bias = rt.offsetMax.y * -0.003f;

                if (!float.IsNaN(bias))
                    pivot.y += bias;
            }

            TXT_Title.rectTransform.pivot = pivot;
        }

        if (SelectedMarker != null)
        {
            var button = activeTab != null ? activeTab.Button : null;
            if (button != null)
            {
                var pos = button.transform.position;
                var lastButton = lastTab != null ? lastTab.Button : null;

                if (lastButton != null)
                {
                    var dir = button.transform.position - lastButton.transform.position;
                    // The marker starts 30 units back along the line from the old button and eases
                    // onto the new button over 0.2s.
                    pos += dir.normalized * Easing.PowerOut(-30, 0, 3, Mathf.InverseLerp(0, 0.2f, timer));
                }

                SelectedMarker.position = pos;
                SelectedMarker.gameObject.SetActive(true);
            }
            else
            {
                SelectedMarker.gameObject.SetActive(false);
            }
        }

        // Masks clip only while a slide is running, and are off once it settles.
        var maskEnabled = (timer >= 0 && timer < slideParams.Duration);
        if (TabMask != null)
            TabMask.enabled = maskEnabled;

        if (activeTab != null && activeTab.TabMask != null)
            activeTab.TabMask.enabled = maskEnabled;

        if (lastTab != null && lastTab.TabMask != null)
            lastTab.TabMask.enabled = maskEnabled;

        var activation = GetActivation(0.1f, 0.1f, 0.15f, 0);
        // The dim instance is added once, on the first frame with any activation, and reused
        // afterwards.
        if (dimInstance == null && activation > 0 && DimStack != null)
            dimInstance = DimStack.AddInstance(Color.black, 0f, float.MaxValue, 0f);

        if (dimInstance != null)
            dimInstance.Tint = (Color.black * activation);

        if (IsOccludeUI)
            Singleton<Scene>.Instance.CameraManager.NotifyOpaqueUI(this, activation > 0.99f);
    }

    private void SetTabAnchorOffset(UIPage tab, Vector2 delta)
    {
        var rt  = tab.rectTransform;
        var par = (RectTransform) transform;

        var minAnchor = new Vector2(0, 0);
        var maxAnchor = new Vector2(1, 1);
        if (tab is UITab ut)
        {
            minAnchor = ut.RTInfo.AnchorMin;
            maxAnchor = ut.RTInfo.AnchorMax;
        }

        // A tab taller than its parent is moved further, so it fully leaves the view. For example,
        // a 1200-high tab in a 600-high parent gives scalar 2, and a delta of 0.5 shifts its
        // anchors by 1.
        var scalar = Mathf.Max(1, rt.rect.height / par.rect.height);

        // Offsets start from the anchors in RTInfo, not the current ones, so repeated frames do
        // not accumulate.
        minAnchor += delta * scalar;
        maxAnchor += delta * scalar;
        
        rt.anchorMin = minAnchor;
        rt.anchorMax = maxAnchor;
    }

    private void UpdateTabSlide(UIPage tab, float activation, Vector2 slide)
    {
        // The page is shown only strictly between -1 and 1. The outgoing page is therefore hidden
        // when its slide reaches 1, and the incoming page stays visible once it reaches 0.
        tab.gameObject.SetActive(activation > -1 && activation < 1);
        if (tab.gameObject.activeSelf == false)
            return;
        
        SetTabAnchorOffset(tab, activation * slide);

        var tu = tab as UITab;
        if (tu != null && tu.Title != null)
        {
            var rt    = tu.Title.rectTransform;
            var pivot = new Vector2(0.5f, 0.5f) + (slide * activation);
            if (slide.y == 0 && tu.ScrollRect != null)
            {
                var rtc  = tu.ScrollRect.content;
                var bias = rtc.offsetMax.y * -0.003f;

                pivot.y += bias;
            }

            rt.pivot = pivot;
            // The page's own title fades as it moves away from the rest position.
            tu.Title.color = tu.Title.color.SetA(1 - Mathf.Abs(activation));
        }
    }

    /// <summary>
    /// Returns 1 during a switch. Otherwise it fades in over inDur after inDelay, or fades out over
    /// outDur after outDelay. For example, inDur 0.1 with inDelay 0.15 at 0.2s since activation
    /// gives 0.5.
    /// </summary>
    private float GetActivation(float inDur, float outDur, float inDelay, float outDelay)
    {
        if (LastActive != null && Active != null)
            return 1;

        var outTimer = LastActive == null ? 0 : Mathf.InverseLerp(outDur, 0, LastActive.TimeSinceDeactivation - outDelay);
        var inTimer  = Active     == null ? 0 : Mathf.InverseLerp(0, inDur, Active.TimeSinceActivation       - inDelay);

        return Mathf.Clamp01(inTimer + outTimer);
    }

    public override void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
    {
        // Hides the current LastActive page before the base class handles the transition, and
        // requests a frame so the new animation starts rendering.
        Singleton<Scene>.Instance.TimeQuality.RequireFrame();

        if (LastActive != null)
            LastActive.gameObject.SetActive(false);

        base.NotifyTransitionBegin(oldPage, newPage);
    }

    public override void NotifyTransition(UIPage oldPage, UIPage newPage)
    {
        var oldTab = oldPage as UITab;
        var newTab = newPage as UITab;

        if (newPage != null)
        {
            // Sibling managers revert to their entry page only when a page opens, not when the
            // panel closes.
            for (int i = 0; i < Siblings.Length; i++)
                Siblings[i].RevertToEntry();
        }

        // Captured once, before the page is moved, so SetTabAnchorOffset always offsets from the
        // original anchors.
        if (newTab != null && newTab.RTInfo == null)
            newTab.RTInfo = new RectTransformInfo(newTab.rectTransform);

        base.NotifyTransition(oldPage, newPage);

        var oldButton = oldTab != null ? oldTab.Button : null;
        var newButton = newTab != null ? newTab.Button : null;

        // A non-negative index moves the old button to the front and the new button to that index.
        // -100 hides the new button and reshows the old one. Other negative values, such as the
        // default -1, leave the buttons in place.
        if (ActiveTabIndex >= 0)
        {
            if (oldButton != null)
                oldButton.transform.SetSiblingIndex(0);

            if (newButton != null)
                newButton.transform.SetSiblingIndex(ActiveTabIndex);
        }
        else if (ActiveTabIndex == -100)
        {
            if (oldButton != null)
                oldButton.gameObject.SetActive(true);

            if (newButton != null)
                newButton.gameObject.SetActive(false);
        }

        if (oldButton != null && oldButton.targetGraphic)
            Set(oldButton.targetGraphic, TABS_Inactive);

        if (newButton != null && newButton.targetGraphic)
            Set(newButton.targetGraphic, TABS_Active);

        if (newButton != null)
            Game.Instance.Coordinator.BreadCrumbs.NotifyPress(newButton);

        if (TabMask != null)
            TabMask.enabled = true;

        if (newPage != null || oldPage != null)
        {
            // Open when coming from no page, close when going to no page, and switch otherwise.
            var snd = (oldPage == null ? TabOpen : newPage == null ? TabClose : TabSwitch);
            snd.PlayOrNull();
        }
    }

    /// <summary>
    /// Enabled state and colour are always applied; the sprite is replaced only when the data has
    /// one.
    /// </summary>
    private void Set(Graphic targetGraphic, SpriteData data)
    {
        targetGraphic.enabled = data.Enable;
        targetGraphic.color = data.Color;
        var image = targetGraphic as Image;
        if (image != null && data.Sprite != null)
            image.sprite = data.Sprite;
    }

    [Serializable]
    public struct SpriteData
    {
        public Sprite Sprite;
        public Color  Color;
        public bool   Enable;

        /// <summary>
        /// Has no sprite, so applying it keeps the image's current sprite.
        /// </summary>
        public static readonly SpriteData Default = new SpriteData
        {
            Color  = Color.white,
            Enable = true
        };
    }

    /// <summary>
    /// Timing window, in seconds of the manager's timer, that toggles a GameObject and/or Behaviour
    /// during tab transitions.
    /// </summary>
    [Serializable]
    public struct ComponentEnableData
    {
        public GameObject GameObject;
        public Behaviour  Component;
        public bool       DisableWhileActive;

        public float ActiveTime;
        public float DeactiveTime;
    }
}
