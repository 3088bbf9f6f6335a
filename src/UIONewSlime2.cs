/*
 * Plays a longer new-slime reveal. Panels cover the first SpawnTime; the slime then appears with
 * an Animator briefly enabled, and a glow and rays burst at GlowTime. The slime rises while text
 * and a scrolling coin grid come in, and near the end it flies to its floor in the tower. While
 * that floor exists, its own slime is hidden from SpawnTimeEnd and shown again in OnDisable. Audio
 * stages are derived each frame from the elapsed time rather than from stored events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIONewSlime2 : UIOverlay
{
    public Color OverlayColor = Color.clear;
    
    public const float Duration = 7f;
    public const float SpawnTime = 2f;
    public const float SpawnTimeEnd = 2.5f;
    public const float GlowTime = 2.65f;
    new public const float ZoomTime = 2.8f;
    public const float ZoomTimeEnd = 3.4f;
    public const float BGTime = 3.7f; 

    public DynamicTextSet DynamicText;
    
    [System.NonSerialized]
    public SlimeMeta Meta;
    
    [System.NonSerialized]
    public UITowerFloor Slice;
    
    public RectTransform RT_Slime;
    public ImageSkewed NewSlime;
    private Vector3 newSlimePosition;
    public Graphic Glow;
    public PanelAnimation Panels;
    
    public RectTransform[] TextTransforms;
    
    public ColourStack OverlayStack;
    public Image OverlayImage;
    private ColourStack.Instance overlayColour;

    public AudioSourceRandomizer[] Sound_Stages;
    public AudioSourceRandomizer Sound_Coin;
    private int audioId = 0;

    public Image[] GlowRays;
    public Image CoinImagePrefab;
    private List<Image> coinImages = new List<Image>();

    public Animator Animator;
    
    
    public void Awake()
    {
        base.Awake();

        newSlimePosition = RT_Slime.localPosition;
        
        CoinImagePrefab.gameObject.SetActive(false);
        
        // Twenty clones of the hidden prefab form the coin grid that LateUpdate lays out as 4
        // columns by 5 rows.
        for (int i = 0; i < 20; i++)
        {
            coinImages.Add(UnityExt.Instantiate(CoinImagePrefab, CoinImagePrefab.transform.parent, true, true));
        }
        
        DynamicText.Initialise();
    }

    public void Initialise(SlimeMeta meta)
    {
        Meta = meta;
        
        NewSlime.sprite = meta.Sprite;
        
        Panels.SetTarget(1f);
        Panels.SetTimer(0f);

        // Kept off here and in Update outside SpawnTime to SpawnTimeEnd, with the slime hidden
        // until SpawnTime.
        Animator.enabled = false;
        RT_Slime.gameObject.SetActive(false);

    }
    
    public void OnDisable()
    {		
	    if (OverlayStack != null && overlayColour != null)
	    {
		    OverlayStack.RemoveInstance(ref overlayColour);
	    }
	    
	    if (Slice != null)
	    {
		    Slice.Slime.gameObject.SetActive(true);
	    }
	    
	    Slice = null;
	    
    }

    public void Update()
    {
        float time = TimeSinceActivation;
        
        if (time > Duration)
        {
            SendBack();
        }
        
        Animator.enabled = time > SpawnTime && time < SpawnTimeEnd;
        RT_Slime.gameObject.SetActive(time > SpawnTime);
    }

    public void LateUpdate()
    {
	    base.LateUpdate();
	    
        var time = TimeSinceActivation;

        // Falls from 1 to 0 between 6.3s and 6.8s and scales the coins and glow out.
        float fadeInN = Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(-0.7f, -0.2f, time - Duration));
        
        // Fade and pull in Coins:
        
        for (int i = 0; i < coinImages.Count; i++)
        {
	        var rt = coinImages[i].rectTransform;
	        
	        // Time is cut into 0.2s steps, capped at 6.3s. Within a step each coin slides down one
	        // row height (1/5), then jumps back while its column offset swaps between 0.25 and
	        // 0.75 on alternating steps and rows, so the grid seems to scroll in a zigzag. After
	        // 6.3s localTime keeps growing and the coins slide on. Example: at 1.07s the step is
	        // 1.0 and localTime 0.07, so a coin in row 2 sits at y = 0.4 + 0.13 = 0.53 with x
	        // offset 0.75.
	        float timeInQuanta = Mathf.Floor(Mathf.Min(time, 6.3f) / 0.2f) * 0.2f;
	        
	        float localTime = time - timeInQuanta;
	        
	        int px = i % 4;
	        int py = i / 4;
	        
	        var blinkDirection = (Mathf.RoundToInt(timeInQuanta / 0.2f) % 2) == 0;
	        var anchorGoesRight = (((py % 2) == 0) == blinkDirection);

	        Vector2 anchor = new Vector2(
			    (1f / 4f) * (px + (anchorGoesRight ? 0.25f : 0.75f)), 
			    (1f / 5f) * py + ((1f / 5f) - localTime));
		    
	        rt.anchorMin = anchor;
	        rt.anchorMax = anchor;

	        // Lower coins (smaller anchor y) start growing first, from 3.7s plus half their y.
	        float scale = Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0, 0.3f, time - BGTime - 0.5f * anchor.y));
	        
		    rt.localScale = Vector3.one * scale * fadeInN;
		}
        
        // Blink

        bool blink = false;
        for (int i = 0; i < blinkTimes.Length; i++)
        {
	        // The blink sprite shows for 0.1s from each entry of blinkTimes.
	        blink |= (time >= blinkTimes[i] && time < blinkTimes[i] + 0.1f);
        }
        
        NewSlime.sprite = blink ? Meta.SpriteBlink : Meta.Sprite;
        
        
        var skew = SlimesRenderer.GetSquishScale(Meta, Time.time);
        float slimeSplodeN = Easing.BubbleEase(0.7f, 1f, 1f, 5f, Mathf.InverseLerp(0f, 1f, time - GlowTime));
        
        NewSlime.transform.localScale = skew.Z(1f) * Easing.PowerIn(1f, 0.25f, 2f, Mathf.InverseLerp(-0.5f, 0f, time - Duration)) * slimeSplodeN;

        
        
        if (time > SpawnTimeEnd)
        {
			// The tower floor is looked up once, and its resident slime is hidden while the moving
			// one stands in for it.
			if (Slice == null)
			{
				Slice = Game.Instance.GameUI.TowerUI.GetFloor(Meta.FloorId);
				
				if (Slice != null)
				{
					Slice.Slime.gameObject.SetActive(false);
				}
			}
	        
            if (time < 6.5f)
            {
	            // Before 6.5s the slime rises 200 units between ZoomTime and ZoomTimeEnd.
	            // Afterwards it eases toward the floor slime's world position, and the floor's
	            // Slimes object shows from 6.9s.
	            RT_Slime.localPosition = Vector3.Lerp(newSlimePosition, newSlimePosition + new Vector3(0f, 200f, 0f), Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(ZoomTime, ZoomTimeEnd, time)));
            }
            else if (Slice != null && Slice.Slimes != null)
            {
	            RT_Slime.position = Vector3.Lerp(RT_Slime.position, Slice.Slime.transform.position, Easing.StatefulPowerInOut(time - 6.5f, Time.deltaTime, 0.5f, 2f));
	            Slice.Slimes.gameObject.SetActive(time > 6.9f);
            }
        }
        
        // Text stuff
        
        float text_time = time - 3.1f;
        for (int i = 0; i < TextTransforms.Length; i++)
        {
	        var rt = TextTransforms[i];
        
	        float t_local = GetTN(text_time, 0f, 1f, 0.5f, i, TextTransforms.Length);
	        float t_local_end = GetTN(time, Duration - 0.5f, Duration, 0.5f, i, TextTransforms.Length);
	        
	        rt.gameObject.SetActive(t_local > 0f);
	        rt.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.Clamp01(t_local)) * Easing.PowerIn(1f, 0f, 2f, Mathf.Clamp01(t_local_end));
        }
        
        
        // The Glow
        float glowRateN = fadeInN * Easing.PowerInOut(1.3f, 1f, 2f, Mathf.InverseLerp(0.1f, 1.2f, time - GlowTime));

        for (int i = 0; i < GlowRays.Length; i++)
        {
	        var ray = GlowRays[i];
	        var rt = ray.rectTransform;
	        
	        // Each ray starts 0.02s after the previous one and is spaced 360/count degrees around.
	        // It spins at 10 degrees per second, with a sine wobble on its rotation and on each
	        // axis.
	        var scale = Vector3.one * (Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(GlowTime - 0.08f, GlowTime + 0.12f, time - i * 0.02f)) * glowRateN);

	        scale.x *= 1f + 0.3f * Mathf.Sin(time * 1f - i * 4.1f);
	        scale.y *= 1f + 0.3f * Mathf.Sin(time * 2f - i * 2.1f);
	        
	        rt.localScale = scale;

	        rt.localRotation = Quaternion.AngleAxis(10f * time + 3f * Mathf.Sin(time * 2f + i * 2) - i * 360 / GlowRays.Length, Vector3.forward);
        }

        Glow.transform.localScale = Vector3.one * (Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(GlowTime - 0.03f, GlowTime + 0.1f, time)) * glowRateN);
        
        
        Panels.gameObject.SetActive(time <= SpawnTime);

        SetColour(OverlayImage, time <= SpawnTime ? Color.clear : Color.Lerp(Color.white, Color.Lerp(Meta.Color, Color.black, 0.2f).SetA(Mathf.InverseLerp(Duration, Duration - 0.5f, time)), Mathf.InverseLerp(SpawnTime, SpawnTimeEnd, time)));

        
        // The stage index counts passed thresholds (1.8s, 2.1s, GlowTime, ZoomTime), then adds one
        // per 0.15s after ZoomTimeEnd; 3.7s gives 3 + 2 = 5. A sound plays only on frames where
        // the index rises, at most once per frame. Indices past Sound_Stages play the coin sound,
        // with a last argument falling from 1 at 4s to 0 at 7s.
        int soundStageId = -1;

        if (time > SpawnTime - 0.2f)
        {
	        soundStageId++;
        }
        
        if (time > SpawnTime + 0.1f)
        {
	        soundStageId++;
        }
        
        if (time > GlowTime)
        {
	        soundStageId++;
        }
        
        if (time > ZoomTime)
        {
	        soundStageId++;
        }
        if (time > ZoomTimeEnd)
        {
	        soundStageId += Mathf.FloorToInt((time - ZoomTimeEnd) / 0.15f);
        }

        if (soundStageId > audioId)
        {
	        if (soundStageId < Sound_Stages.Length)
	        {
		        Sound_Stages[soundStageId].PlayOrNull();
	        }
	        else
	        {
		        Sound_Coin.PlayOrNull(Vector3.zero, 0f, Mathf.InverseLerp(0f, - 3f, time - Duration));
	        }
            
        }

        audioId = soundStageId;
        
        DynamicText.SetDynamic("Name", Meta.Name);
        DynamicText.SetDynamic("Description", Meta.Description);
        DynamicText.SetDynamic("Rent", UIGame.StringifyValue(Number.Sixty * Meta.GetUnitIncomePerSecond(), false, 2));
        
        DynamicText.Push();
    }

    private static readonly float[] blinkTimes = {4.2f, 4.5f};
}
