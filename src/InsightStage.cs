/*
 * Runs one timed mission for an insight pen. BeginMission sets the mission and its countdown, and
 * each simulation step pays food income in proportion to the time elapsed until the countdown runs
 * out. Serialize saves the mission id and remaining seconds, and on load rebuilds the mission
 * through the owning pen, so Initialise must have set Insight before reading.
 */
using System;
using UnityEngine;

public class InsightStage : MonoBehaviour
{
    [NonSerialized]
    public WInsightPen Insight;
    public WInsightPen.MissionData Mission;
    
    public ResourceItem Count;
    public TimeSpan Timer;

    public int Missions;
    public UIInsightStage UIStage;

    public Game Game { get { return Insight.Game; } }
    /// <summary>
    /// SimUpdate keeps subtracting after the mission ends, so Timer goes negative and the mission
    /// then counts as inactive.
    /// </summary>
    public bool IsMissionActive { get { return Timer > TimeSpan.Zero; } }
    public string Name { get { return string.Empty; } }

    public void Initialise(WInsightPen insight)
    {
        Insight = insight;
    }

    public Number GetIncomePerSecond()
    {
        // Reward spread evenly over the duration and scaled by the food factor. A reward of 600
        // over 300 seconds with factor 1 yields 2 per second.
        return Game.Instance.Technology.State.Income_FoodFactor * Mission.Reward.Amount / Mission.Duration.TotalSeconds;
    }

    public void SimUpdate(ref SimTime dt)
    {
        TimeSpan time = TimeSpan.FromSeconds(dt.DT);
        if(Timer > TimeSpan.Zero)
        {
            ResourceItem res = Game.GetResource(Currency.Food);

            TimeSpan resTime = time;
            // The last step pays only for the time that remained. With 0.5 seconds left and a
            // 2-second step, 0.5 seconds of income is added.
            if (Timer < resTime)
                resTime = Timer;
            
            Number amnt = GetIncomePerSecond() * resTime.TotalSeconds;
            res.Amount += amnt;
        }
        
        Timer -= time;
    }

    public void BeginMission(WInsightPen.MissionData mission)
    {
        Mission = mission;
        Timer = Mission.Duration;
    }



    #region Serialization

    public static void Serialize(Serializer serializer, InsightStage stage)
    {
        // Only the mission id and remaining seconds are stored. On read the id is raised to at
        // least 0 and the time is clamped to the mission's full duration.
        int id = stage != null ? stage.Mission.MissionId : 0;
        serializer.Serialize(ref id);
        float duration = stage != null ? (float)stage.Timer.TotalSeconds : 0;
        serializer.Serialize(ref duration);

        if (serializer.IsReading && stage != null)
        {
            // HACK: View index clamp
            stage.Mission = stage.Insight.GetMission(Mathf.Max(0, id));
            duration = Mathf.Clamp(duration, 0, (float)stage.Mission.Duration.TotalSeconds);
            stage.Timer = TimeSpan.FromSeconds(duration);
        }
    }

    #endregion

}
