/*
 * Fades a white overlay in by 0.8s, then runs a cycling fill until Duration and sends the overlay
 * back.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIOTimeWarp : UIOverlay
{
	public const float Duration = 2.2f;
    
    public Image Fill, Overlay;
    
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

	    if (TimeSinceActivation < 0.8f)
	    {
		    float amt = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(0.5f, 0.8f, TimeSinceActivation));
		    
		    Fill.enabled = false;
		    Overlay.color = Color.Lerp(Color.clear, Color.white, amt);
	    }
	    else
	    {
		    // n falls from 1 to 0 over 1.5s to 2.2s, so the fill wraps five times; n = 0.5 gives
		    // fill 0.5 and overlay alpha lerp(0.5, 2/3, 0.4) ≈ 0.57.
		    float n = Mathf.Lerp(1f, 0f, Mathf.InverseLerp(1.5f, Duration, TimeSinceActivation));
		    float amt = n * 5f;
		    
		    Fill.enabled = true;
		    Fill.fillAmount = amt % 1f;

		    Fill.color = Color.white.SetA(1f / 3f) * 0.4f;
		    Overlay.color = Color.white.SetA(Mathf.Lerp(n, Mathf.Floor(amt) / 3f, 0.4f));
	    }
    }
}
