/*
 * Drives the main menu page: staggered bouncing and swaying buttons, sliding content and platform
 * panels, scrolling clouds, a loading spinner and login-dependent button sprites. Awake records
 * each button's starting layout so LateUpdate can offset it every frame. All motion is computed
 * from TimeSinceActivation or TimeSinceDeactivation inherited from UIPage, so the same code plays
 * both the opening and closing animations. Deactivate leaves the object enabled and Update
 * disables it after 0.4 s so the closing animation can finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UIMenu : UIPage
{

    public RectTransform[] Buttons;
    /// <summary>
    /// One entry per Buttons element, same index; LateUpdate writes offsets through these rather
    /// than the raw transforms.
    /// </summary>
    private RectTransformInfo[] buttonInfos;

    public Image BTN_Login;
    public Text BTN_LoginTxt;
    public Image BTN_CloudSave;
    public Image BTN_Achievements;
    public Image BTN_Leaderboards;

	public Sprite BTN_Enabled, BTN_Ready, BTN_Disabled;
    public RectTransform RT_Content, RT_Platform;
    public UICloud[] RT_Clouds;
    public UIRateReview RateReviewUI;

    public AudioSourceRandomizer Sound_Open, Sound_ButtonPound;
    public Text TXT_Debug;
    public Image IMG_Loading;

    public void Awake()
    {
        base.Awake();

        buttonInfos = new RectTransformInfo[Buttons.Length];
        for (int i = 0; i < buttonInfos.Length; i++)
        {
            buttonInfos[i] = new RectTransformInfo(Buttons[i]);
        }

        for (int i = 0; i < RT_Clouds.Length; i++)
        {
            RT_Clouds[i].Initialise();
        }
    }

    public override void Activate()
    {
        base.Activate();
        Scene.Instance.TimeQuality.Require(1f, 0f);
        Sound_Open.PlayOrNull();

        // The review prompt appears after slime 10 is unlocked on the first run, after larvae
        // reach level 6 on the second, and always from the third on, unless the "Reviewed" state
        // is already set.
        bool show = Game.Instance.Stats.PrestigeCount == 0 ? Game.Instance.Slime.IsUnlocked(10)
            : (Game.Instance.Stats.PrestigeCount == 1 ? Game.Instance.Larvae.Level >= 6 : true);

        if (show && !Game.Instance.Coordinator.HasState("Reviewed"))
        {
            RateReviewUI.gameObject.SetActive(true);
        }
        else
        {
			RateReviewUI.gameObject.SetActive(false);
        }
    }

    public override void Deactivate()
    {
        Scene.Instance.TimeQuality.Require(1f, 0f);
        // The object stays enabled here; Update calls Disable 0.4 s later, after the exit
        // animation.
        Deactivate_NoDisable();
        Sound_Open.PlayOrNull();
    }

    public void Update()
    {
        if (!IsActive && TimeSinceDeactivation > 0.4f)
        {
            Disable();
        }
    }

    public void LateUpdate()
    {
        if (TXT_Debug != null)
        {
            TXT_Debug.text = Scene.Busy.CurrentBusyId + ":";
        }

        if (IMG_Loading != null)
        {
            IMG_Loading.enabled = Scene.Instance.Persistence.IsLoadingOrLoggingIn;
            IMG_Loading.transform.localRotation = Quaternion.AngleAxis(
                Easing.PowerInOut(0, 360, 3, Mathf.InverseLerp(0, 0.9f, Time.time % 1))
                , Vector3.forward);
        }

        float timeSinceReviewActive = 0;
        if (RateReviewUI.gameObject.activeSelf)
        {
            timeSinceReviewActive = RateReviewUI.TimeSinceActive;
        }
        
        for (int i = 0; i < buttonInfos.Length; i++)
        {
            RectTransformInfo info = buttonInfos[i];
            // Button i starts 0.3 s after activation plus 0.05 s per index, so button 2 starts at
            // 0.4 s.
            float time = TimeSinceActivation - i * 0.05f - 0.3f;

            int bounceId = Easing.GetBounceId(Mathf.InverseLerp(0, 0.5f, time + 0.05f));
            // A sound plays on the frame the bounce index changes, with the last argument 1/id²,
            // e.g. 0.25 on the second bounce.
            if (bounceId != Easing.GetBounceId(Mathf.InverseLerp(0, 0.5f, time + 0.05f - Time.deltaTime)))
            {
                Sound_ButtonPound.PlayOrNull(Vector3.zero, 0f, 1f / bounceId / bounceId);
            }

            Vector2 offset = new Vector2(0, Easing.Bounce(1200, 0, Mathf.InverseLerp(0, 0.5f, time)));
            Vector2 margin = (info.OffsetMin + info.OffsetMax) / 2;

            float radTime = TimeSinceActivation - i * 0.1f;
            float falloff = Mathf.Sin(radTime / 2) * 0.03f;
            // The sway angle grows with the square root of the button's height above 70, so higher
            // buttons swing more.
            falloff *= Mathf.Sqrt((margin.y - 70) / 1000);

            // Rotates a vector of length margin.y - 70 by the sway angle, hanging each button like
            // a pendulum from a point that far above it.
            offset += (margin.y - 70) * new Vector2(
                    -Mathf.Sin(falloff),
                    Mathf.Cos(falloff) - 1
                );

            // While the review prompt is open the buttons slide 60 units left over 0.4 s,
            // staggered 0.03 s each.
            offset.x += timeSinceReviewActive <= 0 ? 0 : Easing.PowerInOut(0, -60, 3, Mathf.InverseLerp(0, 0.4f, timeSinceReviewActive - i * 0.03f));

            info.Offset = offset;

            // Converts the sway from radians to degrees and adds a slow one-degree wobble, with
            // each button a different phase.
            info.Transform.localRotation = Quaternion.AngleAxis(57.29578f * falloff + Mathf.Sin(TimeSinceActivation - i * 5) * 1, Vector3.forward);
        }

        // 1 means off-screen and 0 means in place: opening eases 1 to 0 between 0.2 and 0.9 s,
        // closing eases 0 to 1 within 0.2 s.
        float menuTransition = IsActive
            ? Easing.PowerOut(1, 0, 5, Mathf.InverseLerp(0.2f, 0.9f, TimeSinceActivation))
            : Easing.PowerIn(0, 1, 2, Mathf.InverseLerp(0, 0.2f, TimeSinceDeactivation));

        if (RT_Content != null)
        {
            RT_Content.gameObject.SetActive(
                IsActive
                ? TimeSinceActivation > 0.2f
                : TimeSinceDeactivation < 0.2f);
            // With menuTransition 0 the content's anchors come out as 0 and 1; at 1 they come out
            // as 1 and 1.5.
            RT_Content.anchorMax = RT_Content.anchorMax.OY(
                menuTransition * 0.5f + 1);
            RT_Content.anchorMin = RT_Content.anchorMin.OY(
                menuTransition);
        }

        if (RT_Platform != null)
        {
            // The platform rises in during the first 0.2 s of opening, and on closing waits until
            // 0.2 s before dropping out by 0.4 s.
            RT_Platform.anchorMin = RT_Platform.anchorMin.OY(
                IsActive
                ? Easing.PowerIn(1, 0, 3, Mathf.InverseLerp(0, 0.2f, TimeSinceActivation))
                : Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0.2f, 0.4f, TimeSinceDeactivation)));
            RT_Platform.anchorMax = RT_Platform.anchorMax.OY(
                menuTransition);
        }

        for (int i = 0; i < RT_Clouds.Length; i++)
        {
            UICloud cloud = RT_Clouds[i];
            RectTransform rt = (RectTransform)cloud.transform;
            
            float pivX = rt.pivot.x;
            // Repeat wraps the pivot into [0, 1), so each cloud scrolls back in from the other
            // side; faster clouds also lift further as the menu closes.
            pivX = Mathf.Repeat(pivX - Time.deltaTime * cloud.Speed, 1);
            Vector2 pos = new Vector2(1 - pivX, cloud.InitialY + menuTransition * cloud.Speed * 10);
            rt.anchorMin = pos;
            rt.anchorMax = pos;
            rt.pivot = rt.pivot.OX(pivX);
        }

        if (BTN_Login != null)
        {
            BTN_Login.sprite = GPGames._IsLoggedIn ? BTN_Enabled : BTN_Ready;
        }
        if (BTN_LoginTxt != null)
        {
            BTN_LoginTxt.text = GPGames._IsLoggedIn ? GPGames.Instance.Username : "Log In";
        }
        if (BTN_CloudSave != null)
        {
            // The cloud-save sprite shows enabled only when logged in and cloud save is on, ready
            // when logged in without it, and disabled otherwise.
            BTN_CloudSave.sprite = (GPGames._IsLoggedIn ?
                Scene.Instance.Persistence.EnableCloudSave ? BTN_Enabled : BTN_Ready
                : BTN_Disabled);
        }
        if (BTN_Achievements != null)
        {
            BTN_Achievements.sprite = GPGames._IsLoggedIn ? BTN_Ready : BTN_Disabled;
        }
        if (BTN_Leaderboards != null)
        {
            BTN_Leaderboards.sprite = GPGames._IsLoggedIn ? BTN_Ready : BTN_Disabled;
        }
    }

    public void Resume()
    {
        Manager.SendBack();
    }

    public void OpenLogin()
    {
        GPGames.Instance.Login(false, null);
    }

    public void OpenAchievements()
    {
        GPGames.Instance.ShowAchievementsUI();
    }

    public void OpenLeaderboard()
    {
        GPGames.Instance.ShowLeaderboardsUI(null);
    }

    public void OpenCloud()
    {
        GPGames.Instance.EnableCloudSave();
    }

    public void OpenMore()
    {
        OpenTask(ResourceSet.PaymentTypes.MoreGames);
    }
    public void OpenReview()
    {
        OpenTask(ResourceSet.PaymentTypes.Review);
    }
    public void OpenFacebook()
    {
        OpenTask(ResourceSet.PaymentTypes.Facebook);
    }
    public void OpenTwitter()
    {
        OpenTask(ResourceSet.PaymentTypes.Twitter);
    }
    public void OpenSharkJump()
    {
        OpenTask(ResourceSet.PaymentTypes.SharkJump);
    }

    private void OpenTask(ResourceSet.PaymentTypes task)
    {
        string url = Game.GetPaymentURL(task);
        Game.InvokeURL(url);

        var details = new Dictionary<string, object>();
        details.Add("type", task.ToString());
        details.Add("source", "menu");
        // Each external link also sends a "url" analytics event naming the task and "menu" as
        // source.
        UnityEngine.Analytics.Analytics.CustomEvent("url", details);
    }
}
