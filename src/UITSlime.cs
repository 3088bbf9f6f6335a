/*
 * Animates one slime sprite floating on its floor's water. Blink and sleep states follow time
 * patterns derived from the floor id. While asleep, the slime emits a "zzz" particle every two
 * seconds. A small damped physics step wanders it horizontally inside its parent rect and tilts it
 * with its motion, while its height follows the floor's water. Initialise must run before Update,
 * which reads Floor every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITSlime : MonoBehaviour {
    [System.NonSerialized]
    public UITowerFloor Floor;
    public Image Image;

    private Vector2 acceleration, velocity;
    private float rotation;

    public float HeightOver = 10;

    public void Initialise(UITowerFloor floor) {
        Floor = floor;
        var meta = Floor.Meta;
        Image.sprite = meta.Sprite;
    }

    private bool GetIsSleeping() {
        var time = Time.time;
        // The sleep cycle length is 70 plus a floor-dependent offset below 210. For floor 1, 535 %
        // 210 = 115, giving 185 seconds.
        var dt = 70 + Floor.FloorId * 535 % 210;
        // The float remainder is below 0.6. For floor 1 this is about 0.4, so the slime sleeps
        // during roughly the last 30% of each cycle.
        var chance = 0.3f + Floor.FloorId * 793 % 0.6f;
        return time % dt / dt > chance;
    }

    public void Update() {
        var meta = Floor.Meta;
        int floor = meta.FloorId;
        // The blink shows while the floored counter is a multiple of 27. The counter's rate varies
        // with floor%6, so floors blink out of step.
        bool isBlinking = Mathf.FloorToInt(floor * 7.3f + Time.time * (floor%6 * 0.32f + 6)) % 27 == 0;
        bool isSleeping = GetIsSleeping();

        Image.sprite = isSleeping ? meta.SpriteBlink : isBlinking ? meta.SpriteBlink : meta.Sprite;
        if (isSleeping) {
            // A particle is emitted only in the frame where time crosses a multiple of two
            // seconds.
            int zIter0 = (int)((Time.time - Time.deltaTime) / 2);
            int zIter1 = (int)(Time.time / 2);
            if (zIter0 != zIter1 && !Floor.GetIsBonusesUIActive()) {
                var zzzPos = this.transform.position;
                var zzzPS = Floor.Tower.ZzzParticles;
                if (zzzPS.gameObject.activeInHierarchy) {
                    zzzPos = zzzPS.transform.InverseTransformPoint(zzzPos);
                    zzzPS.Emit(new ParticleSystem.EmitParams {
                        position = zzzPos + new Vector3(-15f, 30f, 0f)
                    }, 1);
                }
            }
        }

        var parentRect = (RectTransform)this.transform.parent;
        var thisRect = (RectTransform)this.transform;
        
        var rect = parentRect.rect;
        var trect = thisRect.rect;
        var minX = rect.xMin + trect.width / 2;
        var maxX = rect.xMax - trect.width / 2;

        var lpos = thisRect.localPosition;
        // Clamping dt to at most 1 keeps one long frame from launching the slime.
        float dt = Mathf.Clamp01(Time.deltaTime);
        acceleration.x = acceleration.x * Mathf.Clamp01(1- dt*5);
        if (!isSleeping) { acceleration.x += Random.Range(-100f, 100f) * dt; }
        velocity += acceleration * dt;
        // Within 100 units of the left limit, the slime is pushed right with up to 10 units/s².
        // The next line mirrors this at the right limit.
        velocity.x += Mathf.Clamp01(1 - (lpos.x - minX)/100) * 10 * dt;
        velocity.x += Mathf.Clamp01(1 + (lpos.x - maxX)/100) * -10 * dt;

        rotation = rotation * Mathf.Clamp01(1 - dt*1);
        rotation -= (velocity.x + 0.5f * acceleration.x) * dt;

        lpos.x = Mathf.Clamp(lpos.x + velocity.x * dt, minX, maxX);
        // The water height is sampled at the slime's normalised x, then lifted by HeightOver.
        lpos.y = rect.LerpY(Floor.GetWaterHeightAt(rect.InverseLerp(lpos).x)) + HeightOver;
        thisRect.localPosition = lpos;
        thisRect.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);

        var squishScale = SlimesRenderer.GetSquishScale(Floor.Meta, Time.time);
        thisRect.localScale = squishScale;
    }
}
