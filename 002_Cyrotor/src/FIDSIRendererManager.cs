using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A renderer for FIDSIs orbiting around the galaxy
/// </summary>
public class FIDSIRendererManager : GalaxyViewTechniqueAncillary, IFIDSIRendererService
{
    /// <summary>
    /// Default values for the thresholds to create 11 "zones" for the fidsi colors
    /// </summary>
    private const string DefaultThresholdsValue = "20;40;60;80;100;200;500;1000;1500;2500";

    /// <summary>
    /// Invalid index used by the allocator utility to support removal of FIDSIToRender
    /// </summary>
    private const int InvalidAllocatorIndex = -1;

    /// <summary>
    /// Used index used by the allocator utility to support removal of FIDSIToRender
    /// </summary>
    private const int UsedAllocatorIndex = -2;

    /// <summary>
    /// Reserved slot of the default FIDSI to render
    /// </summary>
    private const int DefaultFidsiIndex = 0;

    /// <summary>
    /// The size of FIDSIToRender table
    /// </summary>
    private const int TableDefaultSize = 16;

    // Material properties names
    private const string FIDSISizeName = "_FIDSIToRenderStructSize";
    private const string FIDSIBufferName = "_FIDSIsToRender";
    private const string FIDSICircleSizeName = "_FIDSICircleSize";
    private const string FIDSIFirstRadiusName = "_FIDSIFirstRadius";
    private const string PopulationCircleSizeName = "_PopulationCircleSize";
    private const string AbsoluteMaximumPopulationName = "_AbsoluteMaximumPopulation";
    private const string FIDSIThresholdsBufferName = "_FIDSIThresholds";

    /// <summary>
    /// Size of a FIDSIToRender structure (in float)
    /// </summary>
    private const int SizeOfFidsiToRenderInFloat = 36;

    /// <summary>
    /// The rendering context index from which get our dependencies
    /// </summary>
    [SerializeField]
    private RendererContextIndex rendererContextIndex;

    /// <summary>
    /// The parameters of FIDSIToRender sender and receiver
    /// </summary>
    private static StaticString fidsiThresholdsRegistryKey = "View/Galaxy/EconomyScanView/FIDSIThresholds";
    private static StaticString absoluteMaxPopulationRegistryKey = "View/Galaxy/EconomyScanView/AbsoluteMaximumPopulationOnSystem";

    /// <summary>
    /// The size of a population circle, in galaxy space
    /// </summary>
    [SerializeField]
    private float populationCircleSize = 2.6f;

    /// <summary>
    /// The size of a thresholds circle, in galaxy space
    /// </summary>
    [SerializeField]
    private float fidsiCircleSize = 4.0f;

    /// <summary>
    /// The size of the empty circle, in galaxy space
    /// </summary>
    [SerializeField]
    private float fidsiFirstRadius = 0.1f;

    /// <summary>
    /// An array of the different thresholds of FIDSI radius
    /// </summary>
    private float[] fidsiThresholdsArray;

    /// <summary>
    /// Array of FIDSIToRender structures inside GPU memory
    /// All structure are sequentially organized in one single big array, although
    /// the table have holes.
    /// </summary>
    private float[] fidsisToRender;

    /// <summary>
    /// Allocator chains for "removable" elements
    /// </summary>
    private int[] fidsisToRenderAllocatorIndexes;

    /// <summary>
    /// Allocator chains for "removable" elements
    /// </summary>
    private int firstFreeAllocationIndex;

    /// <summary>
    /// Number of FIDSI in the table (removal in the middle of LEO supported)
    /// </summary>
    private int count;

    /// <summary>
    /// To prevent double loaded
    /// </summary>
    private bool loaded;

    /// <summary>
    /// The compute buffer
    /// </summary>
    private HxFxRWBuffer<float> computeBuffer;

    /// <summary>
    /// Holding copy of the material properties
    /// </summary>
    private MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// Handler of the camera pre render hook
    /// </summary>
    private CameraPreRenderHookHandler cameraPreRenderHookHandler;

