/*
 * Shows a details page for one slime floor, with previous and next buttons that step between
 * unlocked floors. Update rebuilds every text from the floor's SlimeMeta each frame. Delta moves
 * FloorId and records the step and its time, so the jar slides in from that side.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_Slimeopedia : DLG_MessageBox
{
    public DynamicTextSet DynamicText;

    public override void Activate()
    {
        // Clearing the step on open leaves the jar pivot centred instead of replaying the last
        // slide.
        changeDelta = 0;
        base.Activate();
    }

    public int FloorId;
    public void Initialise(int floorId)
    {
        FloorId = floorId;
    }

    public Button BTN_Previous;
    public Button BTN_Next;

    public Image Icon;

    public RectTransform RT_Jar;
    /// <summary>
    /// Step passed to the last Delta call; it multiplies the jar's pivot slide.
    /// </summary>
    private int changeDelta;
    private float changeTime = -1f;
    public float TimeSinceChange => UnityEngine.Time.time - changeTime;
    
    public void Awake()
    {
        base.Awake();
        DynamicText.Initialise();
    }
    public void Update()
    {
        // Previous appears only above floor 0 when the floor below is unlocked; Next appears only
        // when the floor above is unlocked.
        if (BTN_Previous != null) BTN_Previous.gameObject.SetActive(FloorId > 0 && Game.Instance.Slime.IsUnlocked(FloorId - 1));
        if (BTN_Next != null) BTN_Next.gameObject.SetActive(Game.Instance.Slime.IsUnlocked(FloorId + 1));

        if (RT_Jar != null)
        {
            Vector2 pivot = RT_Jar.pivot;
            // The pivot eases from 0.5 - 0.5 × step to 0.5 over 0.2 s; after Delta(1) it starts at
            // 0 and ends at 0.5.
            pivot.x = 0.5f + changeDelta * Easing.PowerOut(-0.5f, 0f, 2f, Mathf.InverseLerp(0f, 0.2f, TimeSinceChange));
            RT_Jar.pivot = pivot;
        }

        SlimeMeta meta = Game.Instance.Slime.GetSlimeMeta(FloorId);
        if (meta != null)
        {
            // Income per second times sixty gives the per-minute figures shown below.
            Number production = meta.GetIncomePerSecond() * Number.Sixty;
            WSlimeTower tower = Game.Instance.Slime;
            DynamicText.SetDynamic("Name", meta.Name);
            DynamicText.SetDynamic("Description", meta.Description);
            DynamicText.SetDynamic("Count", UIGame.StringifyValue(meta.SlimeCount, false, 3));
            DynamicText.SetDynamic("PIncome", UIGame.StringifyValue(production, false, 3));

            SliceCost cost = meta.Cost_SpawnSlime();
            // Floor 0 gets no text; higher floors describe cost, twins and production in terms of
            // the floor below.
            string text = FloorId <= 0 ? string.Empty : $"Cost 1 egg + {cost.ToString(4, true)} (x{UIGame.StringifyValue(meta.GetHatchingFactor(), false, 4)} twins)"+
            $"\nProduces {UIGame.StringifyValue(meta.GetProductionFactor() * Number.Sixty, false, 4)} {tower.GetSlimeMeta(FloorId - 1).Name} per minute" +
                $"\nHatch level: {meta.HatchLevel} Production Level: {meta.ReproLevel}"+

                $"\n\nIn total they produce {UIGame.StringifyValue(production, false, 4)} {tower.GetSlimeMeta(FloorId - 1).Name} per minute\n\n";
            DynamicText.SetDynamic("Text", text);

            if (Icon != null)
                Icon.sprite = meta.Sprite;
        }

        DynamicText.Push();
    }

    public void Delta(int delta)
    {
        Initialise(FloorId + delta);
        changeDelta = delta;
        changeTime = UnityEngine.Time.time;
    }
}
