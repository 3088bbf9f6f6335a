// Part of the stand-in for the Unity engine (assets): a mesh's vertices, UVs and submesh triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_UV = new Vector2[0];
            for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0];
        }

        // Getters and setters copy, as in Unity.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        // All submeshes' triangles, one after another.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var sub in m_SubMeshes) all.AddRange(sub);
                return all.ToArray();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            // Unity logs an error and does not throw for a bad submesh index or an out-of-range
            // vertex index, where this stub throws; this stub also skips Unity's check that the
            // index count is a multiple of three.
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
                throw new ArgumentOutOfRangeException(nameof(submesh));
            foreach (int i in triangles)
                if (i < 0 || i >= m_Vertices.Length)
                    throw new ArgumentException("Mesh.SetTriangles: index " + i + " is out of the " + m_Vertices.Length + " vertices.");
            m_SubMeshes[submesh] = (int[])triangles.Clone();
        }
    }
}
