/*
 * Draws a water surface as a UI graphic from a row of height samples. Obstructions raise or lower
 * TargetHeightmap, and UpdateHeightmap springs heightmap toward those targets with damped
 * velocities. UpdateMesh marks the graphic dirty, so OnPopulateMesh has the shared Generator emit
 * a darker body strip and a wavy trim band. Initialise must run first because it allocates the
 * 32-sample arrays with targets at 0.5.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Water : MaskableGraphic
{
    /// <summary>
    /// Its vertex and index lists are static and shared, so each UpdateMesh must be followed by
    /// UpdateVHelper, which submits and clears them.
    /// </summary>
    public class Generator
    {
        static private List<UIVertex> vertices = new List<UIVertex>();
        static private List<int>      indices  = new List<int>();

        public void UpdateMesh(Water water)
        {
            AddStrip(water, false, Color.Lerp(water.color, Color.black, 0.2f).SetA(water.color.a));
            AddStrip(water, true, Color.Lerp(water.color, Color.white, 0.00f).SetA(water.color.a));
        }

        private void AddStrip(Water water, bool trim, Color color)
        {
            var rectTransform = water.rectTransform;
            var rect = rectTransform.rect;

            for (var j = 0; j < water.TargetHeightmap.Length; j++)
            {
                var a = j / (float)(water.TargetHeightmap.Length - 1);
                var x = rect.LerpX(a);
                var y0 = 0.0f;
                var y1 = 0.0f;

                if (trim == true)
                {
                    y0 = rect.LerpY(water.heightmap[j]);
                    // The trim is 8 units thick, varying by 30 percent along a sine wave that
                    // moves with time.
                    y1 = y0 + 8.0f * (1.0f + 0.3f * Mathf.Sin(j * 0.5f + Time.time));
                }
                else
                {
                    y0 = rect.LerpY(0.0f);
                    y1 = rect.LerpY(water.heightmap[j]);
                }

                vertices.Add(new UIVertex { position = new Vector3(x, y0), color = color });
                vertices.Add(new UIVertex { position = new Vector3(x, y1), color = color });

                // Joins this sample to the previous one with two triangles, where Count - 4 is the
                // previous bottom vertex. Because each strip's first sample adds no indices, the
                // offset stays correct across both strips.
                if (j > 0)
                {
                    for (var i = 0; i < _quadInds.Length; i++)
                    {
                        indices.Add(_quadInds[i] + vertices.Count - 4);
                    }
                }
            }
        }

        public void UpdateVHelper(VertexHelper vh)
        {
            vh.AddUIVertexStream(vertices, indices);

            vertices.Clear();
            indices.Clear();
        }
    }

    private static Generator generator = new Generator();

    public float[]    TargetHeightmap;

    private float[]   heightmap;
    private float[]   velocities;

    [NonSerialized]
    public SlimeMeta Meta;

    public void Initialise(SlimeMeta meta)
    {
        Meta = meta;

        TargetHeightmap = new float[32];
        heightmap       = new float[TargetHeightmap.Length];
        velocities      = new float[TargetHeightmap.Length];

        for (var i = 0; i < TargetHeightmap.Length; i++)
        {
            TargetHeightmap[i] = 0.5f;
        }

        var meshRenderer = GetComponent<MeshRenderer>();

        if (meshRenderer != null)
        {
            meshRenderer.material.color = Meta.Color;
        }

        this.color = Color.Lerp(meta.Color, Color.black, 0.2f).SetA(this.color.a);
    }

    public WaterObstruction CreateObstruction(float amplitude, float pos, float spread)
    {
        var rect = rectTransform.rect;

        // spread is a width, so it is scaled but not shifted by xMin like a position.
        spread = (TargetHeightmap.Length - 1) * spread / rect.width;
        // Both become sample-index units: with 32 samples and a rect from -155 to 155, pos 0 maps
        // to 15.5 and spread 31 maps to 3.1.
        pos    = (TargetHeightmap.Length - 1) * (pos    - rect.xMin) / rect.width;

        var obstruction = new WaterObstruction
        {
            Water     = this,
            Amplitude = amplitude,
            Position  = pos,
            Spread    = spread,
        };

        Register(obstruction, true);

        return obstruction;
    }

    /// <summary>
    /// Subtracts the obstruction's contribution and resets the caller's copy, so a repeated call
    /// finds no Water and changes nothing.
    /// </summary>
    public void RemoveObstruction(ref WaterObstruction obstruction)
    {
        if (obstruction.Water != null)
            Register(obstruction, false);

        obstruction = new WaterObstruction();
    }

    private void Register(WaterObstruction obstruction, bool enable)
    {
        // Adds a triangular tent where sample i gets Amplitude * (1 - |i - Position| / Spread).
        // Position 15.5, Spread 3.1 and Amplitude 0.2 touch samples 13 to 18 and add about 0.168
        // at 15; removal subtracts the same values.
        var start = Mathf.Max(Mathf.CeilToInt(obstruction.Position - obstruction.Spread), 0);
        var final = Mathf.Min(Mathf.FloorToInt(obstruction.Position + obstruction.Spread), TargetHeightmap.Length - 1);
        var sign  = enable ? 1.0f : -1.0f;

        for (var i = start; i <= final; i++)
        {
            var distance = i - obstruction.Position;
            var distanceN = Mathf.Abs(distance) / obstruction.Spread;

            TargetHeightmap[i] += sign * obstruction.Amplitude * (1.0f - distanceN);
        }
    }

    public void UpdateHeightmap()
    {
        // Frame time is capped at one second, and zero-length frames return early so the division
        // by ft below never divides by zero.
        var frameTime = Mathf.Clamp01(Time.deltaTime);

        if (frameTime <= 0.0f) // only if time has elapsed
        {
            return;
        }

        var viscosity = Meta.WaterViscosity;
        // Damping is scaled to 60 frames per second: viscosity 0.05 at 60 fps keeps 95 percent of
        // each velocity.
        var conservation = Mathf.Clamp01(1.0f - Time.deltaTime * 60.0f * viscosity);

        for (var i = 0; i < TargetHeightmap.Length; i++)
        {
            velocities[i] *= conservation;
        }

        for (var i = 0; i < TargetHeightmap.Length; i++)
        {
            var t = TargetHeightmap[i];
            var s = heightmap[i];
            var d = t - s;

            for (var j = -2; j <= +2; j++)
            {
                if (i + j < 0 || i + j >= TargetHeightmap.Length)
                {
                    continue;
                }

                // ft is frameTime at the sample itself, -3 times it one step away and -15 times it
                // two steps away, so neighbours are pushed the opposite way at a third and a
                // fifteenth of the strength.
                var ft = frameTime * (1 - j * j * 4);

                velocities[i + j] += 0.2f * viscosity * d / ft;
            }
        }

        // update
        for (var i = 0; i < TargetHeightmap.Length; i++)
        {
            heightmap[i] += velocities[i] * frameTime;
            heightmap[i] = Mathf.Clamp01(heightmap[i]);
        }
    }

    public void UpdateMesh()
    {
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        generator.UpdateMesh(this);
        generator.UpdateVHelper(vh);
    }

    private static int[] _quadInds = new int[] { 0, 1, 3, 0, 3, 2 };
}
