/*
 * Holds an achievement whose Progress counts completed levels against the Values thresholds. It
 * scores whole levels, and whenever progress crosses a new five-percent step it sends the
 * percentage to GPGames under the Android platform id.
 */
using System;
using UnityEngine;

public class Achievement : MonoBehaviour
{
	public string Title;
	public string Description;
	public Sprite Icon;

    public int   Points;
    public string PlatformId;
    public string PlatformIdAndroid;

    public bool Hidden;

    [Header("Achievement")]
    public string        ValueName;
    public ResourceItem  ValueResource;
    public Number[]      Values;

    [NonSerialized]
    public float     Progress;

    public int GetPoints()
    {
       // Only whole levels score: Progress 2.7 with Points 10 gives 20.
       return  Mathf.FloorToInt(Progress) * Points;
    }

    public string GetDescription(int levelId)
    {
        return TechItem.SetValue(Description, new TechItem.ValueData { Value = Values[levelId] });
    }

    public void PushToPlatform()
    {
        var progressN = Progress / Values.Length;

        progressN = Mathf.FloorToInt(progressN * 100);

        if (progressN < 1)
        {
            return;
        }

        GPGames.Instance.SetAchievementProgress(PlatformIdAndroid, progressN);
    }

    public void SetProgress(float value)
    {
        // Steps are multiples of five percent: with four Values, Progress 0.2 gives
        // floor(100*0.2/4/5)*5 = 5, so moving up from 0.1 (step 0) pushes.
        var prevProgress = Mathf.FloorToInt(100 * Progress / Values.Length / 5) * 5;

        Progress = value;

        var currProgress = Mathf.FloorToInt(100 * Progress / Values.Length / 5) * 5;

        if (currProgress > prevProgress)
        {
            PushToPlatform();
        }
    }
}
