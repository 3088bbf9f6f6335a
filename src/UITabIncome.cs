/*
 * Shows the world UI's first desired resource with its icon, a label and a per-minute figure, and
 * tints its graphics toward the world's accent colour. For the frog it shows the evolution
 * resource still missing instead, and while energy is drilling it hides the number. The shown
 * value eases toward its target except on a resource change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabIncome : MonoBehaviour {

  public Image ResourceIcon;
  public DynamicTextSet DynamicText;

  public Graphic[] RColorGraphics;
  private float[] rColorModif;

  private float resChangeTime;
  private Currency curPrevious;
  private Currency curCurrent;

  public Color DefaultColor = Color.white;

  private Number incomeCache = Number.Zero;

  public void Awake() {
    DynamicText.Initialise();

    // Each graphic's own red channel is kept as the dim factor for its tint.
    rColorModif = new float[RColorGraphics.Length];
    for (var i = 0; i < RColorGraphics.Length; i++) {
      rColorModif[i] = RColorGraphics[i].color.r;
    }
  }

  public void LateUpdate() {
    var game = Game.Instance;
    var ui = game.GameUI;
    var worldUI = ui.WorldUI;

    var newCurrency = worldUI != null ? worldUI.GetDesiredResource(0) : Currency.None;
    var resourceChange = false;

    if (curCurrent != newCurrency) {
      resourceChange = true;
      // On the first frame the change time is set far back, so the colours start settled instead
      // of fading in.
      resChangeTime = Time.frameCount <= 1 ? -10 : Time.time;
      curPrevious = curCurrent;
      curCurrent = newCurrency;
    }

    var resItem = game.GetResource(curCurrent);
    var previousResItem = game.GetResource(curPrevious);
    if (resItem == null) {
      newCurrency = Currency.Larvae;
      resItem = game.GetResource(Currency.Larvae);
    }
    if (previousResItem == null) {
      previousResItem = game.GetResource(Currency.Coins);
    }

    var modCol = worldUI != null ? worldUI.AccentColour : DefaultColor;
    var colLerp = Easing.StatefulPowerInOut(Time.time - resChangeTime, Time.deltaTime, 0.2f, 2.0f);

    var incPerMin = Number.NegativeOne;

    if (newCurrency == Currency.Frog) {
      var lf = game.Larvae;
      // Below level 3 the target is level 3; otherwise it is the starting level of the next
      // evolution.
      var evoLevel = (lf.Level < 3)
        ? 3
        : WLarvaeFrog.GetStartingLevel(
          WLarvaeFrog.GetEvolutionId(lf.Level) + 1);

      ResourceSet cost = ResourceSet.None;
      // Adds up the cost of each level from the current one up to, but not including, the target.
      for (int j = lf.Level; j < evoLevel; j++) {
        cost += lf.Cost_Level(j);
      }

      var resToEvo = game.GetResource(cost.ResourceId);

      // Here the figure is the amount still needed, clamped at zero.
      incPerMin = cost.Amount - resToEvo.Amount;
      if (incPerMin < Number.Zero) {
        incPerMin = Number.Zero;
      }

      if (lf.Level < 3) {
        DynamicText.SetDynamic("ResourceCue", resToEvo.Name + " required");
      } else {
        DynamicText.SetDynamic("ResourceCue", resToEvo.Name +
          " required for next evolution");
      }

      ResourceIcon.sprite = resToEvo.IconWhite;
    } else if (newCurrency == Currency.Energy && game.Energy.IsDrilling) {
      DynamicText.SetDynamic("ResourceCue", "Drilling");
      ResourceIcon.sprite = resItem.IconWhite;
    } else {
      incPerMin = game.GetIncomePerSecond(newCurrency) * Number.Sixty;
      // Name and icon are set every frame, so they follow the end of drilling too.
      DynamicText.SetDynamic("ResourceCue", resItem.Name +
        " produced Per Minute");
      ResourceIcon.sprite = resItem.IconWhite;
    }

    // Example: a cache of 100, a target of 200 and a 0.016 s frame give 116, and a cache within
    // 1.5 of the target snaps to it.
    incomeCache = resourceChange ? incPerMin :
      Number.Abs(incomeCache - incPerMin) <= Number.OneAndHalf ? incPerMin :
      Number.Lerp(incomeCache, incPerMin, Mathf.Clamp01(Time.deltaTime * 10));

    var inc = DynamicText.GetDynamic("ResourceInc");
    // A negative figure, such as the -1 left while drilling, hides the number.
    inc.SetEnabledGO(incPerMin >= Number.Zero);
    inc.SetValue(UIGame.StringifyValue(incomeCache, false, 3));

    DynamicText.Push();

    for (int i = 0; i < RColorGraphics.Length; i++) {
      var g = RColorGraphics[i];
      var t = modCol.Dim(rColorModif[i]);
      g.color = Color.Lerp(g.color, t, colLerp);
    }
  }
}
