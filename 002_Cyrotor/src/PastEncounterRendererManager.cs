/*
 * Keeps a growing list of galaxy positions and draws them as points with one procedural draw
 * recorded into a command buffer on the world camera. Positions live in a CPU array mirrored in a
 * ComputeBuffer bound to a private material copy, and the two double together when full. Each
 * pre-render callback rebuilds the command buffer only when the count changed or the points just
 * became visible, and empties it when bit 0x4000 of the primitive mask is clear. Load must
 * complete before AddPastEncounter, since it creates the array, the buffer and the material copy.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Rendering;
using Diagnostics = Cyrotor.Diagnostics;

public class PastEncounterRendererManager : GalaxyViewTechniqueAncillary, IPastEncounterRendererService
{
	public static readonly string PastEncounterBufferMaterialName = "_PastEncounterBuffer";

	public static readonly string PastEncounterCountMaterialName = "_PastEncounterCount";

	[SerializeField]
	private Material pastEncounterMaterial;

	[SerializeField]
	private RendererContextIndex rendererContextIndex;

	/// <summary>
	/// Starting capacity of both the position array and its buffer.
	/// </summary>
	[SerializeField]
	private int basePastEncounterDataSize = 256;

	/// <summary>
	/// Camera event the command buffer attaches to; changing it while loaded moves the buffer at
	/// the next pre-render callback.
	/// </summary>
	[SerializeField]
	private CameraEvent cameraEvent = CameraEvent.AfterForwardAlpha;

	private ComputeBuffer pastEncounterDatasCB;

	private PastEncounterData[] pastEncounterDatas;

	private int pastEncounterCount;

	private bool loaded;

	private Material pastEncounterMaterialCopy;

	private MaterialPropertyBlock pastEncounterMaterialPropertyBlock;

	private CameraPreRenderHookHandler cameraPreRenderHookHandler;

	private IPrimitiveMaskFilterService primitiveMaskFilterService;

	private CommandBuffer commandBuffer;

	private Camera commandBufferUsedCamera;

	/// <summary>
	/// Event the buffer is attached to now, needed to detach it from the right event.
	/// </summary>
	private CameraEvent usedCameraEvent = CameraEvent.AfterDepthNormalsTexture;

	/// <summary>
	/// Point count recorded in the current command buffer, compared with pastEncounterCount to skip
	/// rebuilds.
	/// </summary>
	private int pastEncounterCountInCommandBuffer;

	private bool wasVisible;

	private bool serviceRegistered;

	public bool Loaded
	{
		get
		{
			return loaded;
		}
	}

	/// <summary>
	/// Doubles capacity when full, e.g. the 257th add grows 256 to 512, replacing the GPU buffer
	/// with one of the new size and rebinding it to the material copy. The whole array is uploaded
	/// on every add; the new point appears once the next pre-render callback sees the count change.
	/// </summary>
	public void AddPastEncounter(GalaxyPosition galaxyPosition)
	{
		if (pastEncounterCount + 1 > pastEncounterDatas.Length)
		{
			PastEncounterData[] array = new PastEncounterData[pastEncounterDatas.Length * 2];
			for (int i = 0; i < pastEncounterDatas.Length; i++)
			{
				array[i] = pastEncounterDatas[i];
			}
			pastEncounterDatas = array;
			CreatePastEncounterDatasCB();
			pastEncounterMaterialCopy.SetBuffer(PastEncounterBufferMaterialName, pastEncounterDatasCB);
		}
		pastEncounterDatas[pastEncounterCount] = new PastEncounterData((Vector3)galaxyPosition);
		pastEncounterDatasCB.SetData(pastEncounterDatas);
		pastEncounterCount++;
	}

	public override IEnumerator Load()
	{
		pastEncounterDatas = new PastEncounterData[basePastEncounterDataSize];
		CreatePastEncounterDatasCB();
		pastEncounterDatasCB.SetData(pastEncounterDatas);
		// Polls once per frame until a hook handler exists for this renderer context, so Load can
		// span several frames.
		while (cameraPreRenderHookHandler == null)
		{
			cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
			if (cameraPreRenderHookHandler == null)
			{
				yield return null;
			}
		}
		cameraPreRenderHookHandler.OnPreRenderHook += OnPreRenderHook;
		commandBuffer = new CommandBuffer();
		commandBuffer.name = $"{base.GetType()}.commandBuffer";
		usedCameraEvent = cameraEvent;
		commandBufferUsedCamera = cameraPreRenderHookHandler.WorldCamera;
		// Attached while still empty; OnPreRenderHook records its draw.
		commandBufferUsedCamera.AddCommandBuffer(cameraEvent, commandBuffer);
		if (pastEncounterMaterial == null)
		{
			Diagnostics.LogError("In {0} pastEncounterMaterial is not defined", base.name);
		}
		else
		{
			pastEncounterMaterialCopy = new Material(pastEncounterMaterial);
			pastEncounterMaterialCopy.SetBuffer(PastEncounterBufferMaterialName, pastEncounterDatasCB);
		}
		pastEncounterMaterialPropertyBlock = new MaterialPropertyBlock();
		// Registered once even across repeated loads.
		if (!serviceRegistered)
		{
			Cyrotor.Unity.Framework.Services.AddService<IPastEncounterRendererService>(this);
			serviceRegistered = true;
		}
		// Set before the base Load runs and finishes.
		loaded = true;
		yield return base.Load();
	}

	public override void Unload()
	{
		base.Unload();
		loaded = false;
		if (pastEncounterMaterialCopy != null)
		{
			UnityEngine.Object.DestroyImmediate(pastEncounterMaterialCopy);
			pastEncounterMaterialCopy = null;
		}
		if (pastEncounterDatasCB != null)
		{
			pastEncounterDatasCB.Release();
			pastEncounterDatasCB = null;
		}
		// Detached from the same camera and event it was attached with before it is released.
		if (commandBuffer != null)
		{
			if (commandBufferUsedCamera != null)
			{
				commandBufferUsedCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
				commandBufferUsedCamera = null;
			}
			commandBuffer.Release();
			commandBuffer = null;
		}
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreRenderHook -= OnPreRenderHook;
			cameraPreRenderHookHandler = null;
		}
		if (serviceRegistered)
		{
			Cyrotor.Unity.Framework.Services.RemoveService<IPastEncounterRendererService>();
			serviceRegistered = false;
		}
		primitiveMaskFilterService = null;
		pastEncounterDatas = null;
		pastEncounterCount = 0;
		wasVisible = false;
	}

	/// <summary>
	/// Frees the command buffer, material copy and GPU buffer if destroyed without Unload.
	/// </summary>
	protected override void OnDestroy()
	{
		if (commandBuffer != null)
		{
			if (commandBufferUsedCamera != null)
			{
				commandBufferUsedCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
				commandBufferUsedCamera = null;
			}
			commandBuffer.Release();
			commandBuffer = null;
		}
		if (pastEncounterMaterialCopy != null)
		{
			UnityEngine.Object.DestroyImmediate(pastEncounterMaterialCopy);
			pastEncounterMaterialCopy = null;
		}
		if (pastEncounterDatasCB != null)
		{
			pastEncounterDatasCB.Release();
			pastEncounterDatasCB = null;
		}
		if (serviceRegistered)
		{
			Cyrotor.Unity.Framework.Services.RemoveService<IPastEncounterRendererService>();
			serviceRegistered = false;
		}
	}

	private void OnPreRenderHook(Camera camera)
	{
		// Moves the command buffer when cameraEvent changed since it was attached.
		if (usedCameraEvent != cameraEvent)
		{
			cameraPreRenderHookHandler.WorldCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
			usedCameraEvent = cameraEvent;
			cameraPreRenderHookHandler.WorldCamera.AddCommandBuffer(usedCameraEvent, commandBuffer);
		}
		ulong primitiveMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
		if (primitiveMaskFilterService == null)
		{
			primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>((int)rendererContextIndex);
		}
		if (primitiveMaskFilterService != null)
		{
			primitiveMask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
		}
		bool isVisible = (primitiveMask & 0x4000) != 0;
		if (isVisible)
		{
			// Rebuilt only on a count change or when turning visible again, since the buffer is
			// cleared while hidden; the draw emits one point per encounter.
			if (pastEncounterCountInCommandBuffer != pastEncounterCount || !wasVisible)
			{
				commandBuffer.Clear();
				pastEncounterMaterialPropertyBlock.SetFloat(PastEncounterCountMaterialName, pastEncounterCount);
				pastEncounterCountInCommandBuffer = pastEncounterCount;
				commandBuffer.DrawProcedural(Matrix4x4.identity, pastEncounterMaterialCopy, 0, MeshTopology.Points, pastEncounterCountInCommandBuffer);
			}
		}
		else
		{
			commandBuffer.Clear();
		}
		wasVisible = isVisible;
	}

	private void CreatePastEncounterDatasCB()
	{
		if (pastEncounterDatasCB != null)
		{
			pastEncounterDatasCB.Release();
			pastEncounterDatasCB = null;
		}
		// Any previous buffer is released first, so callers must rebind the new one to the
		// material. The stride is the marshalled size of PastEncounterData, one Vector3 of 12
		// bytes.
		pastEncounterDatasCB = new ComputeBuffer(pastEncounterDatas.Length, Marshal.SizeOf(typeof(PastEncounterData)));
	}

	private struct PastEncounterData
	{
		public Vector3 Position;

		public PastEncounterData(Vector3 position)
		{
			Position = position;
		}
	}
}
