/*
 * Plays one of the AudioSources found under this object, chosen at random or in turn, subject to a
 * cooldown. Awake must run first to fill Sources. Each Play call stops the chosen source if
 * needed, sets its pitch and volume, plays it, and stamps lastPlayTime. PlayDelayed goes through a
 * coroutine that waits before calling Play.
 */
using System;
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;

public class AudioSourceRandomizer : MonoBehaviour
{
    [HideInInspector]
    public AudioSource[] Sources;
    private float lastPlayTime;

    public float PitchUpMaxDelay;
    public float PitchUpAmount;
    public bool Randomize;

    /// <summary>
    /// With the default of -1, TimeSinceLastPlay never falls to or below it, so no call is blocked.
    /// </summary>
    public float Cooldown = -1;
    public float PitchFrom = 1;
    public float PitchTo = 1;
    
    private int lastPlayId = 0;

    public float TimeSinceLastPlay { get { return Time.time - lastPlayTime; } }

    public void Awake()
    {
        Sources = GetComponentsInChildren<AudioSource>();
    }

    public void Play()
    {
        Play(Vector3.zero);
    }

    public void Play(Vector3 pos, float pitchShift = 0, float volume = 1)
    {
        if (TimeSinceLastPlay <= Cooldown)
            return;
        
        if (Sources.Length == 0)
            return;

        AudioSource item = null;
        int prevPlayId = lastPlayId;

        if (Randomize)
        {
            // Up to ten draws try to avoid repeating the last index. With a single source, every
            // draw repeats and the last one is used.
            for (int i = 0; i < 10; i++)
            {
                lastPlayId = Random.Range(0, Sources.Length);

                if (lastPlayId != prevPlayId)
                    break;
            }
        }
        else 
        {
            // Plays in turn: with 3 sources after index 2, the next is 0. The first call plays
            // index 1.
            lastPlayId = (lastPlayId + 1) % Sources.Length;
        }

        item = Sources[lastPlayId];

        if (item.isPlaying)
        {
            item.Stop();
        }

        // Rapid replays raise pitch step by step from the previous source's pitch: with
        // PitchUpAmount 0.2, 1.0 becomes 1.2, capped at 1.6. pitchShift is not applied here.
        if (PitchUpAmount != 0 && TimeSinceLastPlay < PitchUpMaxDelay)
        {
            AudioSource prevItem = Sources[prevPlayId % Sources.Length];
            item.pitch = Mathf.Clamp(prevItem.pitch + PitchUpAmount, 0, 1.6f);
        }
        else if (PitchFrom != PitchTo)
            item.pitch = Random.Range(PitchFrom, PitchTo) + pitchShift;
        else
            item.pitch = PitchFrom + pitchShift;

        item.volume = volume;

        item.Play();
        lastPlayTime = Time.time;
    }

    /// <summary>
    /// Plays sound in x seconds
    /// </summary>
    /// <param name="delay"></param>
    public void PlayDelayed(float delay)
    {
        if (delay > 0) 
            StartCoroutine(_PlayDelayed(delay));
        else
            Play();
    }

    /// <summary>
    /// Hidden func for PlayDelayed()
    /// </summary>
    private IEnumerator _PlayDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        Play();
    }
}
