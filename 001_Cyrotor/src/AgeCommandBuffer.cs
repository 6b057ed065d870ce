/*
 * Records a frame's draw work as a flat list of commands, plus side tables for the data those
 * commands refer to. Draw-type calls store their payload in a typed buffer and append a Draw
 * command holding the returned id. Context calls (projection, mask, color, clipping, matrix,
 * depth, render area, property, material, composition) keep one stack per kind: each entry links
 * to the entry that was on top when it was pushed, and Pop moves the top back along that link. A
 * recording is bracketed by Open, which resets everything and stores the render info, and Close.
 * Readers then walk the commands, resolve ids through the getters, and fold a context chain into
 * one value with the Compute methods.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public partial class AgeCommandBuffer
{
    /// <summary>
    /// Recording lifecycle: Open sets Open and Close sets Close, and only Open and Close change it.
    /// None is the default value before the first Open.
    /// </summary>
    public enum CommandBufferState
    {
        None,
        Open,
        Close
    }
    /// <summary>
    /// Layer mask on every Push and Pop command, with all 32 bits set, so context changes reach
    /// every layer. Draw commands carry a single layer index instead.
    /// </summary>
    public const uint AllLayerMask = 0xFFFFFFFF;
    public const uint DefaultDrawLayerIndex = 1;

    /// <summary>
    /// Replaced on each Open. ComputeClipping reads its camera rect when no clipping context is
    /// active.
    /// </summary>
    AgeCommandBufferRenderInfo renderInfo = new AgeCommandBufferRenderInfo();
    /// <summary>
    /// Commands in recording order. Slots below commandAllocator.Count are live, and the array is
    /// swapped for a larger one when the allocator's capacity changes.
    /// </summary>
    AgeCommand[] commandBuffer;
    AgeDynamicForwardIndexAllocator commandAllocator;
    RenderDataBuffer<AgeClearCommand> clearCommandBuffer;
    RenderDataBuffer<AgeSmallPropertyBlock> compositionPropertyBlockBuffer;
    RenderDataBuffer<CommandBuffer> unityCommandBufferBuffer;
    /// <summary>
    /// Fixed-size allocator paired with the pooled blocks below. The pool is built once in the
    /// constructor and is not resized here.
    /// </summary>
    AgeForwardIndexAllocator materialPropertyBlockBufferAllocator;
    AgeMaterialPropertyBlock[] materialPropertyBlockBuffer;
    RenderContextBuffer<AgeRenderContext<Matrix4x4>> projectionBuffer;
    RenderContextBuffer<AgeRenderContext<AgeMaskContextData>> maskBuffer;
    /// <summary>
    /// Parallel to maskBuffer: the atlas id for a mask context sits at the same index as that
    /// context. PushMaskContext asserts this, and Clear resets both together.
    /// </summary>
    AgeDynamicForwardBuffer<AgeAssetDataId> maskAtlasIdBuffer;
    RenderContextBuffer<AgeRenderContext<Color>> colorBuffer;
    RenderContextBuffer<AgeRenderContext<float>> depthBuffer;
    RenderContextBuffer<AgeRenderContext<Matrix4x4>> matrixBuffer;
    RenderContextBuffer<AgeRenderContext<Rect>> clippingBuffer;
    RenderContextBuffer<AgeRenderContext<AgeMaterialContextData>> materialBuffer;
    RenderContextBuffer<AgeRenderContext<AgeSmallPropertyBlock>> propertyBuffer;
    RenderContextBuffer<AgeRenderContext<Rect>> renderAreaBuffer;
    RenderContextBuffer<AgeRenderContext<Composition>> compositionBuffer;
    
    /// <summary>
    /// Range of composition property blocks owned by a composition context. It runs from Offset up
    /// to, but not including, Offset + Count in the composition property block buffer.
    /// </summary>
    public struct Composition
    {
        public int Offset;
        public int Count;
    }

    /// <summary>
    /// Append-only store for one kind of render data. Add returns an id that pairs RenderDataType
    /// with the slot index, and Clear discards all entries at once.
    /// </summary>
    public class RenderDataBuffer<Data>
    {
        public AgeRenderData.RenderDataType RenderDataType;
        public AgeDynamicForwardIndexAllocator Allocator;
        public Data[] Datas;
        /// <summary>
        /// The data array is sized from the allocator's Capacity rather than from size, so the
        /// array and the allocator stay in step from the start.
        /// </summary>
        public RenderDataBuffer(AgeRenderData.RenderDataType type, int size)
        {
            RenderDataType = type;
            Allocator = new AgeDynamicForwardIndexAllocator(size, 0);
            Datas = new Data[Allocator.Capacity];
            Allocator.OnCapacityChanged += OnAllocatorCapacityChanged;
        }

        /// <summary>
        /// Takes data by ref to avoid copying large structs into the call. The stored value is
        /// still a copy in Datas. When the allocator cannot reserve a slot, it logs an error and
        /// returns an invalid id without storing anything.
        /// </summary>
        public AgeRenderDataId Add(ref Data data)
        {
            if (!Allocator.CanReserve())
            {
                Age.LogError("Can not add to RenderDataBuffer");
                return AgeRenderDataId.Invalid;
            }

            int commandIndex = Allocator.ReserveIndex();
            Age.Assert(commandIndex >= 0 && commandIndex < Datas.Length);
            Datas[commandIndex] = data;
            return new AgeRenderDataId(RenderDataType, commandIndex);
        }

        /// <summary>
        /// Without forceClear, old values stay in Datas and are overwritten by later Adds. Only the
        /// count is reset. forceClear zeroes the used range, which also drops references such as
        /// Unity command buffers.
        /// </summary>
        public void Clear(bool forceClear)
        {
            if (forceClear)
                Array.Clear(Datas, 0, Allocator.Count);
            Allocator.Clear();
        }

        /// <summary>
        /// Moves the existing entries into a new array of the allocator's new capacity. Indices
        /// already returned from Add stay valid after this.
        /// </summary>
        void OnAllocatorCapacityChanged(ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity)
        {
            var newBuffer = new Data[Allocator.Capacity];
            Array.Copy(Datas, newBuffer, Datas.Length);
            Datas = newBuffer;
        }
    }

    public partial class RenderContextBuffer<Data> where Data : struct, IAgeRenderContext
    {
        /// <summary>
        /// Per-kind context stack held as a linked list inside an append-only array. Entries are
        /// never removed on Pop. Only LastId moves, so ids of popped contexts can still be read
        /// until Clear.
        /// </summary>
        public AgeRenderData.RenderDataType RenderDataType;
        public AgeDynamicForwardIndexAllocator Allocator;
        /// <summary>
        /// FirstId and LastId start invalid and return to invalid on Clear. LastId is the current
        /// top of the stack.
        /// </summary>
        public AgeRenderDataId FirstId;
        public AgeRenderDataId LastId;
        public Data[] Datas;

        public RenderContextBuffer(AgeRenderData.RenderDataType renderDataType, int size)
        {
            RenderDataType = renderDataType;
            Allocator = new AgeDynamicForwardIndexAllocator(size, 0);
            Datas = new Data[Allocator.Capacity];
            LastId = AgeRenderDataId.Invalid;
            FirstId = AgeRenderDataId.Invalid;

            Allocator.OnCapacityChanged += OnAllocatorCapacityChanged;
        }

        /// <summary>
        /// Returns the top to the popped context's PreviousContext. It does not check that
        /// contextId is the current top, so callers must pop in reverse push order to keep LastId
        /// correct.
        /// </summary>
        public void Pop(ref AgeRenderDataId contextId)
        {
            Age.Assert(Allocator.IsIndexValid(contextId.Index));
            LastId = Datas[contextId.Index].PreviousContext;
        }


        /// <summary>
        /// Also resets FirstId and LastId, so the next push begins a fresh stack with no link to
        /// contexts from the previous recording.
        /// </summary>
        public void Clear(bool forceClear)
        {
            if (forceClear)
                Array.Clear(Datas, 0, Allocator.Count);
            Allocator.Clear();
            LastId = AgeRenderDataId.Invalid;
            FirstId = AgeRenderDataId.Invalid;
        }

        /// <summary>
        /// Same regrowth as in RenderDataBuffer. Context ids and PreviousContext links are plain
        /// indices, so they survive the array swap.
        /// </summary>
        void OnAllocatorCapacityChanged(ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity)
        {
            var newBuffer = new Data[Allocator.Capacity];
            Array.Copy(Datas, newBuffer, Datas.Length);
            Datas = newBuffer;
        }
    }    

    /// <summary>
    /// Only commandSize comes from the caller. Every other buffer takes its size from
    /// AgeRenderManager.Parameters.
    /// </summary>
    public AgeCommandBuffer(int commandSize)
    {
        // The command array grows through the capacity-changed callback, like the typed buffers.
        commandAllocator = new AgeDynamicForwardIndexAllocator(commandSize, 0);
        commandBuffer = new AgeCommand[commandAllocator.Capacity];
        commandAllocator.OnCapacityChanged += OnCommandAllocatorCapacityChanged;

        clearCommandBuffer = new RenderDataBuffer<AgeClearCommand>(AgeRenderData.RenderDataType.Clear, AgeRenderManager.Parameters.ClearCommandSize);
        unityCommandBufferBuffer = new RenderDataBuffer<CommandBuffer>(AgeRenderData.RenderDataType.CommandBuffer, AgeRenderManager.Parameters.UnityCommandBufferSize);
        compositionPropertyBlockBuffer = new RenderDataBuffer<AgeSmallPropertyBlock>(AgeRenderData.RenderDataType.CompositionPropertyBlock, AgeRenderManager.Parameters.CompositionPropertyBlockSize);
        // The material property blocks are allocated here once and reused across recordings.
        // ApplyShaderProperties copies into them instead of storing the caller's block.
        var propertyBlockSize = AgeRenderManager.Parameters.MaterialPropertyBlockBufferSize;
        materialPropertyBlockBuffer = new AgeMaterialPropertyBlock[propertyBlockSize];
        materialPropertyBlockBufferAllocator = new AgeForwardIndexAllocator(propertyBlockSize, 0);

        projectionBuffer = new RenderContextBuffer<AgeRenderContext<Matrix4x4>>(AgeRenderData.RenderDataType.ProjectionContext, AgeRenderManager.Parameters.ProjectionContextBufferSize);
        maskBuffer = new RenderContextBuffer<AgeRenderContext<AgeMaskContextData>>(AgeRenderData.RenderDataType.MaskContext, AgeRenderManager.Parameters.MaskContextBufferSize);
        // Sized with the mask context size so that it has a slot for every mask context index.
        maskAtlasIdBuffer = new AgeDynamicForwardBuffer<AgeAssetDataId>(AgeRenderManager.Parameters.MaskContextBufferSize);
        colorBuffer = new RenderContextBuffer<AgeRenderContext<Color>>(AgeRenderData.RenderDataType.ColorContext, AgeRenderManager.Parameters.ColorContextBufferSize);
        depthBuffer = new RenderContextBuffer<AgeRenderContext<float>>(AgeRenderData.RenderDataType.DepthContext, AgeRenderManager.Parameters.DepthContextBufferSize);
        matrixBuffer = new RenderContextBuffer<AgeRenderContext<Matrix4x4>>(AgeRenderData.RenderDataType.MatrixContext, AgeRenderManager.Parameters.MatrixContextBufferSize);
        clippingBuffer = new RenderContextBuffer<AgeRenderContext<Rect>>(AgeRenderData.RenderDataType.ClippingContext, AgeRenderManager.Parameters.ClippingContextBufferSize);
        materialBuffer = new RenderContextBuffer<AgeRenderContext<AgeMaterialContextData>>(AgeRenderData.RenderDataType.MaterialContext, AgeRenderManager.Parameters.MaterialContextBufferSize);
        propertyBuffer = new RenderContextBuffer<AgeRenderContext<AgeSmallPropertyBlock>>(AgeRenderData.RenderDataType.PropertyContext, AgeRenderManager.Parameters.PropertyContextBufferSize);
        renderAreaBuffer = new RenderContextBuffer<AgeRenderContext<Rect>>(AgeRenderData.RenderDataType.RenderAreaContext, AgeRenderManager.Parameters.RenderAreaContextBufferSize);
        compositionBuffer = new RenderContextBuffer<AgeRenderContext<Composition>>(AgeRenderData.RenderDataType.CompositionContext, AgeRenderManager.Parameters.CompositionContextBufferSize);

        // Fills the pool up front so ApplyShaderProperties always finds a ready instance at a
        // reserved index.
        for (int i = 0; i < materialPropertyBlockBuffer.Length; ++i)
        {
            var propertyBlockMaskKeyCapacity = AgeRenderManager.Parameters.MaterialPropertyBlockMaxKeyCapacity;
            materialPropertyBlockBuffer[i] = new AgeMaterialPropertyBlock(propertyBlockMaskKeyCapacity);
        }
    }

    /// <summary>
    /// Keeps commandBuffer as large as commandAllocator's capacity, carrying over the recorded
    /// commands.
    /// </summary>
    void OnCommandAllocatorCapacityChanged(ref AgeDynamicForwardIndexAllocator allocator, int previousCapacity, int newCapacity)
    {
        var newCommandBuffer = new AgeCommand[commandAllocator.Capacity];
        Array.Copy(commandBuffer, newCommandBuffer, commandBuffer.Length);
        commandBuffer = newCommandBuffer;
    }

    public CommandBufferState State { get; private set; }
    public int CommandCapacity { get { return commandAllocator.Capacity; } }
    public int CommandCount { get { return commandAllocator.Count; } }
    public int ClearCommandCount { get { return clearCommandBuffer.Allocator.Count; } }
    public int MaterialPropertyBlockCount { get { return materialPropertyBlockBufferAllocator.Count; } }
    public int UnityCommandBufferCount { get { return unityCommandBufferBuffer.Allocator.Count; } }
    public int CompositionPropertyBlockCount { get { return compositionPropertyBlockBuffer.Allocator.Count; } }
    public int ProjectionContextCount { get { return projectionBuffer.Allocator.Count; } }
    public int MaskContextCount { get { return maskBuffer.Allocator.Count; } }
    public int ColorContextCount { get { return colorBuffer.Allocator.Count; } }
    public int ClippingContextCount { get { return clippingBuffer.Allocator.Count; } }
    public int MatrixContextCount { get { return matrixBuffer.Allocator.Count; } }
    public int DepthContextCount { get { return depthBuffer.Allocator.Count; } }
    public int RenderAreaContextCount { get { return renderAreaBuffer.Allocator.Count; } }
    public int PropertyContextCount { get { return propertyBuffer.Allocator.Count; } }
    public int MaterialContextCount { get { return materialBuffer.Allocator.Count; } }
    public int CompositionContextCount { get { return compositionBuffer.Allocator.Count; } }

    public int CompositionPropertyBlockCommandCapacity { get { return compositionPropertyBlockBuffer.Allocator.Capacity; } }
    public int ClearCommandCapacity { get { return clearCommandBuffer.Allocator.Capacity; } }
    public int MaterialPropertyBlockCapacity { get { return materialPropertyBlockBufferAllocator.Capacity; } }
    public int UnityCommandBufferCapacity { get { return unityCommandBufferBuffer.Allocator.Capacity; } }
    public int ProjectionContextCapacity { get { return projectionBuffer.Allocator.Capacity; } }
    public int MaskContextCapacity { get { return maskBuffer.Allocator.Capacity; } }
    public int ColorContextCapacity { get { return colorBuffer.Allocator.Capacity; } }
    public int ClippingContextCapacity { get { return clippingBuffer.Allocator.Capacity; } }
    public int MatrixContextCapacity { get { return matrixBuffer.Allocator.Capacity; } }
    public int DepthContextCapacity { get { return depthBuffer.Allocator.Capacity; } }
    public int RenderAreaContextCapacity { get { return renderAreaBuffer.Allocator.Capacity; } }
    public int PropertyContextCapacity { get { return propertyBuffer.Allocator.Capacity; } }
    public int MaterialContextCapacity { get { return materialBuffer.Allocator.Capacity; } }
    public int CompositionContextCapacity { get { return compositionBuffer.Allocator.Capacity; } }

    /// <summary>
    /// Render info from the most recent Open. Before the first Open it is the default-constructed
    /// instance.
    /// </summary>
    public AgeCommandBufferRenderInfo RenderInfo { get { return renderInfo; } }

    public AgeRenderDataId FirstProjectionContextId { get { return projectionBuffer.FirstId; } }
    public AgeRenderDataId FirstMaskContextId { get { return maskBuffer.FirstId; } }
    public AgeRenderDataId FirstClippingContextId { get { return clippingBuffer.FirstId; } }
    public AgeRenderDataId FirstColorContextId { get { return colorBuffer.FirstId; } }
    public AgeRenderDataId FirstMatrixContextId { get { return matrixBuffer.FirstId; } }
    public AgeRenderDataId FirstDepthContextId { get { return depthBuffer.FirstId; } }
    public AgeRenderDataId FirstRenderAreaContextId { get { return renderAreaBuffer.FirstId; } }
    public AgeRenderDataId FirstPropertyContextId { get { return propertyBuffer.FirstId; } }
    public AgeRenderDataId FirstMaterialContextId { get { return materialBuffer.FirstId; } }
    public AgeRenderDataId FirstCompositionContextId { get { return compositionBuffer.FirstId; } }

    public AgeRenderDataId LastProjectionContextId { get { return projectionBuffer.LastId; } }
    public AgeRenderDataId LastClippingContextId { get { return clippingBuffer.LastId; } }
    public AgeRenderDataId LastColorContextId { get { return colorBuffer.LastId; } }
    public AgeRenderDataId LastMatrixContextId { get { return matrixBuffer.LastId; } }
    public AgeRenderDataId LastDepthContextId { get { return depthBuffer.LastId; } }
    public AgeRenderDataId LastRenderAreaContextId { get { return renderAreaBuffer.LastId; } }
    public AgeRenderDataId LastPropertyContextId { get { return propertyBuffer.LastId; } }
    public AgeRenderDataId LastMaterialContextId { get { return materialBuffer.LastId; } }
    public AgeRenderDataId LastCompositionContextId { get { return compositionBuffer.LastId; } }

    /// <summary>
    /// Exposes the backing array directly. Entries beyond CompositionPropertyBlockCount are stale
    /// or empty, so readers should bound by the count or by a Composition's Offset and Count.
    /// </summary>
    public AgeSmallPropertyBlock[] CompositionPropertyBlocks { get { return compositionPropertyBlockBuffer.Datas; } }

    /// <summary>
    /// If the clear buffer is full, Add returns an invalid id. PushCommand then asserts on it, so
    /// the caller gets back an invalid id.
    /// </summary>
    public AgeRenderDataId ClearRenderTarget(AgeClearCommand.ClearType clearType, Color color = default(Color), uint layerIndex = DefaultDrawLayerIndex)
    {
        // The clear command is linked to a "Draw" command
        // It's a command that applies directly on rendering with the render target
        var cc = new AgeClearCommand { Type = clearType, ClearColor = color };
        var id = clearCommandBuffer.Add(ref cc);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Draw, id, layerIndex));
        return id;
    }

    /// <summary>
    /// The id must already refer to draw data, as checked by IsDrawData. Nothing is stored here,
    /// only a Draw command pointing at it.
    /// </summary>
    public void Draw(AgeRenderDataId id, uint layerIndex = DefaultDrawLayerIndex)
    {
        Age.Assert(id.IsDrawData);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Draw, id, layerIndex));
    }

    /// <summary>
    /// Stores the Unity CommandBuffer reference, not a copy, so the caller must not change it
    /// before the recording is consumed.
    /// </summary>
    public AgeRenderDataId ExecuteCommandBuffer(CommandBuffer unityCommandBuffer, uint layerIndex = DefaultDrawLayerIndex)
    {
        var id = unityCommandBufferBuffer.Add(ref unityCommandBuffer);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Draw, id, layerIndex));
        return id;
    }

    /// <summary>
    /// Copies the caller's block into a pooled instance, so the caller can reuse or change its own
    /// block right after the call. When the pool is exhausted, it logs an error and returns an
    /// invalid id, and no command is recorded.
    /// </summary>
    public AgeRenderDataId ApplyShaderProperties(AgeMaterialPropertyBlock propertyBlock, uint layerIndex = DefaultDrawLayerIndex)
    {
        if (!materialPropertyBlockBufferAllocator.CanReserve())
        {
            Age.LogError("Can not reserve Material Property Block");
            return AgeRenderDataId.Invalid;
        }

        int index = materialPropertyBlockBufferAllocator.ReserveIndex();
        Age.Assert(index >= 0 && index < materialPropertyBlockBuffer.Length);

        propertyBlock.CopyTo(materialPropertyBlockBuffer[index]);

        var id = new AgeRenderDataId(AgeRenderData.RenderDataType.PropertyBlock, index);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Draw, id, layerIndex));
        return id;
    }

    /// <summary>
    /// Records nothing and always returns an invalid id, whatever the arguments.
    /// </summary>
    public AgeRenderDataId SetRenderTarget(AgeRenderTarget renderTarget, uint layerIndex = DefaultDrawLayerIndex)
    {
        // Do nothing for now
        return AgeRenderDataId.Invalid;
    }

    /// <summary>
    /// Needs an open composition context: it bumps Count on the current top. Example: with 2
    /// composition blocks already stored, PushCompositionContext sets Offset 2; three calls here
    /// raise Count to 3 and store the blocks at indices 2, 3 and 4.
    /// </summary>
    public AgeRenderDataId AddCompositionPropertyBlock(AgeSmallPropertyBlock propertyBlock)
    {
        Age.Assert(compositionBuffer.Allocator.IsIndexValid(LastCompositionContextId.Index));
        compositionBuffer.Datas[LastCompositionContextId.Index].ContextData.Count++;
        var id = compositionPropertyBlockBuffer.Add(ref propertyBlock);
        return id;
    }

    // Context Stack
    public AgeRenderDataId PushProjectionContext(Matrix4x4 projection, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<Matrix4x4>(projection, debug, instId);
        var id = projectionBuffer.Push(ref context, false);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushMaskContext(AgeMaskContextData maskData, AgeAssetDataId maskAtlasId, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<AgeMaskContextData>(maskData, debug, instId);
        var id = maskBuffer.Push(ref context, false);

        // The atlas id goes into the parallel buffer at the same index as the mask context. The
        // assert catches the two buffers drifting apart.
        int index = maskAtlasIdBuffer.Add(ref maskAtlasId);
        Age.Assert(index == id.Index);

        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    /// <summary>
    /// Color, clipping, matrix and depth expose asRoot and hand it to their stack's Push.
    /// </summary>
    public AgeRenderDataId PushColorContext(Color color, bool asRoot = false, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<Color>(color, debug, instId);
        var id = colorBuffer.Push(ref context, asRoot);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushClippingContext(Rect clippingRect, bool asRoot = false, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<Rect>(clippingRect, debug, instId);
        var id = clippingBuffer.Push(ref context, asRoot);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushMatrixContext(Matrix4x4 matrix, bool asRoot = false, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<Matrix4x4>(matrix, debug, instId);
        var id = matrixBuffer.Push(ref context, asRoot);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushDepthContext(float depth, bool asRoot = false, string debug = null, int instId = 0)
    {
        // Each pushed depth must lie in [-1, 1]. ComputeDepthContext sums the chain, so the
        // combined depth is not bounded by this check.
        Age.Assert(depth >= -1f && depth <= 1f);
        var context = new AgeRenderContext<float>(depth, debug, instId);
        var id = depthBuffer.Push(ref context, asRoot);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushRenderAreaContext(Rect area, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<Rect>(area, debug, instId);
        var id = renderAreaBuffer.Push(ref context, false);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushPropertyContext(AgeSmallPropertyBlock propertyBlock, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<AgeSmallPropertyBlock>(propertyBlock, debug, instId);
        var id = propertyBuffer.Push(ref context, false);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    public AgeRenderDataId PushMaterialContext(AgeMaterialContextData contextData, string debug = null, int instId = 0)
    {
        var context = new AgeRenderContext<AgeMaterialContextData>(contextData, debug, instId);
        var id = materialBuffer.Push(ref context, false);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    /// <summary>
    /// Offset snapshots how many composition property blocks exist now. Blocks added while this
    /// context is on top are counted into it by AddCompositionPropertyBlock.
    /// </summary>
    public AgeRenderDataId PushCompositionContext(string debug = null, int instId = 0)
    {
        var compo = new Composition { Offset = CompositionPropertyBlockCount, Count = 0 };
        var context = new AgeRenderContext<Composition>(compo, debug, instId);
        var id = compositionBuffer.Push(ref context, false);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Push, id, AllLayerMask));
        return id;
    }

    // Pop from stack
    public void PopProjectionContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ProjectionContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        projectionBuffer.Pop(ref contextId);
    }

    public void PopMaskContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MaskContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        maskBuffer.Pop(ref contextId);
    }

    public void PopColorContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ColorContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        colorBuffer.Pop(ref contextId);
    }

    public void PopClippingContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ClippingContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        clippingBuffer.Pop(ref contextId);
    }

    public void PopMatrixContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MatrixContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        matrixBuffer.Pop(ref contextId);
    }

    public void PopDepthContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.DepthContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        depthBuffer.Pop(ref contextId);
    }

    public void PopRenderAreaContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.RenderAreaContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        renderAreaBuffer.Pop(ref contextId);
    }

    public void PopPropertyContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.PropertyContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        propertyBuffer.Pop(ref contextId);
    }

    public void PopMaterialContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MaterialContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        materialBuffer.Pop(ref contextId);
    }

    public void PopCompositionContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.CompositionContext);
        PushCommand(new AgeCommand(AgeCommand.CommandType.Pop, contextId, AllLayerMask));
        compositionBuffer.Pop(ref contextId);
    }

    #region Getters
    /// <summary>
    /// The index-based getters read by position in recording order. The id-based getters further
    /// down check the id's data type and then read by its index.
    /// </summary>
    public AgeCommand GetCommandAt(int index)
    {
        Age.Assert(index >= 0 && index < CommandCount);
        return commandBuffer[index];
    }

    public AgeClearCommand GetClearCommandAt(int index)
    {
        // Here and in the next three getters the bound is checked with <= rather than <, so an
        // index equal to the count passes the assert and reads an unused slot.
        Age.Assert(index >= 0 && index <= ClearCommandCount);
        return clearCommandBuffer.Datas[index];
    }

    public AgeMaterialPropertyBlock GetMaterialPropertyBlockCommandAt(int index)
    {
        Age.Assert(index >= 0 && index <= MaterialPropertyBlockCount);
        return materialPropertyBlockBuffer[index];
    }

    public CommandBuffer GetUnityCommandBufferAt(int index)
    {
        Age.Assert(index >= 0 && index <= UnityCommandBufferCount);
        return unityCommandBufferBuffer.Datas[index];
    }

    public AgeSmallPropertyBlock GetCompositionPropertyBlockAt(int index)
    {
        Age.Assert(index >= 0 && index <= CompositionPropertyBlockCount);
        return compositionPropertyBlockBuffer.Datas[index];
    }

    public AgeRenderContext<Matrix4x4> GetProjectionContextAt(int index)
    {
        Age.Assert(index >= 0 && index < ProjectionContextCount);
        return projectionBuffer.Datas[index];
    }

    public AgeRenderContext<AgeMaskContextData> GetMaskContextAt(int index)
    {
        Age.Assert(index >= 0 && index < MaskContextCount);
        return maskBuffer.Datas[index];
    }

    /// <summary>
    /// Reads the parallel atlas buffer at the same index as GetMaskContextAt.
    /// </summary>
    public AgeAssetDataId GetMaskAtlasIdForMaskContextAt(int index)
    {
        Age.Assert(index >= 0 && index < MaskContextCount);
        return maskAtlasIdBuffer.Datas[index];
    }

    public AgeRenderContext<Color> GetColorContextAt(int index)
    {
        Age.Assert(index >= 0 && index < ColorContextCount);
        return colorBuffer.Datas[index];
    }

    public AgeRenderContext<Rect> GetClippingContextAt(int index)
    {
        Age.Assert(index >= 0 && index < ClippingContextCount);
        return clippingBuffer.Datas[index];
    }

    public AgeRenderContext<Matrix4x4> GetMatrixContextAt(int index)
    {
        Age.Assert(index >= 0 && index < MatrixContextCount);
        return matrixBuffer.Datas[index];
    }

    public AgeRenderContext<float> GetDepthContextAt(int index)
    {
        Age.Assert(index >= 0 && index < DepthContextCount);
        return depthBuffer.Datas[index];
    }

    public AgeRenderContext<Rect> GetRenderAreaContextAt(int index)
    {
        Age.Assert(index >= 0 && index < RenderAreaContextCount);
        return renderAreaBuffer.Datas[index];
    }

    public AgeRenderContext<AgeSmallPropertyBlock> GetPropertyContextAt(int index)
    {
        Age.Assert(index >= 0 && index < PropertyContextCount);
        return propertyBuffer.Datas[index];
    }

    public AgeRenderContext<AgeMaterialContextData> GetMaterialContextAt(int index)
    {
        Age.Assert(index >= 0 && index < MaterialContextCount);
        return materialBuffer.Datas[index];
    }

    public AgeRenderContext<Composition> GetCompositionContextAt(int index)
    {
        Age.Assert(index >= 0 && index < CompositionContextCount);
        return compositionBuffer.Datas[index];
    }

    public AgeClearCommand GetClearCommand(AgeRenderDataId clearCommandId)
    {
        Age.Assert(clearCommandId.RenderDataType == AgeRenderData.RenderDataType.Clear);
        Age.Assert(clearCommandBuffer.Allocator.IsIndexValid(clearCommandId.Index));
        return clearCommandBuffer.Datas[clearCommandId.Index];
    }

    public AgeMaterialPropertyBlock GetMaterialPropertyBlock(AgeRenderDataId propertyBlockId)
    {
        Age.Assert(propertyBlockId.RenderDataType == AgeRenderData.RenderDataType.PropertyBlock);
        Age.Assert(materialPropertyBlockBufferAllocator.IsIndexValid(propertyBlockId.Index));
        return materialPropertyBlockBuffer[propertyBlockId.Index];
    }

    public CommandBuffer GetUnityCommandBuffer(AgeRenderDataId commandBufferId)
    {
        Age.Assert(commandBufferId.RenderDataType == AgeRenderData.RenderDataType.CommandBuffer);
        Age.Assert(unityCommandBufferBuffer.Allocator.IsIndexValid(commandBufferId.Index));
        return unityCommandBufferBuffer.Datas[commandBufferId.Index];
    }

    public AgeSmallPropertyBlock GetCompositionPropertyBlock(AgeRenderDataId compositionPropertyBlockId)
    {
        Age.Assert(compositionPropertyBlockId.RenderDataType == AgeRenderData.RenderDataType.CompositionPropertyBlock);
        Age.Assert(compositionPropertyBlockBuffer.Allocator.IsIndexValid(compositionPropertyBlockId.Index));
        return compositionPropertyBlockBuffer.Datas[compositionPropertyBlockId.Index];
    }

    public AgeRenderContext<Matrix4x4> GetProjectionContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ProjectionContext);
        Age.Assert(projectionBuffer.Allocator.IsIndexValid(contextId.Index));
        return projectionBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<AgeMaskContextData> GetMaskContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MaskContext);
        Age.Assert(maskBuffer.Allocator.IsIndexValid(contextId.Index));
        return maskBuffer.Datas[contextId.Index];
    }

    /// <summary>
    /// Checks the index against both the mask stack and the atlas buffer, since the two are read
    /// together.
    /// </summary>
    public AgeAssetDataId GetMaskAtlasIdForMaskContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MaskContext);
        Age.Assert(maskBuffer.Allocator.IsIndexValid(contextId.Index));
        Age.Assert(maskAtlasIdBuffer.Allocator.IsIndexValid(contextId.Index));
        return maskAtlasIdBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<Color> GetColorContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ColorContext);
        Age.Assert(colorBuffer.Allocator.IsIndexValid(contextId.Index));
        return colorBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<Rect> GetClippingContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.ClippingContext);
        Age.Assert(clippingBuffer.Allocator.IsIndexValid(contextId.Index));
        return clippingBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<Matrix4x4> GetMatrixContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MatrixContext);
        Age.Assert(matrixBuffer.Allocator.IsIndexValid(contextId.Index));
        return matrixBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<float> GetDepthContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.DepthContext);
        Age.Assert(depthBuffer.Allocator.IsIndexValid(contextId.Index));
        return depthBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<Rect> GetRenderAreaContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.RenderAreaContext);
        Age.Assert(renderAreaBuffer.Allocator.IsIndexValid(contextId.Index));
        return renderAreaBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<AgeSmallPropertyBlock> GetPropertyContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.PropertyContext);
        Age.Assert(propertyBuffer.Allocator.IsIndexValid(contextId.Index));
        return propertyBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<AgeMaterialContextData> GetMaterialContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.MaterialContext);
        Age.Assert(materialBuffer.Allocator.IsIndexValid(contextId.Index));
        return materialBuffer.Datas[contextId.Index];
    }

    public AgeRenderContext<Composition> GetCompositionContext(AgeRenderDataId contextId)
    {
        Age.Assert(contextId.RenderDataType == AgeRenderData.RenderDataType.CompositionContext);
        Age.Assert(compositionBuffer.Allocator.IsIndexValid(contextId.Index));
        return compositionBuffer.Datas[contextId.Index];
    }
    #endregion

    /// <summary>
    /// Must not be called while already open, and the render info must name a render mode. It
    /// clears first so ids from the previous recording become invalid before recording starts.
    /// </summary>
    public void Open(AgeCommandBufferRenderInfo renderInfo, bool forceClear = false)
    {
        Age.Assert(State != CommandBufferState.Open);
        Age.Assert(renderInfo.CurrentRenderMode != AgeCommandBufferRenderInfo.RenderMode.None);
        Clear(forceClear);
        this.renderInfo = renderInfo;
        State = CommandBufferState.Open;
    }

    /// <summary>
    /// Only marks the end of recording. The data stays readable until the next Open or Clear.
    /// </summary>
    public void Close()
    {
        Age.Assert(State == CommandBufferState.Open);
        State = CommandBufferState.Close;
    }

    /// <summary>
    /// Resets every buffer and stack together, so ids from an earlier recording must not be used
    /// after this. forceClear also zeroes the used range of the command array and replaces the used
    /// property blocks with empty ones.
    /// </summary>
    public void Clear(bool forceClear = false)
    {
        // When forceClear is set, the pooled blocks in use are replaced with new empty ones,
        // because the fixed pool is otherwise reused as it is.
        if (forceClear)
        {
            Array.Clear(commandBuffer, 0, CommandCount);
            for (int i = 0; i < MaterialPropertyBlockCount; ++i)
                materialPropertyBlockBuffer[i] = new AgeMaterialPropertyBlock(AgeRenderManager.Parameters.MaterialPropertyBlockMaxKeyCapacity);
        }

        // The command list and each typed buffer reset their counts here, so all recorded ids lose
        // meaning together.
        commandAllocator.Clear();
        clearCommandBuffer.Clear(forceClear);
        compositionPropertyBlockBuffer.Clear(forceClear);
        unityCommandBufferBuffer.Clear(forceClear);
        materialPropertyBlockBufferAllocator.Clear();

        projectionBuffer.Clear(forceClear);
        maskBuffer.Clear(forceClear);
        // Cleared together with maskBuffer so that mask indices and atlas indices restart in step.
        maskAtlasIdBuffer.Clear(forceClear);
        colorBuffer.Clear(forceClear);
        depthBuffer.Clear(forceClear);
        clippingBuffer.Clear(forceClear);
        matrixBuffer.Clear(forceClear);
        renderAreaBuffer.Clear(forceClear);
        propertyBuffer.Clear(forceClear);
        materialBuffer.Clear(forceClear);
        compositionBuffer.Clear(forceClear);
    }

    /// <summary>
    /// Walks from the given context back through PreviousContext to the first one, intersecting the
    /// rects. Example: child (50,20,100,100) with parent (0,0,100,100) gives (50,20,50,80). An
    /// invalid id yields the full camera rect at origin 0,0, and Open must have supplied render
    /// info.
    /// </summary>
    public Vector4 ComputeClipping(AgeRenderDataId contextId)
    {
        Rect rect;
        if (contextId.IsValid)
        {
            var context = GetClippingContext(contextId); // last context
            rect = context.ContextData;
            while (context.PreviousContext.IsValid)
            {
                var previousContext = GetClippingContext(context.PreviousContext);
                rect = ClippingIntersectionRect(previousContext.ContextData, rect);
                context = previousContext;
            }
        }
        else
        {
            Age.Assert(renderInfo.CurrentRenderMode != AgeCommandBufferRenderInfo.RenderMode.None);
            // if no context, return the renderInfo viewport:
            rect = new Rect(0, 0, renderInfo.CameraRect.width, renderInfo.CameraRect.height);
        }

        // Packed as x, y, width, height.
        return new Vector4(rect.x, rect.y, rect.width, rect.height);
    }

    /// <summary>
    /// Takes the larger left and bottom edges, then the smaller remaining extent from those edges.
    /// Rects that do not overlap give a zero or negative width or height, and the result is not
    /// clamped.
    /// </summary>
    Rect ClippingIntersectionRect(Rect r1, Rect r2)
    {
        float minX = Mathf.Max(r1.x, r2.x);
        float minY = Mathf.Max(r1.y, r2.y);
        float maxWidth = Mathf.Min((r1.x + r1.width) - minX, (r2.x + r2.width) - minX);
        float maxHeight = Mathf.Min((r1.y + r1.height) - minY, (r2.y + r2.height) - minY);
        return new Rect(minX, minY, maxWidth, maxHeight);
    }

    /// <summary>
    /// Multiplies colors component-wise up the chain. Example: child (1,0.5,1,1) under parent
    /// (0.5,1,1,0.5) gives (0.5,0.5,1,0.5). With no context it returns white, so multiplying by the
    /// result has no effect.
    /// </summary>
    public Color ComputeColorContext(AgeRenderDataId contextId)
    {
        Color color;
        if (contextId.IsValid)
        {
            var context = GetColorContext(contextId);
            color = context.ContextData;
            while (context.PreviousContext.IsValid)
            {
                var previousContext = GetColorContext(context.PreviousContext);
                color *= previousContext.ContextData;
                context = previousContext;
            }
        }
        else
            color = Color.white;

        return color;
    }

    /// <summary>
    /// Multiplies the parent on the left at each step, giving root * ... * leaf, so the leaf's
    /// transform is applied first to a point. With no context it returns identity.
    /// </summary>
    public Matrix4x4 ComputeMatrixContext(AgeRenderDataId contextId)
    {
        Matrix4x4 matrix;
        if (contextId.IsValid)
        {
            var context = GetMatrixContext(contextId);
            matrix = context.ContextData;
            while (context.PreviousContext.IsValid)
            {
                var previousContext = GetMatrixContext(context.PreviousContext);
                matrix = previousContext.ContextData * matrix;
                context = previousContext;
            }
        }
        else
            matrix = Matrix4x4.identity;

        return matrix;
    }

    /// <summary>
    /// Adds depths along the chain. Example: 0.2 pushed under 0.3 gives 0.5. With no context it
    /// returns 0.
    /// </summary>
    public float ComputeDepthContext(AgeRenderDataId contextId)
    {
        float depth;
        if (contextId.IsValid)
        {
            var context = GetDepthContext(contextId);
            depth = context.ContextData;
            while (context.PreviousContext.IsValid)
            {
                var previousContext = GetDepthContext(context.PreviousContext);
                depth += previousContext.ContextData;
                context = previousContext;
            }
        }
        else
            depth = 0f;

        return depth;
    }

    /// <summary>
    /// Returns Pass from the nearest context in the chain whose type is PassContext, starting with
    /// the given one. It returns 0 when the id is invalid or no such context exists.
    /// </summary>
    public int GetMaterialPass(AgeRenderDataId contextId)
    {
        int pass = 0;
        if (contextId.IsValid)
        {
            var context = GetMaterialContext(contextId);
            if (context.ContextData.Type == AgeMaterialContextData.MaterialContextType.PassContext)
                return context.ContextData.Pass;

            while (context.PreviousContext.IsValid)
            {
                var previousContext = GetMaterialContext(context.PreviousContext);
                if (previousContext.ContextData.Type == AgeMaterialContextData.MaterialContextType.PassContext)
                    return previousContext.ContextData.Pass;
                context = previousContext;
            }
        }

        return pass;
    }

    /// <summary>
    /// The Current variants fold the chain that starts at the current top of each stack, which is
    /// the state at this point in recording.
    /// </summary>
    public Vector4 ComputeCurrentClippingContext()
    {
        return ComputeClipping(clippingBuffer.LastId);
    }

    public Color ComputeCurrentColorContext()
    {
        return ComputeColorContext(colorBuffer.LastId);
    }

    public Matrix4x4 ComputeCurrentMatrixContext()
    {
        return ComputeMatrixContext(matrixBuffer.LastId);
    }

    public float ComputeCurrentDepthContext()
    {
        return ComputeDepthContext(depthBuffer.LastId);
    }

    /// <summary>
    /// Copies CommandCount commands from the start, so the destination must hold at least that
    /// many. Its extra slots are left as they were.
    /// </summary>
    public void CopyCommands(AgeCommand[] commands)
    {
        Array.Copy(commandBuffer, commands, CommandCount);
    }

    /// <summary>
    /// Every recorded command goes through here. On overflow the command is dropped after logging,
    /// while the data already stored for it stays in its buffer. The assert requires every recorded
    /// id to be valid.
    /// </summary>
    void PushCommand(AgeCommand command)
    {
        if (!commandAllocator.CanReserve())
        {
            Age.LogError("Command Buffer overflow");
            return;
        }

        Age.Assert(command.RenderDataId.IsValid);
        int commandIndex = commandAllocator.ReserveIndex();
        commandBuffer[commandIndex] = command;
    }
}
