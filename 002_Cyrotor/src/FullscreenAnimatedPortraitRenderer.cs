/*
 * Specialisation for a single main portrait, whose camera stays enabled while the component is
 * enabled and renders into a texture shown by PortraitDisplayImage. Show subscribes to
 * Camera.onPreCull. On each pre-cull of this camera, the texture's size is checked against the
 * image's width at the viewport's aspect ratio. A missing texture is created at once, while a size
 * change is deferred to the end of the frame. Hide removes the portraits, deactivates the object
 * and unsubscribes. Render only activates the main portrait.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public class FullscreenAnimatedPortraitRenderer : AnimatedPortraitRenderer
{
	public AgePrimitiveImage PortraitDisplayImage;

	private AnimatedPortrait mainPortrait;

	/// <summary>
	/// Guards the static onPreCull subscription so it is added once and removed on hide or destroy.
	/// </summary>
	private bool registered;

	public AnimatedPortrait MainPortrait => mainPortrait;

	public void SetMainPortrait(GameObject portraitObject, bool duplicate = true)
	{
		// Any previous portrait in slot 0 is removed and destroyed before the new one is spawned
		// with GUID 0.
		if (PortraitCount > 0)
		{
			RemovePortraitAt(0);
		}
		mainPortrait = SpawnPortrait((GameEntityGUID)0uL, portraitObject, null, duplicate);
		AddPortrait(mainPortrait);
		mainPortrait.SetActivePreset(ActivePreset);
		InternalShow();
	}

	public override void Render()
	{
		if (mainPortrait != null)
		{
			mainPortrait.ActivateRendering(true);
		}
	}

	public void OnDestroy()
	{
		if (registered)
		{
			Camera.onPreCull -= OnCameraPreCull;
			registered = false;
		}
	}

	public virtual void Show()
	{
		base.gameObject.SetActive(value: true);
		if (!registered)
		{
			Camera.onPreCull += OnCameraPreCull;
			registered = true;
		}
	}

	public virtual void Hide()
	{
		RemoveAllPortraits();
		base.gameObject.SetActive(value: false);
		if (registered)
		{
			Camera.onPreCull -= OnCameraPreCull;
			registered = false;
		}
	}

	protected override void Init()
	{
		base.Init();
		if (base.RenderCamera != null)
		{
			base.RenderCamera.enabled = base.enabled;
		}
	}

	protected virtual void OnEnable()
	{
		if (base.RenderCamera != null)
		{
			base.RenderCamera.enabled = true;
		}
	}

	protected virtual void OnDisable()
	{
		if (base.RenderCamera != null)
		{
			base.RenderCamera.enabled = false;
		}
	}

	private void OnCameraPreCull(Camera camera)
	{
		if (base.isActiveAndEnabled && camera == base.RenderCamera)
		{
			CheckRenderTexture();
		}
	}

	private Vector2 RenderTextureWantedSize()
	{
		Vector2 viewportSize = ViewportSize;
		// Width follows the display image and height follows the viewport's aspect: a 160 by 90
		// viewport and an 800-wide image give 800 by 450, truncated to whole pixels.
		float aspectRatio = viewportSize.x / viewportSize.y;
		float width = PortraitDisplayImage.AgeTransform.Width;
		float height = width / aspectRatio;
		return new Vector2((int)width, (int)height);
	}

	private void CheckRenderTexture()
	{
		if ((bool)base.RenderCamera && (bool)PortraitDisplayImage && (bool)PortraitDisplayImage.AgeTransform)
		{
			Vector2 wantedSize = RenderTextureWantedSize();
			if (base.RenderCamera.targetTexture == null)
			{
				base.RenderCamera.targetTexture = new RenderTexture((int)wantedSize.x, (int)wantedSize.y, 16);
				PortraitDisplayImage.Texture = base.RenderCamera.targetTexture;
			}
			else
			{
				RenderTexture targetTexture = base.RenderCamera.targetTexture;
				// A resize waits for the end of the frame rather than happening during culling.
				if (targetTexture.width != wantedSize.x || targetTexture.height != wantedSize.y)
				{
					StartCoroutine(ResizeRenderTexture());
				}
			}
		}
	}

	private IEnumerator ResizeRenderTexture()
	{
		yield return new WaitForEndOfFrame();
		// Objects are checked again after the wait, since they may have been destroyed meanwhile,
		// and the wanted size is recomputed then.
		if ((bool)base.RenderCamera && (bool)base.RenderCamera.targetTexture && (bool)PortraitDisplayImage)
		{
			RenderTexture targetTexture = base.RenderCamera.targetTexture;
			// The texture is detached, resized in place and reattached, so the image keeps the
			// same texture object.
			base.RenderCamera.targetTexture = null;
			Vector2 wantedSize = RenderTextureWantedSize();
			targetTexture.Release();
			targetTexture.width = (int)wantedSize.x;
			targetTexture.height = (int)wantedSize.y;
			if (!targetTexture.Create())
			{
				Diagnostics.LogError("Could not create render texture " + targetTexture.name);
			}
			base.RenderCamera.targetTexture = targetTexture;
		}
	}
}
