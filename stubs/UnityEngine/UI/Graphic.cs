// Part of the stand-in for the Unity engine (UI): the base of every UI graphic. It holds its colour
// and, once a frame after LateUpdate, rebuilds its mesh through OnPopulateMesh when dirty. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        // Blank placeholder art for graphics without a texture.
        protected static Texture2D s_WhiteTexture = new Texture2D(4, 4);

        // Every Graphic ever made; destroyed ones are dropped at the next rebuild.
        static readonly List<Graphic> s_Graphics = new List<Graphic>();
        static readonly List<Graphic> s_Rebuilding = new List<Graphic>();
        static readonly VertexHelper s_VertexHelper = new VertexHelper();

        [SerializeField] Color m_Color = Color.white;
        [NonSerialized] bool m_VerticesDirty = true;

        static Graphic()
        {
            EngineLoop.LateFrame += RebuildDirtyGraphics;
        }

        protected Graphic()
        {
            s_Graphics.Add(this);
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public virtual Texture mainTexture { get { return s_WhiteTexture; } }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        public virtual void SetVerticesDirty()
        {
            m_VerticesDirty = true;
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform.rect;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        // Default mesh: one quad over the rect, in this graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new UIVertex { position = new Vector3(r.xMin, r.yMin), color = c, uv0 = new Vector2(0f, 0f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMin, r.yMax), color = c, uv0 = new Vector2(0f, 1f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMax, r.yMax), color = c, uv0 = new Vector2(1f, 1f) });
            vh.AddVert(new UIVertex { position = new Vector3(r.xMax, r.yMin), color = c, uv0 = new Vector2(1f, 0f) });
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Each dirty Graphic that is active and enabled gets its mesh rebuilt once.
        static void RebuildDirtyGraphics()
        {
            s_Graphics.RemoveAll(g => g == null);
            s_Rebuilding.Clear();
            s_Rebuilding.AddRange(s_Graphics);
            foreach (var g in s_Rebuilding)
            {
                if (g == null || !g.m_VerticesDirty || !g.isActiveAndEnabled) continue;
                g.m_VerticesDirty = false;
                s_VertexHelper.Clear();
                try
                {
                    g.OnPopulateMesh(s_VertexHelper);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            s_Rebuilding.Clear();
        }
    }
}
