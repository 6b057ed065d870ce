// The renderer of the ship design views (the military screen's overview, the design window): the views that the panels create,
// each with its render texture, the design it shows, its size, position and rotation. It draws nothing (the engine renders
// nothing here) and a design holds no model with slot dummies, so a shown view's slots take their fallback positions.
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ShipDesignRenderer : MonoBehaviour, IShipDesignRendererService
{
	private readonly Dictionary<int, ShipDesignRenderer.View> views = new Dictionary<int, ShipDesignRenderer.View>();

	private int nextViewId;

	public int AnimatedViewIndex { get; set; } = -1;

	private bool enabledRendering = true;

	public int CreateView(int width, int height, out RenderTexture render, float posX, float posY)
	{
		render = new RenderTexture(width, height, 24);
		this.views.Add(this.nextViewId, new ShipDesignRenderer.View { Render = render, Position = new Vector2(posX, posY) });
		return this.nextViewId++;
	}

	public void ChangeViewContent(int viewId, ShipDesign shipDesign, bool playArrival)
	{
		this.UpdateViewContent(viewId, shipDesign);
		this.ResetViewRotation(viewId);
	}

	public void UpdateViewContent(int viewId, ShipDesign shipDesign)
	{
		this.views[viewId].ShipDesign = shipDesign;
	}

	public void RotateView(int viewId, float angle)
	{
		this.views[viewId].Angle += angle;
	}

	public void ResetViewRotation(int viewId)
	{
		this.views[viewId].Angle = 0f;
	}

	public bool SlotDummyInfoReady(int viewId)
	{
		return this.views.ContainsKey(viewId);
	}

	public void GetSlotDummyInfo(int viewId, string slotDummyName, out bool found, out Vector3 worldPosition, out Vector2 projectedPosInPixels)
	{
		found = false;
		worldPosition = Vector3.zero;
		projectedPosInPixels = Vector2.zero;
	}

	public void ChangeViewSize(int viewId, int width, int height, float posX, float posY)
	{
		ShipDesignRenderer.View view = this.views[viewId];
		view.Render.width = width;
		view.Render.height = height;
		this.ChangeViewPos(viewId, posX, posY);
	}

	public void ChangeViewPos(int viewId, float posX, float posY)
	{
		this.views[viewId].Position = new Vector2(posX, posY);
	}

	public void ReleaseView(int viewId)
	{
		this.views.Remove(viewId);
		if (this.AnimatedViewIndex == viewId)
		{
			this.AnimatedViewIndex = -1;
		}
	}

	public void Disable()
	{
		this.enabledRendering = false;
	}

	public void Enable()
	{
		this.enabledRendering = true;
	}

	private void Awake()
	{
		Services.AddService<IShipDesignRendererService>(this);
	}

	private void OnDestroy()
	{
		Services.RemoveService<IShipDesignRendererService>();
	}

	private class View
	{
		public RenderTexture Render;
		public ShipDesign ShipDesign;
		public Vector2 Position;
		public float Angle;
	}
}
