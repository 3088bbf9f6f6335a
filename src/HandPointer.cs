/*
 * Animates a pointing hand over UI or world objects. DoPressAnim, DoDragAnim and Stop each set the
 * targets and go through SetAction, which restarts the clock; Update then places the hand every
 * frame from the elapsed time. Targets are turned into screen points each frame and projected back
 * onto the parent canvas, so the hand follows targets that move. The sprite's current alpha
 * carries over between actions: it sets how long the lead-in before a new action lasts and whether
 * the hand glides from its old spot.
 */
using UnityEngine;
using UnityEngine.UI;

public class HandPointer : MonoBehaviour {

    // ---- Types
    public enum Actions {
        Press,
        Drag,
        Stop
    }

    // ---- Parameters

    public Image HandSprite;
    public Component[] Targets;
    public Actions Action = Actions.Stop;
    public float StartTime;

    private Vector3 fromPosition;

    /// <summary>
    /// Scratch buffer for GetWorldCorners, static so every instance reuses it instead of allocating
    /// each frame.
    /// </summary>
    private static Vector3[] _corners = new Vector3[4];
    public Transform Hand { get { return transform; } }
    private Quaternion desiredRotation = Quaternion.identity;

    // ---- OBJECT CALLS ----
    #region Unity Object Calls

    public void Awake() {
        if (HandSprite != null)
            HandSprite.color = HandSprite.color.SetA(0);
    }

    #endregion // Unity Object Calls

    // ---- FUNCTIONAL ----
    #region Functions
    public HandPointer SetRotation(float rot) {
        desiredRotation = Quaternion.AngleAxis(rot, Vector3.forward);
        return this;
    }

    public HandPointer DoPressAnim(params Component[] items) {
        Targets = items;
        return SetAction(Actions.Press);
    }

    public HandPointer DoDragAnim(params Component[] items) {
        Targets = items;
        return SetAction(Actions.Drag);
    }

    public HandPointer Stop() {
        Targets = null;
        return SetAction(Actions.Stop);
    }

    /// <summary>
    /// Resets the rotation, so SetRotation has to be chained after the Do...Anim call to take
    /// effect. A fully visible hand delays the start by 0.3 s, during which Update fades it out and
    /// moves it away from fromPosition. A hidden hand that was stopped records a zero fromPosition,
    /// so it appears in place without travelling.
    /// </summary>
    private HandPointer SetAction(Actions action) {
        SetRotation(0);

        StartTime = Time.time + HandSprite.color.a * 0.3f;
        fromPosition = Action == Actions.Stop && HandSprite.color.a <= 0 ? Vector3.zero : Hand.position;
        
        Action = action;
        return this;
    }

    /// <summary>
    /// Returns a screen point, or Vector3.zero when the target is missing or inactive or there is
    /// no main camera; Update treats zero as no target and leaves the hand where it is. UI elements
    /// use the centre of their four world corners through their canvas camera, and other objects
    /// use a point 0.1 units in front of them.
    /// </summary>
    private Vector3 GetTargetPosition(Component cmp) {
        if (cmp == null || !cmp.gameObject.activeInHierarchy)
            return Vector3.zero;

        if (cmp.transform is RectTransform) {
            RectTransform rt = (RectTransform) cmp.transform;
            Canvas can = cmp.GetComponentInParent<Canvas>();

            rt.GetWorldCorners(_corners);
            Vector3 pos = Vector3.zero;
            for (int i = 0; i < _corners.Length; i++)
                pos += _corners[i];

            return can.worldCamera.WorldToScreenPoint(pos / 4);
        }

        Vector3 worldPos = cmp.transform.position;
        worldPos += cmp.transform.forward * -0.1f;
        
        Camera cam = Camera.main;
        if (cam == null) return Vector3.zero;

        return cam.WorldToScreenPoint(worldPos);
    }

    private Vector3 GetPosition(int index, float lerp) {
        Vector3 pos = GetTargetPosition(Targets[index]);

        if (lerp > 0) {
            pos = Vector3.Lerp(pos, GetTargetPosition(Targets[index + 1]), lerp);
        }

        return pos;
    }
    #endregion // FUNCTIONAL
    
    // ---- OBJECT CALLS ----

