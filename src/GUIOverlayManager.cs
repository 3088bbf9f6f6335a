using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the frame rate up while any overlay is showing.
/// </summary>
public class GUIOverlayManager : GUISubManager {
    #region Unity Callbacks
    // Update is called every frame, if the Behaviour is enabled.
    public void Update() {
        base.Update();

        if (UIOverlay.IsAnyActive) {
            Scene.Instance.TimeQuality.RequireFrame();
        }
    }
    #endregion Unity Callbacks
}
