/*
 * Overrides the base tab slide settings, keeping them all but forcing a 0.2 second duration.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class UITEnergy : UITEnergySub
{
}
public class UITEnergySub : UITab
{
  public RectTransform            ProgressRect;

  public override void GetSlideOverride(ref SlideParameters slide)
  {
    base.GetSlideOverride(ref slide);
    slide.Duration                = 0.2f;
  }
}
