/*
 * Drives the main camera from a weighted stack of source cameras, then layers timed offset,
 * rotation and FOV modifications plus shake on top. It also tracks overlay and opaque UI
 * registrations to decide which cameras are enabled. The viewport is fitted to the first active
 * UICameraBounds, and the view is pitched to re-center it vertically. UpdateCamera applies these
 * in order: summed view, modifications, shake, enabled flags, bounds, then re-centering and
 * culling mask.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	[System.Serializable]
	public struct CameraSummation
	{
		public Vector3 Position, Look, Up;
		public float OrthoSize;
		public Rect ViewportRect;
		public Color BackgroundColor;

		/// <summary>
		/// Adds this camera's pose, weighted by amnt, to the running sum. The look point lies along
		/// forward at distance height/|forward.y|, with that divisor clamped to 0.3..1. A camera 10
		/// units up looking straight down aims 10 units ahead, and shallow angles cap at about 33
		/// units. The OrthoSize field accumulates field of view.
		/// </summary>
		public static CameraSummation Aggregate(CameraSummation res, Camera camera, float amnt)
		{
			var camPos = camera.transform.position;
			var camFwd = camera.transform.forward;
			var camLook = camera.transform.TransformPoint(Vector3.forward * camPos.y / Mathf.Clamp(Mathf.Abs(camFwd.y), 0.3f, 1));
			float camFov = camera.fieldOfView;
			var camViewportRect = RectEx.Lerp(new Rect(0, 0, 0, 0), camera.rect, amnt);
			var shake = camera.GetComponent<CameraShake>();
			if (shake != null)
			{
				camPos += shake.GetShake(Time.time);
			}

			res.Position += camPos * amnt;
			res.Look += camLook * amnt;
			res.Up += camera.transform.TransformDirection(Vector3.up) * amnt;
			res.OrthoSize += camFov * amnt;
			res.ViewportRect = RectEx.Add(res.ViewportRect, camViewportRect);
			res.BackgroundColor += camera.backgroundColor * amnt;
			return res;
		}

		/// <summary>
		/// Background color is summed but is not applied here.
		/// </summary>
		public void Apply(Camera camera)
		{
			var t = camera.transform;
			t.position = Position;
			t.LookAt(Look, Up);
			camera.fieldOfView = OrthoSize;
			camera.rect = ViewportRect;
		}
	}
	public class CameraSummationStack : SummationStack<Camera, CameraSummation>
	{
		/// <summary>
		/// Blend weights follow a power-3 ease-in-out of the stack's progress value.
		/// </summary>
		public CameraSummationStack() : base(CameraSummation.Aggregate, l => Easing.PowerInOut(0, 1, 3, l)) { }
	}

	public CameraShake CameraShake;
	public Camera ClearCamera;
	public Camera MainCamera;
	public Camera UICamera;
	public Camera OverlayCamera;
	public UICameraBounds[] CameraBounds;

	public Color RequiredClearColour = Color.black;
	int clearRequiredCount = 0;

	public float BoundsCorrectionFactor = 1f;
	public float BoundsCorrectionRate = 10;

	[System.Serializable]
	public class Modification
	{
		public float StartTime, DurationIn, DurationOut;
		public float FOV;
		public Vector3 Offset;
		public Quaternion Rotation;
	}
	List<Modification> modifications = new List<Modification>();

	public Modification BeginModification()
	{
		return BeginModification(Vector3.zero, Quaternion.identity, 0, float.MaxValue);
	}

	public Modification BeginModification(Vector3 delta, Quaternion rotation, float durIn, float durOut)
	{
		var mod = new Modification() {
			Offset = delta,
			Rotation = rotation,
			DurationIn = durIn,
			DurationOut = durOut,
			StartTime = Time.time,
		};
		modifications.Add(mod);
		return mod;
	}

	/// <summary>
	/// Keeps the current fade-out fraction t while switching to the new duration. StartTime is
	/// shifted so that the elapsed out-time equals t times the new duration, which keeps the
	/// weight, 1−t, continuous. A modification from the parameterless BeginModification has
	/// DurationOut MaxValue, so t is near 0 and it fades from full strength.
	/// </summary>
	public void EndModification(ref Modification modification, float duration=0)
	{
		float t = Mathf.Clamp01((Time.time - modification.StartTime - modification.DurationIn) / modification.DurationOut);
		modification.DurationOut = duration;
		modification.StartTime = Time.time - modification.DurationIn - t * modification.DurationOut;
		modification = null;
	}
	
	List<MonoBehaviour> overlays = new List<MonoBehaviour>();
	List<MonoBehaviour> opaqueOverlays = new List<MonoBehaviour>();
	List<MonoBehaviour> opaqueUIs = new List<MonoBehaviour>();

	public CameraSummationStack Summation = new CameraSummationStack();

	public bool HasOverlays { get { return overlays.Count > 0; } }
	public void NotifyOverlay(MonoBehaviour item, bool enabled)
	{
		// Adding or removing twice does nothing. Only enabling activates the overlay camera;
		// UpdateCamera turns it off once this list and the opaque one are empty.
		if (overlays.Contains(item) != enabled)
		{
			if (enabled) overlays.Add(item);
			else overlays.Remove(item);

			if (enabled) OverlayCamera.gameObject.SetActive(true);
		}
	}

	public bool HasOpaqueOverlays { get { return opaqueOverlays.Count > 0; } }
	public void NotifyOpaqueOverlay(MonoBehaviour item, bool enabled)
	{
		if (opaqueOverlays.Contains(item) != enabled)
		{
			if (enabled) opaqueOverlays.Add(item);
			else opaqueOverlays.Remove(item);

			if (enabled) OverlayCamera.gameObject.SetActive(true);
		}
	}

	public bool HasOpaqueUI { get { return opaqueUIs.Count > 0; } }
	/// <summary>
	/// Opaque UI only disables the main camera; unlike the overlay lists, it does not touch the
	/// overlay camera.
	/// </summary>
	public void NotifyOpaqueUI(MonoBehaviour item, bool enabled)
	{
		if (opaqueUIs.Contains(item) != enabled)
		{
			if (enabled) opaqueUIs.Add(item);
			else opaqueUIs.Remove(item);
		}
	}

	/// <summary>
	/// The main camera runs only if there is no opaque UI, no opaque overlay, and the first active
	/// bounds rect has nonzero area. The UI camera is hidden only by opaque overlays.
	/// </summary>
	public void UpdateCameraEnableds()
	{
		UICameraBounds bounds = null;
		for (int i = 0; i < CameraBounds.Length; i++)
		{
			if (CameraBounds[i].isActiveAndEnabled)
			{
				bounds = CameraBounds[i];
				break;
			}
		}
		bool enableMainCam = true;
		if (bounds != null && bounds.isActiveAndEnabled)
		{
			bounds.UpdateBounds();
			var rect = bounds.CurrentRect;
			enableMainCam = rect.width > 0 && rect.height > 0;
		}
		if (MainCamera != null)
			MainCamera.enabled = opaqueUIs.Count == 0 && opaqueOverlays.Count == 0 && enableMainCam;
		if (UICamera != null)
			UICamera.enabled = opaqueOverlays.Count == 0;
	}

	float camCenterY = 0.5f;

	public void UpdateBounds()
	{
		if (MainCamera == null) return;

		UICameraBounds bounds = null;
		for (int i = 0; i < CameraBounds.Length; i++)
		{
			if (CameraBounds[i].isActiveAndEnabled)
			{
				bounds = CameraBounds[i];
				break;
			}
		}
		if (CameraBounds != null && MainCamera.isActiveAndEnabled)
		{
			Rect currentRect = new Rect(0, 0, 1, 1), fullRect = new Rect(0, 0, 1, 1);
			if (bounds != null)
			{
				fullRect = bounds.FullRect;
				currentRect = bounds.CurrentRect;
			}
			// Keeps the viewport at least 8 pixels tall.
			currentRect.height = Mathf.Max(currentRect.height, 8.0f / Screen.height); // max camera size issue fix
			MainCamera.rect = currentRect;
			// Scales the FOV that was set earlier in the frame by the shown fraction of the full
			// rect. For example, half the height halves the FOV.
			MainCamera.fieldOfView *= currentRect.height / fullRect.height;
		}
	}

	/// <summary>
	/// Reference count; calls must come in enable/disable pairs. When the count rises from zero,
	/// the main camera clears to the clear camera's color and the clear camera takes
	/// RequiredClearColour. When it returns to zero, the colors are swapped back.
	/// </summary>
	public void NotifyClearRequired(bool enable)
	{
		bool wasCleared = clearRequiredCount > 0;
		clearRequiredCount += enable ? 1 : -1;
		bool isCleared = clearRequiredCount > 0;

		if (isCleared && !wasCleared)
		{
			MainCamera.clearFlags = CameraClearFlags.SolidColor;
			MainCamera.backgroundColor = ClearCamera.backgroundColor;
			ClearCamera.backgroundColor = RequiredClearColour;
		}
		if (!isCleared && wasCleared)
		{
			ClearCamera.backgroundColor = MainCamera.backgroundColor;
			MainCamera.clearFlags = CameraClearFlags.Nothing;
		}
	}

	public void PushCamera(Camera camera, float delay=0, float duration=0.5f)
	{
		// On the very first frame of a level, the requested delay is replaced by -10.
		if (Time.timeSinceLevelLoad == 0) delay = -10;

		Summation.Add(camera, delay, duration, 0);
	}

	public void PopCamera(Camera camera, float delay = 0, float duration=-1)
	{
		Summation.Remove(camera, delay, duration);
	}

	public Camera GetFirstCamera()
	{
		return Summation.Items[0].Value;
	}

	public void UpdateCamera()
    {
		var value = Summation.GetValue();

		if (value.ViewportRect.width > 0 && MainCamera != null)
		{
			var cam = MainCamera;
			value.Apply(cam);
			Vector3 modOffset = Vector3.zero;
			Quaternion modRot = Quaternion.identity;
			for (int i = 0; i < modifications.Count; i++)
			{
				var mod = modifications[i];
				var time = Time.time - mod.StartTime;
				if (time > mod.DurationIn + mod.DurationOut)
				{
					modifications.RemoveAt(i--);
				}
				else
				{
					float amnt = 1;
					if (mod.DurationIn < float.MaxValue)
						amnt *= Mathf2.Unlerp(0, mod.DurationIn, time);
					if (mod.DurationOut < float.MaxValue)
						amnt *= Mathf2.Unlerp(mod.DurationOut, 0, time - mod.DurationIn);
					amnt = Easing.PowerInOut(0, 1, 2, amnt);

					modOffset += mod.Offset * amnt;
					modRot *= Quaternion.Lerp(Quaternion.identity, mod.Rotation, amnt);
					cam.fieldOfView += mod.FOV * amnt;
				}
			}
			cam.transform.position += modOffset;
			cam.transform.rotation = modRot * cam.transform.rotation;

			if (CameraShake != null)
			{
				cam.transform.position += CameraShake.GetShake(Time.time);
			}
		}

		UpdateCameraEnableds();
		UpdateBounds();

		if (value.ViewportRect.width > 0 && MainCamera != null && MainCamera.isActiveAndEnabled)
		{
			var cam = MainCamera;
			// Target center lies between the screen middle and the viewport center. For example,
			// factor 0.5 with center 0.75 gives 0.625. A rate above 100 snaps straight to it.
			float target = Mathf.Lerp(0.5f, cam.rect.center.y, BoundsCorrectionFactor);
			if (BoundsCorrectionRate > 100f)
				camCenterY = target;
			else
				camCenterY = Easing.PowerOut(camCenterY, target, 1, Mathf.Clamp01(Time.deltaTime * BoundsCorrectionRate));

			float prc = (camCenterY - cam.rect.center.y) / cam.rect.height;
			// Pitch equals asin of the offset in viewport heights times the FOV in radians. Offset
			// −0.5 with FOV 60° gives about −31.6°.
			float rot = Mathf.Asin(prc * cam.fieldOfView * Mathf.Deg2Rad) * Mathf.Rad2Deg;
			cam.transform.rotation = cam.transform.rotation * Quaternion.AngleAxis(rot, Vector3.right);

			Camera first = GetFirstCamera();
			if (first != null)
			{
				// The culling mask comes from the camera at the bottom of the summation stack.
				cam.cullingMask = first.cullingMask;
			}
		}

		// This runs every frame, so the overlay camera is disabled once no overlays, opaque or not,
		// remain.
		OverlayCamera.gameObject.SetActive(HasOverlays || HasOpaqueOverlays);
	}

	public void Shake(float intensity, float duration)
	{
		Shake(intensity, duration, Vector3.zero);
	}

	public void Shake(float intensity, float duration, Vector3 swing)
	{
		if (CameraShake != null)
		{
			CameraShake.Shake(intensity, duration, swing);
		}
	}

	/// <summary>
	/// Converts through screen space: a UI-camera world point is projected to the screen, then cast
	/// as a ray from the main camera and taken at depth.
	/// </summary>
	public Vector3 UIToMain(Vector3 uipos, float depth=10)
	{
		var screenPos = UICamera.WorldToScreenPoint(uipos);
		return MainCamera.ScreenPointToRay(screenPos).AtDistance(depth);
	}

	public Vector3 MainToUI(Vector3 mainPos, float depth=10)
	{
		var screenPos = MainCamera.WorldToScreenPoint(mainPos);
		return UICamera.ScreenPointToRay(screenPos).AtDistance(depth);
	}
}
