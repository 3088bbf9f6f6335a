/*
 * Draws a band Width thick between the From and To transforms, measured in this graphic's local
 * space. If either end is unset, the mesh is left empty. Initialise sets both ends and requests a
 * rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Line : MaskableGraphic
{
    public RectTransform From;
    public RectTransform To;
    public float Width = 10;
    
    private static readonly int[] _quadInds = {0, 1, 2, 1, 3, 2};
    
    private static List<UIVertex> vertices = new List<UIVertex>();
    private static List<int> indices = new List<int>();
    
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        if (From != null && To != null)
        {
            var fp = transform.InverseTransformPoint(From.transform.position).XY();
            var tp = transform.InverseTransformPoint(To.transform.position).XY();
            
            // When both points coincide, normalized gives a zero vector and the quad collapses to
            // nothing.
            var dir = (tp - fp).normalized;
            
            var normal = new Vector2(dir.y, -dir.x);
            
            for (int j = 0; j < _quadInds.Length; j++)
            {
                // The index offset is the current vertex count, which is zero here because the
                // list is cleared after every rebuild.
                indices.Add(vertices.Count + _quadInds[j]);
            }

            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    var pos = x == 0 ? fp : tp;
            
                    vertices.Add(new UIVertex()
                    {
                        position = pos + normal * (y - 0.5f) * Width,
                        color = color,
                        uv0 = new Vector2(x, y)
                    });
                }
            }
        }
        
        vh.AddUIVertexStream(vertices, indices);
        
        vertices.Clear();
        indices.Clear();
    }

    public void Initialise(RectTransform from, RectTransform to)
    {
        From = from;
        To = to;
        SetVerticesDirty();
    }
}
