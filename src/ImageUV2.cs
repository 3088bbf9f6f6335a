/*
 * Builds one quad over the rect: uv0 spans the sprite's outer UV rectangle, uv1 holds the corner's
 * 0-to-1 position, red and green repeat that position, and alpha keeps the graphic's alpha. The
 * static lists are scratch buffers shared by every instance and emptied after each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImageUV2 : Image
{
    public const bool UseColorChannel = true;
    
    private static List<UIVertex> vertices = new List<UIVertex>();
    private static List<int> indices = new List<int>();
    
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        var rt = rectTransform;
        var r = rt.rect;
        
        var uvrect = sprite != null ? UnityEngine.Sprites.DataUtility.GetOuterUV(sprite) : Vector4.zero;
        var uvr = Rect.MinMaxRect(uvrect.x, uvrect.y, uvrect.z, uvrect.w);
        
        vh.Clear();

        for (int i = 0; i < 4; i++)
        {
            // Corner order: i=0 gives (0,0), 1 gives (1,0), 2 gives (0,1), 3 gives (1,1).
            var f = new Vector2(i % 2, i / 2);
            
            vertices.Add(new UIVertex()
            {
                position = r.Lerp(f),
                uv0 = uvr.Lerp(f),
                uv1 = f,
                color = new Color(f.x, f.y, 0, color.a)
            });
        }
        
        // These triangles split the quad along the (0,0) to (1,1) diagonal.
        indices.Add(0); indices.Add(1); indices.Add(3);
        indices.Add(0); indices.Add(3); indices.Add(2);
        
        vh.AddUIVertexStream(vertices, indices);
        
        vertices.Clear();
        indices.Clear();
    }
}
