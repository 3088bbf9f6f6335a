/*
 * Animates bursts of resource visuals that appear at a point, bounce, drift on curved swings and
 * fly to the first active resource pivot, then pulse it and play a collect sound. Callers build a
 * ZoomInitData with its chained setters and pass it to AddInstance. AddInstance expands it into
 * one InstanceGroup of timed Instances, taking visuals from per-prefab pools or instantiating
 * them. LateUpdate advances every started instance each frame, returns finished visuals to their
 * pool and drops emptied groups. Awake must run before AddInstance because it allocates the pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ResourceZoomer : MonoBehaviour
{
    /// <summary>
    /// Launch settings for one burst: StartTime to HitTime is the zoom and bounce phase, HitTime to
    /// EndTime spreads out the arrivals, and P0 to P1 is the line that start points are laid along.
    /// Setters mutate the struct and return it, so calls can chain on a temporary.
    /// </summary>
    [Serializable]
    public struct ZoomInitData
    {
        public float StartTime;
        public float HitTime;
        public float EndTime;

        public Camera ReferenceCamera;
        public Vector3 P0;
        public Vector3 P1;

        public Vector3 Spread;
        public Vector3 Swing;
        public Vector3 BounceOffset;
        public Vector3 BounceSpread;

        public Transform VisualsOverride;

        public int Count;

        /// <summary>
        /// Shared defaults: a one-second burst from now, one instance, unit swing spread and bounce
        /// spread (1, 0, 1), which leaves bounces on unless SetBounce clears them.
        /// </summary>
        private ZoomInitData(bool d)
        {
            StartTime     = Time.time;
            HitTime       = Time.time + 0.5f;
            EndTime       = Time.time + 1.0f;
            ReferenceCamera   = null;
            P0 = P1         = Vector3.zero;
            Spread        = Vector3.one;
            Swing         = Vector3.zero;
            BounceOffset  = Vector3.zero;
            BounceSpread  = new Vector3(1f, 0f, 1f);
            VisualsOverride = null;
            Count         = 1;
        }

        public ZoomInitData(Camera camera, Vector3 wpos) : this(false)
        {
            ReferenceCamera = camera;
            P0 = P1 = wpos;
        }

        public ZoomInitData(Camera camera, Transform transform) : this(camera, transform, Vector3.zero) { }
        /// <summary>
        /// Picks whichever of the UI, overlay and main cameras shares the transform's layer,
        /// checked in that order. When that camera differs from the reference camera, the offset
        /// point is carried through screen space so it lands on the same screen spot in the
        /// reference camera's world.
        /// </summary>
        public ZoomInitData(Camera camera, Transform transform, Vector3 offset) : this(false)
        {
            ReferenceCamera = camera;

            var cameraManager = Scene.Instance.CameraManager;
            var layer = transform.gameObject.layer;
            Camera sourceCamera = null;

            if (cameraManager.UICamera.gameObject.layer == layer)
            {
                sourceCamera = cameraManager.UICamera;
            }
            else if (cameraManager.OverlayCamera.gameObject.layer == layer)
            {
                sourceCamera = cameraManager.OverlayCamera;
            }
            else if (cameraManager.MainCamera.gameObject.layer == layer)
            {
                sourceCamera = cameraManager.MainCamera;
            }

            var worldPos = transform.TransformPoint(offset);

            // If no camera's layer matches, the point is taken as already in the camera's space.
            if (sourceCamera != null && sourceCamera != camera)
            {
                var screenPos = sourceCamera.WorldToScreenPoint(worldPos);
                
                worldPos = camera.ScreenToWorldPoint(screenPos);
            }

            P0 = P1 = worldPos;
        }

        /// <summary>
        /// Large amounts are compressed logarithmically: 20 gives (int)(ln 18 / ln 1.5) + 2 = 9
        /// instances, 3 gives 2, and zero gives none. StartTime keeps its prior value; only the hit
        /// and end times follow the modifier.
        /// </summary>
        public ZoomInitData SetModifier(ResourceItem.Modifier modifier)
        {
            var count = Mathf.CeilToInt((float)modifier.Amount.ValueD);
            
            if (count > 2)
            {
                count = (int)(Mathf.Log(count - 2) / Mathf.Log(1.5f)) + 2;
            }
            
            HitTime = modifier.StartTime;
            EndTime = modifier.StartTime + modifier.Duration;
            Count   = count;
            
            return this;
        }

        public ZoomInitData SetCount_Resource(ResourceSet resource)
        {
            var count = Mathf.CeilToInt((float)resource.Amount.ValueD);

            if (count > 2)
            {
                count = (int)(Mathf.Log(count - 2) / Mathf.Log(1.5f)) + 2;
            }

            Count = count;

            return this;
        }

        public ZoomInitData SetCount(int count)
        {
            Count = count;

            return this;
        }

        /// <summary>
        /// Times are chained: delay 0.2 at Time.time 10 with the defaults gives start 10.2, hit
        /// 10.7 and end 11.2.
        /// </summary>
        public ZoomInitData SetTimes(float delay = 0.0f, float zoomDuration = 0.5f, float hitDuration = 0.5f)
        {
            StartTime = Time.time + delay;
            HitTime   = StartTime + zoomDuration;
            EndTime   = HitTime + hitDuration;

            return this;
        }

        public ZoomInitData SetSwing(Vector3 swing)
        {
            Swing = swing;

            return this;
        }

        public ZoomInitData SetBounce(Vector3 spread, Vector3 offset)
        {
            BounceSpread = spread;
            BounceOffset = offset;

            return this;
        }
    }

    [Serializable]
    public class InstanceGroup
    {
        public ZoomInitData        Data;
        public List<Instance> Instances = new List<Instance>();
    }

    /// <summary>
    /// Per-visual state; LateUpdate copies each one out of the list and only changes its Visuals,
    /// so these values stay as AddInstance set them.
    /// </summary>
    [Serializable]
    public struct Instance
    {
        public float      StartTime;
        public float      EndTime;

        public Transform  Visuals;
        public int        VisualsPrefabId;
        public Vector3    StartPosition;
        public Vector3    Swing;
        public Vector3    BounceOffset;
        public Quaternion BounceRotation;
        public float      BounceDuration;
    }

    /// <summary>
    /// One list of inactive, reusable visuals per entry in VisualsPrefabs, indexed the same way;
    /// built in Awake.
    /// </summary>
    private List<Transform>[] prefabPools;

    public Transform[] VisualsPrefabs;

    public bool       DoBounce;
    public Vector3    SwingIn;
    public Vector3    SwingOut;

    public ColourStack[] ResourcePivots;
    public ColourStack[] ResourceConveyors;
    public float         PulseIn;
    public Vector3             Spread = new Vector3(1.5f, 1.5f, 0.0f);
    public Color               PulseColour = Color.white;
    public float               PulseOut = 0.2f;

        public AudioSourceRandomizer CollectSound;

    [System.NonSerialized]
    public bool          canPool = true;

    private List<InstanceGroup> groups = new List<InstanceGroup>();

    /// <summary>
    /// Returns the first item active in the hierarchy, or null when none is; in that case arrivals
    /// neither move toward a pivot nor pulse one.
    /// </summary>
    static private ColourStack GetItem(ColourStack[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].gameObject.activeInHierarchy)
            {
                return items[i];
            }
        }

        return null;
    }

    private Scene.Busy busy;

    public void Awake()
    {
        prefabPools = new List<Transform>[VisualsPrefabs.Length];

        for (int i = 0; i < prefabPools.Length; i++)
        {
            prefabPools[i] = new List<Transform>();
        }
    }

    /// <summary>
    /// Starts a burst at a world position seen by the main camera, with count and timing taken from
    /// the modifier.
    /// </summary>
    public void AddInstances(Vector3 pos, ResourceItem.Modifier modifier)
    {
        var cameraManager = Scene.Instance.CameraManager;

        AddInstance(new ZoomInitData(cameraManager.MainCamera, pos).SetModifier(modifier));
    }

    /// <summary>
    /// Expands one burst into its instances and registers the group. With no reference camera the
    /// UI camera is used, and that camera decides both the layer the visuals render on and how
    /// LateUpdate flies them.
    /// </summary>
    public void AddInstance(ZoomInitData data)
    {
        var cameraManager = Scene.Instance.CameraManager;
        var uiCamera      = cameraManager.UICamera;

        if (data.ReferenceCamera == null)
        {
            data.ReferenceCamera = uiCamera;
        }

        var group = new InstanceGroup
        {
            Data      = data
        };

        var instanceCount  = data.Count;
        var spread = Vector3.Scale(Spread, data.Spread);
        var toDuration = data.HitTime - data.StartTime;
        var fromDuration = data.EndTime - data.HitTime;

        for (var i = 0; i < instanceCount; i++)
        {
            // The exponent of 1 reduces this to i / count, so three instances start at 0, 1/3 and
            // 2/3 of the way from P0 to P1, and none reaches P1.
            var a = 1.0f - Mathf.Pow(1.0f - i / (float)instanceCount, 1.0f);
            // Arrivals are staggered across the hit-to-end window: three instances with hit 0.5
            // and end 1.0 finish at 0.5, 0.75 and 1.0, while a single instance finishes at
            // EndTime.
            var instance = new Instance
            {
                StartTime = data.StartTime,
                EndTime = instanceCount > 1 ? data.HitTime + fromDuration * i / Mathf.Max(1, instanceCount - 1) : data.EndTime,
            };

            var id = UnityEngine.Random.Range(0, VisualsPrefabs.Length);
            var pool = GetPool(id);

            // Pooled visuals are taken from the end of the list and get scale and rotation reset
            // to the prefab's, since the bounce leaves them rotated; they stay inactive until
            // LateUpdate reaches their StartTime.
            if (pool != null && pool.Count > 0)
            {
                instance.Visuals = pool[pool.Count - 1]; pool.RemoveAt(pool.Count - 1);

                instance.Visuals.localScale    = VisualsPrefabs[id].localScale;
                instance.Visuals.localRotation = VisualsPrefabs[id].localRotation;
            }
            else
            {
                instance.Visuals = UnityExt.Instantiate(VisualsPrefabs[id], transform, true, true);
            }

            instance.VisualsPrefabId = id;

            instance.Visuals.gameObject.SetLayer(data.ReferenceCamera.gameObject.layer, false);

            instance.StartPosition = Vector3.Lerp(data.P0, data.P1, a);

            instance.Visuals.transform.position = instance.StartPosition;
            instance.Swing                      = Vector3.Scale(UnityEngine.Random.insideUnitSphere, spread) + data.Swing;

            // Bounce offsets add random spread to the fixed offset, spin the visual by a random
            // yaw of up to 500 degrees either way, and use the first half of the zoom phase. With
            // both vectors zero, BounceDuration stays 0 and flight begins at StartTime.
            if (data.BounceOffset != Vector3.zero || data.BounceSpread != Vector3.zero)
            {
                instance.BounceOffset   = data.BounceOffset + Vector3.Scale(data.BounceSpread, UnityEngine.Random.insideUnitSphere);
                instance.BounceRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-500, 500), Vector3.up);
                instance.BounceDuration = toDuration / 2.0f;
            }

            group.Instances.Add(instance);
        }

        groups.Add(group);
    }

    private void InitialisePosition(Transform visuals)
    {
        var cameraManager = Scene.Instance.CameraManager;
        var mapCamera     = cameraManager.MainCamera;
        var uiCamera      = cameraManager.UICamera;

        // Map to UI
        CameraExt.Transform(mapCamera, visuals, uiCamera);
    }

    /// <summary>
    /// Positions change by undoing last frame's swing and bounce offsets and adding this frame's,
    /// so those offsets layer over the flight motion without a stored base position; prevTime is
    /// the time the removed offsets were computed for.
    /// </summary>
    public void LateUpdate()
    {
        var prevTime    = Time.time - Time.deltaTime;
        var currentTime = Time.time;

        var pivot            = GetItem(ResourcePivots);
        
        var cameraManager = Scene.Instance.CameraManager;
        var uiCamera      = cameraManager.UICamera;

        for (var i = 0; i < groups.Count; i++)
        {
            var group          = groups[i];
            var data           = group.Data;
            var instances      = group.Instances;
            var referenceCamera = data.ReferenceCamera;

            for (var j = 0; j < group.Instances.Count; j++)
            {
                var instance = group.Instances[j];

                if (Time.time < instance.StartTime)
                {
                    continue;
                }

                if (instance.Visuals.gameObject.activeSelf == false)
                {
                    instance.Visuals.gameObject.SetActive(true);
                }

                // For a finished instance the visual goes back to its pool, or is destroyed when
                // the id has no pool. The pivot pulses, and the burst's own sound plays, or the
                // scene's default sound when there is none.
                if (Time.time > instance.EndTime)
                {
                    var pool = GetPool(instance.VisualsPrefabId);

                    if (pool != null)
                    {
                        instance.Visuals.gameObject.SetActive(false);

                        pool.Add(instance.Visuals);
                    }
                    else
                    {
                        Destroy(instance.Visuals.gameObject);
                    }

                    // The post-decrement keeps j on the element that shifts into this slot.
                    instances.RemoveAt(j--);

                    if (pivot != null)
                    {
                        pivot.AddInstance(PulseColour, PulseIn, PulseOut, 0.0f);
                    }

                    if (instances.Count == 0)
                    {
                        busy.Dispose();
                    }

                    if (CollectSound != null)
                    {
                        CollectSound.PlayOrNull();
                    }
                    else
                    {
                        Scene.Instance.AudioManager.ResourceCollect.PlayOrNull();
                    }
                }
                else
                {
                    // The flight toward the pivot starts once the bounce ends.
                    var flightStart    = instance.StartTime + instance.BounceDuration;
                    var flightDuration = instance.EndTime - flightStart;

                    instance.Visuals.position -= GetSwingAt((prevTime - flightStart) / flightDuration, instance);

                    var factor = Easing.StatefulPowerIn(Time.time - flightStart, Time.deltaTime, flightDuration, 5.0f);

                    if (factor > 0.0f && pivot != null)
                    {
                        // Outside the UI camera the position is set outright, easing from the
                        // post-bounce point to the pivot mapped into main-camera space, which
                        // replaces the movement built up on earlier frames.
                        if (referenceCamera != uiCamera)
                        {
                            var gt  = Easing.PowerInOut(0.0f, 1.0f, 5.0f, Mathf.InverseLerp(0.0f, flightDuration, Time.time - flightStart));
                            var startPos = instance.StartPosition + instance.BounceOffset;
                            var pivotPos = cameraManager.UIToMain(pivot.transform.position, 10.0f);
                            instance.Visuals.position = Vector3.Lerp(startPos, pivotPos, gt);
                        }
                        else
                        {
                            // For UI-camera bursts the pivot position is used directly, and each
                            // frame the visual closes the fraction factor of the remaining
                            // distance.
                            var idleTarget = pivot.transform.position;

                            instance.Visuals.position = Vector3.Lerp(instance.Visuals.position, idleTarget, factor);
                        }
                    }

                    if (instance.BounceDuration > 0.0f)
                    {
                        instance.Visuals.position -= GetBounceAt((prevTime - instance.StartTime) / instance.BounceDuration);
                        
                        // Horizontal bounce drift advances only while the flight factor is not
                        // positive; once it rises, the flight takes over the position.
                        if (factor <= 0.0f)
                        {
                            instance.Visuals.position -= GetBounceXAt((prevTime - instance.StartTime) / instance.BounceDuration, instance);
                            instance.Visuals.position += GetBounceXAt((currentTime - instance.StartTime) / instance.BounceDuration, instance);
                        }

                        instance.Visuals.position += GetBounceAt((currentTime - instance.StartTime) / instance.BounceDuration);

                        instance.Visuals.localRotation = Quaternion.Lerp(Quaternion.identity, instance.BounceRotation, Easing.PowerOut(0.0f, 1.0f, 2.0f, Mathf.InverseLerp(0.0f, instance.BounceDuration, currentTime - instance.StartTime)));
                    }

                    instance.Visuals.position += GetSwingAt((currentTime - flightStart) / flightDuration, instance);
                }
            }

            if (instances.Count == 0)
            {
                groups.RemoveAt(i--);
            }
        }
    }

    private List<Transform> GetPool(int poolId)
    {
            if (poolId >= 0 && poolId < prefabPools.Length)
        {
            return prefabPools[poolId];
        }

        return null;
    }

    /// <summary>
    /// Three arcs that are zero at both ends: SwingIn peaks early (t = 1/3, weight about 0.74), the
    /// instance's own Swing peaks at exactly 1 at t = 0.5, and SwingOut peaks late (t = 2/3, about
    /// 0.74).
    /// </summary>
    public Vector3 GetSwingAt(float timeN, Instance instance)
    {
        timeN = Mathf.Clamp01(timeN);

        var swingInAt  = SwingIn * (timeN * (1.0f - timeN) * (1.0f - timeN) / 0.2f);
        var swingAt    = instance.Swing * timeN * (1.0f - timeN) / 0.25f;
        var swingOutAt = SwingOut * (timeN * timeN * (1.0f - timeN) / 0.2f);

        return swingInAt + swingAt + swingOutAt;
    }

    /// <summary>
    /// Horizontal bounce drift, easing out from zero to the full BounceOffset.
    /// </summary>
    private Vector3 GetBounceXAt(float timeN, Instance instance)
    {
        return instance.BounceOffset * Easing.PowerOut(0.0f, 1.0f, 2.0f, timeN);
    }

    /// <summary>
    /// Vertical-only hop: the y component is 0.5 times Easing.Bounce, with timeN remapped onto the
    /// range -4/11 to 1 first.
    /// </summary>
    private Vector3 GetBounceAt(float timeN)
    {
        return new Vector3(0.0f, 0.5f, 0.0f) * Easing.Bounce(1.0f, 0.0f, Mathf.Lerp(-4.0f / 11.0f, 1.0f, timeN));
    }
}
