/*
 * Turns a frame's command buffer into batched GPU draws. Render runs Init lazily, then DoRender
 * resets the per-layer render queues, precomputes accumulated context values and walks the
 * commands. It then uploads the quad, contexts and context arrays to their GPU buffers and draws
 * the layers in sorted order. Push and Pop commands move a RenderState along linked stacks of
 * contexts, and each quad or mesh draw copies that state into a freshly reserved slot of the
 * contexts buffer. Quads from all layers share one growable quad buffer split into pages; a
 * layer's draw call covers a contiguous run of slots in one page and closes when device state,
 * draw mode, batch size or page space changes. The inline path can defer quad geometry to
 * BatchGPUQuad, which fills it after all commands are read.
 */
#pragma warning disable 1591
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class AgeSM4RenderTechnique : AgeRenderTechnique
{
	/// <summary>
	/// Per-quad record written into the shared quad buffer and uploaded to a GPU buffer as a whole
	/// array each frame. ContextsIndex is the slot PushAllContexts reserved in the contexts buffer,
	/// so each quad carries its own snapshot of the context indices that were active when it was
	/// queued.
	/// </summary>
	public struct GPUQuad
	{
		public Vector3 Position;
		public Vector2 Size;
		public Color Color;
		public Vector4 InUV; /// XY = Uv.Start, ZW = Uv.End
		public Vector4 OutUV; /// XY = Uv.Start, ZW = Uv.End
		public Vector4 BorderInset;
		public Vector4 TextureUV; /// XY = Uv.Start, ZW = Uv.End
		public uint CompositionData;
		public uint ContextsIndex;

		/// <summary>
		/// Same as default(GPUQuad) except that Color is black, (0,0,0,1), rather than all zero;
		/// Init and the quad resize handler give it to the GPU buffer as its fill value.
		/// </summary>
		public static GPUQuad DefaultValue()
		{
			var result = new GPUQuad();
			result.Position = Vector3.zero;
			result.Size = Vector2.zero;
			result.Color = Color.black;
			result.InUV = Vector4.zero;
			result.OutUV = Vector4.zero;
			result.BorderInset = Vector4.zero;
			result.TextureUV = Vector4.zero;
			result.CompositionData = default(uint);
			result.ContextsIndex = default(uint);
			return result;
		}
	}

	/// <summary>
	/// Batching key: consecutive quads share a draw call only while Equals finds all five fields
	/// equal. Default marks every id invalid with pass 0; IsValid needs a valid texture or atlas
	/// and a non-negative pass, so Default itself is not valid.
	/// </summary>
	public struct GraphicDeviceState
	{
		public AgeRenderDataId ProjectionId;
		public AgeAssetDataId MaterialId;
		public AgeAssetDataId TextureOrAtlasId;
		public AgeAssetDataId MaskTextureOrAtlasId;
		public Int32 MaterialPassIndex;

		public static GraphicDeviceState Default
		{
			get { return new GraphicDeviceState() { MaterialId = AgeAssetDataId.Invalid, TextureOrAtlasId = AgeAssetDataId.Invalid, MaskTextureOrAtlasId = AgeAssetDataId.Invalid, ProjectionId = AgeRenderDataId.Invalid, MaterialPassIndex = 0 }; }
		}

		public bool IsValid
		{
			get { return TextureOrAtlasId.IsValid && !(MaterialPassIndex < 0); }
		}

		/// <summary>
		/// Takes both states by ref so neither struct is copied; a single differing field, the mask
		/// id included, makes the caller open a new draw call.
		/// </summary>
		public static Boolean Equals(ref GraphicDeviceState currentState, ref GraphicDeviceState newState)
		{
			return	currentState.ProjectionId == newState.ProjectionId &&
					currentState.MaterialId == newState.MaterialId &&
					currentState.MaterialPassIndex == newState.MaterialPassIndex &&
					currentState.TextureOrAtlasId == newState.TextureOrAtlasId &&
					currentState.MaskTextureOrAtlasId == newState.MaskTextureOrAtlasId;
		}
	}

	/// <summary>
	/// One queued draw: a mode plus either a render data id (Clear, CommandBuffer, PropertyBlock,
	/// Mesh) or a contiguous index range StartIndex..LastIndex holding Length entries. For quads
	/// the range names slots of the shared quad buffer, for meshes slots of gpuMeshBuffer. A
	/// StartIndex of -1 marks a range that has not received an index yet.
	/// </summary>
	public struct DrawCall
	{
		public GraphicDeviceState GraphicDeviceState;
		public AgeRenderingUtils.DrawMode DrawMode;
		public AgeRenderDataId RenderDataId;
		public int StartIndex;
		public int Length;
		public int LastIndex;

		public DrawCall(GraphicDeviceState graphicDeviceState, AgeRenderingUtils.DrawMode drawCallType, AgeRenderDataId renderDataId)
		{
			GraphicDeviceState = graphicDeviceState;
			DrawMode = drawCallType;
			RenderDataId = renderDataId;
			StartIndex = -1;
			LastIndex = -1;
			Length = 0;
		}

		/// <summary>
		/// Validity depends on mode: Clear and CommandBuffer need only a valid render data id, Quad
		/// needs at least one pushed index and a valid device state, and Mesh needs both a valid id
		/// and a valid state. Modes not listed fall through to false.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (DrawMode == AgeRenderingUtils.DrawMode.Invalid)
					return false;
				if (DrawMode == AgeRenderingUtils.DrawMode.CommandBuffer || DrawMode == AgeRenderingUtils.DrawMode.Clear)
					return RenderDataId.IsValid;
				if (DrawMode == AgeRenderingUtils.DrawMode.Quad)
					return StartIndex >= 0 && GraphicDeviceState.IsValid;
				if(DrawMode == AgeRenderingUtils.DrawMode.Mesh)
					return RenderDataId.IsValid && GraphicDeviceState.IsValid;

				return false;
			}
		}

		/// <summary>
		/// Keeps mode, device state and render data id but starts an empty range, because the
		/// constructor resets StartIndex, LastIndex and Length.
		/// </summary>
		public DrawCall Clone()
		{
			return new DrawCall(this.GraphicDeviceState, DrawMode, RenderDataId);
		}

		/// <summary>
		/// Appends only an index that continues the range. Example: from StartIndex -1, pushing 5
		/// gives Start 5, Last 5, Length 1; pushing 6 gives Last 6, Length 2; pushing 8 then logs
		/// the gap, returns false and leaves the range unchanged.
		/// </summary>
		public bool Push(int index)
		{
			if(StartIndex < 0)
			{
				StartIndex = index;
			}
			else
			{
				if(LastIndex+1 != index)
				{
					Age.LogError("Invalid index pushed, gap detected in drawcall's indices: Start Index={0}, LastIndex={1}, Index Pushed={2}", StartIndex, LastIndex, index);
					return false;
				}
			}

			LastIndex = index;
			++Length;

			return true;
		}
	}

	/// <summary>
	/// Current position in each context stack while commands are walked. A Push stores the pushed
	/// id; a Pop asserts it matches the top and steps back to that context's PreviousContext, so
	/// contexts form linked stacks held by the command buffer. The technique keeps this struct in a
	/// field and calls methods on that field, so it is changed in place; working on a local copy
	/// would lose the updates.
	/// </summary>
	private struct RenderState
	{
		public Int32											GpuMeshBufferIndex;
		public AgeRenderDataId									ProjectionContextId;
		public AgeRenderDataId									ClippingContextId;
		public AgeRenderDataId									ColorContextId;
		public AgeRenderDataId									MatrixContextId;
		public AgeRenderDataId									DepthContextId;
		public AgeRenderDataId									RenderAreaContextId;
		public AgeRenderDataId									PropertyContextId;
		public AgeRenderDataId									CompositionContextId;
		public AgeRenderDataId									MaskContextId;
		public AgeRenderDataId									MaterialContextId;

		/// <summary>
		/// Indices copied as they are into a contexts-buffer slot by PushAllContexts. Projection
		/// and material are not stored here; they reach the GPU through GraphicDeviceState and
		/// MaterialPass instead.
		/// </summary>
		public AgeRenderTechnique.GPUContexts					PrecomputedContexts;

		public Int32											MaterialPass;

		AgeSM4RenderTechnique									technique;

		/// <summary>
		/// Starts every stack at the command buffer's first context of each kind and the mesh slot
		/// counter at 0; ClearForRender builds a fresh one each frame. PrecomputedContexts keeps
		/// its default value until the first Push or Pop of each kind.
		/// </summary>
		public static RenderState New(AgeCommandBuffer commandBuffer, AgeSM4RenderTechnique technique)
		{
			return new RenderState()
			{
				GpuMeshBufferIndex = 0,
				ProjectionContextId = commandBuffer.FirstProjectionContextId,
				ClippingContextId = commandBuffer.FirstClippingContextId,
				ColorContextId = commandBuffer.FirstColorContextId,
				MatrixContextId = commandBuffer.FirstMatrixContextId,
				DepthContextId = commandBuffer.FirstDepthContextId,
				RenderAreaContextId = commandBuffer.FirstRenderAreaContextId,
				PropertyContextId = commandBuffer.FirstPropertyContextId,
				CompositionContextId = commandBuffer.FirstCompositionContextId,
				MaterialContextId = commandBuffer.FirstMaterialContextId,
				MaskContextId = commandBuffer.FirstMaskContextId,
				MaterialPass = 0,
				technique = technique
			};
		}

		/// <summary>
		/// Push all contexts made a precomputation for this drawcall in the ContextBuffer and return the index to his data
		/// </summary>
		/// <returns>index in the context buffer for his contexts</returns>
		public UInt32 PushAllContexts()
		{
			// Each call reserves a new slot, so every quad and mesh gets its own copy even when no
			// context changed; slots accumulate over the frame until ClearForRender clears the
			// allocator. If reserving grows the allocator, its capacity handler replaces
			// gpuContextsBuffer, and reading the field after ReserveIndex, as below, targets the
			// current array.
			Age.Assert(technique.gpuContextAllocator.CanReserve());
			Int32 contextBufferIndex = technique.gpuContextAllocator.ReserveIndex();
			technique.gpuContextsBuffer[contextBufferIndex] = PrecomputedContexts;
			return (uint)contextBufferIndex;
		}

		/// <summary>
		/// Only the current id changes; unlike the other kinds nothing is written to
		/// PrecomputedContexts, because the projection id becomes part of GraphicDeviceState and so
		/// splits draw calls instead.
		/// </summary>
		public void PushPopProjection(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						ProjectionContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == ProjectionContextId.Index);
						ProjectionContextId = commandBuffer.GetProjectionContext(ProjectionContextId).PreviousContext;
					}
					break;
			};
		}

		/// <summary>
		/// Clipping is resolved when a context is pushed: ComputeClipping's result is stored at the
		/// pushed context's index in clippingContexts, and PrecomputeContexts has no clipping step.
		/// A Pop recomputes nothing and only moves back to the previous id. The index is mirrored
		/// into PrecomputedContexts after either branch.
		/// </summary>
		public void PushPopClipping(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.clippingContexts.Buffer.Length);
						ClippingContextId = command.RenderDataId;
						technique.clippingContexts.Buffer[ClippingContextId.Index] = commandBuffer.ComputeClipping(command.RenderDataId);
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == ClippingContextId.Index);
						ClippingContextId = commandBuffer.GetClippingContext(ClippingContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.ClippingContextIndex = (uint)ClippingContextId.Index;
		}

		/// <summary>
		/// Color values were already accumulated by ComputeAllColorContexts, so only the current
		/// index changes here and is mirrored into PrecomputedContexts for the next
		/// PushAllContexts.
		/// </summary>
		public void PushPopColor(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.colorContexts.Buffer.Length);
						ColorContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == ColorContextId.Index);
						ColorContextId = commandBuffer.GetColorContext(ColorContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.ColorContextIndex = (uint)ColorContextId.Index;
		}

		/// <summary>
		/// Matrix products are prepared by ComputeAllMatrixContexts; this only tracks which
		/// accumulated matrix is current.
		/// </summary>
		public void PushPopMatrix(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.matrixContexts.Buffer.Length);
						MatrixContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == MatrixContextId.Index);
						MatrixContextId = commandBuffer.GetMatrixContext(MatrixContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.MatrixContextIndex = (uint)MatrixContextId.Index;
		}

		/// <summary>
		/// Depth sums are prepared by ComputeAllDepthContexts; this only tracks which entry is
		/// current.
		/// </summary>
		public void PushPopDepth(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.depthContexts.Buffer.Length);
						DepthContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == DepthContextId.Index);
						DepthContextId = commandBuffer.GetDepthContext(DepthContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.DepthContextIndex = (uint)DepthContextId.Index;
		}

		/// <summary>
		/// Render areas are copied by ComputeAllRenderAreaContexts; the pushed index must lie
		/// inside the holder, which CheckBufferSizes grew to the command buffer's capacity.
		/// </summary>
		public void PushPopRenderArea(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.renderAreaContexts.Buffer.Length);
						RenderAreaContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == RenderAreaContextId.Index);
						RenderAreaContextId = commandBuffer.GetRenderAreaContext(RenderAreaContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.RenderAreaContextIndex = (uint)RenderAreaContextId.Index;
		}

		/// <summary>
		/// Property blocks are copied per context by ComputeAllPropertyContexts; only the index is
		/// tracked here.
		/// </summary>
		public void PushPopProperty(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.propertyContexts.Buffer.Length);
						PropertyContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == PropertyContextId.Index);
						PropertyContextId = commandBuffer.GetPropertyContext(PropertyContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.PropertyContextIndex = (uint)PropertyContextId.Index;
		}

		/// <summary>
		/// Composition entries are packed by ComputeAllCompositionContexts; only the index is
		/// tracked here.
		/// </summary>
		public void PushPopComposition(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.compositionContexts.Buffer.Length);
						CompositionContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == CompositionContextId.Index);
						CompositionContextId = commandBuffer.GetCompositionContext(CompositionContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.CompositionContextIndex = (uint)CompositionContextId.Index;
		}

		/// <summary>
		/// Fetches the context named by the command before branching and asserts that it is a pass
		/// context, so a Pop checks the context being popped as well. Both branches refresh
		/// MaterialPass from the new top of the stack, and the inline quad path reads that cached
		/// value directly.
		/// </summary>
		public void PushPopMaterialContext(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			var materialContext = commandBuffer.GetMaterialContext(command.RenderDataId);
			Age.Assert(materialContext.ContextData.Type == AgeMaterialContextData.MaterialContextType.PassContext, "WIP: Only Material Pass Context are supported");
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						MaterialContextId = command.RenderDataId;
						MaterialPass = commandBuffer.GetMaterialPass(MaterialContextId);
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == MaterialContextId.Index);
						MaterialContextId = commandBuffer.GetMaterialContext(MaterialContextId).PreviousContext;
						MaterialPass = commandBuffer.GetMaterialPass(MaterialContextId);
					}
					break;
			};
		}

		/// <summary>
		/// Mask data is copied by ComputeAllMaskContexts; only the index is tracked and mirrored
		/// here.
		/// </summary>
		public void PushPopMask(AgeCommandBuffer commandBuffer, ref AgeCommand command)
		{
			switch (command.Type)
			{
				case AgeCommand.CommandType.Push:
					{
						Age.Assert(command.RenderDataId.IsValid && command.RenderDataId.IsContextData);
						Age.Assert(command.RenderDataId.Index >= 0 && command.RenderDataId.Index < technique.maskContexts.Buffer.Length);
						MaskContextId = command.RenderDataId;
					}
					break;
				case AgeCommand.CommandType.Pop:
					{
						Age.Assert(command.RenderDataId.Index == MaskContextId.Index);
						MaskContextId = commandBuffer.GetMaskContext(MaskContextId).PreviousContext;
					}
					break;
			};
			PrecomputedContexts.MaskContextIndex = (uint)MaskContextId.Index;
		}

	}

	/// <summary>
	/// Starting capacities, public and static so they can be set before Init. The quad buffer and
	/// the context allocator begin at one entry and grow on demand; each layer's queue reserves
	/// pages of RenderQueueQuadBufferPageStandardSize slots from the shared quad buffer.
	/// </summary>
	public static int InitialQuadBufferSize = 1;
	public static int InitialContextBufferSize = 1;
	public static int InitialRenderQueueDrawCallCapacity = 1;
	public static int RenderQueueQuadBufferPageStandardSize = 16;
	/// <summary>
	/// Capacity handed to drawCallProperties, into which Init registers ten properties.
	/// </summary>
	static readonly int DrawCallPropertyBlockSize = 2 + 16;

	/// <summary>
	/// Copy of the frame's commands for the inline path, filled by CopyCommands and grown by
	/// CheckBufferSizes to the command buffer's capacity.
	/// </summary>
	private AgeCommand[]									commands;

	/// <summary>
	/// Not serialized, so a deserialized instance starts with the initializer's false and Render
	/// calls Init on its first frame.
	/// </summary>
	[NonSerialized]
	bool													isInit = false;
	/// <summary>
	/// Written as 1 or 0 into the x component of the batch settings vector for every quad and mesh
	/// draw.
	/// </summary>
	public bool ShowBatches;
	public bool UseInline;
	[NonSerialized]
	private Mesh[]											meshes;
	/// <summary>
	/// Number of prebuilt index meshes; MaxInstanceCount is 1 &lt;&lt; (meshCount - 1), which is
	/// 2048 for 12, and CreateMeshes asserts the value stays below 32.
	/// </summary>
	[NonSerialized]
	private int												meshCount = 12;
	private Vector4											shaderBatchSettings;
	/// <summary>
	/// Temporary values reused for every quad conversion; their contents hold only until the next
	/// quad is converted.
	/// </summary>
	private AgeRenderTechnique.RenderQuadInfo				cacheRenderQuadInfo;
	private GPUQuad											cacheGPUQuad = new GPUQuad();
	/// <summary>
	/// Quad store shared by every layer's RenderQueue; its whole Buffer array is uploaded to
	/// gpuQuadCBuffer each frame.
	/// </summary>
	private AgeSharedBuffer<GPUQuad>						gpuQuadBuffer = null;
	/// <summary>
	/// One GPUMesh slot per mesh draw in the frame, indexed by RenderState.GpuMeshBufferIndex.
	/// </summary>
	private GPUMesh[]										gpuMeshBuffer = null;
	/// <summary>
	/// Kept at the context allocator's capacity; each reserved index holds one GPUContexts
	/// snapshot.
	/// </summary>
	private AgeRenderTechnique.GPUContexts[]				gpuContextsBuffer = null;
	/// <summary>
	/// Created by the inline batch path with the quad buffer's length; slot i holds the geometry
	/// inputs for quad slot i until BatchGPUQuad converts them.
	/// </summary>
	private QuadData[]										quadToRenderBuffer;
	private AgeDynamicForwardIndexAllocator					gpuContextAllocator;

	// Shared data material block
	private AgeMaterialPropertyId							projectionPropertyId;
	/// <summary>
	/// Handles returned when Init registers the properties; DoRender and the draw methods set the
	/// per-draw values through them.
	/// </summary>
	private AgeMaterialPropertyId							batchSettingsPropertyId;
	private AgeMaterialPropertyId							instanceOffsetPropertyId;
	private AgeMaterialPropertyId							instanceCountPropertyId;
	private AgeMaterialPropertyId							mainTexPropertyId;
	private AgeMaterialPropertyId							texelOffsetPropertyId;
	private AgeMaterialPropertyId							mainTexUVPropertyId;
	private AgeMaterialPropertyId							drawModePropertyId;
	private AgeMaterialPropertyId							compositionPropertyId;
	private AgeMaterialPropertyId							contextsIndexPropertyId;

	/// <summary>
	/// Names under which the GPU buffers are bound with SetGlobalShaderState and later unbound with
	/// ResetGlobalShaderState.
	/// </summary>
	private static string									shaderVariantName = "sm4";

	private static string									batchSettingsPropertyName = "_AGE_SM4_BatchSettings";
	private static string									instanceOffsetPropertyName = "_AGE_SM4_InstanceOffset";
	private static string									instanceCountPropertyName = "_AGE_SM4_InstanceCount";

	private static string									quadBufferPropertyName = "_AGE_SM4_Quads";
	/// <summary>
	/// Passed as the texture size argument when the matching HxFxRWBuffer is created.
	/// </summary>
	private static int										quadBufferTextureSize = 128;

	private static string									contextsBufferPropertyName = "_AGE_SM4_Contexts";
	private static int										contextsBufferTextureSize = 128;

	private static string									maskBufferPropertyName = "_AGE_SM4_Masks";
	private static string									clippingBufferPropertyName = "_AGE_SM4_Clippings";
	private static string									colorBufferPropertyName = "_AGE_SM4_Colors";
	private static string									matrixBufferPropertyName = "_AGE_SM4_Matrices";
	private static string									depthBufferPropertyName = "_AGE_SM4_Depths";
	private static string									renderAreaBufferPropertyName = "_AGE_SM4_RenderAreas";
	private static string									propertyBufferPropertyName = "_AGE_SM4_Properties";
	private static string									compositionBufferPropertyName = "_AGE_SM4_Compositions";
	private static int										compositionBufferTextureSize = 128;

	private static string									contextsIndexPropertyName = "_AGE_SM4_Contexts_Index";

	/// <summary>
	/// GPU copies of gpuQuadBuffer, gpuContextsBuffer and the command buffer's composition property
	/// blocks; the first two are rebuilt by the capacity-changed handlers.
	/// </summary>
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<GPUQuad>									gpuQuadCBuffer = null;
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<AgeRenderTechnique.GPUContexts>			gpuContextsCBuffer = null;
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<AgeSmallPropertyBlock>					gpuCompositionPropertyBlockCBuffer = null;

	/// <summary>
	/// CPU and GPU storage per context kind, indexed by context index; all eight are grown by
	/// CheckBufferSizes and uploaded by Apply in DoRender.
	/// </summary>
	private BufferHolder<Vector4>							clippingContexts;
	private BufferHolder<Color>								colorContexts;
	private BufferHolder<Matrix4x4>							matrixContexts;
	private BufferHolder<float>								depthContexts;
	private BufferHolder<Vector4>							renderAreaContexts;
	private BufferHolder<AgeSmallPropertyBlock>				propertyContexts;
	private BufferHolder<Vector2>							compositionContexts;
	private BufferHolder<AgeMaskContextData>				maskContexts;



	/// <summary>
	/// Per-layer queue of finished draw calls and finished quad pages, plus the open draw call and
	/// open page that new quads go into. Items become finished through SwitchDrawCall, PopDrawCall,
	/// SwitchBufferPage or PopQuadBufferPage; DoRender reads only DrawCalls, so the open draw call
	/// must be flushed with PopDrawCall after the last command.
	/// </summary>
	public class RenderQueue
	{
		public AgeQueue<DrawCall>							DrawCalls;
		public AgeQueue<AgeBufferPageForwardAllocator>		QuadBufferPages;

		public DrawCall										CurrentDrawCall;
		public AgeBufferPageForwardAllocator				CurrentQuadBufferPage;

		public AgeSharedBuffer<GPUQuad>						SharedQuadBuffer = null;

		public RenderQueue(int drawCallCapacity, AgeSharedBuffer<GPUQuad> quadBuffer)
		{
			SharedQuadBuffer = quadBuffer;
			DrawCalls = new AgeQueue<DrawCall>(drawCallCapacity);
			QuadBufferPages = new AgeQueue<AgeBufferPageForwardAllocator>(4);
			CurrentDrawCall = new DrawCall();
			// The constructor already reserves a page, so the shared buffer must exist first; Init
			// builds gpuQuadBuffer before creating the queues.
			CurrentQuadBufferPage = (AgeBufferPageForwardAllocator)SharedQuadBuffer.ReservePage(RenderQueueQuadBufferPageStandardSize, true);
		}

		public int DrawCallCount { get { return DrawCalls.Count; } }
		public int DrawCallCapacity { get { return DrawCalls.Capacity; } }

		/// <summary>
		/// Clears only the finished lists; the open draw call and page are kept.
		/// </summary>
		public void Reset()
		{
			DrawCalls.Clear(false);
			QuadBufferPages.Clear(false);
		}

		/// <summary>
		/// Per-frame reset from ClearForRender, which clears the shared quad buffer first, so the
		/// page reserved here comes from the emptied buffer. Passing an Invalid-mode draw call
		/// means the frame's first SwitchDrawCall queues nothing.
		/// </summary>
		public void Reset(DrawCall newDrawCall)
		{
			DrawCalls.Clear(false);
			QuadBufferPages.Clear(false);

			CurrentDrawCall = newDrawCall;
			CurrentQuadBufferPage = (AgeBufferPageForwardAllocator)SharedQuadBuffer.ReservePage(RenderQueueQuadBufferPageStandardSize, true);
		}


		/// <summary>
		/// Replaces the open draw call without queuing the old one, unlike SwitchDrawCall.
		/// </summary>
		public void PushDrawCall(DrawCall newDrawCall)
		{
			CurrentDrawCall = newDrawCall;
		}

		/// <summary>
		/// Flush step: queues the open draw call unless its mode is Invalid, the placeholder that
		/// Reset installs.
		/// </summary>
		public void PopDrawCall()
		{
			if(CurrentDrawCall.DrawMode != AgeRenderingUtils.DrawMode.Invalid)
				DrawCalls.Push(CurrentDrawCall);
		}

		/// <summary>
		/// Every mode or state change goes through here, so draw calls keep command order within a
		/// layer.
		/// </summary>
		public void SwitchDrawCall(DrawCall newDrawCall)
		{
			if(CurrentDrawCall.DrawMode != AgeRenderingUtils.DrawMode.Invalid)
				DrawCalls.Push(CurrentDrawCall);

			CurrentDrawCall = newDrawCall;
		}

		/// <summary>
		/// Expects the open page to be no longer valid, then reserves a fresh one without recording
		/// the old page.
		/// </summary>
		public void PushQuadBufferPage()
		{
			Age.Assert(!CurrentQuadBufferPage.IsPageValid);
			CurrentQuadBufferPage = (AgeBufferPageForwardAllocator)SharedQuadBuffer.ReservePage(RenderQueueQuadBufferPageStandardSize, true);
		}

		/// <summary>
		/// Records the open page as finished; BatchGPUQuad walks only finished pages, so this must
		/// run after the last command.
		/// </summary>
		public void PopQuadBufferPage()
		{
			QuadBufferPages.Push(CurrentQuadBufferPage);
		}

		/// <summary>
		/// Used when the open page has no free slot: the full page is recorded and a new one is
		/// reserved. The caller has already opened a new draw call, because a draw call's indices
		/// cannot continue across two pages.
		/// </summary>
		public void SwitchBufferPage()
		{
			QuadBufferPages.Push(CurrentQuadBufferPage);
			CurrentQuadBufferPage = (AgeBufferPageForwardAllocator)SharedQuadBuffer.ReservePage(RenderQueueQuadBufferPageStandardSize, true);
			Age.Assert(CurrentQuadBufferPage.IsPageValid);
		}

		public bool CanPushQuad()
		{
			return CurrentQuadBufferPage.CanReserve();
		}

		/// <summary>
		/// Reserve, append and write happen in that order: the slot comes from the page,
		/// DrawCall.Push checks that it continues the open range, and only then is the quad copied
		/// into the shared buffer. When the page is full it returns false before reserving
		/// anything.
		/// </summary>
		public bool PushQuad(ref GPUQuad quad)
		{
			if(!CurrentQuadBufferPage.CanReserve())
				return false;

			int index = CurrentQuadBufferPage.ReserveIndex();
			bool pushed = CurrentDrawCall.Push(index);
			if(pushed)
			{
				SharedQuadBuffer.Buffer[index] = quad; }
			else
			{ Age.LogError("Could not push quad index {0} to draw call", index); }

			return pushed;
		}
	}

	/// <summary>
	/// Pairs a CPU array with a GPU read-write buffer of the same length and, when a name is given,
	/// binds that buffer to a global shader property. The supportDx10 flag adds the
	/// UseIntTextureToHoldContent option.
	/// </summary>
	class BufferHolder<_BufferType> where _BufferType : struct
	{
		public string Name;
		public _BufferType[] Buffer;
		public Cyrotor.Unity.Graphics.HxFxRWBuffer<_BufferType>	ComputeBuffer;

		public string ShaderGlobalPropertyName;
		public static readonly int BufferTextureSize = 128;

		bool supportDx10;

		public BufferHolder(int size, string name, string shaderGlobalPropertyName, bool supportDx10 = false)
		{
			this.ShaderGlobalPropertyName = shaderGlobalPropertyName;
			this.supportDx10 = supportDx10;
			this.Name = name;
			Alloc(size);
		}

		/// <summary>
		/// Unbinds and releases any earlier GPU buffer before replacing it. The new CPU array
		/// starts at default values, so earlier contents are discarded rather than copied.
		/// </summary>
		public void Alloc(int size)
		{
			if (ComputeBuffer != null)
			{
				if (!string.IsNullOrEmpty(ShaderGlobalPropertyName))
				{
					ComputeBuffer.ResetGlobalShaderState(ShaderGlobalPropertyName);
				}
				ComputeBuffer.Release();
			}

			Buffer = new _BufferType[size];

			_BufferType defaultValue = new _BufferType();
			Cyrotor.Unity.Graphics.HxFxRwBufferOption bufferOptions = Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters;

			if (supportDx10)
				bufferOptions |= Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent;

			ComputeBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<_BufferType>(Name, size, defaultValue, bufferOptions, BufferTextureSize);
			ComputeBuffer.Create(false);

			if (!string.IsNullOrEmpty(ShaderGlobalPropertyName))
			{
				ComputeBuffer.SetGlobalShaderState(ShaderGlobalPropertyName);
			}
		}

		/// <summary>
		/// Only grows: a target at or below the current length keeps both buffers. Example: at
		/// length 64, a target of 64 changes nothing and a target of 65 reallocates both at 65.
		/// </summary>
		public void ReallocIFN(int targetSize)
		{
			if (Buffer == null || Buffer.Length < targetSize)
			{
				Alloc(targetSize);
			}
		}

		/// <summary>
		/// Setting ComputeBuffer to null lets a later Alloc or Release skip the release step; the
		/// CPU array is kept.
		/// </summary>
		public void Release()
		{
			if (ComputeBuffer != null)
			{
				if (!string.IsNullOrEmpty(ShaderGlobalPropertyName))
				{
					ComputeBuffer.ResetGlobalShaderState(ShaderGlobalPropertyName);
				}
				ComputeBuffer.Release();
				ComputeBuffer = null;
			}
		}

		/// <summary>
		/// Uploads the whole CPU array, not only the entries written this frame.
		/// </summary>
		public void Apply()
		{
			ComputeBuffer.SetData(Buffer);
		}
	}

	/// <summary>
	/// Rebuilt each frame by ClearForRender and changed in place by the PushPop calls.
	/// </summary>
	private RenderState										currentRenderState;
	private AgeMaterialPropertyBlock						drawCallProperties;
	private RenderQueue[]									layerRenderQueue;

	//Frame
	private AgeRenderData renderData;
	private AgeAssetData assetData;
	/// <summary>
	/// Set by ClearForRender and cleared at the end of DoRender. DrawCallSwitch and
	/// PrecomputeContexts read this field, so they work only during a DoRender call.
	/// </summary>
	private AgeCommandBuffer commandBuffer;

	/// <summary>
	/// Per-mesh draw data kept on the CPU; DrawCallMesh reads it to set material properties and the
	/// transform for DrawMeshNow.
	/// </summary>
	public struct GPUMesh
	{
		public Mesh UnityMesh;
		public Matrix4x4 ObjectToWorld;
		public Vector4 TextureUV;
		public UInt32 ContextsIndex;
		public Vector4 Composition;
	}

	/// <summary>
	/// Inputs saved by the inline batch path so that quad geometry can be converted later in
	/// BatchGPUQuad; indexed like the shared quad buffer.
	/// </summary>
	public struct QuadData
	{
		public Vector3 Position;
		public Vector2 Size;
		public AgeQuadInfo.QuadUVMode	UVMode;
		public AgeQuadInfo.QuadFlipMode FlipMode;
		public Vector4 BorderOrUV; /// XY = Uv.Start, ZW = Uv.End
		public Vector4 TextureSize;
		public Vector4 TextureUV; /// XY = Uv.Start, ZW = Uv.End
	}

	public struct LayerQuadPage
	{
		public int	PageOffset;
		public int	PageQuadCount;
		public int	PageSize;
	}

	#region Public API

	public AgeSM4RenderTechnique() : base()
	{

	}

	/// <summary>
	/// DO NOT USE
	/// </summary>
	/// <param name="newLength"></param>
	private void ExpandQuadToRenderBuffer(int newLength)
	{

		// Grows the quad-input array to newLength and keeps existing entries; the inline path
		// calls it when the shared quad buffer has grown past it.
		var newQuadToRenderBuffer = new QuadData[newLength];
		Array.Copy(quadToRenderBuffer, newQuadToRenderBuffer, quadToRenderBuffer.Length);
		quadToRenderBuffer = newQuadToRenderBuffer;
	}

	/// <summary>
	/// Same command walk as ProcessCommandBuffer, with the quad path written out in place. Commands
	/// are first copied into the commands array; option flags and screen reciprocals are read once
	/// per call and passed on to the optimized conversion.
	/// </summary>
	private void ProcessCommandBuffer_Inline(AgeCommandBuffer commandBuffer)
	{
		bool useBatch = AgeOptions.BatchGPUQuadComputation;
		bool useOptiComputation = AgeOptions.UseOptiQuadComputation;

		float oneOverScreenWidth = 1.0f / Screen.width;
		float oneOverScreenHeight = 1.0f / Screen.height;

		bool replicateBug = false;
		replicateBug = AgeOptions.ReplicatedStretchNoneSizeError;

		commandBuffer.CopyCommands(commands);

		ComputeAllColorContexts(commandBuffer);
		ComputeAllMatrixContexts(commandBuffer);

		// Allocated here the first time; later growth of the shared quad buffer is handled by the
		// length check before each write.
		if (useBatch && quadToRenderBuffer == null)
		{
			quadToRenderBuffer = new QuadData[gpuQuadBuffer.Buffer.Length];
		}

		// SS: Structure Swap : the Gpu quad use to pushed are available in the BufferPage
		for (int i = 0, n = commandBuffer.CommandCount; i < n; ++i)
		{
			AgeCommand command = commands[i];
			switch (command.Type)
			{
				case AgeCommand.CommandType.Draw:
					{
						if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Clear)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.Clear;

							// Clear, CommandBuffer and PropertyBlock commands each queue the
							// layer's open draw call and open one of their own.
							layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(GraphicDeviceState.Default, drawMode, command.RenderDataId));
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.CommandBuffer)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.CommandBuffer;
							layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(GraphicDeviceState.Default, drawMode, command.RenderDataId));
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.PropertyBlock)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.PropertyBlock;
							layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(GraphicDeviceState.Default, drawMode, command.RenderDataId));
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Quad)
						{
							// Render an AgeQuad
							// SS: use the active layerRenderQueue latest drawcall to know and call the right drawIndexed for the shared buffers at active page
							var activeLayer = layerRenderQueue[command.LayerIndex];


							AgeQuadInfo quadInfo = renderData.GetQuadInfo(command.RenderDataId);
							if (quadInfo.TextureId.IsValid == false)
							{
								quadInfo.TextureId = assetData.ClearTextureId;
							}

							AgeTextureInfo textureInfo = assetData.GetTextureInfo(quadInfo.TextureId);

							// Try to reuse previous draw call, switch if we have any rendering state change
							int materialPass = this.currentRenderState.MaterialPass;
							AgeAssetDataId textureOrAtlasId = GetTextureOrAtlasId(quadInfo.TextureId);
							var gfxState = new GraphicDeviceState() {
								ProjectionId = currentRenderState.ProjectionContextId,
								MaterialId = quadInfo.MaterialId,
								TextureOrAtlasId = textureOrAtlasId,
								MaterialPassIndex = materialPass
							};
							bool deviceStateChange = !GraphicDeviceState.Equals(ref activeLayer.CurrentDrawCall.GraphicDeviceState, ref gfxState);

							bool drawModeChange = activeLayer.CurrentDrawCall.DrawMode != AgeRenderingUtils.DrawMode.Quad;
							// With meshCount 12 MaxInstanceCount is 2048, so a draw call that
							// holds 2047 quads is closed before the next quad (2047 + 1 >= 2048).
							bool batchFull = activeLayer.CurrentDrawCall.Length + 1 >= MaxInstanceCount;
							// Checked before switching: a full page forces both a new draw call
							// and a new page, because a draw call's range cannot skip to another
							// page.
							bool quadBufferPageFull = !layerRenderQueue[command.LayerIndex].CanPushQuad();

							if (deviceStateChange || drawModeChange || batchFull || quadBufferPageFull)
							{
								layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(gfxState, AgeRenderingUtils.DrawMode.Quad, AgeRenderDataId.Invalid));

								// Quad buffer page
								if (quadBufferPageFull)
								{
									layerRenderQueue[command.LayerIndex].SwitchBufferPage();
								}
							}

							Age.Assert(currentRenderState.ClippingContextId.IsValid && currentRenderState.ClippingContextId.IsContextData);
							Age.Assert(currentRenderState.ColorContextId.IsValid && currentRenderState.ColorContextId.IsContextData);

							// Non-batch mode converts the quad now into cacheGPUQuad. Batch mode
							// defers the geometry but still reserves the contexts index below,
							// because PushAllContexts copies the context state current at this
							// command.
							if (!useBatch)
							{
								// Compute A nd cache
								if (!useOptiComputation)
								{
									AgeRenderTechnique.QuadInfoToRenderQuadInfo(quadInfo, textureInfo, ref cacheRenderQuadInfo);
								}
								else
								{
									AgeRenderTechnique.QuadInfoToRenderQuadInfo_Opti(ref quadInfo, ref textureInfo, ref cacheRenderQuadInfo, replicateBug, oneOverScreenWidth, oneOverScreenHeight);
								}
								cacheGPUQuad.Position		= cacheRenderQuadInfo.Position;
								cacheGPUQuad.Size			= cacheRenderQuadInfo.Size;
								cacheGPUQuad.Color			= quadInfo.Color;
								cacheGPUQuad.InUV			= cacheRenderQuadInfo.InUV;
								cacheGPUQuad.OutUV			= cacheRenderQuadInfo.OutUV;
								cacheGPUQuad.BorderInset	= cacheRenderQuadInfo.BorderInset;
								cacheGPUQuad.TextureUV		= textureInfo.Uv;
								cacheGPUQuad.CompositionData = quadInfo.CompositionData;
								cacheGPUQuad.ContextsIndex = this.currentRenderState.PushAllContexts();
							}

							// Specific To Atlas Render

							bool success = false;
							// Keeps writes inside the page; after the switch above the page
							// normally has room.
							if (activeLayer.CurrentQuadBufferPage.Count >= activeLayer.CurrentQuadBufferPage.Size)
							{
								success = false;
							}
							else
							{
								int bufferIndex = activeLayer.CurrentQuadBufferPage.ReserveIndex();
								// Same range rule as DrawCall.Push, written out: the first slot
								// starts the range and later slots must follow LastIndex directly.
								if (activeLayer.CurrentDrawCall.StartIndex < 0)
								{
									activeLayer.CurrentDrawCall.StartIndex = bufferIndex;
									activeLayer.CurrentDrawCall.LastIndex = bufferIndex;
									++activeLayer.CurrentDrawCall.Length;
									success = true;
								}
								else
								{
									if (activeLayer.CurrentDrawCall.LastIndex + 1 != bufferIndex)
									{
										Age.LogError("Invalid index pushed");
										success = false;
									}
									else
									{
										activeLayer.CurrentDrawCall.LastIndex = bufferIndex;
										++activeLayer.CurrentDrawCall.Length;
										success = true;
									}
								}

								if (success)
								{
									if (!useBatch)
									{
										activeLayer.SharedQuadBuffer.Buffer[bufferIndex] = cacheGPUQuad;
									}
									else
									{
										// fast fill
										gpuQuadBuffer.Buffer[bufferIndex].TextureUV = textureInfo.Uv;
										// Fields that need no geometry work go straight into the
										// shared buffer; Position, Size, InUV, OutUV and
										// BorderInset are filled later by BatchGPUQuad from the
										// inputs saved below.
										gpuQuadBuffer.Buffer[bufferIndex].Color = quadInfo.Color;
										gpuQuadBuffer.Buffer[bufferIndex].CompositionData = quadInfo.CompositionData;
										gpuQuadBuffer.Buffer[bufferIndex].ContextsIndex = this.currentRenderState.PushAllContexts();

										// Reserving pages can grow the shared quad buffer, so the
										// input array is resized to match before slot bufferIndex
										// is written.
										if (quadToRenderBuffer.Length < gpuQuadBuffer.Buffer.Length)
										{
											ExpandQuadToRenderBuffer(gpuQuadBuffer.Buffer.Length);
											Age.Log("ExpandQuadToRenderBuffer");
											Age.Assert(bufferIndex < quadToRenderBuffer.Length);
										}

										quadToRenderBuffer[bufferIndex].Position =	quadInfo.Position;
										quadToRenderBuffer[bufferIndex].Size =		quadInfo.Size;
										quadToRenderBuffer[bufferIndex].UVMode =	quadInfo.UVMode;
										quadToRenderBuffer[bufferIndex].FlipMode =	quadInfo.FlipMode;
										quadToRenderBuffer[bufferIndex].BorderOrUV = quadInfo.InternalBorderOrUV;
										quadToRenderBuffer[bufferIndex].TextureUV = textureInfo.Uv;
										quadToRenderBuffer[bufferIndex].TextureSize = textureInfo.Size;
									}
								}
								else
								{
									Age.LogError("Could not push quad index {0} to draw call", bufferIndex);
								}
							}

							// End Specific to the Atlas render
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Mesh)
						{
							// Render an AgeMesh
							AgeMeshInfo meshInfo = renderData.GetMeshInfo(command.RenderDataId);

							// A missing texture falls back to the asset data's clear texture, as
							// in the quad path, since GetTextureOrAtlasId asserts a valid id.
							if(meshInfo.TextureId.IsValid == false)
							{
								meshInfo.TextureId = assetData.ClearTextureId;
							}
							DrawCallSwitch(ref command, meshInfo);

							Age.Assert(this.currentRenderState.GpuMeshBufferIndex < gpuMeshBuffer.Length);
							MeshInfoToGPUMesh(meshInfo, ref gpuMeshBuffer[this.currentRenderState.GpuMeshBufferIndex]);
							// The mesh slot index is shared across layers and only increases
							// within a frame.
							layerRenderQueue[command.LayerIndex].CurrentDrawCall.Push(this.currentRenderState.GpuMeshBufferIndex);
							++this.currentRenderState.GpuMeshBufferIndex;
						}
						else
						{
							Age.LogError("Unsupported RenderDataType \"{0}\" in Draw Command", command.RenderDataId.RenderDataType);
						}
					}
					break;
				case AgeCommand.CommandType.Push:
				case AgeCommand.CommandType.Pop:
					{
						switch (command.RenderDataId.RenderDataType)
						{
							case AgeRenderData.RenderDataType.ProjectionContext: currentRenderState.PushPopProjection(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.ClippingContext: currentRenderState.PushPopClipping(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.ColorContext: currentRenderState.PushPopColor(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.MatrixContext: currentRenderState.PushPopMatrix(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.DepthContext: currentRenderState.PushPopDepth(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.RenderAreaContext: currentRenderState.PushPopRenderArea(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.PropertyContext: currentRenderState.PushPopProperty(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.MaterialContext: currentRenderState.PushPopMaterialContext(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.CompositionContext: currentRenderState.PushPopComposition(commandBuffer, ref command); break;
							case AgeRenderData.RenderDataType.MaskContext: currentRenderState.PushPopMask(commandBuffer, ref command); break;
							default: Age.LogError("Unsupported RenderDataType \"{0}\" in Push/Pop Command", command.RenderDataId.RenderDataType); break;
						}
					}
					break;
				default: Age.LogError("Unsupported CommandType \"{0}\"", command.Type); break;
			}
		}

		// Flush after the walk: the last open draw call and page of every layer are queued, so
		// DoRender draws them and BatchGPUQuad sees the last page.
		for (int i = 0; i < layerRenderQueue.Length; ++i)
		{
			layerRenderQueue[i].PopDrawCall();
			layerRenderQueue[i].PopQuadBufferPage();
		}
		if (useBatch)
		{
			BatchGPUQuad();
		}
	}


	/// <summary>
	/// Second pass for batch mode. For each finished page of each layer it converts slots Offset
	/// through Offset + Count - 1 of quadToRenderBuffer and writes the resulting geometry into the
	/// same slots of the shared quad buffer. Example: a page with Offset 32 and Count 5 updates
	/// slots 32 to 36. Slots outside finished pages are left as they are.
	/// </summary>
	private void BatchGPUQuad()
	{
		// SS: Compute and batch the computed quads

		float oneOverScreenWidth = 1.0f / Screen.width;
		float oneOverScreenHeight = 1.0f / Screen.height;

		bool replicateBug = false;

		bool useOptiquad = AgeOptions.UseOptiQuadComputation;


		replicateBug = AgeOptions.ReplicatedStretchNoneSizeError;

		for (int layerIndex = 0; layerIndex < layerRenderQueue.Length; ++layerIndex)
		{
			RenderQueue activeLayer = layerRenderQueue[layerIndex];
			int n = activeLayer.QuadBufferPages.Count;
			for (int pageIndex = 0; pageIndex < n; ++pageIndex)
			{
				int pageOffset = activeLayer.QuadBufferPages[pageIndex].Offset;
				int count = activeLayer.QuadBufferPages[pageIndex].Count;

				for (int i = 0; i < count; ++i)
				{
					int bufferIndex = pageOffset + i;

					// Compute the right quad infos
					if (!useOptiquad)
					{
						AgeRenderTechnique.QuadInfoToRenderQuadInfo_Batch(ref quadToRenderBuffer[bufferIndex],
																				 ref this.cacheRenderQuadInfo);
					}
					else
					{
						AgeRenderTechnique.QuadInfoToRenderQuadInfo_BatchOpti(ref quadToRenderBuffer[bufferIndex],
																				 ref this.cacheRenderQuadInfo,
																				 replicateBug, oneOverScreenWidth, oneOverScreenHeight);
					}

					this.gpuQuadBuffer.Buffer[bufferIndex].Position			= cacheRenderQuadInfo.Position;
					this.gpuQuadBuffer.Buffer[bufferIndex].Size				= cacheRenderQuadInfo.Size;
					this.gpuQuadBuffer.Buffer[bufferIndex].InUV				= cacheRenderQuadInfo.InUV;
					this.gpuQuadBuffer.Buffer[bufferIndex].OutUV			= cacheRenderQuadInfo.OutUV;
					this.gpuQuadBuffer.Buffer[bufferIndex].BorderInset		= cacheRenderQuadInfo.BorderInset;
				}
			}
		}
	}


	#endregion



	public override String ShaderVariantName
	{
		get { return shaderVariantName; }
	}

	/**
	 * Returns the max number of instance a draw call can contain (if each instance is a one unique quad)
	 */
	int MaxInstanceCount
	{
		// Serves as the per-draw-call quad limit in both quad paths and as the bound that GetMesh
		// asserts for its vertex count.
		get { return (1 << (meshCount - 1)); }
	}

	#region IAgeRenderTechnique Implementation

	/// <summary>
	/// Renders only when Debug.StartFrame returns true, and in that case always ends with EndFrame.
	/// Init runs on the first such frame.
	/// </summary>
	override public void Render(AgeCommandBuffer commandBuffer)
	{
		if (Debug.StartFrame(true))
		{
			if (!isInit)
				Init();
			DirtyMaterialCacheProperties();
			DoRender(commandBuffer);
			Debug.EndFrame();
		}
	}

	/// <summary>
	/// Build order matters: the shared quad buffer must exist before the layer queues, whose
	/// constructors reserve pages from it, and the capacity handlers are attached before anything
	/// is reserved. The GPU buffers are sized from the CPU arrays and bound to their global shader
	/// names, and the draw properties are registered once with defaults.
	/// </summary>
	override public void Init()
	{
		base.Init();
		CreateMeshes();

		int structSize = Marshal.SizeOf(typeof(AgeSmallPropertyBlock));
		// Initial sizes come from AgeRenderManager.Parameters; CheckBufferSizes grows the command,
		// mesh and context arrays later when a frame needs more.
		this.commands = new AgeCommand[AgeRenderManager.Parameters.CommandBufferSize];

		this.gpuQuadBuffer			= new AgeSharedBuffer<GPUQuad>(InitialQuadBufferSize);
		this.gpuMeshBuffer			= new GPUMesh[AgeRenderManager.Parameters.MeshBufferSize];

		this.gpuContextAllocator	= new AgeDynamicForwardIndexAllocator(InitialContextBufferSize, 0);
		this.gpuContextsBuffer		= new AgeRenderTechnique.GPUContexts[this.gpuContextAllocator.Capacity];

		this.gpuQuadBuffer.OnBufferExpanded += OnQuadBufferCapacityChanged;
		this.gpuContextAllocator.OnCapacityChanged += OnContextBufferCapacityChanged;

		this.gpuQuadCBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<GPUQuad>(
			"AGE.gpuQuadBuffer", gpuQuadBuffer.Buffer.Length,
			GPUQuad.DefaultValue(),
			Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters | Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent,
			quadBufferTextureSize);
		this.gpuQuadCBuffer.Create(true);

		this.gpuContextsCBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<AgeRenderTechnique.GPUContexts>("Age.gpuContextsCBuffer", gpuContextsBuffer.Length,
			AgeRenderTechnique.GPUContexts.DefaultValue(),
			Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters | Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent,
			contextsBufferTextureSize);
		this.gpuContextsCBuffer.Create(true);

		this.gpuCompositionPropertyBlockCBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<AgeSmallPropertyBlock>("Age.gpuCompositionPropertyBlockCBuffer", AgeRenderManager.Parameters.CompositionPropertyBlockSize,
			AgeSmallPropertyBlock.DefaultValue(),
			Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters | Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent,
			compositionBufferTextureSize);
		this.gpuCompositionPropertyBlockCBuffer.Create(true);

		this.clippingContexts = new BufferHolder<Vector4>(AgeRenderManager.Parameters.ClippingContextBufferSize, "clippingContexts", clippingBufferPropertyName, true);
		this.colorContexts = new BufferHolder<Color>(AgeRenderManager.Parameters.ColorContextBufferSize, "colorContexts", colorBufferPropertyName, true);
		this.matrixContexts = new BufferHolder<Matrix4x4>(AgeRenderManager.Parameters.MatrixContextBufferSize, "matrixContexts", matrixBufferPropertyName, true);
		this.depthContexts = new BufferHolder<float>(AgeRenderManager.Parameters.DepthContextBufferSize, "depthContexts", depthBufferPropertyName, true);
		this.renderAreaContexts = new BufferHolder<Vector4>(AgeRenderManager.Parameters.RenderAreaContextBufferSize, "renderAreaContexts", renderAreaBufferPropertyName, true);
		this.propertyContexts = new BufferHolder<AgeSmallPropertyBlock>(AgeRenderManager.Parameters.PropertyContextBufferSize, "propertyContexts", propertyBufferPropertyName, true);
		this.compositionContexts = new BufferHolder<Vector2>(AgeRenderManager.Parameters.CompositionContextBufferSize, "compositionContexts", compositionBufferPropertyName, true);
		this.maskContexts = new BufferHolder<AgeMaskContextData>(AgeRenderManager.Parameters.MaskContextBufferSize, "maskContexts", maskBufferPropertyName, true);

		// One queue per layer in the descriptor, indexed by layer index rather than by sorted
		// order.
		layerRenderQueue = new RenderQueue[AgeLayerDescriptor.Instance.Layers.Length];
		for (int i = 0; i < layerRenderQueue.Length; ++i)
		{
			layerRenderQueue[i] = new RenderQueue(InitialRenderQueueDrawCallCapacity, gpuQuadBuffer);
		}


		drawCallProperties = new AgeMaterialPropertyBlock(DrawCallPropertyBlockSize);

		this.gpuQuadCBuffer.SetGlobalShaderState(quadBufferPropertyName);
		this.gpuContextsCBuffer.SetGlobalShaderState(contextsBufferPropertyName);
		this.gpuCompositionPropertyBlockCBuffer.SetGlobalShaderState(AgeRenderingUtils.CompositionPropertyBlockBufferShaderParam);

		// Each property is registered once with a default value; afterwards it is changed only
		// through the returned id.
		projectionPropertyId = drawCallProperties.AddMatrix(AgeRenderingUtils.ProjectionShaderParamHash, Matrix4x4.identity);

		batchSettingsPropertyId = drawCallProperties.AddVector(batchSettingsPropertyName, Vector4.zero);
		instanceOffsetPropertyId = drawCallProperties.AddFloat(instanceOffsetPropertyName, 0.0f);
		instanceCountPropertyId = drawCallProperties.AddFloat(instanceCountPropertyName, 0.0f);
		
		drawModePropertyId = drawCallProperties.AddFloat(AgeRenderingUtils.DrawModeShaderParamHash, -1);

		compositionPropertyId = drawCallProperties.AddVector(AgeRenderingUtils.CompositionShaderParamHash, Vector4.zero);

		mainTexPropertyId = drawCallProperties.AddTexture(AgeRenderingUtils.MainTexShaderParamHash, null);
		texelOffsetPropertyId = drawCallProperties.AddVector(AgeRenderingUtils.TexelOffsetShaderParamHash, Vector4.zero);
		mainTexUVPropertyId = drawCallProperties.AddVector(AgeRenderingUtils.MainTexUVShaderParamHash, AgeRenderingUtils.DefaultUV);

		contextsIndexPropertyId = drawCallProperties.AddInt(contextsIndexPropertyName, 0);

		isInit = true;
	}

	/// <summary>
	/// Each GPU resource is unbound from its global name before release and then nulled, and every
	/// block checks for null, so Clear also runs when Init never did.
	/// </summary>
	override public void Clear()
	{
		base.Clear();
		if (gpuQuadCBuffer != null)
		{
			this.gpuQuadCBuffer.ResetGlobalShaderState(quadBufferPropertyName);
			gpuQuadCBuffer.Release();
			gpuQuadCBuffer = null;
		}

		if (gpuContextsCBuffer != null)
		{
			this.gpuContextsCBuffer.ResetGlobalShaderState(contextsBufferPropertyName);
			gpuContextsCBuffer.Release();
			gpuContextsCBuffer = null;
		}

		if (gpuCompositionPropertyBlockCBuffer != null)
		{
			this.gpuCompositionPropertyBlockCBuffer.ResetGlobalShaderState(AgeRenderingUtils.CompositionPropertyBlockBufferShaderParam);
			gpuCompositionPropertyBlockCBuffer.Release();
			gpuCompositionPropertyBlockCBuffer = null;
		}

		if (clippingContexts != null)
		{
			clippingContexts.Release();
			clippingContexts = null;
		}
		if (colorContexts != null)
		{
			colorContexts.Release();
			colorContexts = null;
		}
		if (matrixContexts != null)
		{
			matrixContexts.Release();
			matrixContexts = null;
		}
		if (depthContexts != null)
		{
			depthContexts.Release();
			depthContexts = null;
		}
		if (renderAreaContexts != null)
		{
			renderAreaContexts.Release();
			renderAreaContexts = null;
		}
		if (propertyContexts != null)
		{
			propertyContexts.Release();
			propertyContexts = null;
		}
		if (compositionContexts != null)
		{
			compositionContexts.Release();
			compositionContexts = null;
		}
		if (maskContexts != null)
		{
			maskContexts.Release();
			maskContexts = null;
		}

		ReleaseMeshes();
	}

	#endregion

	#region Private Methods

	/**
	 * This is used to collectively renderer multiple Sprites
	 * @param commandBuffer The list of rendering commands
	 */
	private void ClearForRender(AgeCommandBuffer commandBuffer)
	{
		// Frame setup in a fixed order. The command buffer and render data are stored first
		// because CheckBufferSizes reads renderData, then the render state is rebuilt. The context
		// allocator and shared quad buffer are emptied before the queues reset, since Reset
		// reserves a new page from that buffer.
		this.commandBuffer = commandBuffer;

		renderData = AgeRenderManager.RenderData;
		assetData = AgeRenderManager.AssetData;

		// Alloc Larger CBuffers if needed
		CheckBufferSizes(commandBuffer);

		currentRenderState = RenderState.New(commandBuffer, this);

		// SS: clear context allocator
		gpuContextAllocator.Clear();

		gpuQuadBuffer.Clear();

		for (int i = 0; i < layerRenderQueue.Length; ++i)
		{
			layerRenderQueue[i].Reset(new DrawCall(GraphicDeviceState.Default, AgeRenderingUtils.DrawMode.Invalid, default(AgeRenderDataId)));
		}
	}

	/// <summary>
	/// Grows each context holder to the command buffer's capacity for that kind, so PushPop and the
	/// ComputeAll methods can index by context index. The mesh and command arrays are replaced
	/// without copying, as both are refilled each frame before use.
	/// </summary>
	private void CheckBufferSizes(AgeCommandBuffer commandBuffer)
	{
		clippingContexts.ReallocIFN(commandBuffer.ClippingContextCapacity);
		colorContexts.ReallocIFN(commandBuffer.ColorContextCapacity);
		matrixContexts.ReallocIFN(commandBuffer.MatrixContextCapacity);
		depthContexts.ReallocIFN(commandBuffer.DepthContextCapacity);
		renderAreaContexts.ReallocIFN(commandBuffer.RenderAreaContextCapacity);
		propertyContexts.ReallocIFN(commandBuffer.PropertyContextCapacity);
		compositionContexts.ReallocIFN(commandBuffer.CompositionContextCapacity);
		maskContexts.ReallocIFN(commandBuffer.MaskContextCapacity);

		if(gpuMeshBuffer.Length < renderData.MeshCapacity)
		{
			gpuMeshBuffer = new GPUMesh[renderData.MeshCapacity];
		}

		if(commands.Length < commandBuffer.CommandCapacity)
		{
			commands = new AgeCommand[commandBuffer.CommandCapacity];
		}
	}

	/// <summary>
	/// Per-frame pipeline: reset, precompute contexts, walk the commands with one of the two
	/// processors, upload the CPU arrays, then draw the layers in sorted order.
	/// </summary>
	private void DoRender(AgeCommandBuffer commandBuffer)
	{
		bool useInline = AgeOptions.UseInlineProcessCommandBuffer;

		ClearForRender(commandBuffer);

		PrecomputeContexts();

		if(!useInline)
		{
			ProcessCommandBuffer(commandBuffer);
		}
		else
		{
			ProcessCommandBuffer_Inline(commandBuffer);
		}

		// Uploads happen once, after all commands are processed and before any draw, so every draw
		// call in the frame reads the final buffer contents.
		this.gpuQuadCBuffer.SetData(gpuQuadBuffer.Buffer);
		this.gpuContextsCBuffer.SetData(gpuContextsBuffer);
		this.gpuCompositionPropertyBlockCBuffer.SetData(commandBuffer.CompositionPropertyBlocks);

		clippingContexts.Apply();
		colorContexts.Apply();
		matrixContexts.Apply();
		depthContexts.Apply();
		renderAreaContexts.Apply();
		propertyContexts.Apply();
		compositionContexts.Apply();
		maskContexts.Apply();

		AgeLayerDescriptor layerDescriptor = AgeLayerDescriptor.Instance;
		// Layers are visited in sorted order; layerhIndex indexes both layerRenderQueue and the
		// descriptor's layers.
		uint[] layerSortedIndices = AgeLayerDescriptor.Instance.GetSortedIndexList();

		// Render each layer
		for (int sortedIndex = 0; sortedIndex < layerRenderQueue.Length; ++sortedIndex)
		{
			uint layerhIndex = layerSortedIndices[sortedIndex];

			if ((layerDescriptor.Layers[layerhIndex].Enabled == false) ||
				(layerhIndex == AgeLayerIndex.InvalidIndex))
				continue;

			// Render the draw calls

			var renderQueue = layerRenderQueue[layerhIndex]; // Cache
			int drawCallCount = renderQueue.DrawCallCount;
			for (int drawCallIdx = 0; drawCallIdx < drawCallCount; ++drawCallIdx)
			{
				DrawCall drawCall = renderQueue.DrawCalls[drawCallIdx];

				if (drawCall.DrawMode == AgeRenderingUtils.DrawMode.Clear)
				{
					AgeClearCommand cmd = commandBuffer.GetClearCommand(drawCall.RenderDataId);
					// Flags are tested by mask: a type that has both the DepthOnly and Color bits
					// clears depth and color together.
					bool flagDepth = (cmd.Type & AgeClearCommand.ClearType.DepthOnly) == AgeClearCommand.ClearType.DepthOnly;
					bool flagColor = (cmd.Type & AgeClearCommand.ClearType.Color) == AgeClearCommand.ClearType.Color;
					GL.Clear(flagDepth, flagColor, cmd.ClearColor);
				}
				else if(drawCall.DrawMode == AgeRenderingUtils.DrawMode.CommandBuffer)
				{
					UnityEngine.Rendering.CommandBuffer unityCommandBuffer = commandBuffer.GetUnityCommandBuffer(drawCall.RenderDataId);
					Age.AssertNotNull(unityCommandBuffer);
					Graphics.ExecuteCommandBuffer(unityCommandBuffer);
				}
				else if (drawCall.DrawMode == AgeRenderingUtils.DrawMode.PropertyBlock)
				{
					AgeMaterialPropertyBlock propertyBlock = commandBuffer.GetMaterialPropertyBlock(drawCall.RenderDataId);

					Age.AssertNotNull(propertyBlock);
					propertyBlock.ApplyAsGlobalShaderProperties();
				}
				else
				{
					// Shared setup for Quad and Mesh draws: the projection matrix of the draw
					// call's projection context, batch settings (x is ShowBatches as 1 or 0, y is
					// the draw call's index in the layer), instance offset and count from the draw
					// call's range, the draw mode, and the main texture and texel offset of its
					// texture or atlas.
					shaderBatchSettings.x = ShowBatches ? 1.0f : 0.0f;
					shaderBatchSettings.y = drawCallIdx;
					drawCallProperties.SetMatrix(projectionPropertyId, commandBuffer.GetProjectionContext(drawCall.GraphicDeviceState.ProjectionId).ContextData);
					drawCallProperties.SetVector(batchSettingsPropertyId, shaderBatchSettings);
					drawCallProperties.SetFloat(instanceOffsetPropertyId, drawCall.StartIndex);
					drawCallProperties.SetFloat(instanceCountPropertyId, drawCall.Length);
					drawCallProperties.SetFloat(drawModePropertyId, (int)drawCall.DrawMode);
					drawCallProperties.SetTexture(mainTexPropertyId, assetData.GetTextureOrAtlasTexture(drawCall.GraphicDeviceState.TextureOrAtlasId, true));
					drawCallProperties.SetVector(texelOffsetPropertyId, assetData.GetTexelOffset(drawCall.GraphicDeviceState.TextureOrAtlasId));

					if (drawCall.DrawMode == AgeRenderingUtils.DrawMode.Quad)
					{
						DrawCallQuad(drawCall);
					}
					else if (drawCall.DrawMode == AgeRenderingUtils.DrawMode.Mesh)
					{
						DrawCallMesh(drawCall);
					}
					else
					{
						Age.LogError("Unsupported RenderDataType \"{0}\" for draw call", drawCall.DrawMode);
					}
				}
			}
		}

		// Dropping the reference ends the period in which DrawCallSwitch and PrecomputeContexts
		// may run.
		this.commandBuffer = null;
	}

	/// <summary>
	/// Walks the commands in order. Push and Pop update currentRenderState, and each Draw uses the
	/// state current at that point, so a context must be pushed before the draws it affects. Every
	/// Draw goes into the queue of its command's layer.
	/// </summary>
	private void ProcessCommandBuffer(AgeCommandBuffer commandBuffer)
	{
		// Process all commands
		for (int i = 0; i < commandBuffer.CommandCount; ++i)
		{
			AgeCommand command = commandBuffer.GetCommandAt(i);
			switch (command.Type)
			{
				case AgeCommand.CommandType.Draw:
					{
						if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Clear)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.Clear;
							DrawCallSwitchOnSingleCommand(ref command, drawMode);
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.CommandBuffer)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.CommandBuffer;
							DrawCallSwitchOnSingleCommand(ref command, drawMode);
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.PropertyBlock)
						{
							AgeRenderingUtils.DrawMode drawMode = AgeRenderingUtils.DrawMode.PropertyBlock;
							DrawCallSwitchOnSingleCommand(ref command, drawMode);
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Quad)
						{
							QueueDrawCallQuadCommand(ref command);
						}
						else if (command.RenderDataId.RenderDataType == AgeRenderData.RenderDataType.Mesh)
						{
							QueueDrawCallMeshCommand(ref command);
						}
						else
						{
							Age.LogError("Unsupported RenderDataType \"{0}\" in Draw Command", command.RenderDataId.RenderDataType);
						}
					}
					break;
				case AgeCommand.CommandType.Push:
				case AgeCommand.CommandType.Pop:
					{
						switch (command.RenderDataId.RenderDataType)
						{
							case AgeRenderData.RenderDataType.ProjectionContext: { currentRenderState.PushPopProjection(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.ClippingContext: { currentRenderState.PushPopClipping(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.ColorContext: { currentRenderState.PushPopColor(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.MatrixContext: { currentRenderState.PushPopMatrix(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.DepthContext: { currentRenderState.PushPopDepth(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.RenderAreaContext: { currentRenderState.PushPopRenderArea(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.PropertyContext: { currentRenderState.PushPopProperty(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.MaterialContext: { currentRenderState.PushPopMaterialContext(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.CompositionContext: { currentRenderState.PushPopComposition(commandBuffer, ref command); } break;
							case AgeRenderData.RenderDataType.MaskContext: { currentRenderState.PushPopMask(commandBuffer, ref command); } break;
							default: Age.LogError("Unsupported RenderDataType \"{0}\" in Push/Pop Command", command.RenderDataId.RenderDataType); break;
						}
					}
					break;
				default: Age.LogError("Unsupported CommandType \"{0}\"", command.Type); break;
			}
		}

		for (int i = 0; i < layerRenderQueue.Length; ++i)
		{
			layerRenderQueue[i].PopDrawCall();
			layerRenderQueue[i].PopQuadBufferPage();
		}
	}

	/// <summary>
	/// The switch runs before conversion, so when it opens a new page the PushQuad below reserves
	/// from that page. The conversion also reserves the quad's contexts slot.
	/// </summary>
	private void QueueDrawCallQuadCommand(ref AgeCommand command)
	{
		// Render an AgeQuad
		AgeQuadInfo quadInfo = renderData.GetQuadInfo(command.RenderDataId);
		if (quadInfo.TextureId.IsValid == false)
		{
			quadInfo.TextureId = assetData.ClearTextureId;
		}
		AgeTextureInfo textureInfo = assetData.GetTextureInfo(quadInfo.TextureId);

		// Try to reuse previous draw call, switch if we have any rendering state change
		DrawCallSwitch(ref command, quadInfo);

		QuadInfoToGPUQuad(quadInfo, textureInfo, ref cacheGPUQuad);

		bool success = layerRenderQueue[command.LayerIndex].PushQuad(ref cacheGPUQuad);
	}

	/// <summary>
	/// Same order as the quad path; the mesh goes into the next gpuMeshBuffer slot and that slot
	/// index is appended to the draw call.
	/// </summary>
	private void QueueDrawCallMeshCommand(ref AgeCommand command)
	{
		// Render an AgeMesh
		AgeMeshInfo meshInfo = renderData.GetMeshInfo(command.RenderDataId);

		if(meshInfo.TextureId.IsValid == false)
		{
			meshInfo.TextureId = assetData.ClearTextureId;
		}

		// Try to reuse previous draw call, switch if we have any rendering state change
		DrawCallSwitch(ref command, meshInfo);

		Age.Assert(this.currentRenderState.GpuMeshBufferIndex < gpuMeshBuffer.Length);
		MeshInfoToGPUMesh(meshInfo, ref gpuMeshBuffer[this.currentRenderState.GpuMeshBufferIndex]);
		layerRenderQueue[command.LayerIndex].CurrentDrawCall.Push(this.currentRenderState.GpuMeshBufferIndex);
		++this.currentRenderState.GpuMeshBufferIndex;
	}

	/// <summary>
	/// Draws a whole batch with one DrawMeshNow on a prebuilt index mesh whose vertex positions are
	/// all zero; it asks for 54 vertices per quad in the draw call, rounded up by GetMesh. Example:
	/// Length 3 needs 162 vertices, and GetMesh returns meshes[8], which has 258.
	/// </summary>
	private void DrawCallQuad(DrawCall drawCall)
	{
		Age.Assert(drawCall.DrawMode == AgeRenderingUtils.DrawMode.Quad);

		if (drawCall.Length == 0)
			return;

		int vertexCount = 54 * drawCall.Length;
		var material = GetMaterialCopy(ref drawCall.GraphicDeviceState.MaterialId);

		// Per-quad texture UVs travel in the quad buffer, so the draw-level UV is reset to the
		// default.
		drawCallProperties.SetVector(mainTexUVPropertyId, AgeRenderingUtils.DefaultUV);
		drawCallProperties.ApplyToMaterial(material);

		int pass = GetValidMaterialPass(material, drawCall.GraphicDeviceState.MaterialPassIndex);
		material.SetPass(pass);
		Mesh mesh = GetMesh(vertexCount);
		Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
	}

	/// <summary>
	/// Draws the mesh in gpuMeshBuffer slot StartIndex with its own transform, after setting its
	/// contexts index, UVs and composition vector on the material.
	/// </summary>
	private void DrawCallMesh(DrawCall drawCall)
	{
		if (drawCall.Length == 0)
		{
			return;
		}

		Age.Assert(drawCall.DrawMode == AgeRenderingUtils.DrawMode.Mesh);
		GPUMesh gpuMesh = this.gpuMeshBuffer[drawCall.StartIndex];
		Material material = GetMaterialCopy(ref drawCall.GraphicDeviceState.MaterialId);

		CheckMeshBounds(gpuMesh.UnityMesh);
		drawCallProperties.SetInt(contextsIndexPropertyId, (int)gpuMesh.ContextsIndex);
		drawCallProperties.SetVector(mainTexUVPropertyId, gpuMesh.TextureUV);
		drawCallProperties.SetVector(compositionPropertyId, gpuMesh.Composition);
		drawCallProperties.ApplyToMaterial(material);

		int pass = GetValidMaterialPass(material, drawCall.GraphicDeviceState.MaterialPassIndex);
		material.SetPass(pass);
		Graphics.DrawMeshNow(gpuMesh.UnityMesh, gpuMesh.ObjectToWorld);
	}

	/// <summary>
	/// Maps a vertex count to the smallest prebuilt mesh whose power-of-two size covers it.
	/// Example: 54 rounds up to 64, log2 gives 6, and meshes[6] has 66 vertices.
	/// </summary>
	private Mesh GetMesh(int vertexCount)
	{
		Age.Assert(vertexCount >= 1);
		Age.Assert(vertexCount < MaxInstanceCount);

		int n = Mathf.NextPowerOfTwo(vertexCount);
		int i = (int)(Mathf.Log(n) / Mathf.Log(2));
		Age.Assert(i < meshes.Length);
		Age.Assert(meshes[i].vertexCount >= vertexCount);

		return meshes[i];
	}

	private void CreateMeshes()
	{
		// The assert keeps 1 << i a positive int for every mesh index.
		Age.Assert(meshCount < 32);
		meshes = new Mesh[meshCount];

		for (int i = 0; i < meshCount; ++i)
		{
			// Mesh i has 1 << i vertices rounded up to a multiple of 3, so the triangle list ends
			// on a whole triangle: 1 becomes 3, 8 becomes 9, 2048 becomes 2049.
			int vertexCount = 1 << i;

			// Ensure that the mesh maps on whole quads
			if ((vertexCount % 3) != 0)
				vertexCount = (3 * (vertexCount / 3)) + 3; // next integer multiple of 3

			Vector3[] vertices = new Vector3[vertexCount];
			int[] indices = new int[vertexCount];
			for (int j = 0; j < vertexCount; ++j)
				indices[j] = j;

			meshes[i] = new Mesh();
			meshes[i].name = string.Format("AgeSM4RenderTechnique.meshes[{0}]", i);
			meshes[i].vertices = vertices;
			meshes[i].SetIndices(indices, MeshTopology.Triangles, 0);
			// Bounds are set by hand because every vertex sits at the origin, so bounds computed
			// from the vertices would have zero size.
			meshes[i].bounds = new Bounds(Vector3.zero, 100.0f * Vector3.one);
		}
	}

	private void ReleaseMeshes()
	{
		// Handles a Clear that runs before CreateMeshes.
		int meshCount = (meshes != null) ? meshes.Length : 0;
		for (int i = 0; i < meshCount; ++i)
		{
			if (meshes[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(meshes[i]);
				meshes[i] = null;
			}
		}
		meshes = null;
	}

	private void CheckMeshBounds(Mesh mesh)
	{
		float dimMin = 2.0f;
		// Warns when the x or y extent is under 2 units; z is not checked.
		if ((mesh.bounds.size.x < dimMin) || (mesh.bounds.size.y < dimMin))
			Age.LogWarning("Mesh bound are too small for \"{0}\"", mesh.name);
	}

	/// <summary>
	/// Falls back to pass 0 when the requested pass does not exist. Example: with passCount 2, pass
	/// 3 becomes 0 and pass 1 is kept.
	/// </summary>
	private int GetValidMaterialPass(Material material, int pass)
	{
		if (pass >= material.passCount)
			pass = 0;
		return pass;
	}

	/**
	 * Assumes there's a single command for this layer (aka Clear, CommandBuffer, or PropertyBlock)
	 * @param command
	 * @param drawMode
	 */
	private void DrawCallSwitchOnSingleCommand(ref AgeCommand command, AgeRenderingUtils.DrawMode drawMode)
	{
		// Such commands always get a draw call of their own; the open one is queued first unless
		// its mode is Invalid.
		layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(GraphicDeviceState.Default, drawMode, command.RenderDataId));
	}

	/**
	 * Assumes the drawmode is DrawMode.Quad.
	 * @param command
	 * @param quadInfo
	 */
	private void DrawCallSwitch(ref AgeCommand command, AgeQuadInfo quadInfo)
	{
		// Reads the pass for the current material context from the command buffer and maps the
		// texture to its atlas, so quads that share an atlas share a device state.
		int materialPass = commandBuffer.GetMaterialPass(currentRenderState.MaterialContextId);

		AgeAssetDataId textureOrAtlasId = GetTextureOrAtlasId(quadInfo.TextureId);

		var deviceState = new GraphicDeviceState
		{
			ProjectionId = this.currentRenderState.ProjectionContextId,
			MaterialId = quadInfo.MaterialId,
			TextureOrAtlasId = textureOrAtlasId,
			MaterialPassIndex = materialPass
		};

		DrawCall drawCall = layerRenderQueue[command.LayerIndex].CurrentDrawCall;
		bool deviceStateChange = !GraphicDeviceState.Equals(ref drawCall.GraphicDeviceState, ref deviceState);

		bool drawModeChange = drawCall.DrawMode != AgeRenderingUtils.DrawMode.Quad;
		bool batchFull = drawCall.Length + 1 >=MaxInstanceCount;
		bool quadBufferPageFull = !layerRenderQueue[command.LayerIndex].CanPushQuad();

		// Example: the same state, mode Quad, Length 10 and free room in the page keep the draw
		// call; a different atlas or projection starts a new one.
		if (deviceStateChange || drawModeChange || batchFull || quadBufferPageFull)
		{
			layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(deviceState, AgeRenderingUtils.DrawMode.Quad, AgeRenderDataId.Invalid));

			// Quad buffer page
			if (quadBufferPageFull)
			{
				layerRenderQueue[command.LayerIndex].SwitchBufferPage();
			}
		}
	}

	/**
	 * Assumes the drawmode is DrawMode.Mesh.
	 * @param command
	 * @param meshInfo
	 */
	private void DrawCallSwitch(ref AgeCommand command, AgeMeshInfo meshInfo)
	{
		int materialPass = commandBuffer.GetMaterialPass(currentRenderState.MaterialContextId);

		AgeAssetDataId textureOrAtlasId = GetTextureOrAtlasId(meshInfo.TextureId);

		DrawCall drawCall = layerRenderQueue[command.LayerIndex].CurrentDrawCall;
		AgeRenderDataId meshId = command.RenderDataId;
		var deviceState = new GraphicDeviceState
		{
			ProjectionId = this.currentRenderState.ProjectionContextId,
			MaterialId = meshInfo.MaterialId,
			TextureOrAtlasId = textureOrAtlasId,
			MaterialPassIndex = materialPass
		};
		bool deviceStateChange = !GraphicDeviceState.Equals(ref drawCall.GraphicDeviceState, ref deviceState);
		bool drawModeChange = drawCall.DrawMode != AgeRenderingUtils.DrawMode.Quad;
		// A mesh draw call holds a single mesh id, so a different id opens a new draw call just as
		// a changed device state does.
		bool newMesh = meshId != drawCall.RenderDataId;
		if (deviceStateChange || drawModeChange || newMesh)
		{
			layerRenderQueue[command.LayerIndex].SwitchDrawCall(new DrawCall(deviceState, AgeRenderingUtils.DrawMode.Mesh, meshId));
		}
	}

	/// <summary>
	/// Plain textures and atlases stand for themselves, and an atlassed texture resolves to its
	/// atlas id. Any other type logs an error and returns Invalid, which makes the resulting
	/// GraphicDeviceState report IsValid as false.
	/// </summary>
	private AgeAssetDataId GetTextureOrAtlasId(AgeAssetDataId textureId)
	{
		Age.Assert(textureId.IsValid);

		if (textureId.AssetDataType == AgeAssetData.AssetDataType.Texture ||
			(textureId.AssetDataType == AgeAssetData.AssetDataType.Atlas))
			return textureId;

		if (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture)
			return assetData.GetTextureInfo(textureId).AtlasId;

		Age.LogError("Invalid Asset Data Type {0}", textureId.AssetDataType);
		return AgeAssetDataId.Invalid;
	}

	/// <summary>
	/// Conversion for the non-inline path with the standard routine; reserving the contexts slot
	/// last ties the quad to the contexts current at its command.
	/// </summary>
	private void QuadInfoToGPUQuad(AgeQuadInfo quadInfo, AgeTextureInfo textureInfo, ref GPUQuad gpuQuad)
	{
		Age.Assert(currentRenderState.ClippingContextId.IsValid && currentRenderState.ClippingContextId.IsContextData);
		Age.Assert(currentRenderState.ColorContextId.IsValid && currentRenderState.ColorContextId.IsContextData);

		AgeRenderTechnique.QuadInfoToRenderQuadInfo(quadInfo, textureInfo, ref cacheRenderQuadInfo);

		gpuQuad.Position		= cacheRenderQuadInfo.Position;
		gpuQuad.Size			= cacheRenderQuadInfo.Size;
		gpuQuad.Color			= quadInfo.Color;
		gpuQuad.InUV			= cacheRenderQuadInfo.InUV;
		gpuQuad.OutUV			= cacheRenderQuadInfo.OutUV;
		gpuQuad.BorderInset		= cacheRenderQuadInfo.BorderInset;
		gpuQuad.TextureUV		= textureInfo.Uv;
		gpuQuad.CompositionData = quadInfo.CompositionData;
		gpuQuad.ContextsIndex	= this.currentRenderState.PushAllContexts();
	}

	/// <summary>
	/// Meshes take a contexts snapshot just as quads do; the composition vector is derived from the
	/// mesh info by the base class helper.
	/// </summary>
	private void MeshInfoToGPUMesh(AgeMeshInfo meshInfo, ref GPUMesh gpuMesh)
	{
		AgeTextureInfo textureInfo = assetData.GetTextureInfo(meshInfo.TextureId);
		gpuMesh.UnityMesh = meshInfo.Mesh;
		gpuMesh.ObjectToWorld = meshInfo.ObjectToWorldMatrix;
		gpuMesh.TextureUV = textureInfo.Uv;
		gpuMesh.ContextsIndex = this.currentRenderState.PushAllContexts();

		gpuMesh.Composition = AgeRenderTechnique.CompositionDataVectorFromMeshInfo(meshInfo);
	}


	#region Contexts Precomputations

	/// <summary>
	/// Runs once per frame before the command walk and fills each holder's CPU array by context
	/// index. Clipping has no step here because PushPopClipping computes it when each clipping
	/// context is pushed.
	/// </summary>
	private void PrecomputeContexts()
	{
		ComputeAllColorContexts(commandBuffer);
		ComputeAllMatrixContexts(commandBuffer);
		ComputeAllDepthContexts(commandBuffer);
		ComputeAllRenderAreaContexts(commandBuffer);
		ComputeAllPropertyContexts(commandBuffer);
		ComputeAllCompositionContexts(commandBuffer);
		ComputeAllMaskContexts(commandBuffer);
	}

	/// <summary>
	/// Accumulates along each chain by multiplying with the parent's stored result, which relies on
	/// every parent having a lower index than its child so that its entry is already written.
	/// Example: parent (1,1,1,0.5) and child (1,0,0,1) give (1,0,0,0.5).
	/// </summary>
	private void ComputeAllColorContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.ColorContextCount; i < n; ++i)
		{
			AgeRenderContext<Color> context = commandBuffer.GetColorContextAt(i);

			if (!context.PreviousContext.IsValid)
			{
				this.colorContexts.Buffer[i] = context.ContextData;
			}
			else
			{
				this.colorContexts.Buffer[i] = context.ContextData * this.colorContexts.Buffer[context.PreviousContext.Index];
			}
		}
	}

	/// <summary>
	/// Stores parent * child, so a point is transformed first by the child's matrix and then by the
	/// accumulated parent. It relies on the same parent-before-child index order.
	/// </summary>
	private void ComputeAllMatrixContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.MatrixContextCount; i < n; ++i)
		{
			AgeRenderContext<Matrix4x4> context = commandBuffer.GetMatrixContextAt(i);

			if (!context.PreviousContext.IsValid)
			{
				this.matrixContexts.Buffer[i] = context.ContextData;
			}
			else
			{
				this.matrixContexts.Buffer[i] = this.matrixContexts.Buffer[context.PreviousContext.Index] * context.ContextData;
			}
		}
	}

	/// <summary>
	/// Depths add along the chain: parent 0.5 and child 0.25 give 0.75.
	/// </summary>
	private void ComputeAllDepthContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.DepthContextCount; i < n; ++i)
		{
			AgeRenderContext<float> context = commandBuffer.GetDepthContextAt(i);

			if (!context.PreviousContext.IsValid)
			{
				this.depthContexts.Buffer[i] = context.ContextData;
			}
			else
			{
				this.depthContexts.Buffer[i] = this.depthContexts.Buffer[context.PreviousContext.Index] + context.ContextData;
			}
		}
	}

	/// <summary>
	/// The Rect is packed as (x, y, width, height); render areas are not combined with their
	/// parent.
	/// </summary>
	private void ComputeAllRenderAreaContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.RenderAreaContextCount; i < n; ++i)
		{
			AgeRenderContext<Rect> context = commandBuffer.GetRenderAreaContextAt(i);
			this.renderAreaContexts.Buffer[i] = new Vector4(context.ContextData.x, context.ContextData.y, context.ContextData.width, context.ContextData.height);
		}
	}
	/// <summary>
	/// Copied as is; property contexts do not inherit from their parent.
	/// </summary>
	private void ComputeAllPropertyContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.PropertyContextCount; i < n; ++i)
		{
			AgeRenderContext<AgeSmallPropertyBlock> context = commandBuffer.GetPropertyContextAt(i);
			this.propertyContexts.Buffer[i] = context.ContextData;
		}
	}

	/// <summary>
	/// Offset and Count are packed into x and y as floats.
	/// </summary>
	private void ComputeAllCompositionContexts(AgeCommandBuffer commandBuffer)
	{
		for (int i = 0, n = commandBuffer.CompositionContextCount; i < n; ++i)
		{
			AgeRenderContext<AgeCommandBuffer.Composition> context = commandBuffer.GetCompositionContextAt(i);
			this.compositionContexts.Buffer[i] = new Vector2(context.ContextData.Offset, context.ContextData.Count);
		}
	}

	/// <summary>
	/// Copies each mask context and checks its texture: a mask resolved to any atlas other than the
	/// main one logs an error but is still copied.
	/// </summary>
	private void ComputeAllMaskContexts(AgeCommandBuffer commandBuffer)
	{
		AgeAssetDataId mainAgeAtlas = assetData.MainAgeAtlas;

		for (int i = 0, n = commandBuffer.MaskContextCount; i < n; ++i)
		{
			AgeRenderContext<AgeMaskContextData> context = commandBuffer.GetMaskContextAt(i);
			this.maskContexts.Buffer[i] = context.ContextData;

			AgeAssetDataId maskTextureId = commandBuffer.GetMaskAtlasIdForMaskContextAt(i);
			if (maskTextureId.IsValid)
				maskTextureId = GetTextureOrAtlasId(maskTextureId);

			if (maskTextureId.IsValid && maskTextureId != mainAgeAtlas)
				Age.LogError("AgeSM4RenderTechnique doesn't support Mask not atlassed in the main AgeAtlas");
		}
	}
	#endregion

	#region Events

	/// <summary>
	/// Called when the shared quad buffer grows: the GPU buffer is unbound, released, rebuilt at
	/// the new CPU length and bound again under the same name.
	/// </summary>
	private void OnQuadBufferCapacityChanged(AgeSharedBuffer<GPUQuad> quadBuffer, int previousCapacity, int newCapacity)
	{
		if (gpuQuadCBuffer != null)
		{
			this.gpuQuadCBuffer.ResetGlobalShaderState(quadBufferPropertyName);
			gpuQuadCBuffer.Release();
			gpuQuadCBuffer = null;
		}

		this.gpuQuadCBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<GPUQuad>(
			"AGE.gpuQuadBuffer", gpuQuadBuffer.Buffer.Length,
			GPUQuad.DefaultValue(),
			Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters | Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent,
			quadBufferTextureSize);
		this.gpuQuadCBuffer.Create(true);
		this.gpuQuadCBuffer.SetGlobalShaderState(quadBufferPropertyName);
	}

	/// <summary>
	/// Grows the CPU contexts array to the allocator's capacity and copies the existing snapshots,
	/// so indices reserved earlier in the frame keep their data. The GPU buffer is then recreated
	/// at that length and bound again.
	/// </summary>
	private void OnContextBufferCapacityChanged(ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity)
	{
		if (gpuContextsCBuffer != null)
		{
			this.gpuContextsCBuffer.ResetGlobalShaderState(contextsBufferPropertyName);
			gpuContextsCBuffer.Release();
		}
		int structSize = Marshal.SizeOf(typeof(AgeRenderTechnique.GPUContexts));

		var newGpuContextsBuffer = new AgeRenderTechnique.GPUContexts[this.gpuContextAllocator.Capacity];
		Array.Copy(this.gpuContextsBuffer, newGpuContextsBuffer, this.gpuContextsBuffer.Length);
		this.gpuContextsBuffer = newGpuContextsBuffer;

		this.gpuContextsCBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<AgeRenderTechnique.GPUContexts>("Age.gpuContextsCBuffer", gpuContextsBuffer.Length,
			AgeRenderTechnique.GPUContexts.DefaultValue(),
			Cyrotor.Unity.Graphics.HxFxRwBufferOption.MaterialParameters | Cyrotor.Unity.Graphics.HxFxRwBufferOption.UseIntTextureToHoldContent,
			contextsBufferTextureSize);
		this.gpuContextsCBuffer.Create(true);
		this.gpuContextsCBuffer.SetGlobalShaderState(contextsBufferPropertyName);
	}


	#endregion

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void LogDrawCall(DrawCall drawCall, int drawCallIdx)
	{
	}

	#endregion
}
