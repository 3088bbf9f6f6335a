/*
 * A UIPage used as a tab. It carries the button, title, scroll rect and mask that GUITabManager
 * animates, and shows a notification icon while the count exceeds the last dismissed count.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITab : UIPage
{
    public RectTransformInfo RTInfo;

    public Button Button;
    public Button CloseButton;
    
    public Text Title;
    public ScrollRect ScrollRect;

    public RectMask2D TabMask;
    public GameObject ICO_Notification;
    public bool AutoClearNotifications = false;

    [NonSerialized]
    protected int dismissedNotifC = -1;

    public string Name
    {
        get
        {
            // For example, "TAB_Map" gives "Map"; names without the prefix are returned unchanged.
            var result = name;
            if (result.StartsWith("TAB_"))
                result = result.Substring(4);

            return result;
        }
    }
    
    public void Awake()
    {
        base.Awake();
    }

    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        // When nothing replaces the tab, or the manager slides, the object stays enabled so
        // GUITabManager can slide it out and disable it later.
        if (Manager.Active == null || (Manager is GUITabManager gum && gum.OffsetSlide != Vector2.zero))
            Deactivate_NoDisable();
        else
            base.Deactivate();
    }

    public void ClearNotification()
    {
        dismissedNotifC = GetNotificationCount();
    }

    public void Update()
    {

    }

    public virtual int GetNotificationCount()
    {
        return 0;
    }

    /// <summary>
    /// Called every frame by GUITabManager's LateUpdate.
    /// </summary>
    public virtual void BGUpdate()
    {
        if (IsActive && AutoClearNotifications)
            ClearNotification();

        if (ICO_Notification != null)
        {
            if (IsActive || UIOverlay.IsAnyActive)
                ICO_Notification.SetActive(false);
            else
            {
                var c = GetNotificationCount();

                // -1 means never dismissed and is treated as 0. A falling count lowers the mark,
                // so with 5 dismissed, a count of 3 sets it to 3, and a later count of 4 shows the
                // icon.
                if (dismissedNotifC == -1)
                    dismissedNotifC = 0;

                if (c < dismissedNotifC)
                    dismissedNotifC = c;

                ICO_Notification.SetActive(c > dismissedNotifC);
            }
        }
    }

    /// <summary>
    /// Does nothing here, so the manager's default slide is used.
    /// </summary>
    public virtual void GetSlideOverride(ref SlideParameters slide)
    {
        
    }
}
