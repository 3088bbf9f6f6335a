using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Rendering and effects: the cameras, the meshes graphics build, the water surface, resource bursts.</summary>
public class RenderTests : GameTest
{
	/// <summary>A UI element of that size carrying T, centred on its pivot, as the scene has them.</summary>
	static T Element<T>(float width, float height) where T : Component
	{
		var c = SceneBuilder.Make<T>(typeof(T).Name, null);
		((RectTransform)c.transform).sizeDelta = new Vector2(width, height);
		return c;
	}

	/// <summary>The mesh the graphic builds when the engine rebuilds it.</summary>
	static List<UIVertex> Mesh(Graphic g)
	{
		var vh = new VertexHelper();
		g.GetType().GetMethod("OnPopulateMesh", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { vh });
		return (List<UIVertex>)typeof(VertexHelper).GetField("m_Vertices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vh);
	}

	[Fact]
	public void AnOpaqueOverlayAloneKeepsTheOverlayCameraOn()
	{
		var cm = Scene.CameraManager;
		cm.NotifyOpaqueOverlay(UI, true);
		Runner.Frame();
		Assert.True(cm.OverlayCamera.gameObject.activeSelf);
		Assert.False(cm.UICamera.enabled);

		cm.NotifyOpaqueOverlay(UI, false);
		Runner.Frame();
		Assert.False(cm.OverlayCamera.gameObject.activeSelf);
		Assert.True(cm.UICamera.enabled);
	}

	[Fact]
	public void SkewedImageWithoutSpriteFillsItsRect()
	{
		var img = Element<ImageSkewed>(100, 50);
		var mesh = Mesh(img);
		Assert.Equal(new Vector3(-50, -25), mesh[0].position);
		Assert.Equal(new Vector3(50, 25), mesh[3].position);
	}

	[Fact]
	public void SkewedImageTakesItsUVsFromTheOverrideSprite()
	{
		var tex = new Texture2D(8, 8);
		var img = Element<ImageSkewed>(100, 50);
		img.sprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero);
		img.overrideSprite = Sprite.Create(tex, new Rect(4, 4, 4, 4), Vector2.zero);
		var mesh = Mesh(img);
		Assert.Equal(new Vector2(0.5f, 0.5f), mesh[0].uv0);
		Assert.Equal(new Vector2(1, 1), mesh[3].uv0);
	}

	[Fact]
	public void GradientArcPastHalfATurnBottomsOutOnTheRectsEdge()
	{
		var g = Element<UIGradient>(100, 100);
		g.Gradient = new Gradient();
		g.BottomSegments = 6; // angles -200, -180, ..., -100
		g.BottomAngFrom = -200;
		g.BottomAngTo = -100;
		g.BottomArcHeight = 10;
		var mesh = Mesh(g);
		// The bottom edge's arc spans the rect's bottom (-50) up to BottomArcHeight above it.
		Assert.Equal(-50, mesh[1].position.y, 3); // -180 degrees: the arc's lowest point
		Assert.Equal(-40, mesh[5].position.y, 3);
		for (int i = 0; i < 6; i++)
			Assert.InRange(mesh[i].position.y, -50.001f, -39.999f);
	}

	[Fact]
	public void BurstFromATransformOnNoCamerasLayerStartsAtIt()
	{
		var source = SceneBuilder.Obj("Source", null).transform;
		source.gameObject.layer = 5;
		source.position = new Vector3(1, 2, 3);
		var data = new ResourceZoomer.ZoomInitData(Scene.CameraManager.MainCamera, source);
		Assert.Equal(source.position, data.P0);
	}

	[Fact]
	public void WaterObstructionOnACentredRectSpreadsOverItsWidth()
	{
		var water = Element<Water>(100, 20);
		water.Initialise(Game.Slime.GetSlimeMeta(1));
		// At the centre, 25 wide: a quarter of the 31 sample gaps either side of sample 15.5.
		var o = water.CreateObstruction(1, 0, 25);
		Assert.Equal(7.75f, o.Spread, 3);
		Assert.Equal(0.5f, water.TargetHeightmap[7], 3);
		Assert.Equal(0.5f, water.TargetHeightmap[24], 3);
		Assert.Equal(0.5f + 1 - 0.5f / 7.75f, water.TargetHeightmap[15], 3);
	}

	[Fact]
	public void WaterObstructionRemovedTwiceLeavesTheSurfaceLevel()
	{
		var water = Element<Water>(100, 20);
		water.Initialise(Game.Slime.GetSlimeMeta(1));
		var o = water.CreateObstruction(1, 0, 25);
		water.RemoveObstruction(ref o);
		water.RemoveObstruction(ref o);
		Assert.All(water.TargetHeightmap, h => Assert.Equal(0.5f, h, 3));
	}
}