    /// <summary>
    /// Dirty UploadGPU
    /// </summary>
    private bool dirty;

    /// <summary>
    /// The command passes for rendering
    /// </summary>
    [SerializeField]
    private PassDescriptor[] passDescriptors = new PassDescriptor[0];

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        // Registered here in the framework container, and per renderer context in the graphics
        // services during Load. Each registration is removed by its matching unbind or unload.
        Cyrotor.Unity.Framework.Services.AddService<IFIDSIRendererService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        Cyrotor.Unity.Framework.Services.RemoveService<IFIDSIRendererService>();
        base.UnbindServices(serviceContainer);
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        loaded = true;

        // A semicolon-separated list; the default gives 10 ascending thresholds. GetFIDSIRadius
        // relies on ascending order.
        fidsiThresholdsArray = Runtime.Registry.GetArrayValue<float>(FIDSIRendererManager.fidsiThresholdsRegistryKey, DefaultThresholdsValue);

        // FIDSISToRender structures are not initialized at all.
        this.fidsisToRender = null;
        this.fidsisToRenderAllocatorIndexes = null;
        // Both tables are null here, so Grow takes its first-time path. It resets count to 0,
        // chains slots 1 to 15, and allocates 16 × 36 = 576 zeroed floats.
        this.Grow(TableDefaultSize);

        materialPropertyBlock = new MaterialPropertyBlock();
        // The stride, in floats, of one structure in the flat buffer. It must match the layout
        // written by SetFIDSIData.
        materialPropertyBlock.SetFloat(FIDSIRendererManager.FIDSISizeName, FIDSIRendererManager.SizeOfFidsiToRenderInFloat);
        // 70 is used when the registry holds no value.
        materialPropertyBlock.SetFloat(AbsoluteMaximumPopulationName, Runtime.Registry.GetValue(absoluteMaxPopulationRegistryKey, 70.0f));
        materialPropertyBlock.SetFloatArray(FIDSIThresholdsBufferName, fidsiThresholdsArray);

        cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
        if (cameraPreRenderHookHandler != null)
        {
            // Upload and command recording both happen in this hook. Without a handler, nothing is
            // ever uploaded or drawn.
            cameraPreRenderHookHandler.OnPreCullHook += CameraPreRenderHookHandler_OnPreCullHook;
        }

        int passDescriptorsLength = passDescriptors != null ? passDescriptors.Length : 0;
        for (int i = 0; i < passDescriptorsLength; i++)
        {
            passDescriptors[i].Load();
        }

        Cyrotor.Unity.Graphics.Services.AddService<IFIDSIRendererService>((int)rendererContextIndex, this);

        // Trigger our first data upload

