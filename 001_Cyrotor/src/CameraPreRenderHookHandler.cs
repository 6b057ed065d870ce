using UnityEngine;
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;

/// <summary>
/// Load reads the Camera component from this object, so one must be present.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraPreRenderHookHandler
	: UnityEngine.MonoBehaviour, IGraphicsService, IService
{
	[Serializable]
	public delegate void OnRenderHookDelegate(Camera camera);

	#region Fields

	[SerializeField, HideInInspector] 
	private int rendererContextIndex;

	[SerializeField]
	private bool grabDepthBuffer;

	/// <summary>
	/// Off by default; when on, the camera aspect is rewritten every pre-cull if it drifts from the
	/// target size.
	/// </summary>
	[SerializeField]
	private bool autoFixupCameraAspect = false;

	[NonSerialized]
	private Camera worldCamera;

	[NonSerialized]
	private bool serviceBinded;

	[NonSerialized]
	private bool inPreRenderHook;

	[NonSerialized]
	private string profileTitle;

	[NonSerialized]
	private bool loaded;
	#endregion

	#region Events

	/// <summary>
	/// Raised during the auto clear phase of the prerendering.
	/// <para/>
	/// The handler is cleared every frame after processing.
	/// </summary>
	public event OnRenderHookDelegate OnPreRenderHookAutoClear
	{
		add { _OnPreRenderHookAutoClear += value; }
		remove { _OnPreRenderHookAutoClear -= value; }
	}

	/// <summary>
	/// Raised during the pre cull phase.
	/// </summary>
	public event OnRenderHookDelegate OnPreCullHook;

	/// <summary>
	/// Raised during the lower priority pre cull phase.
	/// </summary>
	public event OnRenderHookDelegate OnLatePreCullHook;

	/// <summary>
	/// Raised during the pre rendering phase.
	/// </summary>
	public event OnRenderHookDelegate OnPreRenderHook;

	/// <summary>
	/// Raised during the post rendering phase.
	/// </summary>
	public event OnRenderHookDelegate OnPostRenderHook;

	/// <summary>
	/// Private backing event so OnPreRenderHook can drop every subscriber after one call.
	/// </summary>
	private event OnRenderHookDelegate _OnPreRenderHookAutoClear;

	#endregion

	#region Properties

	/// <summary>
	/// Gets a boolean flag that represents the service loading state.
	/// <para/>
	/// This member is published on IGraphicsService.
	/// </summary>
	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	/// <summary>
	/// Gets the renderer context index associated to this object.
	/// </summary>
	public int RendererContextIndex
	{
		get
		{
			return this.rendererContextIndex;
		}
	}

	/// <summary>
	/// Gets the attached world camera instance.
	/// </summary>
	public Camera WorldCamera
	{
		get
		{
			return this.worldCamera;
		}
	}

	/// <summary>
	/// Gets or sets a flag that represents the depth buffer must be used or not.
	/// </summary>
	public bool GrabDepthBuffer
	{
		get
		{
			return this.grabDepthBuffer;
		}
		set
		{
			// Only touches the camera when the value changes; before Load the flag is stored and
			// applied by Load.
			if(value != this.grabDepthBuffer &&
				this.worldCamera != null)
			{
				this.worldCamera.depthTextureMode = value ?
					DepthTextureMode.Depth : DepthTextureMode.None;
			}
			this.grabDepthBuffer = value;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Gets an existing instance of <see cref="CameraPreRenderHookHandler"/>
	/// within the provided context.
	/// </summary>
	/// <param name="rendererContextIndex">The renderer context index.</param>
	/// <returns>The registered instance.</returns>
	public static CameraPreRenderHookHandler GetCameraPreRenderHookHandler(int rendererContextIndex)
	{
		// Returns the handler Load registered under this context index.
		return Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
	}

	#endregion

	#region Overrides

	protected void Awake()
	{
		// Registration happens in Awake so other components can look up the handler early.
		this.Load();
	}

	protected void OnDestroy()
	{
		this.Unload();
	}

	protected void OnPreCull()
	{
		if (autoFixupCameraAspect && worldCamera != null)
		{
			// auto fixup camera aspect ratio because sometimes it's just not correct
			int w = this.worldCamera.targetTexture != null ? this.worldCamera.targetTexture.width : Screen.width;
			int h = this.worldCamera.targetTexture != null ? this.worldCamera.targetTexture.height : Screen.height;

			// A 1920 by 1080 target gives 1.7778; the camera aspect is reset only when off by more
			// than 0.001.
			float expectedAspect = w / (float)h;
			float actualAspect = this.worldCamera.aspect;

			if (Math.Abs(actualAspect - expectedAspect) > 0.001f)
			{
				this.worldCamera.aspect = expectedAspect;
			}
		}

		// Pre-cull runs before late pre-cull, so late subscribers see what the earlier ones did.
		if (this.worldCamera != null)
		{
			if (this.OnPreCullHook != null)
			{
				this.OnPreCullHook(this.worldCamera);
			}

			if (this.OnLatePreCullHook != null)
			{
				this.OnLatePreCullHook(this.worldCamera);
			}
		}
	}

	protected void OnPreRender()
	{
		if(this.worldCamera != null)
		{
			// Persistent subscribers run before the one-shot auto clear ones.
			if (this.OnPreRenderHook != null)
			{
				this.OnPreRenderHook(this.worldCamera);
			}

			if(this._OnPreRenderHookAutoClear != null)
			{
				// inPreRenderHook marks the span in which the one-shot callbacks run.
				this.inPreRenderHook = true;
				this._OnPreRenderHookAutoClear(this.worldCamera);
				// Cleared after the call, so each one-shot subscriber fires for a single frame
				// only; any added while it runs are dropped as well.
				this._OnPreRenderHookAutoClear = null;
				this.inPreRenderHook = false;
			}
		}
	}

	protected void OnPostRender()
	{
		if(this.worldCamera != null)
		{
			if (this.OnPostRenderHook != null)
			{
				this.OnPostRenderHook(this.worldCamera);
			}
		}
	}

	#endregion

	#region Internal backend

	private void Load()
	{
		// The loaded and serviceBinded flags keep Load and Unload idempotent when called twice.
		if (this.loaded == false)
		{
			// attach to the camera
			this.worldCamera = this.GetComponent<Camera>();
			
			if(this.grabDepthBuffer)
			{
				// set the appropriate depth mask.
				this.worldCamera.depthTextureMode = DepthTextureMode.Depth;
			}

			this.profileTitle = string.Format("{0}.Precull context = {1}",
				this.GetType(), RendererContext.ToString(RendererContextIndex));

			this.loaded = true;
		}
		
		if (this.serviceBinded == false)
		{
			// attaches to the renderer context
			Cyrotor.Unity.Graphics.Services.AddService<CameraPreRenderHookHandler>(this.rendererContextIndex, this);
			this.serviceBinded = true;
		}
	}

	private void Unload()
	{
		// Clearing the camera makes every render callback skip its hooks after unload.
		if (this.loaded == true)
		{
			this.worldCamera = null;
			this.profileTitle = string.Empty;
			this.loaded = false;
		}

		if (this.serviceBinded == true)
		{
			// removes from the renderer context
			Cyrotor.Unity.Graphics.Services.RemoveService<CameraPreRenderHookHandler>(
				this.rendererContextIndex, this);
			this.serviceBinded = false;
		}
	}

	#endregion
}
