/*
 * Runs a GPU ship simulation and draws the result with one procedural draw per camera frame.
 * Callers register anchors (a Transform with a radius and orbit index) and ship commands (an
 * anchor index with a ship count), and each gets a slot from one of two index allocators. On every
 * pre-cull hook, anchor transforms are copied into a GPU buffer and the command buffer is
 * uploaded. A compute part then evolves the double-buffered ship array, running an init part first
 * on the first frame only. The ship array is then drawn through a CommandBuffer attached to the
 * world camera. When an allocator's capacity changes, the matching GPU buffers and the
 * registration array are rebuilt at the new size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class GalaxyLifeRendererManager : Cyrotor.Unity.Graphics.HxFxBehaviour, Cyrotor.Unity.Graphics.IGraphicsService {
	[SerializeField]
	private RendererContextIndex rendererContext;
	[SerializeField]
	private Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart galaxyLifeInitEvolvePart;
	[SerializeField]
	private Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart galaxyLifeEvolvePart;
	[SerializeField]
	private Material galaxyLifeMaterial;
	[SerializeField]
	private MeshTopology meshTopology;
	[SerializeField]
	CameraEvent cameraEvent = CameraEvent.AfterForwardOpaque;
	[SerializeField]
	int shipCountPerShipCommand = 128;
	[SerializeField]
	int baseShipSize = 128;
	[SerializeField]
	int baseAnchorSize = 32;
	[SerializeField]
	int vertexPerInstance = 18;
	[SerializeField]
	bool doUnitTest = false;


	/// <summary>
	/// Each name below is resolved to two ids in InitShaderParameterIFN: a compute id through
	/// EvolvePart.GetStringId and, for three of them, a render id through
	/// HxGlobalShaderState.PropertyToId.
	/// </summary>
	private readonly static string GalaxyShipCommandParameter = "_GalaxyShipCommand";
	private readonly static string GalaxyLifeShipOutputParameter = "_GalaxyLifeShipOutput";
	private readonly static string GalaxyLifeShipInputParameter = "_GalaxyLifeShipInput";
	private readonly static string GalaxyLifeAnchorParameter = "_GalaxyLifeAnchor";
	private readonly static string GalaxyLifeTimeParameter = "_GalaxyLifeTime";
	private readonly static string GalaxyLifeShipCount = "_GalaxyLifeShipCount";

	[NonSerialized]
	private static int galaxyShipCommandParameterComputeId = -1;
	private static int galaxyLifeShipOutputParameterComputeId = -1;
	private static int galaxyLifeShipCountComputeId = -1;
	private static int galaxyLifeShipInputParameterComputeId = -1;
	private static int galaxyLifeAnchorParameterComputeId = -1;
	private static int galaxyLifeTimeParameterComputeId = -1;

	private static int galaxyLifeShipInputParameterRenderId = -1;
	private static int galaxyLifeAnchorParameterRenderId = -1;
	private static int galaxyLifeTimeParameterRenderId = -1;

	/// <summary>
	/// Remembers the event the command buffer was actually added with, so ReleaseResource removes
	/// it from the same event even if cameraEvent is edited later; it is reset to this initial
	/// value on release.
	/// </summary>
	private CameraEvent cameraEventUsed = CameraEvent.AfterDepthNormalsTexture;

	/// <summary>
	/// One element of the anchor buffer: 3+3+3 floats, a float and two ints, which is 48 bytes. The
	/// field order and size set the per-element layout that the compute and draw passes read.
	/// </summary>
	public struct GalaxyLifeShipAnchor {
		public Vector3 Position;
		public Vector3 AxisX;
		public Vector3 AxisY;
		public float Radius;
		public int OrbitIndex;
		public int Padding0;
		public static GalaxyLifeShipAnchor Default() {
			return new GalaxyLifeShipAnchor {
				Position = Vector3.zero,
				AxisY = Vector3.up,
				AxisX = Vector3.right,
				Radius = 0f,
				OrbitIndex = 0,
				Padding0 = 0,
			};
		}
	}

	/// <summary>
	/// One element of the command buffer, four ints (16 bytes). An all-zero command, as written by
	/// UnregisterShipCommand, carries a ShipCount of 0.
	/// </summary>
	public struct GalaxyLifeShipCommand {
		public int AnchorIndex;
		public int ShipCount;
		public int AnchorSrc;
		public int AnchorDst;

		public static GalaxyLifeShipCommand Default() {
			return new GalaxyLifeShipCommand {
				AnchorIndex = 0,
				ShipCount = 0,
				AnchorSrc = 0,
				AnchorDst = 0
			};
		}
	}

	/// <summary>
	/// One simulated ship, 48 bytes including the four padding floats; Default leaves every field
	/// other than Position and Speed at zero.
	/// </summary>
	public struct GalaxyLifeShip {
		public Vector3 Position;
		public Vector3 Speed;
		public float LifeTime;
		public int AnchorIndex;
		public float Padding0;
		public float Padding1;
		public float Padding2;
		public float Padding3;

		public static GalaxyLifeShip Default() {
			return new GalaxyLifeShip {
				Position = Vector3.zero,
				Speed = Vector3.zero
			};
		}
	}

	private Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipCommand> galaxyLifeShipCommands;
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShip> galaxyLifeShips;
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipAnchor> galaxyLifeAnchors;

	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookWasRegistered = null;
	private Camera cameraWhereCommandBufferIsRegistered = null;
	private CommandBuffer renderCommandBuffer = null;
	private MaterialPropertyBlock materialPropertyBlock = null;
	/// <summary>
	/// Indices from this allocator address anchorRegistrations and galaxyLifeAnchors alike; its
	/// OnCapacityChanged callback grows both together.
	/// </summary>
	private AgeDynamicIndexAllocator anchorAllocator;
	/// <summary>
	/// CPU-side mirror of the anchors, read each frame by UpdateAnchors to fill the GPU anchor
	/// buffer at the same index.
	/// </summary>
	private GalaxyLifeShipAnchorRegistration[] anchorRegistrations;
	/// <summary>
	/// Hands out ship command slots; its capacity sizes both the command buffer and the ship buffer
	/// through OnShipAllocatorResize.
	/// </summary>
	private AgeDynamicIndexAllocator shipAllocator;

	public enum DrawProceduralMode {
		PointToQuadUsingGeometryShader,
		TriangleToTriangleUsingVertexShader
	}

	public struct GalaxyLifeShipAnchorRegistration {
		public Transform Transform;
		public float Radius;
		public int OrbitIndex;
	}

	public int ShipCountPerShipCommand {
		get {
			return shipCountPerShipCommand;
		}
	}

	/// <summary>
	/// Requires Start to have run, since the allocator is created there. The returned index is what
	/// ship commands store in AnchorIndex, and the Transform is sampled again every frame rather
	/// than copied once.
	/// </summary>
	public int RegisterAnchor(Transform transform, float radius, int orbitIndex) {
		int anchorIndex = anchorAllocator.ReserveIndex();
		anchorRegistrations[anchorIndex].Radius = radius;
		anchorRegistrations[anchorIndex].Transform = transform;
		anchorRegistrations[anchorIndex].OrbitIndex = orbitIndex;

		return anchorIndex;
	}

	/// <summary>
	/// The index is released before the slot is cleared; clearing Transform makes UpdateAnchors
	/// write a zero position and radius there on the next frame.
	/// </summary>
	public void UnregisterAnchor(int index) {
		anchorAllocator.ReleaseIndex(index);
		anchorRegistrations[index].Radius = 0;
		anchorRegistrations[index].Transform = null;
	}

	/// <summary>
	/// The command is written only to the CPU-side WriteContent; it reaches the GPU when
	/// OnPreCullHook calls Apply. This overload sets AnchorSrc and AnchorDst to 0.
	/// </summary>
	public int RegisterShipCommand(int anchorIndex, int shipCount) {
		int shipCommandIndex = shipAllocator.ReserveIndex();
		GalaxyLifeShipCommand shipCommand = GalaxyLifeShipCommand.Default();
		shipCommand.AnchorIndex = anchorIndex;
		shipCommand.ShipCount = shipCount;
		shipCommand.AnchorSrc = 0;
		shipCommand.AnchorDst = 0;
		galaxyLifeShipCommands.WriteContent[shipCommandIndex] = shipCommand;
		
		return shipCommandIndex;
	}
	/// <summary>
	/// Overwrites an existing slot without going through the allocator; the caller must pass an
	/// index obtained from RegisterShipCommand. AnchorSrc and AnchorDst are reset to 0 even if they
	/// were set before.
	/// </summary>
	public void ChangeShipCommand(int shipCommandIndex, int anchorIndex, int shipCount) {
		GalaxyLifeShipCommand shipCommand = GalaxyLifeShipCommand.Default();
		shipCommand.AnchorIndex = anchorIndex;
		shipCommand.ShipCount = shipCount;
		shipCommand.AnchorSrc = 0;
		shipCommand.AnchorDst = 0;
		galaxyLifeShipCommands.WriteContent[shipCommandIndex] = shipCommand;
	}

	/// <summary>
	/// Same as the two-argument overload, but also stores a source and destination anchor index in
	/// the command.
	/// </summary>
	public int RegisterShipCommand(int anchorIndex, int shipCount, int anchorSrc, int anchorDst) {
		int shipCommandIndex = shipAllocator.ReserveIndex();
		GalaxyLifeShipCommand shipCommand = GalaxyLifeShipCommand.Default();
		shipCommand.AnchorIndex = anchorIndex;
		shipCommand.ShipCount = shipCount;
		shipCommand.AnchorSrc = anchorSrc;
		shipCommand.AnchorDst = anchorDst;
		galaxyLifeShipCommands.WriteContent[shipCommandIndex] = shipCommand;

		return shipCommandIndex;
	}
	public void ChangeShipCommand(int shipCommandIndex, int anchorIndex, int shipCount, int anchorSrc, int anchorDst) {
		GalaxyLifeShipCommand shipCommand = GalaxyLifeShipCommand.Default();
		shipCommand.AnchorIndex = anchorIndex;
		shipCommand.ShipCount = shipCount;
		shipCommand.AnchorSrc = anchorSrc;
		shipCommand.AnchorDst = anchorDst;
		galaxyLifeShipCommands.WriteContent[shipCommandIndex] = shipCommand;
	}


	/// <summary>
	/// The slot is reset to the default command (ShipCount 0) before the index is freed, so the
	/// uploaded data for that slot describes no ships.
	/// </summary>
	public void UnregisterShipCommand(int index) {
		galaxyLifeShipCommands.WriteContent[index] = GalaxyLifeShipCommand.Default();
		shipAllocator.ReleaseIndex(index);
	}

	/// <summary>
	/// Order matters here: the shader ids and buffers are created before the allocators, and the
	/// allocators before the service is published, so callers reaching this instance through
	/// Services find it ready to register.
	/// </summary>
	protected void Start() {
		InitShaderParameterIFN();
		materialPropertyBlock = new MaterialPropertyBlock();

		// Both the command buffer and the ship buffer start at baseShipSize elements. Later they
		// are resized together to the ship allocator's capacity.
		GrowGalaxyLifeShipCommands(baseShipSize);
		GrowGalaxyLifeShips(baseShipSize);
		GrowGalaxyLifeAnchors(baseAnchorSize);
		shipAllocator = new AgeDynamicIndexAllocator(baseShipSize);
		shipAllocator.OnCapacityChanged = OnShipAllocatorResize;

		anchorAllocator = new AgeDynamicIndexAllocator(baseAnchorSize);
		anchorAllocator.OnCapacityChanged = OnPlanetAllocatorResize;

		if (galaxyLifeInitEvolvePart != null) {
			galaxyLifeInitEvolvePart.Load(false);
		}

		if (galaxyLifeEvolvePart != null) {
			galaxyLifeEvolvePart.Load(false);
		}

		// Rendering only happens if a pre-cull hook handler exists for this renderer context;
		// otherwise no command buffer is created and OnPreCullHook is never subscribed.
		cameraPreRenderHookHandlerWhereHookWasRegistered = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContext);
		if (cameraPreRenderHookHandlerWhereHookWasRegistered != null) {
			cameraPreRenderHookHandlerWhereHookWasRegistered.OnPreCullHook += OnPreCullHook;
			renderCommandBuffer = new CommandBuffer();
			renderCommandBuffer.name = "GalaxyLifeRendererManager";
			cameraWhereCommandBufferIsRegistered = cameraPreRenderHookHandlerWhereHookWasRegistered.WorldCamera;
			cameraEventUsed = cameraEvent;
			cameraWhereCommandBufferIsRegistered.AddCommandBuffer(cameraEventUsed, renderCommandBuffer);
		}

		// The flag keeps the service from being added twice and tells OnDestroy whether it must be
		// removed.
		if (!serviceRegistered) {
			Cyrotor.Unity.Graphics.Services.AddService<GalaxyLifeRendererManager>((int)rendererContext, this);
			serviceRegistered = true;
		}

		loaded = true;

		// Test mode registers every Transform returned by GetComponentsInChildren, which includes
		// this object's own Transform, as an anchor of radius 0.5 on orbit 0.
		if (doUnitTest) {
			Transform[] transforms = GetComponentsInChildren<Transform>();
			int transformCount = transforms != null ? transforms.Length : 0;
			for(int i = 0; i < transformCount; i++) {
				RegisterAnchor(transforms[i], 0.5f, 0);
			}
		}
	}

	/// <summary>
	/// Set once the first frame with ships has passed the init step, and never reset in this class.
	/// </summary>
	bool firstInitDone = false;

	protected void LateUpdate() {
	}

	bool serviceRegistered = false;

	protected void OnDestroy() {
		loaded = false;

		if (serviceRegistered) {
			Cyrotor.Unity.Graphics.Services.RemoveService<GalaxyLifeRendererManager>((int)rendererContext, this);
			serviceRegistered = false;
		}

		ReleaseResource();
	}

	/// <summary>
	/// Runs once per pre-cull event. It does nothing until the evolve part is valid, and rebuilds
	/// the draw only when at least one ship command is reserved and a material is set.
	/// </summary>
	protected void OnPreCullHook(Camera camera) {
		if (galaxyLifeEvolvePart == null || !galaxyLifeEvolvePart.IsValid) {
			return;
		}

		if (shipAllocator.Count > 0 && galaxyLifeMaterial != null) {
			// Anchors and commands are uploaded before any dispatch, so the compute passes see
			// this frame's transforms and command edits.
			UpdateAnchors();
			galaxyLifeShipCommands.Apply();
			
			// x is the smoothed or fixed-rate delta, y is Time.deltaTime, z is Time.time and w is
			// unused. The same vector is passed to both compute parts and to the draw material.
			Vector4 timeParameter = new Vector4(
				Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate,
				Time.deltaTime,
				Time.time,
				0.0f
			);

			// The init part is dispatched once over every element of the ship buffer.
			// firstInitDone becomes true even when the init part is missing or invalid, so it is
			// never tried again.
			if (firstInitDone == false) {
				if (galaxyLifeInitEvolvePart != null && galaxyLifeInitEvolvePart.IsValid) {
					galaxyLifeInitEvolvePart.SetInt(
						galaxyLifeShipCountComputeId,
						GalaxyLifeShipCount,
						galaxyLifeShips.Size
						);
					galaxyLifeInitEvolvePart.SetFrontBuffer(
						galaxyShipCommandParameterComputeId,
						GalaxyShipCommandParameter,
						galaxyLifeShipCommands,
						Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardTexture
					);
					galaxyLifeInitEvolvePart.SetFrontBuffer(
						galaxyLifeAnchorParameterComputeId,
						GalaxyLifeAnchorParameter,
						galaxyLifeAnchors,
						Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardTexture
					);
					galaxyLifeInitEvolvePart.SetVector(galaxyLifeTimeParameterComputeId,
						GalaxyLifeTimeParameter,
						timeParameter);
					galaxyLifeInitEvolvePart.SetFrontBuffer(
						galaxyLifeShipOutputParameterComputeId,
						GalaxyLifeShipOutputParameter,
						galaxyLifeShips,
						Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardBuffer
					);
					galaxyLifeInitEvolvePart.Dispatch(galaxyLifeShips.Size, 1, 1);
				}
				
				firstInitDone = true;
			}

			// Switch runs before the bindings. The back buffer is bound as the evolve input and
			// the front buffer as its output for the same dispatch.
			galaxyLifeShips.Switch();
			galaxyLifeEvolvePart.SetBackBuffer(
				galaxyLifeShipInputParameterComputeId,
				GalaxyLifeShipInputParameter,
				galaxyLifeShips,
				Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardBuffer | Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardTexture
			);
			galaxyLifeEvolvePart.SetFrontBuffer(
				galaxyShipCommandParameterComputeId,
				GalaxyShipCommandParameter,
				galaxyLifeShipCommands,
				Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardTexture
			);
			galaxyLifeEvolvePart.SetFrontBuffer(
				galaxyLifeAnchorParameterComputeId,
				GalaxyLifeAnchorParameter,
				galaxyLifeAnchors,
				Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardTexture
			);
			galaxyLifeEvolvePart.SetVector(galaxyLifeTimeParameterComputeId,
				GalaxyLifeTimeParameter,
				timeParameter);
			galaxyLifeEvolvePart.SetInt(
				galaxyLifeShipCountComputeId,
				GalaxyLifeShipCount,
				galaxyLifeShips.Size
				);
			galaxyLifeEvolvePart.SetFrontBuffer(
				galaxyLifeShipOutputParameterComputeId,
				GalaxyLifeShipOutputParameter,
				galaxyLifeShips,
				Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.SetUniformOptions.DiscardBuffer
			);
			// One dispatch covers the whole ship buffer size, not just the slots in use.
			galaxyLifeEvolvePart.Dispatch(galaxyLifeShips.Size, 1, 1);

			// The command buffer is cleared and refilled every frame, so it only ever holds the
			// current draw.
			renderCommandBuffer.Clear();

			// The render side reads the anchors and ship buffer through the render ids, using the
			// same property names as the compute side.
			galaxyLifeAnchors.AddToMaterialPropertyBlock(galaxyLifeAnchorParameterRenderId, materialPropertyBlock);
			galaxyLifeShips.AddToMaterialPropertyBlock(galaxyLifeShipInputParameterRenderId, materialPropertyBlock);
			materialPropertyBlock.SetVector(galaxyLifeTimeParameterRenderId, timeParameter);

			// The instance count comes from the highest reserved command slot. For example,
			// MaxIndex 2 with 128 ships per command gives (1+2)*128 = 384, and with a 128-element
			// ship buffer Math.Min caps the draw at 128.
			if (shipAllocator.MaxIndex >= 0) {
				int maxShipIndex = ((1 + shipAllocator.MaxIndex) * shipCountPerShipCommand);
				int drawInstanceCount = Math.Min(galaxyLifeShips.Size, maxShipIndex);

				renderCommandBuffer.DrawProcedural(
					Matrix4x4.identity,
					galaxyLifeMaterial,
					0,
					meshTopology,
					vertexPerInstance,
					drawInstanceCount,
					materialPropertyBlock
				);
			}
		} else {
			// With no ships or no material the buffer is left empty, so the camera draws nothing
			// for this manager.
			renderCommandBuffer.Clear();
		}
	}

	/// <summary>
	/// Static, so the ids are resolved once and shared by every instance.
	/// </summary>
	private static void InitShaderParameterIFN() {
		if (galaxyShipCommandParameterComputeId == -1) {
			galaxyShipCommandParameterComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyShipCommandParameter);
			galaxyLifeShipOutputParameterComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyLifeShipOutputParameter);
			galaxyLifeShipCountComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyLifeShipCount);
			galaxyLifeShipInputParameterComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyLifeShipInputParameter);
			galaxyLifeAnchorParameterComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyLifeAnchorParameter);
			galaxyLifeTimeParameterComputeId = Cyrotor.Unity.Graphics.HxFxSystemManager.EvolvePart.GetStringId(GalaxyLifeTimeParameter);
			galaxyLifeShipInputParameterRenderId = Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(GalaxyLifeShipInputParameter);
			galaxyLifeAnchorParameterRenderId = Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(GalaxyLifeAnchorParameter);
			galaxyLifeTimeParameterRenderId = Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(GalaxyLifeTimeParameter);
		}
	}

	/// <summary>
	/// Only slots 0..MaxIndex are visited. Each axis is the Transform's local X or Y direction in
	/// world space, normalized, so scale does not affect it. Empty slots get a zero position,
	/// radius and orbit, but keep their old axes.
	/// </summary>
	private void UpdateAnchors() {
		int maxAnchorIndex = anchorAllocator.MaxIndex;
		GalaxyLifeShipAnchor[] anchorDatas = galaxyLifeAnchors.WriteContent;
		for (int i = 0; i <= maxAnchorIndex; i++) {
			if (anchorRegistrations[i].Transform != null) {
				Transform transform = anchorRegistrations[i].Transform;
				Matrix4x4 localToWorld = transform.localToWorldMatrix;

				anchorDatas[i].Position = transform.position;
				anchorDatas[i].AxisX = localToWorld.MultiplyVector(Vector3.right).normalized;
				anchorDatas[i].AxisY = localToWorld.MultiplyVector(Vector3.up).normalized;
				anchorDatas[i].Radius = anchorRegistrations[i].Radius;
				anchorDatas[i].OrbitIndex = anchorRegistrations[i].OrbitIndex;
			} else {
				anchorDatas[i].Position = Vector3.zero;
				anchorDatas[i].Radius = 0;
				anchorDatas[i].OrbitIndex = 0;
			}
		}

		galaxyLifeAnchors.Apply();
	}

	/// <summary>
	/// Called from OnDestroy. It unsubscribes from the hook, detaches the command buffer from the
	/// same camera and event it was added with, and then releases each GPU buffer and nulls its
	/// field.
	/// </summary>
	private void ReleaseResource() {
		if (cameraPreRenderHookHandlerWhereHookWasRegistered != null) {
			cameraPreRenderHookHandlerWhereHookWasRegistered.OnPreCullHook -= OnPreCullHook;
			cameraPreRenderHookHandlerWhereHookWasRegistered = null;
		}

		if (renderCommandBuffer != null) {
			if (cameraWhereCommandBufferIsRegistered != null) {
				cameraWhereCommandBufferIsRegistered.RemoveCommandBuffer(cameraEventUsed, renderCommandBuffer);
				cameraWhereCommandBufferIsRegistered = null;
				cameraEventUsed = CameraEvent.AfterDepthNormalsTexture;
			}
			renderCommandBuffer.Clear();
			renderCommandBuffer.Release();
		}

		if (galaxyLifeShipCommands != null) {
			galaxyLifeShipCommands.Release();
			galaxyLifeShipCommands = null;
		}

		if (galaxyLifeShips != null) {
			galaxyLifeShips.Release();
			galaxyLifeShips = null;
		}
		if (galaxyLifeAnchors != null) {
			galaxyLifeAnchors.Release();
			galaxyLifeAnchors = null;
		}
	}

	/// <summary>
	/// The new buffer is created first and the old CPU content is copied into it starting at index
	/// 0. Array.CopyTo throws if the new size is smaller than the old one. Apply then uploads the
	/// merged content.
	/// </summary>
	private void GrowGalaxyLifeShipCommands(int size) {
		Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipCommand> newGalaxyLifeShipCommands = new Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipCommand>("GalaxyLifeShipCommand", size, GalaxyLifeShipCommand.Default(), Cyrotor.Unity.Graphics.HxFxRwBufferOption.Dynamic, 64);
		newGalaxyLifeShipCommands.Create(false);


		if (galaxyLifeShipCommands != null) {
			galaxyLifeShipCommands.WriteContent.CopyTo(newGalaxyLifeShipCommands.WriteContent, 0);
			galaxyLifeShipCommands.Release();
			galaxyLifeShipCommands = null;
		}
		galaxyLifeShipCommands = newGalaxyLifeShipCommands;
		galaxyLifeShipCommands.Apply();
	}

	/// <summary>
	/// Unlike the other grow methods, nothing from the old ship buffer is copied. The old buffer is
	/// released and a fresh one is created at the new size.
	/// </summary>
	private void GrowGalaxyLifeShips(int size) {

		Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShip> newGalaxyLifeShips = new Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShip>("GalaxyLifeShip", size, GalaxyLifeShip.Default(), Cyrotor.Unity.Graphics.HxFxRwBufferOption.DiscardTemporary | Cyrotor.Unity.Graphics.HxFxRwBufferOption.DiscardContent | Cyrotor.Unity.Graphics.HxFxRwBufferOption.DiscardBack, 64);

		if (galaxyLifeShips != null) {
			galaxyLifeShips.Release();
			galaxyLifeShips = null;
		}
		galaxyLifeShips = newGalaxyLifeShips;
		galaxyLifeShips.Create(false);
	}

	/// <summary>
	/// The registration array and the GPU anchor buffer are resized to the same length, and both
	/// keep their existing entries, so indices held by callers stay valid.
	/// </summary>
	private void GrowGalaxyLifeAnchors(int size) {

		GalaxyLifeShipAnchorRegistration[] newAnchorRegistrations = new GalaxyLifeShipAnchorRegistration[size];

		if (anchorRegistrations != null) {
			anchorRegistrations.CopyTo(newAnchorRegistrations, 0);
		}

		anchorRegistrations = newAnchorRegistrations;

		Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipAnchor> newGalaxyLifeAnchors = new Cyrotor.Unity.Graphics.HxFxRWBuffer<GalaxyLifeShipAnchor>("GalaxyLifeShipAnchor", size, GalaxyLifeShipAnchor.Default(), Cyrotor.Unity.Graphics.HxFxRwBufferOption.Dynamic | Cyrotor.Unity.Graphics.HxFxRwBufferOption.DiscardTemporary, 64);
		newGalaxyLifeAnchors.Create(false);

		if (galaxyLifeAnchors != null) {
			galaxyLifeAnchors.WriteContent.CopyTo(newGalaxyLifeAnchors.WriteContent, 0);
			galaxyLifeAnchors.Release();
			galaxyLifeAnchors = null;
		}

		galaxyLifeAnchors = newGalaxyLifeAnchors;
		galaxyLifeAnchors.Apply();
	}

	/// <summary>
	/// Wired to the anchor allocator in Start. It grows the anchor data to the allocator's new
	/// capacity.
	/// </summary>
	private void OnPlanetAllocatorResize(ref AgeDynamicIndexAllocator allocator, int previousCapacity, int newCapacity) {
		GrowGalaxyLifeAnchors(newCapacity);
	}

	/// <summary>
	/// Wired to the ship allocator in Start. The command buffer and ship buffer are both resized to
	/// the new capacity, so one ship element exists per command slot.
	/// </summary>
	private void OnShipAllocatorResize(ref AgeDynamicIndexAllocator allocator, int previousCapacity, int newCapacity) {
		GrowGalaxyLifeShipCommands(newCapacity);
		GrowGalaxyLifeShips(newCapacity);
	}

}
