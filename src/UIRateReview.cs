/*
 * Animates a rate-and-review prompt and handles its button. On each enable the panel waits one
 * second with the button hidden, then eases in. Meanwhile the button wobbles, the star spins and
 * the glow pulses on their own looping clocks. ShowReview asks for confirmation, then opens the
 * review link, records the review and hides the prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRateReview : MonoBehaviour {

    public RectTransform RT_Button;
    public Image RT_Star;

    public Graphic IMG_Glow;

    // ===== Button behaviours =====

    public AnimationCurve BtnPivX;
    public AnimationCurve BtnRotX;
    public AnimationCurve StarRot;

    // ---- Members

    // Refs
    private Quaternion localRotation, btnLocalRotation;

    // Track time
    private float activeTime = -1;
    public float TimeSinceActive { get { return Time.time - activeTime; } }

    // ---- OBJECT CALLS ----
    #region Unity Object Calls
    // Awake is called when the script instance is being loaded.
    public void Awake() {
        localRotation = transform.localRotation;
        btnLocalRotation = RT_Button.localRotation;
    }

    public void OnEnable() {
        // Puts activeTime one second ahead, so TimeSinceActive stays negative for the first second
        // and the entry animation waits.
        activeTime = Time.time + 1;
    }

    // LateUpdate is called every frame, if the Behaviour is enabled.
    public void LateUpdate() {
        float tPost = TimeSinceActive;

        // The loop length comes from BtnPivX's last key and is also used to sample BtnRotX, so
        // both curves share one cycle.
        float loopTime = BtnPivX.keys[BtnPivX.keys.Length - 1].time;
        float cycleTime = Time.time % loopTime;
        RT_Button.pivot = new Vector2(0.5f + BtnPivX.Evaluate(cycleTime), 0.5f);
        RT_Button.localRotation = btnLocalRotation * Quaternion.AngleAxis(BtnRotX.Evaluate(cycleTime), Vector3.forward);

        RT_Star.transform.localRotation = Quaternion.AngleAxis(StarRot.Evaluate(Time.time % 5), Vector3.forward);

        // Alpha swings between 0 and 1, completing a cycle about every 2.1 s.
        IMG_Glow.color = IMG_Glow.color.SetA(0.5f + 0.5f * Mathf.Sin(Time.time * 3));

        RectTransform rt = (RectTransform) transform;
        rt.pivot = new Vector2(Easing.PowerOut(0, 1, 4, Mathf.InverseLerp(0, 0.7f, tPost)), 0);
        // The panel starts tilted by 10 degrees and settles with an overshoot over 0.7 s, plus a
        // faint copy of the button wobble at 0.3x speed.
        rt.localRotation = localRotation * Quaternion.AngleAxis(0.1f * BtnRotX.Evaluate(Time.time * 0.3f % loopTime) + Easing.BackOut(-10, 0, 3, Mathf.InverseLerp(0, 0.7f, tPost)), Vector3.forward);

        RT_Button.gameObject.SetActive(tPost > 0);
    }
    #endregion // Unity Object Calls

    // ---- FUNCTIONAL ----
    #region Functions

    #region User action

    public void ShowReview() {
        Game.Instance.ShowConfirm("Rate & review", "Enjoying the game? Let us know in the reviews!\n\nYour reviews help us make the game better.", result => {
            if (!result) // User didn't want to put in the effort
                return;

            string url = Game.GetPaymentURL(ResourceSet.PaymentTypes.Review);
            Game.InvokeURL(url);

            Game.Instance.Coordinator.SetState("Reviewed", true);

            gameObject.SetActive(false);
        });
    }
    #endregion
    #endregion // Functions
}
