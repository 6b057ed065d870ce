/*
 * Keeps a cursor position in pixels for one screen and derives world-space and camera-space rays
 * from it on demand. Setting ScreenPoint or ViewportPoint only stores the point and marks the
 * cached rays dirty. Reading either ray property then recomputes both rays together through
 * ComputeRay, once per change.
 */
using UnityEngine;
public class AgeLocalCursor
{
	private IAgeScreen screen;
	private Vector2 screenPoint;
	private Ray worldSpaceRay;
	private Ray cameraSpaceRay;
	/// <summary>
	/// Starts true so that the first ray read computes the rays from the initial zero point.
	/// </summary>
	private bool isRayDirty = true;
	public AgeLocalCursor(IAgeScreen screen)
	{
		this.screen = screen;
		this.screenPoint = Vector2.zero;
		this.worldSpaceRay = default(Ray);
		this.cameraSpaceRay = default(Ray);
	}
	public virtual IAgeScreen Screen
	{
		get
		{
			return this.screen;
		}
	}
	public virtual Vector2 ScreenPoint
	{
		get
		{
			return this.screenPoint;
		}
		set
		{
			this.screenPoint = value;
			this.isRayDirty = true;
		}
	}
	public virtual Vector2 ViewportPoint
	{
		get
		{
			Rect pixelViewport = this.screen.Camera.PixelViewport;
			// With an 800x600 pixel viewport, a screen point of (400, 150) gives (0.5, 0.25).
			return new Vector2(this.screenPoint.x / pixelViewport.width, this.screenPoint.y / pixelViewport.height);
		}
		set
		{
			Rect pixelViewport = this.screen.Camera.PixelViewport;
			this.screenPoint = new Vector2(value.x * pixelViewport.width, value.y * pixelViewport.height);
			this.isRayDirty = true;
		}
	}
	public virtual Ray WorldSpaceRay
	{
		get
		{
			if (this.isRayDirty)
			{
				this.ComputeRay();
			}
			return this.worldSpaceRay;
		}
	}
	public virtual Ray CameraSpaceRay
	{
		get
		{
			if (this.isRayDirty)
			{
				this.ComputeRay();
			}
			return this.cameraSpaceRay;
		}
	}
	public virtual Vector2 LocalPosition()
	{
		return this.screen.CameraToLocalPoint(this.screenPoint);
	}
	private void ComputeRay()
	{
		Matrix4x4 worldToLocalMatrix = this.screen.Camera.WorldToLocalMatrix;
		this.worldSpaceRay = AgeRenderManager.Instance.ScreenSpacePointToRay(this.ScreenPoint);
		// The origin goes through MultiplyPoint so the camera translation applies, and the
		// direction goes through MultiplyVector so it is only rotated and scaled.
		this.cameraSpaceRay = new Ray(worldToLocalMatrix.MultiplyPoint(this.worldSpaceRay.origin), worldToLocalMatrix.MultiplyVector(this.worldSpaceRay.direction));
		this.isRayDirty = false;
	}
}
