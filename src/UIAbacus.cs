/*
 * Draggable row of beads on a curved rod. Dragging picks the bead nearest the pointer and moves it
 * along x, and EnforceSeparation pushes the neighbours ahead of it. Each LateUpdate re-runs
 * separation both ways, clamps every bead to MinLimit..MaxLimit, lifts it onto the curve from
 * GetLPosition, and layers a time-based wobble on the rotation captured in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAbacus : UIBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler,
    IPointerDownHandler
{
    public Transform[] WoodItems;
    Quaternion localRotation;
    public float Separation = 1f;
    public float MinLimit = -10f;
    public float MaxLimit = 10f;
    public float CurveAmount = 20f;
    public float CurveOffset = 5f;
    int dragItem = -1;

    public void Awake()
    {
        base.Awake();
        // Every bead reuses the first bead's starting rotation as its base, so WoodItems needs at
        // least one element.
        localRotation = WoodItems[0].localRotation;
    }

    /// <summary>
    /// For dir 1 it walks from index 1 up and raises each x to at least the previous bead's x +
    /// Separation. For dir -1 it walks from Length-2 down and lowers each x to at most x -
    /// Separation of the bead above. Example: with Separation 1, positions 0, 0.5, 3 and dir 1
    /// become 0, 1, 3.
    /// </summary>
    void EnforceSeparation(int dir)
    {
        int start = dir < 0 ? WoodItems.Length - 2 : 1;
        int end = dir < 0 ? -1 : WoodItems.Length;

        for (int i = start; i != end; i += dir)
        {
            var curr = WoodItems[i].localPosition;
            var next = WoodItems[i - dir].localPosition;

            if (dir < 0)
                curr.x = Mathf.Min(curr.x, next.x + Separation * dir);
            else
                curr.x = Mathf.Max(curr.x, next.x + Separation * dir);

            WoodItems[i].localPosition = curr;
        }
    }

    public void LateUpdate()
    {
        // The rightward pass runs last, so where both passes constrain a bead it decides.
        EnforceSeparation(-1);
        EnforceSeparation(1);

        for(int i = 0; i < WoodItems.Length; ++i)
        {
            var t = WoodItems[i];

            float x = t.localPosition.x;
            // The position is clamped, but the wobble below still uses the unclamped x.
            t.localPosition = GetLPosition(Mathf.Clamp(x, MinLimit, MaxLimit));

            float wobblePhase = (x / 100f) + Time.time;
            float zm = Time.time + Mathf.Sin(wobblePhase) * 0.7f;
            float t1 = (Mathf.Cos(wobblePhase) * 0.5f) + 0.5f;
            // The x-dependent phase makes each bead sway out of step. The last term yaws a bead by
            // 25 degrees per 300 units of x.
            t.localRotation = 
            Quaternion.AngleAxis(Mathf.Sin(zm * 1.5f + x / 200) * 6f, Vector3.right) *
            Quaternion.AngleAxis(t1 * 6f + Mathf.Pow(Mathf.Abs(Mathf.Sin(zm * 3.2f + x / 20f)),3f) * 3f , Vector3.forward) *
            Quaternion.AngleAxis(-25f * x / 300f, Vector3.up) * 
            localRotation;
        }

        float yt = Time.time + Mathf.Sin(Time.time / 2f) * 2f * 0.8f;

        var rect = (RectTransform)transform;
        // A fourth power of a sine stays in 0..1, so the bar bobs between 0 and 2 units up.
        rect.anchoredPosition = new Vector2(0f, Mathf.Abs(Mathf.Pow(Mathf.Sin(yt), 4f)) * 2f);
    }

    #region Drag
    public void OnPointerDown(PointerEventData eventData)
    {
        // This lets the drag begin on the first pointer movement.
        eventData.useDragThreshold = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        var worldPos = RayExt.ProjectTo(Camera.main.ScreenPointToRay(eventData.position), transform.position);

        // The bead with the smallest squared world distance to the projected pointer wins;
        // dragItem stays -1 only if WoodItems is empty.
        dragItem = -1;
        float minDistance = float.MaxValue;
        for(int i = 0; i < WoodItems.Length; ++i)
        {
            var w = WoodItems[i];
            float dist = (w.position - worldPos).sqrMagnitude;

            if (dist < minDistance)
            {
                minDistance = dist;
                dragItem = i;
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (dragItem >= 0)
        {
            var p0 = RayExt.ProjectTo(Camera.main.ScreenPointToRay(eventData.position - eventData.delta), transform.position);
            var p1 = RayExt.ProjectTo(Camera.main.ScreenPointToRay(eventData.position), transform.position);
            var move = p1 - p0;
            move = new Vector3(move.x, 0f, 0f);

            WoodItems[dragItem].position += move;

            // Only beads ahead of the motion are pushed here; LateUpdate settles the other side.
            int dir = (int)Mathf.Sign(move.x);
            if (dir != 0)
                EnforceSeparation(dir);
        }
    }
    #endregion

    public Vector3 GetLPosition(float x)
    {
        // Example: with the default limits the radius is 10, so y is 5 at x 0 and 25 at x ±10.
        float radius = (MaxLimit - MinLimit) / 2f;

        return new Vector3(x, CurveOffset + x * x / (radius * radius) * CurveAmount, 0f);
    }

    public void OnDrawGizmosSelected()
    {
        var parent = WoodItems[0].transform.parent;
        using (new GizmosExt.GizmosMatrix(parent.localToWorldMatrix)) {
            for(float f = MinLimit; f < MaxLimit; f += 50f)
            {
                float f0 = f;
                float f1 = f + 50f;

                Gizmos.DrawLine(GetLPosition(f0), GetLPosition(f1));
            }
        }
    }
}
