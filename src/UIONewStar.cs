/*
 * Shows a star for Duration seconds, then flies it into its slot among the tower's top stars.
 * Deactivate reports StarId to the coordinator, so Initialise must set it before activation.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIONewStar : UIOverlay
{
	public const float Duration = 5f;
	public const float ZoomTime = 4f;

	
	public DynamicTextSet DynamicText;
    
    [System.NonSerialized]
    public int StarId;

    public Image IMG_Star, IMG_Glow;
    public Image IMG_RayPrefab;
    public AudioSource Overlay_Star;

	private Vector3 starPos;
	
    public void Awake()
    {
    	base.Awake();
    	
    	starPos = IMG_Star.transform.localPosition;
    }
    
    public void Initialise(int starId)
    {
	    StarId = starId;
	    
	    DynamicText.Require();
    }
    
    public override void Activate()
    {
	    if (Overlay_Star != null)
	    {
		    Overlay_Star.Play();
	    }
	    
	    base.Activate();
    }

    public override void Deactivate()
    {
	    base.Deactivate();
	    
	    var game = Game.Instance;
	    
	    game.Coordinator.NotifyStar(StarId);
    }
    
    public void Update()
    {
	    if (TimeSinceActivation > Duration)
	    {
		    SendBack();
		    return;
	    }
    }
    
    public void LateUpdate()
    {
	    base.LateUpdate();

	    var game = Game.Instance;

	    var topStars = game.GameUI.TowerUI.Stars;
	    var topStar = topStars.GetStar(StarId);

	    // Resetting to starPos each frame makes the lerp run from the fixed start instead of
	    // compounding. Between ZoomTime and Duration, n goes from 0 to 1, moving the star onto the
	    // top star and shrinking it to 0.6.
	    IMG_Star.transform.localPosition = starPos;
	    float n = Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(ZoomTime, Duration, TimeSinceActivation));
	    IMG_Star.transform.position = Vector3.Lerp(IMG_Star.transform.position, topStar.transform.position, n);
	    IMG_Star.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.6f, n);
    }
}
