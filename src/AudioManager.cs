/*
 * Controls music volume and ambient loops. Callers can request timed silences, and Update fades
 * the music down while any silence is active and back up after it ends. Music stops after being
 * muted for 10 seconds and restarts at full volume. The ambient clip comes from the active world
 * UI, or from the menu clip when the game UI is inactive. It crossfades between two sources.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Handle for one music dip: fade down over InFade until EndTime, then fade back up over
	/// OutFade.
	/// </summary>
	public class SilenceInstance
	{
		public float InFade, OutFade, EndTime;
	}

	public AudioSourceRandomizer DLGBeep;
	public AudioSourceRandomizer DLGShow;
	public AudioSourceRandomizer DLGHide;
	public AudioSourceRandomizer GenericConfirm;
	public AudioSourceRandomizer GenericCancel;
	public AudioSourceRandomizer GenericError;
	public AudioSourceRandomizer DLGBeepSpace;
	public AudioSourceRandomizer MenuWooshIn;
	public AudioSourceRandomizer MenuWooshOut;
	public AudioSourceRandomizer PurchaseItem;
	public AudioSourceRandomizer Achievement;
	public AudioSourceRandomizer AchievementBling;
	public AudioSourceRandomizer ResourceCollect;
    public AudioSourceRandomizer ButtonDown;
    public AudioSourceRandomizer ButtonUp;
    public AudioSourceRandomizer RingSound;

    public AudioSource MusicSource;
    public AudioClip Sound_MenuAmbient;
	public AudioSource[] AmbientSources = new AudioSource[2];

	float volMuteTime;

	List<SilenceInstance> instances = new List<SilenceInstance>();
	float volume = 1;

	public SilenceInstance BeginSilence(float duration, float inFade=0.5f, float outFade=1)
	{
		var ins = new SilenceInstance() {
			EndTime = Time.time+duration,
			InFade = inFade,
			OutFade = outFade,
		};
		instances.Add(ins);
		return ins;
	}

	/// <summary>
	/// Moving EndTime to now starts this instance's fade-out right away. The caller's reference is
	/// then set to null.
	/// </summary>
	public void EndSilence(ref SilenceInstance instance, float outFade = -1)
	{
		if (outFade >= 0) instance.OutFade = outFade;
		instance.EndTime = Time.time;
		instance = null;
	}

	public void Update()
	{
		var game = Scene.Instance.Game;

		// Active silences use the fastest fade-in, that is, the smallest one. Silences that are
		// fading out use the slowest fade-out.
		float targetFadeIn = float.MaxValue;
		float targetFadeOut = 0;
		for (int i = 0; i < instances.Count; i++)
		{
			var item = instances[i];
			if (Time.time >= item.EndTime + item.OutFade)
				instances.RemoveAt(i--);
			else if (Time.time <= item.EndTime)
				targetFadeIn = Mathf.Min(targetFadeIn, item.InFade);
			else
				targetFadeOut = Mathf.Max(targetFadeOut, item.OutFade);
		}
		// For example, with InFade 0.5 the volume drops by deltaTime/0.5 each frame, going from 1
		// to 0 in half a second. A zero fade steps by 10 and so clamps at once. With no instances,
		// the volume jumps straight to 1.
		volume = targetFadeIn < float.MaxValue ?
			Mathf.Clamp01(volume - (targetFadeIn > 0 ? Time.deltaTime / targetFadeIn : 10)) :
			Mathf.Clamp01(volume + (targetFadeOut > 0 ? Time.deltaTime / targetFadeOut : 10));

		if (MusicSource != null)
		{
			if (volume <= 0)
			{
				volMuteTime += Time.deltaTime;
				if (volMuteTime > 10 && MusicSource.isPlaying)
					MusicSource.Stop();
			}
			else
			{
				volMuteTime = 0;
				if (!MusicSource.isPlaying)
				{
					MusicSource.Play();
					volume = 1;
				}
			}
		}
		if (MusicSource != null) MusicSource.volume = volume;

		AudioClip sound = null;
		if (game.GameUI.IsActive)
		{
			var world = game.GameUI.WorldUI;
			if (world != null) sound = world.Sound_Ambient;
		}
		else
		{
			sound = Sound_MenuAmbient;
		}
		int desiredSource = -1;
		if (sound != null)
		{
			desiredSource = AmbientSources.Length - 1;
			// Prefers a source that already holds the clip. If none does, the quieter of the first
			// two is reused.
			for (; desiredSource >= 0; desiredSource--)
			{
				if (AmbientSources[desiredSource].clip == sound) break;
			}
			if (desiredSource == -1)
			{
				desiredSource = AmbientSources[0].volume < AmbientSources[1].volume ? 0 : 1;
				AmbientSources[desiredSource].clip = sound; 
			}
		}
		for (int i = 0; i < AmbientSources.Length; i++)
		{
			var source = AmbientSources[i];
			if (i == desiredSource)
			{
				if (!source.isPlaying && source.clip != null)
				{
					// A random start point keeps the loop from always restarting at its beginning.
					source.time = Random.value * source.clip.length;
					source.Play();
				}
				// Volume changes by 3 per second, so a full crossfade takes about a third of a
				// second.
				source.volume = Mathf.Clamp01(source.volume + Time.deltaTime * 3);
			}
			else if (source.volume > 0)
			{
				source.volume = Mathf.Clamp01(source.volume - Time.deltaTime * 3);
				if (source.volume <= 0) source.Stop();
			}
		}
	}
}