        dirty = true;
    }

    public override void Unload()
    {
        // This guard makes a second call harmless; OnDestroy calls Unload again after an explicit
        // Unload.
        if (this.loaded)
        {
            Cyrotor.Unity.Graphics.Services.RemoveService<IFIDSIRendererService>((int)rendererContextIndex);

            this.loaded = false;
            if (this.computeBuffer != null)
            {
                this.computeBuffer.Release();
            }
            this.computeBuffer = null;

            if (this.materialPropertyBlock != null)
            {
                this.materialPropertyBlock.Clear();
            }
            this.materialPropertyBlock = null;

            // Release PassDescriptors
            int passDescriptorsLength = passDescriptors != null ? passDescriptors.Length : 0;
            for (int i = 0; i < passDescriptorsLength; i++)
            {
                passDescriptors[i].Unload();
            }

            // De-link cameraPreRenderHook
            if (cameraPreRenderHookHandler != null)
            {
                // Unhook before the tables below are nulled, so the handler no longer calls into
                // this instance.
                cameraPreRenderHookHandler.OnPreCullHook -= CameraPreRenderHookHandler_OnPreCullHook;
            }
            cameraPreRenderHookHandler = null;

            // Not sure if it helps GC to release unused ressources
            // But those tables should not be used by load in the future
            this.fidsisToRender = null;
            this.fidsisToRenderAllocatorIndexes = null;
        }

        // The base unload runs even when this instance was never loaded.
        base.Unload();
    }

    /// <summary>
    /// Rewrite a FIDSIToRender structure inside the FIDSI memory
    /// </summary>
    /// <param name="slotIndex">The slot where we need to "write" the structure</param>
    /// <param name="fidsiToRender">The fidsi to render, which is injected by adapter from galactic artefact</param>
    public void SetFIDSIData(int slotIndex, FIDSIToRender fidsiToRender)
    {
        // Each slot owns 36 consecutive floats, so slot 3 starts at 108. The layout is: a render
        // flag at offset 0, position at 1–3, the FIDSI values, max pop, pop, type count, then
        // PopCounts. The two arrays together must hold at most 29 values, or the writes spill into
        // the next slot or past the table.
        int index = slotIndex * FIDSIRendererManager.SizeOfFidsiToRenderInFloat;

        // should render bool
        fidsisToRender[index] = 1f;
        index++;

        // Write float3 position
        fidsisToRender[index] = fidsiToRender.Position.x;
        index++;
        fidsisToRender[index] = fidsiToRender.Position.y;
        index++;
        fidsisToRender[index] = fidsiToRender.Position.z;
        index++;

        // Write FIDSI elements
        for (int i = 0; i < fidsiToRender.FIDSI.Length; i++)
        {
            fidsisToRender[index] = fidsiToRender.FIDSI[i];
            index++;
        }

        // Write population elements
        fidsisToRender[index] = fidsiToRender.CurrentMaxPop;
        index++;
        fidsisToRender[index] = fidsiToRender.CurrentPop;
        index++;
        // Stored as a float like every field, because the whole table is one float buffer.
        fidsisToRender[index] = fidsiToRender.PopTypeCount;
        index++;
        for (int i = 0; i < fidsiToRender.PopCounts.Length; i++)
        {
            fidsisToRender[index] = fidsiToRender.PopCounts[i];
            index++;
        }

        // Trigger upload at next sync.
        dirty = true;
    }

    /// <summary>
    /// Register a slot for FIDSI rendering
    /// </summary>
    /// <returns>The index of the slot for FIDSI Rendering</returns>
    public int RegisterFIDSISlot()
    {
        // The table is null before Load and after Unload; -1 tells the caller no slot was given.
        if (fidsisToRenderAllocatorIndexes == null)
        {
            return InvalidAllocatorIndex;
        }

        if (firstFreeAllocationIndex == InvalidAllocatorIndex)
        {
            // The free list is exhausted, so capacity doubles. Grow points
            // firstFreeAllocationIndex at the first new slot.
            Grow(fidsisToRenderAllocatorIndexes.Length * 2);
        }

        // Allocate an empty slot
        int allocatedIndex = firstFreeAllocationIndex;
        // Pop the head of the free list. Each free entry holds the next free index, -1 ends the
        // chain, and -2 marks a slot in use.
        int nextFirstFreeAllocationIndex = fidsisToRenderAllocatorIndexes[firstFreeAllocationIndex];
        fidsisToRenderAllocatorIndexes[firstFreeAllocationIndex] = UsedAllocatorIndex;
        firstFreeAllocationIndex = nextFirstFreeAllocationIndex;

        // Track number of FIDSI added and request upload at next Sync()
        count++;
        this.dirty = true;

        return allocatedIndex;
    }

    /// <summary>
    /// Unregister a FIDSI Allocation slot
    /// </summary>
    /// <param name="slotIndex">The index to remove</param>
    public void UnregisterFIDSISlot(int slotIndex)
    {
        // consider that slot 0 is invalid for release
        if (fidsisToRenderAllocatorIndexes != null && slotIndex > DefaultFidsiIndex && slotIndex < fidsisToRenderAllocatorIndexes.Length)
        {
            // Clear out the FIDSIToRender structure
            Array.Clear(fidsisToRender, slotIndex * FIDSIRendererManager.SizeOfFidsiToRenderInFloat, FIDSIRendererManager.SizeOfFidsiToRenderInFloat);

            // Re chain the allocators nodes
            fidsisToRenderAllocatorIndexes[slotIndex] = firstFreeAllocationIndex;
            // Push the released slot onto the head of the free list, so the next RegisterFIDSISlot
            // returns it first. Its 36 floats, render flag included, were zeroed just above.
            firstFreeAllocationIndex = slotIndex;

            // Track number of FIDSI removed and request upload at next Sync()
            count--;
            this.dirty = true;
        }
    }

    /// <summary>
    /// Gets a radius of a FIDSIToRender
    /// </summary>
    /// <param name="fidsiValue">The fidsi value to evaluate</param>
    /// <returns>The radius of the FIDSI to render</returns>
    public float GetFIDSIRadius(float fidsiValue)
    {
        int i = 0;
        // Finds the last index i whose next threshold is at or below the value, capped at Length -
        // 1. threshold[0] is never compared. With the defaults, 30 gives i = 0, 45 gives i = 1,
        // and 3000 gives i = 9. An empty array leaves i = 0.
        for (; i < fidsiThresholdsArray.Length - 1 && fidsiThresholdsArray[i + 1] <= fidsiValue; i++)
        {
            // Do nothing, we just want to increment 'i', the good index in the table
        }

        // The squared radius grows linearly with i, so ring area steps evenly. With the defaults,
        // i = 0 gives (0.1 + √0.05 / 2) × 4 × 2 ≈ 1.69, and i = 9 gives (0.1 + √0.95 / 2) × 4 × 2
        // ≈ 4.70.
        float fidsiSquare = (float)((0.5 + i) / 10.0);
        float radius = (float)(this.fidsiFirstRadius + System.Math.Sqrt(fidsiSquare) / 2.0);
        radius *= this.fidsiCircleSize;
        radius *= 2; // Concentric by default

        return radius;
    }

    /// <summary>
    /// Gets the Population circle radius
    /// </summary>
    /// <returns>The radius of Population circles</returns>
    public float GetPopulationCircleRadius()
    {
        // populationCircleSize is a diameter; 2.6 gives a radius of 1.3.
        return 0.5f * populationCircleSize;
    }

    protected override void OnDestroy()
    {
        this.Unload();
        base.OnDestroy();
    }

    /// <summary>
    /// Enlarge the FIDSI array and the allocator indexes table
    /// </summary>
    /// <param name="newSize">The new size (next power of two preferred)</param>
    private void Grow(int newSize)
    {
        // Never shrinks. Slot indices keep their meaning across growth, so registered slots stay
        // valid.
        int oldSize = fidsisToRenderAllocatorIndexes != null ? fidsisToRenderAllocatorIndexes.Length : 0;
        if (newSize > oldSize)
        {
            if (fidsisToRenderAllocatorIndexes == null)
            {
                // The count starts over only when there was no table at all.
                this.count = 0;
                // Start at 1 because 0 is reserved and always needs to exist
                this.firstFreeAllocationIndex = 1;
            }
            else if (firstFreeAllocationIndex == InvalidAllocatorIndex)
            {
                // Reached only when the free list is empty, so the first new slot becomes the
                // head.
                firstFreeAllocationIndex = oldSize;
            }

            var newFidsisToRender = new float[newSize * FIDSIRendererManager.SizeOfFidsiToRenderInFloat];
            var newFidsisToRenderAllocatorIndexes = new int[newSize];

            // Copy and Chain the allocator indexes for further reuse
            for (var i = 0; i < oldSize; i++)
            {
                // Old data and chain links are copied at the same indices.
                int index = i * FIDSIRendererManager.SizeOfFidsiToRenderInFloat;
                for (int j = index + FIDSIRendererManager.SizeOfFidsiToRenderInFloat, k = index; k < j; k++)
                {
                    newFidsisToRender[k] = fidsisToRender[k];
                }

                newFidsisToRenderAllocatorIndexes[i] = fidsisToRenderAllocatorIndexes[i];
            }

            // Chain the allocator indexes
            int firstFreeIndex = System.Math.Max(1, oldSize);
            // Links each new slot to the next, and the last one to -1. Max(1, …) keeps slot 0 out
            // on the first growth. For example, 16 → 32 chains 16 → 17 → … → 31 → -1.
            for (int i = firstFreeIndex; i < newFidsisToRenderAllocatorIndexes.Length; i++)
            {
                newFidsisToRenderAllocatorIndexes[i] = i + 1 < newFidsisToRenderAllocatorIndexes.Length ? i + 1 : InvalidAllocatorIndex;
            }

            // Controlled overwrite of existing table
            this.fidsisToRender = newFidsisToRender;
            // Both tables are swapped together, so capacity and float storage always agree at 36
            // floats per slot.
            this.fidsisToRenderAllocatorIndexes = newFidsisToRenderAllocatorIndexes;
        }
    }

    /// <summary>
    /// Update our hardware buffer
    /// </summary>
    private void UpdateComputeBuffer()
    {
        if (this.computeBuffer != null)
        {
            // Release the old buffer's GPU memory before replacing it.
            this.computeBuffer.Release();
        }
        this.computeBuffer = new HxFxRWBuffer<float>("FIDSIBuffer", this.fidsisToRender.Length, 0f, HxFxRwBufferOption.Dynamic | HxFxRwBufferOption.Storage | HxFxRwBufferOption.MaterialPropertyBlock, 64);
        this.computeBuffer.Create(true);
        // A new buffer object has to be bound to the property block again under _FIDSIsToRender.
        this.computeBuffer.AddToMaterialPropertyBlock(FIDSIRendererManager.FIDSIBufferName, materialPropertyBlock);
    }

    /// <summary>
    /// Update the material with different command buffer commands.
    /// </summary>
    private void UpdateMaterialVolatileData()
    {
        // These values are re-sent on each upload, so inspector edits to the sizes apply at the
        // next dirty sync.
        materialPropertyBlock.SetFloat(FIDSIRendererManager.FIDSICircleSizeName, fidsiCircleSize);
        materialPropertyBlock.SetFloat(FIDSIRendererManager.PopulationCircleSizeName, populationCircleSize);
        materialPropertyBlock.SetFloat(FIDSIRendererManager.FIDSIFirstRadiusName, fidsiFirstRadius);
    }

    /// <summary>
    /// Triggered by the pre cull hook of the camera
    /// </summary>
    /// <param name="camera">The camera being rendered.</param>
    private void CameraPreRenderHookHandler_OnPreCullHook(UnityEngine.Camera camera)
    {
        // Upload only when a slot changed since the last sync.
        if (dirty)
        {
            // Recreate compute buffer with the right size
            if (this.computeBuffer == null || this.computeBuffer.Size != this.fidsisToRender.Length)
            {
                // The size changes only after Grow; otherwise the existing buffer is reused and
                // refilled.
                UpdateComputeBuffer();
            }

            // Data synced and ready for use at next render
            UpdateMaterialVolatileData();
            // The whole table is uploaded, free slots included.
            this.computeBuffer.SetData(this.fidsisToRender);

            dirty = false;
        }

        // Setup the pass commands
        int passDescriptorsLength = passDescriptors != null ? passDescriptors.Length : 0;
        for (int i = 0; i < passDescriptorsLength; i++)
        {
            // Runs on every cull, even without new data. The count passed is slot capacity, not
            // the number registered, so free and never-written slots are drawn too, with their
            // render flag at 0.
            passDescriptors[i].Update(materialPropertyBlock, this.fidsisToRenderAllocatorIndexes.Length);
        }
    }

    /// <summary>
    /// One command-buffer pass attached to a world camera. Several passes can draw the same table
    /// with different materials or camera events.
    /// </summary>
    [Serializable]
    private class PassDescriptor
    {
        /// <summary>
        /// The name, as displayed into the renderdoc debugger
        /// </summary>
        public string Name = "Default";

        /// <summary>
        /// The renderer context index from which we'll get the camera dependency
        /// </summary>
        public RendererContextIndex RendererContextIndex;

        /// <summary>
        /// The camera event at which the pass needs to be played
        /// </summary>
        public CameraEvent CameraEvent;

        /// <summary>
        /// The material used to render the scene with particular pass
        /// </summary>
        public Material Material;

        /// <summary>
        /// The factor applied on baseband index to know how many passes happen on the same instance of FIDSI
        /// </summary>
        public int DrawPerInstance = 1;

        private bool loaded;

        /// <summary>
        /// Stringent data used between updates
        /// </summary>
        private string usedName;
        private Camera usedCamera;
        private CameraEvent usedCameraEvent;
        private RendererContextIndex usedRendererContextIndex;

        /// <summary>
        /// Command buffer of the pass
        /// </summary>
        private CommandBuffer commandBuffer;

        public void Update(MaterialPropertyBlock materialPropertyBlock, int instanceCount)
        {
            // Stays false when Load found no hook handler for this context, so such a pass never
            // draws.
            if (loaded == false)
            {
                return;
            }

            // Follows runtime inspector changes by moving the buffer to the new context's world
            // camera.
            if (RendererContextIndex != usedRendererContextIndex)
            {
                // De-Link Commandbuffer from camera
                if (usedCamera != null)
                {
                    usedCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
                }

                CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)RendererContextIndex);
                usedCamera = cameraPreRenderHookHandler.WorldCamera;
                usedCamera.AddCommandBuffer(usedCameraEvent, commandBuffer);
            }

            // Detach from the old event first, so the buffer is not executed at both events.
            if (CameraEvent != usedCameraEvent)
            {
                if (usedCamera != null)
                {
                    usedCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
                }

                usedCameraEvent = CameraEvent;
                usedCamera.AddCommandBuffer(usedCameraEvent, commandBuffer);
            }

            if (Name != usedName)
            {
                // The label shown in graphics debuggers.
                commandBuffer.name = Name;
            }

            // Cleared and re-recorded on every call, because the attached buffer replays whatever
            // it holds each frame.
            commandBuffer.Clear();

            // Draw FIDSI rendering
            if (Material != null)
            {
                // Draws one point per slot, repeated DrawPerInstance times. Max(1, …) keeps at
                // least one instance when the field is 0 or negative.
                commandBuffer.DrawProcedural(Matrix4x4.identity, Material, 0, MeshTopology.Points, instanceCount, System.Math.Max(1, DrawPerInstance), materialPropertyBlock);
            }
        }

        public void Load()
        {
            CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)RendererContextIndex);
            if (cameraPreRenderHookHandler != null)
            {
                usedRendererContextIndex = RendererContextIndex;
                usedCamera = cameraPreRenderHookHandler.WorldCamera;
                usedCameraEvent = CameraEvent;
                usedName = Name;

                commandBuffer = new CommandBuffer();
                commandBuffer.name = Name;
                usedCamera.AddCommandBuffer(usedCameraEvent, commandBuffer);

                loaded = true;
            }
        }

        public void Unload()
        {
            if (loaded)
            {
                loaded = false;
                // Detach before releasing, so the camera holds no released buffer.
                if (usedCamera != null && commandBuffer != null)
                {
                    usedCamera.RemoveCommandBuffer(usedCameraEvent, commandBuffer);
                }
                usedCamera = null;
                if (commandBuffer != null)
                {
                    commandBuffer.Release();
                }
                commandBuffer = null;
            }
        }
    }
}
