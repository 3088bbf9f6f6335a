/*
 * Animates a marquee sign. Awake hides the light templates and fills the templates' parent with
 * ten clones of each. Every frame, Update steps those clones around that parent's rectangle
 * border. It also reveals the title and glow a fixed delay after the second slime type (meta index
 * 1) unlocks. The contents pop in over one second, brighten along OnCurve at first, then pulse
 * along GlowCurve on a ten-second loop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITSign : MonoBehaviour {
    public RectTransform Contents;
    public Text Title;
    public Image Glow;

    public Image[] LightPrefabs;
    public float Speed = 3;
    public Color titleColorB, titleColorD;
    public AnimationCurve OnCurve;
    public AnimationCurve GlowCurve;

    private List<Image> lights = new List<Image>();
    private float glowAlpha;

    const float AppearDelay = 8f;

    public void Awake() {
        // Keep the glow's authored alpha so each frame scales from it rather than from the
        // previous frame's already reduced value.
        glowAlpha = Glow.color.a;

        for (int i = 0; i < LightPrefabs.Length; i++) {
            LightPrefabs[i].gameObject.SetActive(false);
        }
        // With 3 templates this makes 30 clones, cycling templates 0,1,2,0,1,2 so each kind is
        // spread evenly along the chain.
        for (int i = 0; i < LightPrefabs.Length * 10; i++) {
            var prefab = LightPrefabs[i % LightPrefabs.Length];
            var light = UnityExt.Instantiate(prefab, prefab.transform.parent, true, true);
            light.name = prefab.name;
            lights.Add(light);
        }
    }

    public void Update() {
        var slime = Game.Instance.Slime;
        var s2 = slime.GetSlimeMeta(1);
        float timeSinceS2 = s2 != null && s2.Unlocked ? s2.TimeSinceUnlock : 0;

        var trt = (RectTransform)LightPrefabs[0].transform.parent;
        var rect = trt.rect;
        var peri = (rect.width + rect.height) * 2;
        for (int i = 0; i < lights.Count; i++) {
            var light = lights[i];
            var lrt = light.rectTransform;

            float lpotPos = Time.time * Speed;
            // Each light sits i/count of the perimeter ahead of the first. Flooring the time makes
            // the chain jump one spacing per step. For example, 30 lights on a 600 perimeter are
            // spaced 20 apart, so at lpotPos 4.7 light 0 sits at 80.
            float lprogReal = ((Mathf.Floor(lpotPos)+i) * peri / lights.Count) % peri;
            // The first half of the perimeter runs along x and then up y. The second half runs
            // back along x and then down y; the clamps hold each coordinate inside the rect.
            float lX = Mathf.Clamp(lprogReal < peri/2 ? lprogReal : peri - lprogReal - rect.height, 0, rect.width);
            float lY = Mathf.Clamp(lprogReal < peri/2 ? lprogReal - rect.width : peri - lprogReal, 0, rect.height);
            lrt.localPosition = rect.Lerp(lX / rect.width, lY / rect.height);

            // Lights cloned from the first template dim to brown near each step boundary and reach
            // full colour mid-step. At a phase of 0.1 the blend factor is 0.09/0.15 = 0.6.
            if (light.name == LightPrefabs[0].name) {
                var localLX = lpotPos % 1;
                light.color = Color.Lerp(new Color(0.5f, 0.4f, 0.3f), LightPrefabs[0].color, Mathf.Clamp01(localLX * (1-localLX) / 0.15f));
            }
        }

        Contents.gameObject.SetActive(timeSinceS2 > AppearDelay);
        if (Contents.gameObject.activeSelf) {
            Contents.localScale = Vector3.one * Easing.BubbleEase2(0, 1, 1, 5, Mathf.InverseLerp(0, 1, timeSinceS2 - AppearDelay));
            float time = Time.time;

            float glowTime = time % 10 / 10;
            float glowLerp = GlowCurve.Evaluate(glowTime);
            // From 8 to 13 seconds after unlock, OnCurve (spread over 8 to 12 s) overrides the
            // looping glow.
            if (timeSinceS2 < 13) {
                glowLerp = OnCurve.Evaluate(Mathf.InverseLerp(0, 4, timeSinceS2 - AppearDelay));
            }

            Title.color = Color.Lerp(titleColorD, titleColorB, glowLerp);
            Glow.color = Glow.color.SetA(glowAlpha * glowLerp);
        }
    }
}
