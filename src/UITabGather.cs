/*
 * Presents one insight mission as a tab with a title strip and a content panel. Initialise stores
 * the mission, ranks its income per cost against nearby missions and fills the texts. Invoke
 * starts the mission and records beginTime on success, or toggles the offer panel on failure. Once
 * begun, the tab stops its own title animation and GUITabManagerGat slides it out. Colours, the
 * deploy sprite, the offer marker and the notification count follow affordability and the active
 * or begun state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabGather : UITab
{
    public DynamicTextSet DynamicText;

    public WInsightPen.MissionData Mission;

    public RectTransform Panel_Title;
    public RectTransform Panel_Content;
    public RoundedRectangle BG_Title;

    public Image OImg_Offer;

    public UIInsightStage StagePrefab => Mission.StagePrefab;

    public Graphic[] Colorables;
    public Color KeyColour => StagePrefab.KeyColour;

    public Image BTN_Deploy;
    public Sprite SPR_Available;
    public Sprite SPR_Unavailale;

    public void Initialise(WInsightPen.MissionData mission)
    {
        Mission = mission;
        SetColours();

        Number ipc = Mission.IncomePerCost;
        // The rank counts how many of the missions at ids -2, -1, +1 and +2 this one matches or
        // beats in income per cost: all four give S, none gives D. Ids below 0 are clamped, so
        // mission 0 is compared with itself and always wins those comparisons.
        int idx = 0;
        for (int i = -2; i <= 2; i++)
        {
            if (i == 0) continue;
            WInsightPen.MissionData otherM = Game.Instance.Insight.GetMission(Mathf.Max(mission.MissionId + i, 0));
            if (ipc >= otherM.IncomePerCost)
                idx++;
        }

        DynamicText.Require();
        DynamicText.SetDynamic("Rank", idx >= 4 ? "S" : idx >= 3 ? "A" : idx >= 2 ? "B" : idx >= 1 ? "C" : "D");
        DynamicText.SetDynamic("Name", mission.ComputeName());
        DynamicText.SetDynamic("Duration", UIGame.StringifyTime(Mission.Duration, UIGame.TimeFormat.SmallSecondsPlus.SetItems(2).SetVisibility(UIGame.TimeFormat.ItemVis.Optional)));
        DynamicText.SetDynamic("Reward", UIGame.StringifyValue(Mission.Reward.Amount, false, 3));
        DynamicText.SetDynamic("Cost", UIGame.StringifyValue(Mission.Cost.Amount, false, 3));
        DynamicText.Push();

        // An inactive tab hides its content at once.
        if (!IsActive)
            Disable();
    }

    public override void Activate()
    {
        base.Activate();
        SetColours();

        RectTransform RT_SubPanelTab = BG_Title.rectTransform;
        // The title background's left edge is reset to 0, and the LateUpdate ease starts from
        // there.
        RT_SubPanelTab.offsetMin = RT_SubPanelTab.offsetMin.OX(0f);

        Panel_Content.gameObject.SetActive(true);
    }
    public override void Deactivate()
    {
        // Content is not hidden here; GUITabManagerGat disables the tab 0.3 s after deactivation.
        Deactivate_NoDisable();
        // A begun tab keeps its full key colour.
        if (!HasBegun)
            SetColours();
    }

    public override void Disable()
    {
        Panel_Content.gameObject.SetActive(false);
    }

    public void Update()
    {
        base.Update();

        if (IsActive && !HasBegun && BTN_Deploy != null)
            BTN_Deploy.sprite = Game.Instance.CanAfford(Mission.Cost) ? SPR_Available : SPR_Unavailale;
    }

    public void LateUpdate()
    {
        // Begun tabs are left to the manager's exit slide. Each frame every value moves part of
        // the way toward its target: title edges to -10/10 when active or -30/0 when not, content
        // top to 80 or 60, and corner 3 toward corner 0's radius or 0.
        if (!HasBegun)
        {
            float innerAnim = IsActive ? Easing.StatefulPowerInOut(TimeSinceActivation, Time.deltaTime, 0.3f, 2f)
                : Easing.StatefulPowerInOut(TimeSinceDeactivation, Time.deltaTime, 0.3f, 2f);
            float outerAnim = IsActive ? Easing.StatefulPowerInOut(TimeSinceActivation, Time.deltaTime, 0.3f, 2f)
                : Easing.StatefulPowerIn(TimeSinceDeactivation, Time.deltaTime, 0.3f, 3f);
            RectTransform RT_SubPanelTab = BG_Title.rectTransform;
            RT_SubPanelTab.offsetMin = RT_SubPanelTab.offsetMin.OX(Mathf.Lerp(RT_SubPanelTab.offsetMin.x, IsActive ? -10 : -30, outerAnim));
            RT_SubPanelTab.offsetMax = RT_SubPanelTab.offsetMax.OX(Mathf.Lerp(RT_SubPanelTab.offsetMax.x, IsActive ? 10 : 0, innerAnim));

            RectTransform RT_SubPanelContent = (RectTransform)Button.transform;
            RT_SubPanelContent.offsetMax = RT_SubPanelContent.offsetMax.OY(Mathf.Lerp(RT_SubPanelContent.offsetMax.y, IsActive ? 80 : 60, innerAnim));

            float cornerRadii = Mathf.Lerp(BG_Title.CornerRadii[3], IsActive ? BG_Title.CornerRadii[0] : 0f, innerAnim);
            // Vertices are rebuilt only when the radius actually changed.
            if (BG_Title.CornerRadii[3] != cornerRadii)
            {
                BG_Title.CornerRadii[3] = cornerRadii;
                BG_Title.SetVerticesDirty();
            }
        }
    }

    public override void BGUpdate()
    {
        if (OImg_Offer != null)
        {
            Game game = Game.Instance;
            UIWInsightPen insightUI = game.GameUI.FoodUI;
            // The offer marker shows when the mission is unaffordable and the offer panel is
            // available.
            OImg_Offer.gameObject.SetActive(!game.CanAfford(Mission.Cost) && insightUI.PANEL_Offer.IsAvailable);
        }
        base.BGUpdate();
    }

    public override int GetNotificationCount()
    {
        int count = base.GetNotificationCount();

        // An affordable mission that has not begun adds one notification.
        if (Game.Instance.CanAfford(Mission.Cost) && !HasBegun)
            count++;

        return count;
    }

    private void SetColours()
    {
        // Tabs that are neither active nor begun are darkened 20% toward black.
        Color c = IsActive || HasBegun ? KeyColour : Color.Lerp(KeyColour, Color.black, 0.2f);
        for (int i = 0; i < Colorables.Length; i++)
        {
            Colorables[i].color = c;
        }
    }

    public void Invoke()
    {
        Invoke(false);
    }
    public void Invoke(bool free)
    {
        // A begun tab ignores further deploys.
        if (HasBegun)
            return;

        bool success = Game.Instance.Insight.BeginMission(Mission, free);
        if (success)
            beginTime = Time.time;
        else
        {
            UIWInsightPen insightUI = Game.Instance.GameUI.FoodUI;
            // On a failed start the offer panel is toggled, but only when it is available.
            if (insightUI.PANEL_Offer.IsAvailable)
                insightUI.PANEL_Offer.Toggle();
        }
    }

    /// <summary>
    /// Negative means not begun; only a successful Invoke sets it, and nothing in this class resets
    /// it.
    /// </summary>
    private float beginTime = -1f;
    public bool HasBegun => beginTime >= 0f;
    public float TimeSinceBegin => UnityEngine.Time.time - beginTime;
}
