/*
 * Fills the statistics dialog every frame from Game.Instance.Stats through its dynamic text set,
 * then pushes the values.
 */
using UnityEngine;

public class DLG_Stats : DialogBox
{
    public DynamicTextSet DynamicText;

    public void Awake()
    {
        base.Awake();
        DynamicText.Initialise();
    }
    public void Update()
    {
        GameStats stats = Game.Instance.Stats;
        // Shows the number of the current run as an ordinal: 0 prestiges gives "1st", 3 gives
        // "4th", 20 gives "21st". Runs 11 to 13 (and 111 to 113...) take "th".
        int run = stats.PrestigeCount + 1;
        DynamicText.SetDynamic("PCount", run + (run % 100 / 10 == 1 ? "th" : run % 10 == 1 ? "st" : run % 10 == 2 ? "nd" : run % 10 == 3 ? "rd" : "th"));
        // Before the first prestige the current run time is shown; after that, the fastest
        // prestige.
        DynamicText.SetDynamic("PFastest", stats.PrestigeCount == 0 ? UIGame.StringifyTime(stats.TimeSincePrestige) : "Fastest " + UIGame.StringifyTime(stats.FastestPrestige));

        DynamicText bonus = DynamicText.GetDynamic("BPrestige");
        // The best-insight row stays hidden until at least one prestige has happened.
        bonus.SetEnabledGO(stats.PrestigeCount > 0);
        bonus.SetValue(stats.MaxPrestigeInsight.ToString());

        DynamicText.SetDynamic("MaxTower", stats.MaxTowerLevel);
        DynamicText.SetDynamic("CoinTaps", stats.CoinTapCount.Total);
        DynamicText.SetDynamic("SpawnTaps", stats.SpawnTapCount.Total);
        DynamicText.SetDynamic("AGameTime", UIGame.StringifyTime(stats.ActiveGameTime));

        DynamicText.Push();
    }
}
