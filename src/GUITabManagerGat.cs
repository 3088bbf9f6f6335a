/*
 * Keeps a strip of three mission tabs matched to the insight pen, and animates it. Each Update
 * destroys tabs whose mission began more than 0.4 s ago, reloads unstarted tabs whose slot now
 * holds a different mission, and adds clones until three unstarted tabs exist. It reselects a tab
 * when none is active or the active one has begun. It then orders siblings for drawing, slides
 * titles as begun tabs leave and new ones enter, and slides content toward the side of the tab
 * change. While any of this is easing it requests extra frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUITabManagerGat : GUISubManager
{
    public UITabGather TabPrefab;

    [System.NonSerialized]
    public List<UITabGather> Tabs = new List<UITabGather>();

    public new UITabGather Active => (UITabGather)base.Active;
    public new UITabGather LastActive => (UITabGather)base.LastActive;

    public AudioSourceRandomizer Sound_TabChange;

    public void Awake()
    {
        base.Awake();
        TabPrefab.gameObject.SetActive(false);
    }


    /// <summary>
    /// The strip always keeps a mission selected (Update selects one again), so back passes on to
    /// the page.
    /// </summary>
    public override bool SendBack()
    {
        return false;
    }

    public void Update()
    {
        WInsightPen insightPen = Game.Instance.Insight;

        int index = 0;
        for (int i = 0; i < Tabs.Count; i++)
        {
            UITabGather tab = Tabs[i];
            // A begun tab is kept for its 0.4 s exit slide, then destroyed; i-- keeps the loop
            // from skipping the tab that moves into slot i.
            if (tab.HasBegun && tab.TimeSinceBegin > 0.4f)
            {
                Destroy(tab.gameObject);
                Tabs.RemoveAt(i--);
            }

            // index counts only unstarted tabs, so the n-th unstarted tab shows mission slot n.
            if (!tab.HasBegun)
            {
                int missionId = insightPen.GetMissionId(index);
                if (tab.Mission.MissionId != missionId)
                {
                    Debug.Log("Missions changed!");
                    tab.Initialise(insightPen.GetMission(missionId));
                }

                index++;
            }
        }

        // Clones are added until three unstarted tabs exist.
        int MAX = 3;
        for (; index < MAX; index++)
        {
            UITabGather tab = UnityExt.Instantiate(TabPrefab, TabPrefab.transform.parent, true, true);
            int missionId = insightPen.GetMissionId(index);
            tab.Initialise(insightPen.GetMission(missionId));
            Tabs.Add(tab);
        }


        // Searches backwards for the active tab's position, falling back to 0 if it is not found,
        // then selects the first unstarted tab from there on.
        if (Active == null || Active.HasBegun)
        {
            if (Tabs.Count > 0)
            {
                int idx;
                for (idx = Tabs.Count - 1; idx > 0; idx--)
                {
                    if (Tabs[idx] == Active)
                        break;
                }

                for (int i = idx; i < Tabs.Count; i++)
                {
                    if (!Tabs[i].HasBegun)
                    {
                        Tabs[i].NavigateToSelf();
                        break;
                    }
                }
            }
        }

        // Calc offset
        bool alwaysNotInteractable = index != Tabs.Count;
        // alwaysNotInteractable is true while begun tabs are still in the list. offsetDir is +1
        // when the new tab lies left of the previous one and -1 when it lies right, so content
        // enters from that side.
        float offsetDir = 0f;
        if (Active != null && LastActive != null) offsetDir = -Mathf.Sign(Tabs.IndexOf(Active) - Tabs.IndexOf(LastActive));
        // The previous tab's content is hidden once its 0.3 s fade is over, unless that tab has
        // begun.
        if (LastActive != null && LastActive.TimeSinceDeactivation > 0.3f && !LastActive.HasBegun)
            LastActive.Disable();

        // With no active tab, the large time makes every activation ease read as finished.
        float timeSinceActivation = Active != null ? Active.TimeSinceActivation : 1000f;
        bool needFrames = false;
        float tabMove = 0f;

        int activeIndex_Updt = 0;
        for (int i = 0; i < Tabs.Count; i++)
        {
            if (Tabs[i].IsActive)
            {
                activeIndex_Updt = i;
                break;
            }
        }
        int index_Updt = 0;
        // Ensure good layer order for rendering
        for (int i = 0; i < Tabs.Count; i++)
        {
            UITabGather tab = Tabs[i];
            // The target slot counts from just after the prefab. Inactive unstarted tabs advance
            // the count, the active tab takes the current count, and begun tabs one beyond it, so
            // active and leaving tabs are placed after the inactive ones before them.
            int newSiblingIndex = TabPrefab.transform.GetSiblingIndex() + 1;
            if (tab.HasBegun)
                newSiblingIndex += index_Updt + 1;
            else if (i == activeIndex_Updt)
                newSiblingIndex += index_Updt;
            else index_Updt++;

            tab.transform.SetSiblingIndex(newSiblingIndex);
        }

        for (int i = 0; i < Tabs.Count; i++)
        {
            UITabGather tab = Tabs[i];

            RectTransform RT_Title = tab.Panel_Title;

            float tabWidth = (RT_Title.offsetMax - RT_Title.offsetMin).x;

            float moveOffset = 0f;

            // A begun tab pulls every later title left by up to one tab width, and its own title
            // slides out a further two widths over 0.4 s.
            if (tab.HasBegun)
            {
                tabMove += Easing.PowerInOut(0f, -tabWidth, 2f, Mathf.InverseLerp(0f, 0.4f, tab.TimeSinceBegin));
                moveOffset += Easing.PowerIn(0f, -tabWidth * 2, 2f, Mathf.InverseLerp(0f, 0.4f, tab.TimeSinceBegin));
                needFrames |= tab.TimeSinceBegin < 0.4f;
            }

            // While a begun tab is leaving, the last tab's title slides in from two widths to the
            // right over 0.4 s of activation.
            if (alwaysNotInteractable && i == Tabs.Count - 1)
            {
                tabMove += Easing.PowerOut(tabWidth * 2, 0f, 2f, Mathf.InverseLerp(0f, 0.4f, timeSinceActivation));
                needFrames |= timeSinceActivation < 0.4f;
            }


            // tabMove accumulates, so each title sits one width to the right of the one before.
            RT_Title.offsetMin = RT_Title.offsetMin.OX(tabMove + moveOffset);
            RT_Title.offsetMax = RT_Title.offsetMax.OX(tabMove + moveOffset + tabWidth);
            tabMove += tabWidth;

            RectTransform RT_Content = tab.Panel_Content;
            float contentAnimX = 0f;

            // Content slides one panel width, in anchor units, in from the side given by
            // offsetDir; tabs other than the active one are parked one width aside.
            if (!alwaysNotInteractable)
            {
                contentAnimX += Easing.PowerInOut(-offsetDir, 0f, 2f, Mathf.InverseLerp(0f, 0.3f, timeSinceActivation))
                    + (Active == tab ? 0f : offsetDir);
                needFrames |= timeSinceActivation < 0.3f;
            }

            // A begun tab's content slides out to the left over 0.4 s, overriding the switch
            // slide.
            if (tab.HasBegun)
            {
                contentAnimX = Easing.PowerIn(0f, -1f, 2f, Mathf.InverseLerp(0f, 0.4f, tab.TimeSinceBegin));
                needFrames |= tab.TimeSinceBegin < 0.4f;
            }

            RT_Content.anchorMin = RT_Content.anchorMin.OX(contentAnimX);
            RT_Content.anchorMax = RT_Content.anchorMax.OX(contentAnimX + 1f);
        }

        // Extra frames are requested only while some ease is still in progress.
        if (needFrames)
            Scene.Instance.TimeQuality.RequireFrame();
        base.Update();
    }

    public override void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
    {
        // The previous tab's content is hidden at once when the page changes.
        if (LastActive != null) LastActive.Disable();
        base.NotifyTransitionBegin(oldPage, newPage);

        Sound_TabChange.PlayOrNull();
    }

}
