/*
 * Keeps the quad and mesh records for rendering in two growable arrays. Each array is indexed by
 * slots from its own index allocator. ReserveQuad and ReserveMesh take a free slot and wrap it in
 * an AgeRenderDataId, the Get and Set methods read and write the record at that slot, and Release
 * gives the slot back. When an allocator's capacity changes, its handler rebuilds the matching
 * array at the new size and then raises OnQuadBufferCapacityChanged or
 * OnMeshBufferCapacityChanged. The constructor runs Init, which creates the allocators and buffers
 * that every other member reads.
 */
#define ENABLE_DIAGNOSTICS

using UnityEngine;

public class AgeRenderData : IAgeDebugObject
{
    /// <summary>
    /// The order of these values is relied on. DrawDataCount and ContextDataCount act as bounds, so
    /// AgeRenderDataId.IsDrawData accepts Clear through PropertyBlock (1 to 5) and IsContextData
    /// accepts ProjectionContext through CompositionContext (7 to 16). CompositionPropertyBlock
    /// (18) and RenderTarget (19) fall in neither group, and a value added between two bounds joins
    /// that group. Only Quad and Mesh have storage in this class.
    /// </summary>
    public enum RenderDataType : int
    {
        Invalid = 0,
        Clear,
        Quad,
        Mesh,

        CommandBuffer,
        PropertyBlock,

        DrawDataCount,

        ProjectionContext,
        MaskContext,
        ColorContext,
        ClippingContext,
        MatrixContext,
        DepthContext,
        RenderAreaContext,
        PropertyContext,
        MaterialContext,
        CompositionContext,

        ContextDataCount,

        CompositionPropertyBlock,

        RenderTarget
    }

    public delegate void RenderDataCallback(AgeRenderData renderData);

    /// <summary>
    /// Raised with this instance as argument after the quad array has been replaced by a resized
    /// one.
    /// </summary>
    public RenderDataCallback OnQuadBufferCapacityChanged;
    public RenderDataCallback OnMeshBufferCapacityChanged;

    [System.NonSerialized]
    private bool isInitialized;
    private AgePartitionnedIndexAllocator quadIndexAllocator;
    private AgeDynamicIndexAllocator meshIndexAllocator;
    private AgeQuadInfo[] quadBuffer;
    private AgeMeshInfo[] meshBuffer;

    public AgeRenderData()
    {
        Init();
    }

	/// <summary>
	/// Writes the allocator counters and then, for every slot of each buffer, whether it is
	/// reserved, the allocator's entry and the stored record. The label stays a warning text unless
	/// this instance is the one AgeRenderManager exposes.
	/// </summary>
	public virtual void Dump(AgeDebug.Dump dump)
	{
        string renderDataPath = "!!! Parent AgeRenderManager not found or RenderData doesn't match this";

        if (AgeRenderManager.Instance != null && AgeRenderManager.RenderData == this)
        {
            string goPath = AgeProfiler.GameObjectPath.GetPath(AgeRenderManager.Instance.gameObject);
            renderDataPath = string.Concat(goPath, "::RenderData");
        }

        dump.DumpViaReflection(this, renderDataPath);

        dump.PushArray("Quads");

        // Quad Allocator
        dump.Add("quadIndexAllocator.Count", quadIndexAllocator.Count.ToString());
        dump.Add("quadIndexAllocator.Capacity", quadIndexAllocator.Capacity.ToString());

        int quadBufferLength = quadBuffer.Length;
        for (int i = 0; i < quadBufferLength; ++i)
        {
            dump.PushObject("[" + i + "]");

            dump.Add("IsAllocated", quadIndexAllocator.IsIndexAllocated(i).ToString());
            dump.Add("AllocatorContent", quadIndexAllocator.GetContent(i).ToString());

            dump.Add("Quad", quadBuffer[i].ToString());

            dump.PopObject();
        }

        dump.PushArray("Mesh");

        // Mesh Allocator
        dump.Add("meshIndexAllocator.Count", meshIndexAllocator.Count.ToString());
        dump.Add("meshIndexAllocator.Capacity", meshIndexAllocator.Capacity.ToString());

        int meshBufferLength = meshBuffer.Length;
        for (int i = 0; i < meshBufferLength; ++i)
        {
            dump.PushObject("[" + i + "]");

            dump.Add("IsAllocated", meshIndexAllocator.IsIndexAllocated(i).ToString());
            dump.Add("AllocatorContent", meshIndexAllocator.GetContent(i).ToString());

            dump.Add("Quad", meshBuffer[i].ToString());

            dump.PopObject();
        }
    }

	/// <summary>
	/// Asserts that each buffer's length still equals its allocator's capacity, which Init and the
	/// capacity handlers keep true.
	/// </summary>
	public virtual void CheckInternalState(bool recoverIFP = true)
	{
        AgeDebug.Assert(quadIndexAllocator.Capacity == quadBuffer.Length, this, "Quad Buffer has invalid size");
        AgeDebug.Assert(meshIndexAllocator.Capacity == meshBuffer.Length, this, "Mesh Buffer has invalid size");
    }

