/*
 * A Graphic that draws the shared mesh of a MeshFilter on the same object inside the UI. It copies
 * each vertex's position and first UV, tints every vertex with the Graphic's colour, and keeps the
 * triangle indices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMeshRenderer : Graphic
{
    public override Texture mainTexture => Texture;

    /// <summary>
    /// Static scratch lists shared by all instances, emptied after each mesh is built.
    /// </summary>
    private static List<UIVertex> _vertices = new List<UIVertex>();
    private static List<int> _indices = new List<int>();

    private MeshFilter filter;
    public Texture Texture;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (filter == null)
            filter = GetComponent<MeshFilter>();

        var mesh = filter.sharedMesh;

        if (mesh == null)
            return;

        var verts = mesh.vertices;
        var uvs   = mesh.uv;
        var tris  = mesh.triangles;

        // Assumes the mesh has one UV per vertex.
        for (int i = 0; i < verts.Length; i++)
            _vertices.Add(new UIVertex { position = verts[i], color = color, uv0 = uvs[i] });

        for (int i = 0; i < tris.Length; i++)
            _indices.Add(tris[i]);

        vh.AddUIVertexStream(_vertices, _indices);

        _vertices.Clear();
        _indices.Clear();
    }
}
