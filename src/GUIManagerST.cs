using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Main GUI manager that enlarges the canvas reference width on physically wide screens and opens
/// the menu as a last back action.
/// </summary>
public class GUIManagerST : GUIManager {

    // ---- Parameters

    public UIPage MenuUI;
    public CanvasScaler Scaler;
    public bool EnableDPIScaling = true;

    /// <summary>
    /// Reference resolution captured at Awake, used as the base every frame so scaling never
    /// compounds.
    /// </summary>
    private Vector2 scalerRes;
    public DialogManager DialogManager;

    // ---- OBJECT CALLS ----

    public void Awake() {
        base.Awake();

        if (Scaler != null)
            scalerRes = Scaler.referenceResolution;
    }

    public void Update() {
        base.Update();

        float dpi = Screen.dpi;
        if (Scaler != null && dpi > 0) {
            Vector2 resolution = scalerRes;

            if (EnableDPIScaling) {
                float inches = Screen.width / dpi;
                // 240 units per inch blended 30% with the design width; a 10-inch screen with a
                // 1080 design gives 1476.
                float target = Mathf.Lerp(inches * 240, scalerRes.x, 0.7f);
                // Only widths more than 100 over the design width replace it; smaller ones keep
                // the design width.
                if (target > resolution.x + 100)
                    resolution.x = target;
            }

            Scaler.referenceResolution = resolution;
        }
    }

    #region Overrides

    public override bool SendBack() {
        // Back is refused where the tabs refuse navigation (the prestige flight). Open pages and
        // dialogs get the back action first; only when nothing handled it does the menu toggle.
        if (!Game.Instance.GameUI.CanNavigate()) return false;
        if (base.SendBack()) return true;
        if (MenuUI != null) {
            MenuUI.ToggleSelf();
            return true;
        }
        return false;
    }
    #endregion // Overrides
}
