using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>The interface for all the saved settings used by the game</summary>
public class Settings : MonoBehaviour
{
	//--Constants
	private const string
		MusicVolumeKey = "SET_AUDIO_MusicVol",
		SoundVolumeKey = "SET_AUDIO_SoundVol",
		ScreenShakeKey = "SET_EFFECT_ScreenShake",
		NotificationsKey = "SET_Notifications",
		BannerKey = "SET_ADS_Banner",
		PowerSaveKey = "SET_POWERSAVE";

	//--Properties (Set in Inspector)
	/// <summary>The audio master mixer</summary>
	public AudioMixer MasterMixer;

	//--Fields (Set Internally)
	private bool
		screenShake,
		notifications,
		bannerAds,
		powerSave;

	//--Methods (Unity Messages)
	public void Start()
	{
		// Load audio settings
		float
			musicVolume = GetAudioValue(MusicVolumeKey, "musicVol"),
			soundVolume = GetAudioValue(SoundVolumeKey, "soundVol");
		// Applies the loaded volumes to the mixer without writing them back, so a fallback value
		// read from the mixer never becomes a stored preference.
		SetMusicVolume(musicVolume, false);
		SetSoundVolume(soundVolume, false);

		// Effect Settings
		screenShake = PlayerPrefs.GetInt(ScreenShakeKey, 1) != 0;

		// Other settings
		notifications = PlayerPrefs.GetInt(NotificationsKey, 1) != 0;
		// Banner ads default to off while shake, notifications and power saving default to on when
		// no key is stored.
		bannerAds = PlayerPrefs.GetInt(BannerKey, 0) != 0;
		powerSave = PlayerPrefs.GetInt(PowerSaveKey, 1) != 0;
		// The advert manager may be absent, so the banner state is only pushed when one exists.
		AdvertManager ads = Scene.Instance.AdvertManager;
		if (ads != null)
			ads.SetBannerEnabled(this.bannerAds);
	}

	//--Methods (Privates)
	private float NrmToDB(float valueN) { return -80f * Mathf.Pow(1f - valueN, 3); }
	/// <summary>
	/// Inverse of NrmToDB, e.g. -10 dB gives 1 - (0.125)^(1/3) = 0.5; expects values from 0 down to
	/// -80.
	/// </summary>
	private float DBToNrm(float valueDB) { return 1f - Mathf.Pow(valueDB / -80f, 1f/3f); }

	//--Methods
	private float GetAudioValue(string key, string mixerName)
	{
		// A stored preference wins; otherwise the current mixer level is converted back, and 1
		// (full volume) is used if the mixer has no such parameter.
		if (PlayerPrefs.HasKey(key))
			return PlayerPrefs.GetFloat(key);

		float level = 0f;
		if (MasterMixer.GetFloat(mixerName, out level))
			return DBToNrm(level);

		return 1f;
	}

	public float GetMusicVolume() { return GetAudioValue(MusicVolumeKey, "musicVol"); }
	public void SetMusicVolume(float value, bool save = true)
	{
		// Set the audio
		MasterMixer.SetFloat("musicVol", NrmToDB(value));

		// Store the Volume
		if (save) {
			PlayerPrefs.SetFloat(MusicVolumeKey, value);
			PlayerPrefs.Save();
		}
	}

	public float GetSoundVolume() { return GetAudioValue(SoundVolumeKey, "soundVol"); }
	public void SetSoundVolume(float value, bool save = true)
	{
		// Set the audio
		MasterMixer.SetFloat("soundVol", NrmToDB(value));

		// Store the Volume
		if (save) {
			PlayerPrefs.SetFloat(SoundVolumeKey, value);
			PlayerPrefs.Save();
		}
	}

	public bool GetScreenShake() { return screenShake; }
	public void SetScreenShake(bool enable)
	{
		// Store the setting
		PlayerPrefs.SetInt(ScreenShakeKey, (screenShake = enable) ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Mutes by forcing -80 dB without touching the stored volumes, so unmuting restores the saved
	/// levels (full volume where none is stored, as the muted mixer no longer holds the level).
	/// </summary>
	public void MuteOverride(bool mute)
	{
		MasterMixer.SetFloat("musicVol", mute ? -80f : NrmToDB(PlayerPrefs.GetFloat(MusicVolumeKey, 1f)));
		MasterMixer.SetFloat("soundVol", mute ? -80f : NrmToDB(PlayerPrefs.GetFloat(SoundVolumeKey, 1f)));
	}

	public bool GetNotifications() { return notifications; }
	public void SetNotifications(bool enable)
	{
		// Store the setting
		PlayerPrefs.SetInt(NotificationsKey, (notifications = enable) ? 1 : 0);
		PlayerPrefs.Save();

		// Request permission on positive notifications setting
		if (enable)
			Notifications.RequestPermission();
	}

	public bool GetBannerAds() { return bannerAds; }
	public void SetBannerAds(bool enable)
	{
		// Store the setting
		PlayerPrefs.SetInt(BannerKey, (bannerAds = enable) ? 1 : 0);
		PlayerPrefs.Save();

		AdvertManager ads = Scene.Instance.AdvertManager;
		if (ads != null)
			ads.SetBannerEnabled(this.bannerAds);
	}
		
	public bool GetPowerSave() { return powerSave; }
	public void SetPowerSave(bool enable)
	{
		// Store the setting
		PlayerPrefs.SetInt(PowerSaveKey, (powerSave = enable) ? 1 : 0);
		PlayerPrefs.Save();
	}
}
