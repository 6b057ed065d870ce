/*
 * A component that owns a CurvedLineRenderer and registers itself as ICurvedLineRendererService,
 * forwarding each service call to that renderer. Load subscribes to the pre-cull hook of the
 * configured renderer context, then creates and initialises the renderer. Unload cleans the
 * renderer and unsubscribes. Before each camera culls, it works out which material types may be
 * drawn from the preferences' primitive layer mask, an optional filter service and per-material
 * layers. It then picks a layer from the camera's culling mask and calls RenderInCamera.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.View;
using Diagnostics = Cyrotor.Diagnostics;

public class CurvedLineRendererManager : GalaxyViewTechniqueAncillary, ICurvedLineRendererService
{
	[SerializeField]
	private RendererContextIndex rendererContextIndex;

	[SerializeField]
	private CurvedLineRenderer.Parameters parameters;

	/// <summary>
	/// When set, a null camera is passed to Graphics.DrawMesh, which then draws the lines in all
	/// cameras, including Scene view cameras.
	/// </summary>
	[SerializeField]
	private bool showInScene;

	/// <summary>
	/// Entry n gives the layer of material n. Materials beyond the array always pass. An empty
	/// array turns the filtering off.
	/// </summary>
	[SerializeField]
	private PrimitiveLayer.Index[] materialLayerIndices = new PrimitiveLayer.Index[0];

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ICurvedLineRendererService>(this);

		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<ICurvedLineRendererService>();
	}

	/// <summary>
	/// These forwarders need Load to have run, because curvedLineRenderer is only set there and is
	/// cleared in Unload.
	/// </summary>
	public CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
	{
		return curvedLineRenderer.CreateLine(position0, handle0, position1, handle1, width, color0, color1, materialType);
	}

	public CurvedLineToRender CreateLine(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
	{
		return curvedLineRenderer.CreateLine(position0, abscissa0, handle0, position1, abscissa1, handle1, width, color0, color1, materialType);
	}

	public void ReleaseLine(CurvedLineToRender lineToRender)
	{
		curvedLineRenderer.ReleaseLine(lineToRender);
	}

	public void ShowLine(CurvedLineToRender lineToRender)
	{
		curvedLineRenderer.ShowLine(lineToRender);
	}

	public void HideLine(CurvedLineToRender lineToRender)
	{
		curvedLineRenderer.HideLine(lineToRender);
	}

	public int GetMaterialIndex(Material material)
	{
		return curvedLineRenderer.GetMaterialIndex(material);
	}

	public override IEnumerator Load()
	{
		yield return base.Load();

		// Add listeners
		CameraPreRenderHookHandler cameraPreRenderHookHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreCullHook += OnPreCullHook;
			// Kept so that Unload unsubscribes from the same handler it subscribed to.
			cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
		}

		// Load render resources
		curvedLineRenderer = new CurvedLineRenderer(parameters);
		curvedLineRenderer.Init();

		loaded = true;

		LoadCustomInspector();
	}

	/// <summary>
	/// The renderer is cleaned before the hook is removed, and the filter service cache is dropped
	/// so it is looked up again after the next Load.
	/// </summary>
	public override void Unload()
	{
		loaded = false;

		// Unload renderer
		if (curvedLineRenderer != null)
		{
			curvedLineRenderer.Clean();
			curvedLineRenderer = null;
		}

		// Remove listeners
		if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
		}
		cameraPreRenderHookHandlerWhereHookIsRegistered = null;

		primitiveMaskFilterService = null;

		base.Unload();
	}

	protected void OnPreCullHook(Camera camera)
	{
		// Render curved lines
		UInt64 primitiveLayerMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
		if (primitiveMaskFilterService == null)
			primitiveMaskFilterService = global::Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>((int)rendererContextIndex);
		if (primitiveMaskFilterService != null)
		{
			primitiveLayerMask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
		}

		int materialLayerCount = materialLayerIndices != null ? materialLayerIndices.Length : 0;

		UInt64 materialToRenderMask = ~(UInt64)0;
		// For example, with three materials and two layer entries where only the first layer is in
		// the mask, bits 0 and 2 are set, giving 0b101.
		if (materialLayerCount > 0)
		{
			materialToRenderMask = 0;
			int materialCount = parameters.Materials.Length;
			for (int materialIndex = 0; materialIndex < materialCount; materialIndex++)
			{
				UInt64 materialLayerMask = (UInt64)(materialIndex < materialLayerCount ? PrimitiveLayer.IndexToMask(materialLayerIndices[materialIndex]) : ~(PrimitiveLayer.Mask)0);
				if ((materialLayerMask & primitiveLayerMask) == 0)
					continue;
				materialToRenderMask |= ((UInt64)1) << materialIndex;
			}
		}

		// No material type passed the filter, so nothing is drawn.
		if (materialToRenderMask == 0)
		{
			return;
		}

		// Get layer index to use
		Camera referenceCamera = camera;
		int layerIndex = -1;
		// Takes the lowest set bit of the culling mask, so the lines land in a layer this camera
		// renders. For example, 0b1100 gives layer 2.
		for (int layerCounter = 0; layerCounter < 32; layerCounter++)
		{
			if ((1 << layerCounter & camera.cullingMask) != 0)
			{
				layerIndex = layerCounter;
				break;
			}
		}
		// A culling mask of 0 has no layer to draw in, so this camera is skipped.
		if (layerIndex == -1)
		{
			Diagnostics.LogError("[CurvedLineRendererManager] Invalid camera used. This camera culling mask is null. RendererContext = {0}", rendererContextIndex);
			return;
		}

		if (showInScene)
		{
			referenceCamera = null;
		}

		curvedLineRenderer.RenderInCamera(referenceCamera, layerIndex, materialToRenderMask);

	}

	private void LoadCustomInspector()
	{

	}

	private CurvedLineRenderer curvedLineRenderer;
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;
	private IPrimitiveMaskFilterService primitiveMaskFilterService = null;

	private bool loaded = false;
}
