/*
 * Computes a 64-bit mask of which primitive layers may be drawn, once per galaxy-camera pre-cull,
 * and exposes it as an IPrimitiveMaskFilterService for its renderer context. Load waits frame by
 * frame for the pre-cull hook handler and the view service, then loads each LayerConfiguration and
 * records which mask bits no configuration claims, then registers the service. Each pre-cull
 * starts from those unclaimed bits. Every configuration then adds its own bits when its layer name
 * matches the layer controller's next layer descriptor and the current view mode is enabled for
 * it. It keeps them for a fade-out period after it stops matching.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Manages the primitive filters based on GalaxyLayerController.
/// </summary>
public class PrimitiveMaskComputer : GalaxyViewTechniqueAncillary, IPrimitiveMaskFilterService
{
	#region Serializable Fields
	[SerializeField]
	[Cyrotor.Unity.Graphics.RendererContext.RendererContext]
	private int rendererContextIndex;

	[SerializeField]
	private PrimitiveMaskComputer.LayerConfiguration[] layerConfigurations = new PrimitiveMaskComputer.LayerConfiguration[0];
	#endregion

	#region Fields
	private bool loaded;

	/// <summary>
	/// Holds the bits no configuration claims, which pass the filter at every pre-cull. It is
	/// computed in Load.
	/// </summary>
	private ulong unknownMask = ulong.MaxValue;
	/// <summary>
	/// Starts with every bit set, so every layer passes until the first pre-cull after Load.
	/// </summary>
	private ulong currentPrimitiveLayerMask = ulong.MaxValue;

	private GalaxyLayerController galaxyLayerController;
	private IViewService viewService;
	private CameraPreRenderHookHandler galaxyCameraPreRenderHookHandler;
	#endregion

	#region Properties
	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}
	#endregion

	#region I Primitive Mask Filter Service members
	ulong IPrimitiveMaskFilterService.GetCurrentPrimitiveMask()
	{
		return this.currentPrimitiveLayerMask;
	}
	#endregion

	#region Methods
	public override IEnumerator Load()
	{
		yield return base.Load();

		// Look for the rendering handler
		while (this.galaxyCameraPreRenderHookHandler == null)
		{
			// Returning null from the coroutine waits one frame before asking again, so Load does
			// not go on until the handler exists.
			this.galaxyCameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(RenderingConstants.HookContextGalaxy);
			if (this.galaxyCameraPreRenderHookHandler == null)
			{
				yield return null;
			}
		}

		// Look for the view service
		while (this.viewService == null)
		{
			this.viewService = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			if (this.viewService == null)
			{
				yield return null;
			}
		}

		this.galaxyLayerController = this.GetComponent<GalaxyLayerController>();
		this.galaxyCameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;

		ulong knownMask = 0;

		// Load all configurations
		int length = this.layerConfigurations.Length;
		for (int i = 0; i < length; i++)
		{
			this.layerConfigurations[i].Load();
			knownMask |= this.layerConfigurations[i].PrimitiveLayerMask;
		}

		// Example: configurations covering bits 0b011 and 0b100 give knownMask 0b111, so
		// unknownMask has every bit set except the lowest three.
		unknownMask = ~knownMask;

		// Registered only after every configuration has built its mask and unknownMask is set.
		Cyrotor.Unity.Graphics.Services.AddService<IPrimitiveMaskFilterService>(this.rendererContextIndex, this);

		this.loaded = true;
	}

	public override void Unload()
	{
		base.Unload();

		this.galaxyLayerController = null;

		if (this.galaxyCameraPreRenderHookHandler != null)
		{
			this.galaxyCameraPreRenderHookHandler.OnPreCullHook -= this.OnPreCullHook;
			this.galaxyCameraPreRenderHookHandler = null;
		}

		this.viewService = null;

		Cyrotor.Unity.Graphics.Services.RemoveService<IPrimitiveMaskFilterService>(this.rendererContextIndex, this);

		this.loaded = false;
	}

	protected override void OnDestroy()
	{
		this.galaxyLayerController = null;

		if (this.galaxyCameraPreRenderHookHandler != null)
		{
			this.galaxyCameraPreRenderHookHandler.OnPreCullHook -= this.OnPreCullHook;
			this.galaxyCameraPreRenderHookHandler = null;
		}
	}

	/// <summary>
	/// Rebuilt from scratch at each pre-cull, so GetCurrentPrimitiveMask returns the result for the
	/// last camera culled through this hook.
	/// </summary>
	private void OnPreCullHook(Camera camera)
	{
		this.currentPrimitiveLayerMask = this.unknownMask; /// We start with all not belonging to a layer.

		float time = Time.time;
		int length = this.layerConfigurations != null ? this.layerConfigurations.Length : 0;
		for (int i = 0; i < length; i++)
		{
			this.layerConfigurations[i].Update(ref this.currentPrimitiveLayerMask, this.galaxyLayerController, this.viewService, time);
		}
	}
	#endregion

	#region Nested Types
	[Serializable]
	public class LayerConfiguration
	{
		#region Serializable Fields
		[SerializeField]
		[FormerlySerializedAs("Name")]
		private string name = string.Empty;

		[SerializeField]
		private float fadeOutDuration;

		[SerializeField]
		private bool normalView = true;

		[SerializeField]
		private bool scanView = true;

		[SerializeField]
		private PrimitiveLayer.Index[] primitiveLayerIndexes = new PrimitiveLayer.Index[0];
		#endregion

		#region Fields
		private StaticString layerNameStaticString;
		#endregion

		#region Fields
		private bool visible;
		/// <summary>
		/// -1 means no fade-out is pending. Otherwise it holds the time after which the layer
		/// becomes hidden.
		/// </summary>
		private float timeOfDisappearence = -1f;
		#endregion

		#region Variables
		private ulong primitiveLayerMask;
		#endregion

		#region Properties
		public ulong PrimitiveLayerMask
		{
			get
			{
				return this.primitiveLayerMask;
			}
		}
		#endregion

		#region Methods
		public void Load()
		{
			this.layerNameStaticString = (StaticString)this.name;
			this.timeOfDisappearence = -1f;
			this.primitiveLayerMask = 0;

			int length = this.primitiveLayerIndexes != null ? this.primitiveLayerIndexes.Length : 0;
			for (int i = 0; i < length; i++)
			{
				// Each index becomes its single-bit mask, and OR-ing them gives the set of layers
				// this configuration controls.
				this.primitiveLayerMask |= (ulong)PrimitiveLayer.IndexToMask(this.primitiveLayerIndexes[i]);
			}
		}

		public void Unload()
		{
			this.visible = false;
			this.timeOfDisappearence = -1f;
			this.layerNameStaticString = (StaticString)string.Empty;
			this.primitiveLayerMask = 0;
		}

		/// <summary>
		/// Called once per pre-cull on the shared mask. It only ever adds bits, so configurations
		/// with overlapping masks combine as a union.
		/// </summary>
		public void Update(ref ulong primitiveLayerMask, GalaxyLayerController galaxyLayerController, IViewService viewService, float time)
		{
			StaticString nextLayerDescriptor = galaxyLayerController.NextLayerDescriptor;
			bool layerMatches = this.layerNameStaticString == nextLayerDescriptor;
			bool inScanViewMode = viewService.InScanViewMode;
			bool viewMatches = inScanViewMode ? this.scanView : this.normalView;
			bool show = layerMatches && viewMatches;
			if (show)
			{
				// Directly show it when it should be shown.
				this.timeOfDisappearence = -1f;
				// Showing again during a fade cancels it, so a later hide restarts the full
				// fade-out duration.
				this.visible = true;
			}
			else
			{
				// If it disappeared, it's calculated how long the outro needs.
				if (this.visible)
				{
					// The first hidden call schedules the end of the fade. Example:
					// fadeOutDuration 2 at time 10 sets a deadline of 12, and the layer stays
					// visible until a call where time is past 12.
					if (this.timeOfDisappearence < 0f)
					{
						this.timeOfDisappearence = time + this.fadeOutDuration;
					}
					else if (this.timeOfDisappearence < time)
					{
						this.visible = false;
						this.timeOfDisappearence = -1f;
					}
				}
				else
				{
					/// Is hidden, and was already deemed invisible.
				}
			}

			if (this.visible)
			{
				primitiveLayerMask = primitiveLayerMask | this.primitiveLayerMask;
			}
		}
		#endregion
	}
	#endregion
}
