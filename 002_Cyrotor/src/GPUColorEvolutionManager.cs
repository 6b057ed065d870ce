using Cyrotor;
#if DEBUG
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Graphics;
#endif
using System;
using System.Collections;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class GPUColorEvolutionManager : GalaxyViewTechniqueAncillary, IGPUColorEvolutionService
{
	[UnityEngine.SerializeField]
	private UnityEngine.Material evolveMaterial;

	[SerializeField]
	private int maxColorCount = 16384;

	[SerializeField]
	private float maxEvolutionSpeed = 1f;
	[SerializeField]
	private float maxLinearEvolutionSpeed = 1f;
	
	[SerializeField]
	private string renderTextureShaderName = "_GPUColorEvolveLookup";
	
	private LookupTextureHandler colorEvolutionTextureHandler;

	private CameraPreRenderHookHandler cameraPreRenderHookHandler;

	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

	private Cyrotor.Unity.Video.IVideoStateService videoStateService;

	private int firstFreeColorIndex = -1; // Free indexes have their red and green color components set to the next free index
	// Note that firstFreeColorIndex = 0 means no remaining free index
	private bool loaded;

	private bool loadedCalled;

	private int allocatedIndexCount;

	[System.NonSerialized]
	public int ShowTextureCurrentStatus;
	[System.NonSerialized]
	[UnityEngine.HideInInspector]
	public Cyrotor.Unity.Debug.DebugTextureParameters DebugParameters;

	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	public int RendererContextIndex
	{
		get
		{
			return 5;
		}
	}

	private static readonly int InputEncodedColorPixelCount = 4;
	private static readonly int OutputEncodedColorPixelCount = 4;

	public int GetPredefinedColorSlotIndex(PredefinedGPUColor predefinedColor)
	{
		return (int)(predefinedColor + 1);
	}
	
	public int RegisterColorSlot(Color color)
	{
		if (allocatedIndexCount == maxColorCount)
			Diagnostics.LogError("No more color slot available in GPUColorEvolutionManager.");

		if (firstFreeColorIndex != 0)
		{
			try
			{
				Color32[] colorBuffer = this.colorEvolutionTextureHandler.ColorBuffer;
				int newColorZeroIndex = firstFreeColorIndex * InputEncodedColorPixelCount;
				
				Color32 oldFirstFreeIndexColor = colorBuffer[newColorZeroIndex];
				
				colorBuffer[newColorZeroIndex] = color;
				
				// 0 evolution initialized
				Color32 zeroEvolutionSpeedColor = new Color32(0xFF, 0xFF, 0x00, 0xFF);
				
				colorBuffer[newColorZeroIndex + 1] = zeroEvolutionSpeedColor;
				
				int newColorIndex = firstFreeColorIndex;
				firstFreeColorIndex = oldFirstFreeIndexColor.r + (oldFirstFreeIndexColor.g << 8);
				
				allocatedIndexCount++;
				
				this.colorEvolutionTextureHandler.MarkAsDirty();
				
				return newColorIndex;
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("Error in RegisterColorSlot.\nFirstFreeColorIndex={0}\nallocatedIndexCount={1}\nLoaded={2}\nColorBufferSize={3}\nException={4}"
				, firstFreeColorIndex, allocatedIndexCount, loaded, this.colorEvolutionTextureHandler.ColorBuffer.Length, ex);
				Diagnostics.LogException(ex);
				return 0;
			}
		}
		
		return 0;	
	}
	
	public void FreeColorSlot(int colorSlot)
	{
		if (colorSlot >= 5)
		{
			if (colorSlot > 0 && loaded)
			{
				Color32[] colorBuffer = this.colorEvolutionTextureHandler.ColorBuffer;
				
				int lowBits = 0xFF;
				int highBits = 0xFF00;
				
				Color32 firstFreeIndexColor = new Color32((byte)((firstFreeColorIndex) & lowBits), (byte)((firstFreeColorIndex & highBits) >> 8), 0, 0);
				Color32 zeroEvolutionSpeedColor = new Color32(0, 0, 0, 0);
				
				int colorZeroIndex = colorSlot * InputEncodedColorPixelCount;

				// modify first color
				colorBuffer[colorZeroIndex] = firstFreeIndexColor;
				// modify second color
				colorBuffer[colorZeroIndex + 1] = zeroEvolutionSpeedColor;
				
				firstFreeColorIndex = colorSlot;

				allocatedIndexCount--;
			}
		}
	}
	
	public void ChangeColorSlot(int colorSlot, Color color, float evolutionSpeed)
	{
		ChangeColorSlot(colorSlot, color, evolutionSpeed, 0f);
		return;
	}
	public void ChangeColorSlot(int colorSlot, Color color, float evolutionSpeed, float linearEvolutionSpeed)
	{
		if (colorSlot > 0)
		{
			int lowBits = 0xFF;
			int highBits = 0xFF00;
			Color32[] colorBuffer = this.colorEvolutionTextureHandler.ColorBuffer;

			float maxEvolution = 0xFFFF;

			int evolutionSpeedLowBits = System.Math.Max(0, System.Math.Min(0xFFFF, (int)(evolutionSpeed * maxEvolution / maxEvolutionSpeed)));

	
			int linearEvolutionSpeedInt = System.Math.Max(0, System.Math.Min(0xFF, (int)(linearEvolutionSpeed * 0xFF / maxLinearEvolutionSpeed)));
			
			Color32 evolutionSpeedColor = new Color32((byte)(evolutionSpeedLowBits & lowBits), (byte)((evolutionSpeedLowBits & highBits) >> 8), (byte)(linearEvolutionSpeedInt), 0xFF);
			
			int colorZeroIndex = colorSlot * InputEncodedColorPixelCount;
			// modify first color
			colorBuffer[colorZeroIndex] = color;
			// modify second color
			colorBuffer[colorZeroIndex + 1] = evolutionSpeedColor;
			
			this.colorEvolutionTextureHandler.MarkAsDirty();
		}
	}
	
	public override IEnumerator Load()
	{
		this.loadedCalled = true;
		
		yield return base.Load();
		
		while (this.cameraPreRenderHookHandler == null)
		{
			this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.RendererContextIndex);
			
			if (this.cameraPreRenderHookHandler == null)
			{
				yield return null;
			}
		}
		
		if (this.cameraPreRenderHookHandler != null)
		{
			this.cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
			this.cameraPreRenderHookHandlerWhereHookIsRegistered = this.cameraPreRenderHookHandler;
		}
		
		this.videoStateService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Video.IVideoStateService>();
		
		int wpot = 1;
		int hpot = 1;

		while (wpot * hpot < this.maxColorCount)
		{
			if (wpot * InputEncodedColorPixelCount <= hpot)
			{
				wpot *= 2;
			}
			else
			{
				hpot *= 2;
			}
		}

		this.colorEvolutionTextureHandler = new LookupTextureHandler(string.Empty, wpot * InputEncodedColorPixelCount, hpot, TextureWrapMode.Repeat, FilterMode.Point);
		
		if (this.evolveMaterial != null)
		{
			// Add a render texture, that will contain the next frame color value for each color index value
			string[] shadersToUpdate = null;
			this.colorEvolutionTextureHandler.AddARenderLookupRenderTexture(this.renderTextureShaderName, wpot * OutputEncodedColorPixelCount, hpot, shadersToUpdate, FilterMode.Point, true);
		}
		
		// initialize the chain of free indices
		Color32[] colorBuffer = this.colorEvolutionTextureHandler.ColorBuffer;
		int colorCount = colorBuffer.Length / InputEncodedColorPixelCount;
		
		int lowBits = 0xFF;
		int highBits = 0xFF00;
		
		Color32 zeroEvolutionSpeedColor = new Color32(0, 0, 0, 0);
		
		for (int i = 0 ; i < colorCount ; ++i)
		{
			int nextFreeIndex = 0;
			if (i > 0 && i+1 < colorCount)
			{
				nextFreeIndex = i+1;
			}
			
			colorBuffer[i * InputEncodedColorPixelCount] = new Color32((byte)(nextFreeIndex & lowBits), (byte)((nextFreeIndex & highBits) >> 8), 0, 0);
			colorBuffer[i * InputEncodedColorPixelCount + 1] = zeroEvolutionSpeedColor;
		}
		
		this.firstFreeColorIndex = 1;
		this.loaded = true;


		{
			int colorIndexBlackTransparent = RegisterColorSlot(new Color(0f, 0f, 0f, 0f));
			global::View.Assert(colorIndexBlackTransparent == 1);
		}
		
		{
			int colorIndexBlackOpaque = RegisterColorSlot(new Color(0f, 0f, 0f, 1f));
			global::View.Assert(colorIndexBlackOpaque == 2);
		}
		
		{
			int colorIndexWhiteTransparent = RegisterColorSlot(new Color(1f, 1f, 1f, 0f));
			global::View.Assert(colorIndexWhiteTransparent == 3);
		}
		
		{
			int colorIndexWhiteOpaque = RegisterColorSlot(new Color(1f, 1f, 1f, 1f));
			global::View.Assert(colorIndexWhiteOpaque == 4);
		}

		Cyrotor.Unity.Graphics.Services.AddService<IGPUColorEvolutionService>(this.RendererContextIndex, this);
		LoadDebug();
	}
	
	public override void Unload()
	{
		UnloadDebug();
		
		this.loaded = false;

		Cyrotor.Unity.Graphics.Services.RemoveService<IGPUColorEvolutionService>(this.RendererContextIndex, this);
		
		base.Unload();
		
		if (this.colorEvolutionTextureHandler != null)
		{
			this.colorEvolutionTextureHandler.Unload();
			this.colorEvolutionTextureHandler = null;
		}
		
		this.videoStateService = null;
		
		if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
		}
		
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;
		this.cameraPreRenderHookHandler = null;
		this.loadedCalled = false;
	}
	
	protected override IEnumerator Start()
	{
		if (!this.loadedCalled)
		{
			yield return Load();
		}
	}
	
	protected override void OnDestroy()
	{
		Unload();
	}
	
	protected void OnPreCullHook(Camera camera)
	{
		if (this.colorEvolutionTextureHandler != null)
		{
			this.colorEvolutionTextureHandler.Update(this.videoStateService, false);
			if (this.evolveMaterial != null && !videoStateService.DeviceLost)
			{
				this.colorEvolutionTextureHandler.ApplyMaterial(this.evolveMaterial);
			}
		}
		OnPreCullDebug(camera);
	}
	
	public bool CanDoTestUnitaire 
	{
		get
		{ 
			return false; 
		}
	}
	
	public void Test0()
	{
	}
	
	public System.Collections.IEnumerator DoStressTest()
	{
		return null;
	}
	
	public void Test1()
	{
	}

	private void LoadDebug()
	{
	}

	private void UnloadDebug()
	{
	}

	private void OnPreCullDebug(Camera camera)
	{
	}
}
