// Part of the stand-in for the Unity engine: Camera (projection maths only, no rendering) and Ray.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Nothing = 4 }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } }
        public Vector3 direction { get { return m_Direction; } }
    }

    // Looks along its transform's forward (+z); viewport (0,0)-(1,1) maps to its pixelRect on the Screen.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// A fixed private constant here, so the near plane cannot be changed; Unity's
        /// nearClipPlane is a public settable property that defaults to 0.3.
        /// </summary>
        const float nearClipPlane = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in EngineLoop.LiveComponents())
                    if (c is Camera cam && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera") return cam;
                return null;
            }
        }

        public Rect pixelRect
        {
            get
            {
                var r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
            }
        }

        /// <summary>
        /// Private and always derived from pixelRect in this stub; Unity's aspect is public and can
        /// be set.
        /// </summary>
        float aspect
        {
            get
            {
                var pr = pixelRect;
                return pr.height > 0f ? pr.width / pr.height : 1f;
            }
        }

        // Half extents of the view at distance z (orthographic: at any distance).
        Vector2 HalfExtents(float z)
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f) * z;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var v = Quaternion.Inverse(t.rotation) * (position - t.position);
            var e = HalfExtents(v.z);
            float nx = e.x != 0f ? v.x / e.x : 0f, ny = e.y != 0f ? v.y / e.y : 0f;
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var vp = WorldToViewportPoint(position);
            var pr = pixelRect;
            return new Vector3(pr.x + vp.x * pr.width, pr.y + vp.y * pr.height, vp.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var e = HalfExtents(position.z);
            var v = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
            var t = transform;
            return t.position + t.rotation * v;
        }

        Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.width != 0f ? (position.x - pr.x) / pr.width : 0f,
                pr.height != 0f ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            var vp = ScreenToViewportPoint(position);
            vp.z = nearClipPlane;
            var origin = ViewportToWorldPoint(vp);
            var dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }
    }
}