    public bool IsInitialized
    {
        get { return isInitialized; }
    }

    public int QuadCount
    {
        get { return quadIndexAllocator.Count; }
    }

    public int MeshCount
    {
        get { return meshIndexAllocator.Count; }
    }

    public int QuadCapacity
    {
        get { return quadIndexAllocator.Capacity; }
    }

    public int MeshCapacity
    {
        get { return meshIndexAllocator.Capacity; }
    }

    /// <summary>
    /// Returns at once on repeat calls. Both buffers are sized from the allocators' Capacity rather
    /// than from the parameters, so their lengths match the allocators from the start.
    /// </summary>
    public void Init()
    {
        if (isInitialized)
        {
            return;
        }

        quadIndexAllocator = new AgePartitionnedIndexAllocator(AgeRenderManager.Parameters.QuadBufferSize, 512);
        quadIndexAllocator.OnCapacityChanged += OnQuadIndexAllocateCapacityChanged;

        meshIndexAllocator = new AgeDynamicIndexAllocator(AgeRenderManager.Parameters.MeshBufferSize);
        meshIndexAllocator.OnCapacityChanged += OnMeshIndexAllocateCapacityChanged;

        quadBuffer = new AgeQuadInfo[quadIndexAllocator.Capacity];
        meshBuffer = new AgeMeshInfo[meshIndexAllocator.Capacity];

        isInitialized = true;
    }

    /// <summary>
    /// When the allocator cannot reserve, this logs an error and returns AgeRenderDataId.Invalid,
    /// so callers must check IsValid before using the id.
    /// </summary>
    public AgeRenderDataId ReserveQuad()
    {
        if (!quadIndexAllocator.CanReserve())
        {
            Age.LogError("Can not reserve quad: expand Quad Buffer Size");
            return AgeRenderDataId.Invalid;
        }

        int index = quadIndexAllocator.ReserveIndex();
        return new AgeRenderDataId(RenderDataType.Quad, index);
    }

    public AgeRenderDataId ReserveMesh()
    {
        if (!meshIndexAllocator.CanReserve())
        {
            Age.LogError("Can not reserve mesh: expand Mesh Buffer Size");
            return AgeRenderDataId.Invalid;
        }

        int index = meshIndexAllocator.ReserveIndex();
        return new AgeRenderDataId(RenderDataType.Mesh, index);
    }

    /// <summary>
    /// Takes the id by ref so the caller's variable is reset to Invalid, which makes a second
    /// Release of that variable a no-op. An already invalid id returns unchanged, and ids of other
    /// types log a warning but are still reset.
    /// </summary>
    public void Release(ref AgeRenderDataId dataId)
    {
        if (!dataId.IsValid)
        {
            return;
        }

        switch (dataId.RenderDataType)
        {
            case RenderDataType.Quad: ReleaseQuad(dataId); break;
            case RenderDataType.Mesh: ReleaseMesh(dataId); break;
            default: Age.LogWarning("Invalid release of AGE render data of type {0}", dataId.RenderDataType); break;
        }

        dataId = AgeRenderDataId.Invalid;
    }

    /// <summary>
    /// Asserts a valid quad id inside the buffer, then returns the stored record. It does not check
    /// that the slot is still reserved, which is what Debug.CheckId does.
    /// </summary>
    public AgeQuadInfo GetQuadInfo(AgeRenderDataId quadId)
    {
        Age.Assert(quadId.IsValid);
        Age.Assert(quadId.RenderDataType == RenderDataType.Quad);
        Age.Assert(quadId.Index >= 0 && quadId.Index < quadBuffer.Length);

        return quadBuffer[quadId.Index];
    }

    public void GetQuadInfo_Ref(AgeRenderDataId quadId, ref AgeQuadInfo quadInfo)
    {
        Age.Assert(quadId.IsValid);
        Age.Assert(quadId.RenderDataType == RenderDataType.Quad);
        Age.Assert(quadId.Index >= 0 && quadId.Index < quadBuffer.Length);

        quadInfo = quadBuffer[quadId.Index];
    }

    /// <summary>
    /// Skips every check and indexes quadBuffer directly, so an idx outside 0 to QuadCapacity-1
    /// throws IndexOutOfRangeException.
    /// </summary>
    public AgeQuadInfo GetQuadInfo_Unsafe(int idx)
    {
        return quadBuffer[idx];
    }

    public void GetQuadInfo_Unsafe_Ref(int idx, ref AgeQuadInfo quadInfo)
    {
        quadInfo = quadBuffer[idx];
    }

    public AgeMeshInfo GetMeshInfo(AgeRenderDataId meshId)
    {
        Age.Assert(meshId.IsValid);
        Age.Assert(meshId.RenderDataType == RenderDataType.Mesh);
        Age.Assert(meshId.Index >= 0 && meshId.Index < meshBuffer.Length);

        return meshBuffer[meshId.Index];
    }

    public void SetQuadInfo(AgeRenderDataId quadId, AgeQuadInfo quadInfo)
    {
        Age.Assert(quadId.IsValid);
        Age.Assert(quadId.RenderDataType == RenderDataType.Quad);
        Age.Assert(quadId.Index >= 0 && quadId.Index < quadBuffer.Length);

        quadBuffer[quadId.Index] = quadInfo;
    }

