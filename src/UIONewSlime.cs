/*
 * Shows a new slime emerging from copies of the previous floor's slime. The old copies pop in and
 * collapse to the centre behind a glow; then the new slime grows, moves to its slot, and the text
 * staggers in. Awake saves the layout positions that LateUpdate interpolates from. Initialise must
 * set Meta first, and Update sends the overlay back after Duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIONewSlime : UIOverlay
{
    public Color BackgroundColor = Color.blue;
    
    public const float Duration = 4f;
    public const float SpawnTime = 0.1f;
    public const float SplodeTime = 0.6f;
    public const float ZoomTime = 1.1f;
    
    public DynamicTextSet DynamicText;
    
    public SlimeMeta OldMeta, Meta;
    
    public Image[] OldSlimes;
    private Vector3[] origPositions;
    public Image NewSlime;
    private Vector3 newSlimePosition;
    public Graphic Glow;
    
    public RectTransform[] TextTransforms;
    
    public ColourStack UnderlayColour;
    private ColourStack.Instance underlayColour;
    public ColourStack OverlayColour;
    private ColourStack.Instance overlayColour;
    
    public void Awake()
    {
        base.Awake();

        origPositions = new Vector3[OldSlimes.Length];
        for (int i = 0; i < origPositions.Length; i++)
        {
            origPositions[i] = OldSlimes[i].transform.localPosition;
        }
        
        newSlimePosition = NewSlime.transform.localPosition;
        
        DynamicText.Initialise();
    }

    public void Initialise(SlimeMeta meta)
    {
        Meta = meta;
	    
	    Debug.LogError("TODO: put line back in");
	    
	    NewSlime.sprite = meta.Sprite;
        
        // Uses the floor below the new one; if that lookup gives null, the old copies get no
        // sprite and the tint starts from the new colour.
        OldMeta = Game.Instance.Slime.GetSlimeMeta(meta.FloorId - 1);
        
        for (int i = 0; i < OldSlimes.Length; i++)
        {
            OldSlimes[i].sprite = OldMeta != null ? OldMeta.Sprite : null;
        }
    }
    
    public void OnDisable()
    {
	    if (underlayColour != null)
	    {
		    UnderlayColour.RemoveInstance(ref underlayColour);
	    }

	    if (overlayColour != null)
	    {
		    OverlayColour.RemoveInstance(ref overlayColour);
	    }
    }

    public void Update()
    {
        float time = TimeSinceActivation;
        
        if (time > Duration)
        {
            SendBack();
        }
    }

    public void LateUpdate()
    {
	    base.LateUpdate();
	    
        float time = TimeSinceActivation;

        float glowScaleSum = 0f;
        
        for (int i = 0; i < OldSlimes.Length; i++)
        {
	        // Old copies pop in staggered across 0 to SpawnTime, each taking 0.8 of that window.
	        // They collapse between 0.1s and 0.6s, each taking 0.4 of it, and are hidden once
	        // their collapse ends. Example with 3 copies at 0.35s: copy 1 has t_local_end (0.5 -
	        // 0.3) / 0.4 = 0.5.
	        float t_local = GetTN(time, 0f, SpawnTime, 0.8f, i, OldSlimes.Length);
	        float t_local_end = GetTN(time, SpawnTime, SplodeTime, 0.4f, i, OldSlimes.Length);
	        
	        OldSlimes[i].gameObject.SetActive(t_local_end < 1f);
	        OldSlimes[i].transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.Clamp01(t_local));
	        OldSlimes[i].transform.localPosition = Vector3.Lerp(origPositions[i], Vector3.zero, Easing.PowerIn(0f, 1f, 4f, Mathf.Clamp01(t_local_end)));
		    
	        // Each copy adds a 1/count share that only grows once its own collapse is over, so the
	        // glow reaches full size as all copies merge; it is hidden from SplodeTime.
	        glowScaleSum += (1f / OldSlimes.Length) * Easing.BubbleEase2(0f, 1f, 1f, 3f, Mathf.Clamp01(t_local_end - 1f));
        }

        Glow.transform.localScale = Vector3.one * glowScaleSum;
        Glow.gameObject.SetActive(glowScaleSum > 0f && time < SplodeTime);

        var skew = SlimesRenderer.GetSquishScale(Meta, Time.time);
        // The new slime grows between 1.1s and 2.6s and shrinks over the last 0.5s, on top of its
        // per-frame squish.
        NewSlime.transform.localScale = skew.Z(1f) * Easing.BubbleEase2(0f, 1f, 1f, 5f, Mathf.InverseLerp(0.5f, 2f, time - SplodeTime)) * Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(-0.5f, 0f, time - Duration));
        
        // Until 3.5s the creature moves from the centre to its place; the tint is set throughout.
        if (time < ZoomTime + 2.4f)
        {
            // The ease runs between ZoomTime and ZoomTime + 1, so the slime rests at its saved
            // position from 2.1s.
            NewSlime.transform.localPosition = Vector3.Lerp(Vector3.zero, newSlimePosition, Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(0f, 1f, time - ZoomTime)));
        }

	    float w_time = Mathf.InverseLerp(-0.5f, 0f, time - SplodeTime);
	    var sliceColor = Color.Lerp(Meta.Color, Color.black, 0.2f);
        // Tint goes from the darkened old colour (the new one's for the first creature) to white
        // near SplodeTime, then to the darkened new colour around ZoomTime, fading out between
        // 3.5s and 4s.
        var color = Color.Lerp(Color.Lerp(Color.Lerp(OldMeta != null ? OldMeta.Color : Meta.Color, Color.black, 0.2f), Color.white, w_time).SetA(Mathf.InverseLerp(0f, 0.05f, time)),
            sliceColor.SetA(Mathf.InverseLerp(Duration, Duration - 0.5f, time)), Mathf.InverseLerp(-0.5f, 0.5f, time - ZoomTime));

        SetColour(OverlayColour, ref overlayColour, color);
        
        // Text stuff
        
        float text_time = time - 1.8f;
        for (int i = 0; i < TextTransforms.Length; i++)
        {
	        var rt = TextTransforms[i];
        
	        // Text lines stagger in from 1.8s, each taking half of a one-second window, and all
	        // shrink over the last 0.5s, staggered the same way.
	        float t_local = GetTN(text_time, 0f, 1f, 0.5f, i, TextTransforms.Length);
	        float t_local_end = GetTN(time, Duration - 0.5f, Duration, 0.5f, i, TextTransforms.Length);
	        
	        rt.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.Clamp01(t_local)) * Easing.PowerIn(1f, 0f, 2f, Mathf.Clamp01(t_local_end));
        }
        
        
        DynamicText.SetDynamic("Name", Meta.Name);
        DynamicText.SetDynamic("Description", Meta.Description);
        
        DynamicText.Push();
    }
}