    public void Update() {
        // Negative during the lead-in set by SetAction; tfix clamps it so the animations start
        // from zero, and opacity fades in over 0.5 s.
        float time = Time.time - StartTime;
        float tfix = Mathf.Max(time, 0);

        float targetOpacity = Mathf.Clamp01(tfix * 2);

        Vector2 screenTarget = Vector2.zero;
        Vector2 pokeP = Vector3.zero;
        float pokeL = 0;

        switch (Action) {
            case Actions.Press:
                float pressTime = 2 + (Targets.Length > 1 ? 0.5f : 0);
                int pressIndex = Mathf.FloorToInt(tfix / pressTime);
                float pressLocal = tfix - pressIndex * pressTime;

                screenTarget = GetPosition(pressIndex % Targets.Length, 0);
                // Gives two quick pokes per cycle. With one target, the cosine argument runs from
                // 0 to about 2π between 0.67 s and 1.33 s, so pokeL peaks near 0.83 s and 1.17 s
                // and is 0 the rest of the time.
                pokeL = Mathf.Lerp(1, 0, Mathf.Abs(Mathf.Cos(Mathf.Clamp01((pressLocal - pressTime / 2) * 1.5f + 0.5f) * 3.14f * 4 / (2))));
                pokeP.y = Mathf.Lerp(0, 5, pokeL);

                // With several targets the hand fades out and back in over 0.2 s at each cycle
                // edge, so the switch to the next target is hidden.
                if (Targets.Length > 1)
                    targetOpacity *= Mathf.Clamp01(((pressTime / 2) - Mathf.Abs(pressLocal - pressTime / 2)) / 0.2f);

                break;
            case Actions.Drag:
                // The hand waits 0.5 s on the first target, moves one segment per second, then
                // holds on the last. With three targets the cycle is 2.8 s and the last target is
                // reached at 2.5 s.
                float dragTime = ((Targets.Length - 1) + 0.8f);
                float dragTimeCur = tfix % dragTime;
                float dragC = (dragTimeCur - 0.5f) / (1);
                int dragI = Mathf.Clamp(Mathf.FloorToInt(dragC), 0, Targets.Length - 2);
                float dragLerp = Mathf.Clamp01(dragC - dragI);
                screenTarget = GetPosition(dragI, Easing.PowerInOut(0, 1, 3, dragLerp));

                pokeL = Easing.PowerOut(0, 1, 2, Mathf.Clamp01(((dragTime / 2) - Mathf.Abs(dragTimeCur - dragTime / 2)) / 0.4f));
                pokeP.y = Mathf.Lerp(0, 5, pokeL);

                // Remapped so the hand rests slightly enlarged (scale about 1.18) and shrinks to
                // about 0.74 when pressed.
                pokeL = Mathf.Lerp(-0.3f, 0.7f, pokeL);

                // Visibility of 80% time (drag finishing)
                targetOpacity *= Mathf.Clamp01(((dragTime / 2) - Mathf.Abs(dragTimeCur - dragTime / 2)) / 0.2f);
                break;
            case Actions.Stop:
                targetOpacity = 0;
                break;
        }

        Canvas can = GetComponentInParent<Canvas>();
        Camera cam = can.worldCamera;

        Vector3 target = screenTarget == Vector2.zero ? Hand.position : RayExt.ProjectTo(cam.ScreenPointToRay(screenTarget), Vector3.forward, can.transform.position);
        Transform img = transform.GetChild(0);

        if (time >= 0) {
            Vector3 dir = (Hand.position - target).normalized * 0.5f;
            target += dir * Easing.PowerOut(1, 0, 2, Mathf2.Unlerp(0, 0.5f, time));

            img.localPosition = pokeP.Z(img.localPosition.z);
            img.localRotation = desiredRotation;
            img.localScale = Vector3.one / (1 + pokeL * 0.5f);
        } else {
            // Lead-in: timeS runs from 0 to 1 as time reaches zero. The hand fades out and, when
            // fromPosition is set, slides 0.5 units from there toward the new target while the
            // image eases back to its rest scale and offset.
            float timeS = 1 + time / 0.3f;
            targetOpacity = Mathf.Lerp(1, 0, timeS);
            if (fromPosition != Vector3.zero) {
                float fromPct = Easing.PowerIn(0, 1, 2, timeS);
                Vector3 dir = (target - fromPosition).normalized * 0.5f;
                target = fromPosition + dir * fromPct;
            }

            float smPct = Easing.StatefulPowerInOut(timeS, Time.deltaTime / 0.3f, 1, 2);
            img.localScale = Vector3.Lerp(img.localScale, Vector3.one, smPct);
            img.localPosition = Vector3.Lerp(img.localPosition, Vector3.zero, smPct);
        }

        if (HandSprite != null) {
            Color col = HandSprite.color;
            col.a = targetOpacity;
            HandSprite.color = col;

            HandSprite.enabled = col.a > 0;
        }

        Hand.position = target;
    }
}