    public void SetMeshInfo(AgeRenderDataId meshId, AgeMeshInfo meshInfo)
    {
        Age.Assert(meshId.IsValid);
        Age.Assert(meshId.RenderDataType == RenderDataType.Mesh);
        Age.Assert(meshId.Index >= 0 && meshId.Index < meshBuffer.Length);

        meshBuffer[meshId.Index] = meshInfo;
    }

    /// <summary>
    /// Copies buffer elements from index 0 up to QuadCount, so quadArray must hold at least
    /// QuadCount elements or Array.Copy throws. With QuadCount 3, elements 0, 1 and 2 are copied.
    /// </summary>
    public void CopyQuadInfo(AgeQuadInfo[] quadArray)
    {
        System.Array.Copy(quadBuffer, quadArray, QuadCount);
    }

    public void CheckResources()
    {
        Age.AssertNotNull(quadBuffer);
        Age.AssertNotNull(meshBuffer);
        Age.Assert(meshIndexAllocator.IsAllocated);
    }

    /// <summary>
    /// Releases every slot and zeroes both buffers but keeps their current lengths. Because
    /// isInitialized is cleared, the next Init builds new allocators and buffers.
    /// </summary>
    public void Clear(bool forceClear = false)
    {
        quadIndexAllocator.Clear();
        meshIndexAllocator.Clear();

        System.Array.Clear(quadBuffer, 0, quadBuffer.Length);
        System.Array.Clear(meshBuffer, 0, meshBuffer.Length);

        isInitialized = false;
    }

    /// <summary>
    /// Releases only when the index is in the allocator's range and still reserved, so a stale or
    /// out-of-range id is ignored.
    /// </summary>
    private void ReleaseQuad(AgeRenderDataId dataId)
    {
        Age.Assert(dataId.RenderDataType == RenderDataType.Quad);
        if (quadIndexAllocator.IsIndexValid(dataId.Index) && quadIndexAllocator.IsIndexAllocated(dataId.Index))
        {
            quadIndexAllocator.ReleaseIndex(dataId.Index);
        }
    }

    private void ReleaseMesh(AgeRenderDataId dataId)
    {
        Age.Assert(dataId.RenderDataType == RenderDataType.Mesh);
        // Unlike ReleaseQuad, this checks only that the slot is reserved.
        if (meshIndexAllocator.IsIndexAllocated(dataId.Index))
        {
            meshIndexAllocator.ReleaseIndex(dataId.Index);
        }
    }

    /// <summary>
    /// Builds an array of newCapacity, copies every existing record to its front and swaps it in,
    /// so records keep their indices. For example, growing from 1024 to 1536 keeps slots 0 to 1023
    /// and leaves slots 1024 to 1535 at their default. Listeners run after the swap, so they see
    /// the new length.
    /// </summary>
    private void OnQuadIndexAllocateCapacityChanged(ref AgePartitionnedIndexAllocator allocator, int oldCapacity, int newCapacity)
    {
        AgeQuadInfo[] newQuadBuffer = new AgeQuadInfo[newCapacity];
        System.Array.Copy(quadBuffer, newQuadBuffer, quadBuffer.Length);
        quadBuffer = newQuadBuffer;

        if (OnQuadBufferCapacityChanged != null)
        {
            OnQuadBufferCapacityChanged(this);
        }
    }

    /// <summary>
    /// Works like the quad handler, except that the new length is read from
    /// meshIndexAllocator.Capacity.
    /// </summary>
    private void OnMeshIndexAllocateCapacityChanged(ref AgeDynamicIndexAllocator allocator, int previousCapacity, int newCapacity)
    {
        AgeMeshInfo[] newMeshBuffer = new AgeMeshInfo[meshIndexAllocator.Capacity];
        System.Array.Copy(meshBuffer, newMeshBuffer, meshBuffer.Length);
        meshBuffer = newMeshBuffer;

        if (OnMeshBufferCapacityChanged != null)
        {
            OnMeshBufferCapacityChanged(this);
        }
    }

    public class Debug
    {
        /// <summary>
        /// Asserts that a quad or mesh id names a slot currently reserved in
        /// AgeRenderManager.RenderData; ids of other types pass unchecked. As a nested class, it
        /// can read the private allocators.
        /// </summary>
        public static void CheckId(AgeRenderDataId renderDataId)
        {
            AgeRenderData renderData = AgeRenderManager.RenderData;
            switch (renderDataId.RenderDataType)
            {
                case AgeRenderData.RenderDataType.Quad:
                    AgeDebug.Assert(renderData.quadIndexAllocator.IsIndexAllocated(renderDataId.Index), renderData, "Quad Index {0} not allocated but used: ", renderDataId);
                    break;
                case AgeRenderData.RenderDataType.Mesh:
                    AgeDebug.Assert(renderData.meshIndexAllocator.IsIndexAllocated(renderDataId.Index), renderData, "Mesh Index {0} not allocated but used: ", renderDataId);
                    break;
                default:
                    break;
            }
        }
    }
}
