/*
 * A UI graphic that holds a SlimeMeta and a list of Blob states, serves the meta sprite's texture
 * and offers an area-preserving squash-and-stretch scale. Its mesh population clears the vertex
 * helper, so it emits no vertices itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SlimesRenderer : MaskableGraphic
{
    public const float DeathDuration = 0.3f;

    [Serializable]
    public struct Blob
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float   Rotation;
        public float   SpawnTime;
        public float   DeathTime;
        public float   Radius;
        public float   Random;
        public bool    Taken;

        public bool IsDead
        {
            get
            {
                // A DeathTime of float.MaxValue means alive.
                return DeathTime != float.MaxValue;
            }
        }
    }

    public SlimeMeta Meta;

    public List<Blob> Blobs = new List<Blob>();

    private float timeUntilShuffle;

    public static Vector2 GetSquishScale(SlimeMeta meta, float time)
    {
        var scaleA = Mathf.Sin(time * meta.BobbleSpeed) * meta.BobbleIntensity;
        // The two scales multiply to 1: scaleA 0.25 gives 1.25 wide by 0.8 tall.
        var scaleX = 1.0f + scaleA;
        var scaleY = 1.0f / (1.0f + scaleA);

        return new Vector2(scaleX, scaleY);
    }

    public override Texture mainTexture
    {
        get
        {
            return Meta != null && Meta.Sprite != null ? Meta.Sprite.texture : null;
        }
    }

    public void Initialise(SlimeMeta meta)
    {
        Meta = meta;

        // Also copies the sprite texture onto an attached MeshRenderer's material, if there is
        // one.
        if (Meta.Sprite != null)
        {
            var meshRenderer = GetComponent<MeshRenderer>();

            if (meshRenderer != null)
            {
                meshRenderer.material.mainTexture = Meta.Sprite.texture;
            }
        }
    }

    public void OnEnable()
    {
        base.OnEnable();

        // Restarts the shuffle countdown at eight seconds on every enable.
        timeUntilShuffle = 8.0f;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    private static int[] _quadInds = new int[] { 0, 3, 1, 0, 2, 3 };
}
