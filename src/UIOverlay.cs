/*
 * Base for timed overlays. Activate registers the overlay in the static active list, holds a
 * Scene.Busy and requests a music silence, which LateUpdate starts on the first frame with
 * positive elapsed time; Deactivate undoes all three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIOverlay : UIPage
{
	public static bool IsAnyActive => activeOverlays.Count > 0;

	public static List<UIOverlay> activeOverlays = new List<UIOverlay>();
	
	protected AudioManager.SilenceInstance musicSilence;
	
	private Scene.Busy busy;
	private bool reqMusicSilence;

	public override void Activate()
	{
		activeOverlays.Add(this);
		
		base.Activate();
		
		busy = new Scene.Busy(40);
		reqMusicSilence = true;
	}

	public override void Deactivate()
	{
		busy.Dispose();
		
		base.Deactivate();
		
		activeOverlays.Remove(this);
		
		if (musicSilence != null)
		{
			Singleton<Scene>.Instance.AudioManager.EndSilence(ref musicSilence, 0.5f);
		}
	}
	
	public void LateUpdate()
	{
		if (TimeSinceActivation > 0f && reqMusicSilence)
		{
			if (musicSilence == null)
			{
				musicSilence = Singleton<Scene>.Instance.AudioManager.BeginSilence(float.MaxValue, 0.3f, 1f);
			}
			
			reqMusicSilence = false;
		}
	}
	
	protected void SetColour(ColourStack stack, ref ColourStack.Instance instance, Color color)
	{
		// The instance is created lazily on the first colour with alpha above zero and kept with
		// unlimited Duration; later clear colours only retint it.
		if (color.a > 0f && instance == null)
		{
			instance = stack.AddInstance(Color.clear, 0f, 0f, 0f);
			instance.Duration = float.MaxValue;
		}
	
		if (instance != null)
		{ 
			instance.Tint = color;
		}
	}

	protected void SetColour(Image stack, Color color)
	{
		if (stack != null)
		{ 
			stack.color = color;
			stack.gameObject.SetActive(color.a > 0f);
		}
    }

	protected float GetTN(float time, float fromT, float toT, float zoomDurN, int id, int count)
	{
		// Item id starts at (1 - zoomDurN) * id/(count - 1) of the window and spans zoomDurN of
		// it; the result is unclamped.
		float amtN = (float) id / (count - 1);
		
		return ((time - fromT) / (toT - fromT) - Mathf.Lerp(0f, 1f - zoomDurN, amtN)) / zoomDurN;
	}
}
