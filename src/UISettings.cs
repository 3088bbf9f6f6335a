/*
 * A settings page that loads stored settings into its sliders and toggles on activation, and
 * writes each control change back through Scene.Instance.Settings. Deactivate leaves the
 * GameObject active so LateUpdate can play the closing animation, and LateUpdate disables it 0.15
 * seconds after deactivation. Boolean settings send an analytics event only when the new value
 * differs from the stored one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UISettings : UIPage {

  public Slider SLD_MusicVolume;
  public Slider SLD_SoundVolume;
  public Toggle TGL_Music;
  public Toggle TGL_Sound;
  public Toggle TGL_ScreenShake;
  public Toggle TGL_PowerSave;
  public Toggle TGL_Notifications;
  public Toggle TGL_BannerAds;
  public Button BTN_Reset;

  public Image DimPanel;
  public RectTransform Panel;
  private RectTransformInfo panelInfo;

  public Text TXT_Username;

  public override void Activate() {
    base.Activate();

    var settings = Scene.Instance.Settings;

    // Every control is optional, and a missing one is skipped.
    if (SLD_MusicVolume != null) {
      SLD_MusicVolume.value = settings.GetMusicVolume();
    }
    if (SLD_SoundVolume != null) {
      SLD_SoundVolume.value = settings.GetSoundVolume();
    }
    if (TGL_ScreenShake != null) {
      TGL_ScreenShake.isOn = settings.GetScreenShake();
    }
    if (TGL_PowerSave != null) {
      TGL_PowerSave.isOn = settings.GetPowerSave();
    }
    if (TGL_Notifications != null) {
      TGL_Notifications.isOn = settings.GetNotifications();
    }
    if (TGL_BannerAds != null) {
      TGL_BannerAds.isOn = settings.GetBannerAds();
    }
    // The music and sound toggles read as on only above half volume, so a slider at 0.4 shows the
    // toggle off. They are set without their events, which would set the volume to 1 or 0.
    if (TGL_Music != null) {
      TGL_Music.SetIsOnWithoutNotify(settings.GetMusicVolume() > 0.5f);
    }
    if (TGL_Sound != null) {
      TGL_Sound.SetIsOnWithoutNotify(settings.GetSoundVolume() > 0.5f);
    }
    Scene.Instance.TimeQuality.Require(0.5f, 0.0f);
  }

  public override void Deactivate() {
    Scene.Instance.TimeQuality.Require(0.5f, 0.0f);
    Deactivate_NoDisable();
  }

  public void LateUpdate() {
    // LateUpdate stops running once the object is disabled, so the switch-off happens a single
    // time.
    if (!IsActive && TimeSinceDeactivation > 0.15f) {
      gameObject.SetActive(false);
    } else {
      float alpha = GetActivation(
        0.15f, 0.15f,
        0, 0);

      if (Panel != null) {
        // Built on the first frame the panel is present, then reused.
        if (panelInfo == null) {
          panelInfo = new RectTransformInfo(Panel);
        }

        float pos = GetActivation(
          0.5f, 0.15f,
          0, 0);

        // Opening scales the panel up evenly, while closing squashes only its height and keeps its
        // width.
        panelInfo.Transform.localScale = IsActive
          ? Vector3.one * Easing.PowerOut(0, 1, 3, alpha)
          : new Vector3(1, Easing.PowerOut(0, 1, 2, alpha), 1);
        // The panel slides up from 500 units below its resting offset, with power 8 when opening
        // and 2 when closing.
        panelInfo.Offset = new Vector2(
          0, IsActive
          ? Easing.PowerOut(-500, 0, 8, pos)
          : Easing.PowerOut(-500, 0, 2, pos));
      }

      if (DimPanel != null) {
        // The dim backdrop fades toward an alpha of 180/255, about 0.71.
        DimPanel.color = DimPanel.color.SetA(Easing.PowerOut(0.0f, 180f / 255f, 2, alpha));
      }

      // The reset button's scale is driven by the time between 1 and 1.7 seconds after opening,
      // clamped outside that window.
      if (BTN_Reset != null) {
        BTN_Reset.transform.localScale = Vector3.one * Easing.PowerOut(0, 1, 6, Mathf.InverseLerp(
          1f, 1.7f, TimeSinceActivation));
      }
    }
  }

  public void ResetProgress() {
    // Only a confirmed dialog restarts the game, and cancelling does nothing.
    Game.Instance.ShowConfirm(
      "Reset progress",
      "Are you sure you want to reset your progress?",
      (result) => {
        if (result) {
          Scene.Instance.RestartGame();
        }
      },
      null,
      null
      );
  }

  public void MusicVolume_Changed(float value) {
    // Slider values pass straight through as the new volume.
    Scene.Instance.Settings.SetMusicVolume(value, true);
  }

  public void SoundVolume_Changed(float value) {
    Scene.Instance.Settings.SetSoundVolume(value, true);
  }

  /// <summary>
  /// The on/off toggles jump the volume to full or to silent.
  /// </summary>
  public void MusicOn_Changed(bool value) {
    Scene.Instance.Settings.SetMusicVolume(value ? 1 : 0, true);
  }
  public void SoundOn_Changed(bool value) {
    Scene.Instance.Settings.SetSoundVolume(value ? 1 : 0, true);
  }

  public void ScreenShake_Changed(bool value) {
    // Comparing with the stored value keeps repeated writes of the same value from logging events,
    // and the setting is saved either way.
    if (Scene.Instance.Settings.GetScreenShake() != value) {
      Analytics.CustomEvent("setting", new Dictionary<string, object>
      {
        { "type", "sshake" },
        { "value", value },
      });
    }

    Scene.Instance.Settings.SetScreenShake(value);
  }

  public void BannerAds_Changed(bool value) {
    if (Scene.Instance.Settings.GetBannerAds() != value) {
      Analytics.CustomEvent("setting", new Dictionary<string, object>
      {
        { "type", "bannerads" },
        { "value", value },
      });
    }

    Scene.Instance.Settings.SetBannerAds(value);
  }

  public void Notifications_Changed(bool value) {
    if (Scene.Instance.Settings.GetNotifications() != value) {
      Analytics.CustomEvent("setting", new Dictionary<string, object>
      {
        { "type", "notificationa" },
        { "value", value },
      });
    }

    Scene.Instance.Settings.SetNotifications(value);
  }

  public void PowerSave_Changed(bool value) {
    if (Scene.Instance.Settings.GetPowerSave() != value) {
      Analytics.CustomEvent("setting", new Dictionary<string, object>
      {
        { "type", "powerSave" },
        { "value", value },
      });
    }

    Scene.Instance.Settings.SetPowerSave(value);
  }
}
