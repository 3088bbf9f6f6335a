/*
 * Runs a timed frog evolution overlay. Initialise borrows a FrogAnim by reparenting it under
 * FrogPivot and saving its parent and local pose; LateUpdate animates it plus the item, production
 * and colour layers from TimeSinceActivation; the pose is returned at ZoomTime or by Unbind.
 * Update commits the evolution from EvoTime on and sends the overlay back after Duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOEvoFrog : UIOverlay
{
	public const float Duration = 7f;
	public const float EvoTime = 2f;
	public const float SlideTime = 3.5f;
	public const float ProdTime = 4f;
	public const float ZoomTime = 6.5f;
	
	public DynamicTextSet DynamicText;
    
	private Transform frogParent;
	private FrogAnim frog;
	private Vector3 frogPos;
	private Quaternion frogRot;
	private Vector3 frogScale;
	public Transform FrogPivot;
	public Image IMG_Producing;
	public RectTransform RT_FrogArea, RT_ProdArea;
    public RectTransform[] Items;
    
    public ColourStack OverlayColour;
    private ColourStack.Instance overlayColour;
    public ColourStack OverlayEffect;
    private ColourStack.Instance overlayEffect;
    
    public AudioSourceRandomizer Sound_FrogRibbit, Sound_FrogEvo;
    public AudioSourceRandomizer Sound_FrogBubble;
    public AudioSourceRandomizer Sound_Production;
    
    private SlimeMeta prodSlime;
    private int soundId;
    
    public void Awake()
    {
	    base.Awake();
	    
	    DynamicText.Initialise();
    }
    
    public void Initialise(FrogAnim _frog)
    {
	    // Unbind first returns any frog held from an earlier call before its pose is saved again.
	    Unbind();
	    
	    frog = _frog;
    	
    	// LateUpdate eases this pivot value from 1 toward 0 starting at SlideTime, so the slide
    	// starts from 1.
    	RT_FrogArea.pivot = RT_FrogArea.pivot.OY(1);

    	var frogTransform = frog.transform;
    	
    	frogPos = frogTransform.localPosition;
    	frogRot = frogTransform.localRotation;
    	frogScale = frogTransform.localScale;
    	frogParent = frogTransform.parent;

    	frogTransform.SetParent(FrogPivot, true);
    	
    	var pos = frogTransform.position;
        pos.z = FrogPivot.position.z;
        frogTransform.position = pos;


        var game = Game.Instance;
        
        // The produced slime is the one after the highest spawn id, or null past the end of
        // SlimeMetas, which hides the production area. Example: max spawn id 3 gives prodId 4,
        // kept only if SlimeMetas has at least 5 entries.
        int prodId = game.Larvae.GetMaxSpawnId() + 1;
        prodSlime = (prodId < game.Slime.SlimeMetas.Length)
            ? game.Slime.GetSlimeMeta(prodId) : null;

        if (prodSlime != null)
        {
            IMG_Producing.sprite = prodSlime.Sprite;
        }
    }

    public override void Activate()
    {
	    soundId = 0;
	    
	    base.Activate();
    }

    public override void Disable()
    {
	    if (overlayColour != null)
	    {
		    OverlayColour.RemoveInstance(ref overlayColour);
	    }

	    if (overlayEffect != null)
	    {
		    OverlayEffect.RemoveInstance(ref overlayEffect);
	    }
	    
	    Unbind();
	    
	    base.Disable();
    }

    public void Unbind()
    {
	    // If LateUpdate already reparented the frog at ZoomTime, frogParent is null and only the
	    // local pose is reset.
	    if (frog != null)
	    {
		    var frogTransform = frog.transform;
		    
		    if (frogParent != null)
		    {
			    frogTransform.SetParent(frogParent, false);
			    frogParent = null;
		    }
    	
		    frogTransform.localPosition = frogPos;
		    frogTransform.localRotation = frogRot;
		    frogTransform.localScale = frogScale;
    	
		    frog = null;
	    }
    }

    public void Update()
    {
	    float time = TimeSinceActivation;
	    
	    if (time >= EvoTime)
	    {
		    var game = Game.Instance;
		    
		    game.Larvae.CommitEvolution();
	    }
	    
	    if (time > Duration)
	    {
		    SendBack();
	    }
	    else if (musicSilence != null && time > ZoomTime - 1.5f)
	    {
		    Singleton<Scene>.Instance.AudioManager.EndSilence(ref musicSilence, 2f);
	    }
    }

    public void LateUpdate()
    {
	    base.LateUpdate();

	    float time = TimeSinceActivation;
	    
	    if (frog != null)
	    {
		    var frogTransform = frog.transform;
        
		    // Yaw eases from 15 toward 10 degrees before the 1.85s jump and from -15 toward -10
		    // after it, with the outer ease switching between the two over 0.2s.
		    float jumpTimeN = 1.85f;
		    
		    var angle = Quaternion.AngleAxis
		    (
			    Easing.PowerInOut(
				    Easing.PowerIn(15f, 10f, 2f,  Mathf.InverseLerp(0.5f, jumpTimeN, time)),
				    Easing.PowerOut(-15f, -10f, 2f, Mathf.InverseLerp(jumpTimeN, Duration, time)),
				    3f,
				    Mathf.InverseLerp(jumpTimeN, jumpTimeN + 0.2f, time)
				    ), 
			    
			    Vector3.up);
        

		    if (time < 1f)
		    {
			    float amt = Easing.StatefulPowerInOut(time, Time.deltaTime, 0.5f, 2f);
        
			    frogTransform.localPosition = Vector3.Lerp(frogTransform.localPosition, Vector3.zero, amt);
			    frogTransform.localRotation = Quaternion.Lerp(frogTransform.localRotation, Quaternion.identity * angle, amt);
			    frogTransform.localScale = Vector3.Lerp(frogTransform.localScale, Vector3.one, amt);
		    }
		    else if (time < ZoomTime)
		    {
			    frogTransform.localPosition = Vector3.zero;
			    frogTransform.localRotation = Quaternion.identity * angle;
        
			    // t counts from the jump. Example t = 0.25: the decay factor is 0.5, so xScale
			    // stays within 1 ± 0.05, stretching y while x and z shrink by its inverse; from t
			    // = 0.5 the wobble is gone.
			    float t = Mathf.Max(0f, time - jumpTimeN);

			    float scale = Easing.BubbleEase2(1f, 1.2f, 1f, 3f, Mathf.InverseLerp(0f, 1f, t));

			    float xScale = 1f + 0.1f * Mathf.Sin(t * 30f) * Mathf.InverseLerp(0.5f, 0f, t);

			    frogTransform.localScale = new Vector3(1f / xScale, xScale, 1f / xScale) * scale;
			    		    
		    }
		    else
		    {
			    // The frog goes back under its original parent keeping its world pose, then eases
			    // toward its saved local pose.
			    if (frogParent != null)
			    {
				    frogTransform.SetParent(frogParent, true);
				    frogParent = null;
			    }
			    
			    float amt = Easing.StatefulPowerInOut(time - ZoomTime, Time.deltaTime, 0.5f, 2f);
        
			    frogTransform.localPosition = Vector3.Lerp(frogTransform.localPosition, frogPos.XY().Z(FrogPivot.position.z), amt);
			    frogTransform.localRotation = Quaternion.Lerp(frogTransform.localRotation, frogRot, amt);
			    frogTransform.localScale = Vector3.Lerp(frogTransform.localScale, frogScale, amt);

		    }
		    
		    // Items, updated only while a frog is bound, pop in 0.1s apart after EvoTime and
		    // shrink out in reverse order: item 0 from 6.4s to 6.7s, item 2 from 6.2s to 6.5s.
		    for (int i = 0; i < Items.Length; i++)
		    {
			    float a_time = Mathf.InverseLerp(0f, 1f, time - (EvoTime + i * 0.1f));
			    float d_time = Mathf.InverseLerp(-0.6f, -0.3f, time - (Duration - i * 0.1f));
				    
			    Items[i].localScale = Vector3.one * Easing.BubbleEase2(0f, 1f, 1f, 5f, a_time) * Easing.BackIn(1f, 0f, 0.2f, d_time);
			    Items[i].gameObject.SetActive(a_time > 0f && d_time < 1f);
		    }
	    }


	    if (prodSlime != null)
	    {
		    RT_FrogArea.pivot = RT_FrogArea.pivot.OY(Easing.PowerInOut(1f, 0f, 3f, Mathf.InverseLerp(0f, 0.8f, time - SlideTime)));
		    
		    RT_ProdArea.gameObject.SetActive(time > ProdTime);
		    
		    RT_ProdArea.localScale = Vector3.one * Easing.BubbleEase2(0f, 1f, 0.2f, 5f, Mathf.InverseLerp(0f, 1f, time - ProdTime)) * Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(-0.6f, -0.3f, time - Duration));
		    IMG_Producing.transform.localScale = SlimesRenderer.GetSquishScale(prodSlime, Time.time).Z(1f);
	    }
	    else
	    {
		    RT_ProdArea.gameObject.SetActive(false);
	    }
	    
	    
	    DynamicText.SetDynamic("EvolutionId", Game.Instance.Larvae.Evolution + 1);
	    DynamicText.Push();
	    
	    
	    // Audio
	    if (soundId == 0 && TimeSinceActivation > 0.2f)
	    {
		    // soundId only moves forward, so each cue plays once per activation, at 0.2s, 1.7s,
		    // 2.3s and ProdTime.
		    soundId++;
		    Sound_FrogRibbit.PlayOrNull();
	    }
	    
	    if (soundId == 1 && TimeSinceActivation > EvoTime - 0.3f)
	    {
		    soundId++;
		    Sound_FrogEvo.PlayOrNull();
	    }
	    if (soundId == 2 && TimeSinceActivation > 2.3f)
	    {
		    soundId++;
		    Sound_FrogBubble.PlayOrNull();
	    }
	    if (soundId == 3 && TimeSinceActivation > ProdTime)
	    {
		    soundId++;
		    Sound_Production.PlayOrNull();
	    }
	    
	    
	    // The white layer fades in over 0.5s and turns clear at EvoTime; the effect layer ramps in
	    // from 1.8s and fades out between ZoomTime and 7s.
	    SetColour(OverlayColour, ref overlayColour, time < EvoTime ? Color.white.SetA(Mathf.InverseLerp(0f, 0.5f, time)) : Color.clear);
	    
	    SetColour(OverlayEffect, ref overlayEffect, Color.white.SetA(Mathf.InverseLerp(-0.2f, 0f, time - EvoTime) * Mathf.InverseLerp(0.5f, 0f, time - ZoomTime)));
    }
}
