/*
 * Scrolling ticker of star-rated reviews. Awake splits the text asset into blank-line-separated
 * groups and inserts each at the front, so the file's last group becomes group 0. Each frame,
 * Update slides the row by Speed from the first item's x. It lays items out with 200-unit gaps,
 * creating up to 10 to fill the right edge, and destroys those that have passed the left edge.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UISocialBar : MonoBehaviour
{
    public UnityEngine.UI.Text ReviewItemPrefab;
    public TextAsset Asset;
    string[][] reviews;
    public float Speed = -10f;

    System.Collections.Generic.List<UnityEngine.UI.Text> items = new System.Collections.Generic.List<UnityEngine.UI.Text>();

    public void Awake()
    {
        ReviewItemPrefab.gameObject.SetActive(false);

        // A final group with no blank line after it is never stored.
        string[] lines = Asset.text.Split('\n');

        List<string> current = new System.Collections.Generic.List<string>();
        List<string[]> raw = new System.Collections.Generic.List<string[]>();

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
            {
                if (current.Count > 0)
                {
                    raw.Insert(0, current.ToArray());
                    current.Clear();
                }
            }
            else
                current.Add(line);
        }

        reviews = raw.ToArray();
    }

    public void Update()
    {
        var r = (RectTransform)transform;
        var rect = r.rect;

        float x = items.Count == 0 ? rect.xMax : items[0].transform.localPosition.x;
        x += Time.deltaTime * Speed;

        for (int i = 0; x < rect.xMax && i < 10; x += 200f, i++)
        {
            if (i >= items.Count)
            {
                var item = ReviewItemPrefab.Instantiate(ReviewItemPrefab.transform.parent, true);

                // Rand N1
                int ri = UnityEngine.Random.Range(-1, 2);

                // ri is -1, 0 or 1. With 3 full stars the group is 1, 2 or 3, clamped to the
                // loaded groups, and group+1 stars are drawn filled.
                int group = Mathf.Clamp(Game.Instance.GameUI.TowerUI.Stars.FullStarCount + ri - 1, 0, reviews.Length - 1);
                string rev = reviews[group].SelectRandom();
                rev += "  ";

                for (int ii = 0; ii < 5; ++ii)
                {
                    rev += ii <= group ? '★' : '☆';
                }

                item.text = rev;
                items.Add(item);
            }

            var child = items[i];
            var c = child.rectTransform;

            var v3 = c.localPosition;
            v3.x = x;
            c.localPosition = v3;
            x += c.rect.width;

            if (x <= rect.xMin)
            {
                Destroy(child.gameObject);
                // Stepping i back keeps the loop on the item that slid into this slot.
                items.RemoveAt(i--);
            }
        }
    }
}
