/*
 * Extension methods that forward to AudioSourceRandomizer only when the reference passes Unity's
 * null check, so destroyed components are skipped too.
 */
using UnityEngine;

public static class AudioSourceRandomizerExt {
    public static void PlayOrNull(this AudioSourceRandomizer item) {
        if (item != null)
            item.Play();
    }

    public static void PlayOrNull(this AudioSourceRandomizer item, Vector3 pos, float pitchShift = 0, float volume = 1) {
        if (item != null)
            item.Play(pos, pitchShift, volume);
    }

    public static void PlayDelayedOrNull(this AudioSourceRandomizer item, float delay) {
        if (item != null)
            item.PlayDelayed(delay);
    }
}
