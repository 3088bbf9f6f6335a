/*
 * Scrolls a RawImage's texture horizontally by moving its UV rectangle each frame, optionally
 * resizing the UV height so the texture keeps its aspect ratio in the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImgScroll : MonoBehaviour
{
    public RawImage Image;
    public float ScrollSpeed = 0.05f;
    public bool MaintainVAspect = true;

    public void Update()
    {
        Rect rect = Image.uvRect;
        // Repeat keeps the offset in [0, 1), so the scroll wraps continuously.
        rect.x = Mathf.Repeat(rect.x + Time.deltaTime * ScrollSpeed, 1);
        if(MaintainVAspect)
        {
            RectTransform trf = (RectTransform)transform;
            Texture tex = Image.texture;
            // For example, UV width 1, a 200x100 rect and a 256x512 texture give a height of 1 ×
            // 0.5 × 0.5 = 0.25.
            rect.height = (rect.width * trf.rect.height / trf.rect.width) * ((float)tex.width / tex.height);
        }
        Image.uvRect = rect;
    }
}
