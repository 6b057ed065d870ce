/*
 * Draws many copies of small meshes with few draw calls. AddOrRetrieveSmallMesh registers a
 * mesh-and-material pair and returns its index, which stays valid until Unload because entries are
 * never removed otherwise. Blocks come from GetOrCreateInstanciedMeshBlock and are linked into one
 * chain per matrix index by AddInstanciedMeshBlock. Each frame must call Clear, then Close, then
 * Draw: Close appends every matching block's ranges to the meshes they name, and Draw turns those
 * ranges into batches and builds any batch mesh that CreateAllMesh has not built yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Holds the meshes drawn by GPU instancing and the blocks of instances that ask for them. Each
/// small mesh registered gets a mesh index and a batch mesh that repeats it once per instance slot
/// (the slot number rides in the second UV channel). Each frame Clear, Close and Draw gather the
/// inserted blocks' per-type ranges and issue one draw per batch of instances, the instances'
/// colours going to the shader through a property block.
/// </summary>
public class InstanciedMeshHolders
{
    /// <summary>
    /// Names of the mesh generation options; the name at index j is bit 1 &lt;&lt; j of an option mask.
    /// </summary>
    public static readonly string[] MeshCreationOptions = new string[] { "UV", "Normal", "Tangent", "Color" };

    /// <summary>
    /// The colour array and instance count are set per draw in DrawBatch; the pixel count is set
    /// once on each instancing material.
    /// </summary>
    public static readonly string InstanceColorsPropertyName = "_InstanceColors";
    public static readonly string InstanceCountPropertyName = "_InstanceCount";
    public static readonly string PixelsPerInstancePropertyName = "_PixelsPerInstance";

    /// <summary>
    /// These bits follow the order of MeshCreationOptions; for example, a mask of 5 means UV and
    /// Tangent.
    /// </summary>
    private const int UVOption = 1;
    private const int NormalOption = 2;
    private const int TangentOption = 4;
    private const int ColorOption = 8;
    /// <summary>
    /// This is 2^24 - 1, the largest value 24 bits can hold.
    /// </summary>
    private const float Max24BitValue = 16777215f;

    /// <summary>
    /// Returns false when the material has no instancing shader for that pixel count;
    /// GetOrCreateInstancingMaterial then keeps the material's own shader.
    /// </summary>
    public delegate bool GetInstancingShaderDelegate(Material material, int pixelsPerInstance, out Shader instancingShader, out int meshGenerationOption);

    public struct MeshAndSubMeshIndex
    {
        public MeshAndSubMeshIndex(Mesh mesh, int subMeshIndex)
        {
            this.Mesh = mesh;
            this.SubMeshIndex = subMeshIndex;
        }

        public Mesh Mesh;
        public int SubMeshIndex;
    }

    /// <summary>
    /// There is one entry per pair of source material and pixel count, and it owns the Material
    /// copy that Unload destroys.
    /// </summary>
    private class InstancingMaterial
    {
        public Material Source;
        public int PixelsPerInstance;
        public Material Material;
        public int MeshGenerationOption;
    }

    /// <summary>
    /// Blocks and Ranges run in parallel: entry i of Blocks uses Ranges[2i] as its first instance
    /// and Ranges[2i+1] as its end. A block appears once per range it gives this mesh.
    /// </summary>
    private class HeldMesh
    {
        public MeshAndSubMeshIndex Source;
        public int PixelsPerInstance;
        public Matrix4x4 Matrix;
        public Material Material;
        public InstancingMaterial InstancingMaterial;
        public int InstanceCountPerBatch;
        public Mesh BatchMesh;
        public readonly List<InstanciedMeshBlock> Blocks = new List<InstanciedMeshBlock>();
        public readonly List<int> Ranges = new List<int>();
    }

    public InstanciedMeshHolders(int maxMeshCount, int maxMaterialCount, int maxMatrixCount, int maxPooledBlockCount, Vector4 bboxMin, Vector4 bboxMax, Vector3 offset, Vector3 scale, Func<Mesh> meshAllocationHook, GetInstancingShaderDelegate getInstancingShader, bool verbose)
    {
        this.maxMeshCount = maxMeshCount;
        this.maxMaterialCount = maxMaterialCount;
        this.maxPooledBlockCount = maxPooledBlockCount;
        // There is one chain head per matrix index, so every block's matrix index must be below
        // maxMatrixCount.
        this.blockHeads = new InstanciedMeshBlock[maxMatrixCount];
        this.BBoxMin = bboxMin;
        this.BBoxMax = bboxMax;
        Vector4 extent = bboxMax - bboxMin;
        // An axis with zero or negative extent gets a factor of 0 instead of a division by zero;
        // an extent of 100 gives 167772.15.
        this.Max24BitValueOverBBoxExtent = new Vector4(Max24BitValueOverExtent(extent.x), Max24BitValueOverExtent(extent.y), Max24BitValueOverExtent(extent.z), Max24BitValueOverExtent(extent.w));
        // Draw later applies a translation by offset after this matrix, so both the matrix and the
        // offset are kept.
        this.matrix = Matrix4x4.TRS(offset, Quaternion.identity, scale);
        this.offset = offset;
        this.meshAllocationHook = meshAllocationHook;
        this.getInstancingShader = getInstancingShader;
        this.verbose = verbose;
        InstanciedMeshBlock.PrepareInstanciedMeshBlockMemoryIFN();
    }

    public Vector4 BBoxMin { get; private set; }

    public Vector4 BBoxMax { get; private set; }

    /// <summary>
    /// 16777215 over each extent of the box, so a position quantized on 24 bits is
    /// (position - BBoxMin) * this.
    /// </summary>
    public Vector4 Max24BitValueOverBBoxExtent { get; private set; }

    /// <summary>
    /// Counts DrawMesh calls since the last Clear or Unload.
    /// </summary>
    public int DrawCall { get; private set; }

    public int MeshCount
    {
        get { return this.meshes.Count; }
    }

    /// <summary>
    /// Takes effect at the next Draw, since the draw matrix is rebuilt there every time.
    /// </summary>
    public void SetMatrixAndOffset(Matrix4x4 matrix, Vector3 offset)
    {
        this.matrix = matrix;
        this.offset = offset;
    }

    /// <summary>
    /// The instancing version of a material: the shader that the hook finds for that pixel count,
    /// with the material's properties. Made once per material and pixel count. Without an
    /// instancing shader the copy keeps the material's own shader.
    /// </summary>
    public Material GetOrCreateInstancingMaterialFromMaterial(Material material, int pixelsPerInstance, out int meshGenerationOption, string requester)
    {
        InstancingMaterial instancingMaterial = this.GetOrCreateInstancingMaterial(material, pixelsPerInstance, requester);
        meshGenerationOption = instancingMaterial.MeshGenerationOption;
        return instancingMaterial.Material;
    }

    /// <summary>
    /// The index of the small mesh drawn with that material, registered on first call; -1 when the
    /// holders are full.
    /// </summary>
    public int AddOrRetrieveSmallMesh(MeshAndSubMeshIndex mesh, int pixelsPerInstance, Matrix4x4 matrix, Material material, int instanceCountPerBatch)
    {
        // A linear search that matches on all five values, so the same mesh under another matrix,
        // material or pixel count becomes a separate entry.
        for (int index = 0; index < this.meshes.Count; index++)
        {
            HeldMesh heldMesh = this.meshes[index];
            if (heldMesh.Source.Mesh == mesh.Mesh && heldMesh.Source.SubMeshIndex == mesh.SubMeshIndex && heldMesh.Material == material && heldMesh.PixelsPerInstance == pixelsPerInstance && heldMesh.Matrix == matrix)
            {
                return index;
            }
        }

        // Callers get -1; Close skips any block range that names an index out of bounds, warning
        // only when verbose.
        if (this.meshes.Count >= this.maxMeshCount)
        {
            Diagnostics.LogError("Instancing: no room left for mesh {0} ({1} meshes held).", mesh.Mesh != null ? mesh.Mesh.name : "null", this.maxMeshCount);
            return -1;
        }

        // The batch mesh is not built here; CreateAllMesh or the first Draw that needs it builds
        // it.
        HeldMesh newMesh = new HeldMesh
        {
            Source = mesh,
            PixelsPerInstance = pixelsPerInstance,
            Matrix = matrix,
            Material = material,
            InstancingMaterial = this.GetOrCreateInstancingMaterial(material, pixelsPerInstance, "AddOrRetrieveSmallMesh"),
            InstanceCountPerBatch = Math.Max(1, instanceCountPerBatch)
        };
        this.meshes.Add(newMesh);
        return this.meshes.Count - 1;
    }

    /// <summary>
    /// Builds the batch meshes not built yet, a given number per frame.
    /// </summary>
    public IEnumerator CreateAllMesh(int meshCountPerFrame)
    {
        int created = 0;
        for (int index = 0; index < this.meshes.Count; index++)
        {
            if (this.meshes[index].BatchMesh == null)
            {
                this.CreateBatchMesh(this.meshes[index]);
                created++;
                // Yields after every meshCountPerFrame meshes built: with 3 per frame and 7 to
                // build, it pauses after the 3rd and the 6th. Zero or less builds them all in one
                // step.
                if (meshCountPerFrame > 0 && created % meshCountPerFrame == 0)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// A block out of the pool, or a new one; it is not inserted until AddInstanciedMeshBlock.
    /// </summary>
    public InstanciedMeshBlock GetOrCreateInstanciedMeshBlock(int matrixIndex, PrimitiveLayer.Mask layerMask, int pixelsPerInstance)
    {
        InstanciedMeshBlock block;
        if (this.blockPool.Count > 0)
        {
            // A pooled block is brought back with the new pixel count before its matrix index and
            // layer mask are set again.
            block = this.blockPool.Pop();
            block.PullBackFromPool(pixelsPerInstance);
        }
        else
        {
            block = new InstanciedMeshBlock(pixelsPerInstance);
        }

        block.SetMatrixIndex(matrixIndex, this);
        block.SetLayerMask((ulong)layerMask);
        return block;
    }

    public void ReleaseInstanciedMeshBlock(InstanciedMeshBlock block)
    {
        // An inserted block is unlinked first, so no chain ever holds a pooled block.
        if (block.Inserted)
        {
            this.RemoveInstanciedMeshBlock(block);
        }

        // PutBackInPool runs every time; once the pool holds maxPooledBlockCount blocks, the block
        // is simply not kept.
        block.PutBackInPool();
        if (this.blockPool.Count < this.maxPooledBlockCount)
        {
            this.blockPool.Push(block);
        }
    }

    /// <summary>
    /// Puts the block at the head of the chain of its matrix index, so the next Close draws it.
    /// </summary>
    public void AddInstanciedMeshBlock(InstanciedMeshBlock block)
    {
        // Adding an already inserted block does nothing, so the chain is left as it is.
        if (block.Inserted)
        {
            return;
        }

        int matrixIndex = block.MatrixIndex;
        // The block is given the old head, which is null for an empty chain, before it becomes the
        // head.
        block.InsertIn(this.blockHeads[matrixIndex]);
        this.blockHeads[matrixIndex] = block;
    }

    public void RemoveInstanciedMeshBlock(InstanciedMeshBlock block)
    {
        if (!block.Inserted)
        {
            return;
        }

        // Every chain head is checked, not only the block's own matrix index. Where the block
        // heads a chain, the head moves to the block after it, and Remove handles the rest of the
        // unlinking.
        for (int matrixIndex = 0; matrixIndex < this.blockHeads.Length; matrixIndex++)
        {
            if (this.blockHeads[matrixIndex] == block)
            {
                this.blockHeads[matrixIndex] = block.Next;
            }
        }

        block.Remove();
    }

    /// <summary>
    /// Forgets what the last Close gathered; with forceCleanAll every mesh is emptied, not only
    /// those that held something.
    /// </summary>
    public void Clear(bool forceCleanAll)
    {
        // Close only appends, so skipping Clear would draw the previous frame's instances again
        // along with the new ones. Without forceCleanAll, meshes with no blocks are skipped, since
        // their Ranges are empty too.
        for (int index = 0; index < this.meshes.Count; index++)
        {
            HeldMesh heldMesh = this.meshes[index];
            if (forceCleanAll || heldMesh.Blocks.Count > 0)
            {
                heldMesh.Blocks.Clear();
                heldMesh.Ranges.Clear();
            }
        }

        this.DrawCall = 0;
    }

    /// <summary>
    /// Gathers, mesh by mesh, the ranges of the inserted blocks whose layer mask meets the allowed
    /// mask. A block not closed yet gets its per-type ranges here, unsorted.
    /// </summary>
    public void Close(ulong allowedLayerMask)
    {
        for (int matrixIndex = 0; matrixIndex < this.blockHeads.Length; matrixIndex++)
        {
            for (InstanciedMeshBlock block = this.blockHeads[matrixIndex]; block != null; block = block.Next)
            {
                // Blocks whose mask shares no bit with the allowed mask, and empty blocks, add
                // nothing this frame.
                if ((block.LayerMask & allowedLayerMask) == 0UL || block.Empty)
                {
                    continue;
                }

                // A block that already holds per-type indices keeps them, so they are built once.
                if (!block.HasPerTypeIndices)
                {
                    block.CloseAndBuildPerTypeIndice();
                }

                // PerTypeIndices is read as pairs of mesh index and end, each range starting where
                // the previous one ended. For example, [2, 5, 0, 8] gives mesh 2 instances 0 to 5
                // and mesh 0 instances 5 to 8. An odd last entry is ignored.
                int start = 0;
                for (int pair = 0; pair + 1 < block.PerTypeIndices.Count; pair += 2)
                {
                    int meshIndex = block.PerTypeIndices[pair];
                    int end = block.PerTypeIndices[pair + 1];
                    if (meshIndex >= 0 && meshIndex < this.meshes.Count)
                    {
                        HeldMesh heldMesh = this.meshes[meshIndex];
                        heldMesh.Blocks.Add(block);
                        heldMesh.Ranges.Add(start);
                        heldMesh.Ranges.Add(end);
                    }
                    else if (this.verbose)
                    {
                        Diagnostics.LogWarning("Instancing: block refers to unknown mesh {0}.", meshIndex);
                    }

                    // Start advances even past an unknown mesh, so later ranges keep their
                    // positions in the block.
                    start = end;
                }
            }
        }
    }

    /// <summary>
    /// One draw per batch of instances of each mesh gathered by Close. A null camera draws in every
    /// camera. With sortPerMaterial the meshes sharing a material are drawn one after the other.
    /// </summary>
    public void Draw(Camera camera, int layer, bool sortPerMaterial)
    {
        // Only meshes that Close gave at least one range are drawn.
        this.drawOrder.Clear();
        for (int index = 0; index < this.meshes.Count; index++)
        {
            if (this.meshes[index].Blocks.Count > 0)
            {
                this.drawOrder.Add(index);
            }
        }

        if (sortPerMaterial)
        {
            // Orders by the instance ID of the instancing material so meshes sharing one are
            // adjacent. List.Sort is not stable, so the order among equal IDs can change.
            this.drawOrder.Sort((left, right) => this.meshes[left].InstancingMaterial.Material.GetInstanceID().CompareTo(this.meshes[right].InstancingMaterial.Material.GetInstanceID()));
        }

        // The translation by offset is applied after the holders' matrix, and the same matrix is
        // used for every draw this frame.
        Matrix4x4 drawMatrix = Matrix4x4.TRS(this.offset, Quaternion.identity, Vector3.one) * this.matrix;
        for (int order = 0; order < this.drawOrder.Count; order++)
        {
            HeldMesh heldMesh = this.meshes[this.drawOrder[order]];
            // A batch mesh that CreateAllMesh has not built yet is built here on first use.
            if (heldMesh.BatchMesh == null)
            {
                this.CreateBatchMesh(heldMesh);
            }

            this.DrawHeldMesh(heldMesh, drawMatrix, camera, layer);
        }
    }

    public void Unload()
    {
        // Destroys only the batch meshes and the instancing material copies made here, not the
        // source materials. All mesh indices handed out before become invalid.
        for (int index = 0; index < this.meshes.Count; index++)
        {
            if (this.meshes[index].BatchMesh != null)
            {
                UnityEngine.Object.Destroy(this.meshes[index].BatchMesh);
            }
        }

        for (int index = 0; index < this.materials.Count; index++)
        {
            UnityEngine.Object.Destroy(this.materials[index].Material);
        }

        for (int matrixIndex = 0; matrixIndex < this.blockHeads.Length; matrixIndex++)
        {
            // RemoveInstanciedMeshBlock moves the head to the next block, so each loop ends when
            // its chain is empty.
            while (this.blockHeads[matrixIndex] != null)
            {
                this.RemoveInstanciedMeshBlock(this.blockHeads[matrixIndex]);
            }
        }

        this.meshes.Clear();
        this.materials.Clear();
        this.blockPool.Clear();
        this.DrawCall = 0;
    }

    private static float Max24BitValueOverExtent(float extent)
    {
        return extent > 0f ? Max24BitValue / extent : 0f;
    }

    private InstancingMaterial GetOrCreateInstancingMaterial(Material material, int pixelsPerInstance, string requester)
    {
        for (int index = 0; index < this.materials.Count; index++)
        {
            if (this.materials[index].Source == material && this.materials[index].PixelsPerInstance == pixelsPerInstance)
            {
                return this.materials[index];
            }
        }

        // The limit only warns; the material is still created and held.
        if (this.materials.Count >= this.maxMaterialCount)
        {
            Diagnostics.LogWarning("Instancing: {0} materials held, more than planned, for {1}.", this.materials.Count, requester);
        }

        Shader instancingShader = null;
        int meshGenerationOption = 0;
        // When no hook is set, the option stays 0, so batch meshes for this material get only
        // positions and the slot channel.
        if (this.getInstancingShader == null || !this.getInstancingShader(material, pixelsPerInstance, out instancingShader, out meshGenerationOption))
        {
            Diagnostics.LogError("Instancing: no instancing shader for material {0} asked by {1}.", material.name, requester);
            instancingShader = material.shader;
        }

        // The copy keeps the source's properties, so only the shader, the name and the pixel count
        // differ.
        Material instanced = new Material(material);
        instanced.shader = instancingShader;
        instanced.name = material.name + " (Instancing" + pixelsPerInstance + ")";
        instanced.SetFloat(PixelsPerInstancePropertyName, pixelsPerInstance);
        InstancingMaterial instancingMaterial = new InstancingMaterial
        {
            Source = material,
            PixelsPerInstance = pixelsPerInstance,
            Material = instanced,
            MeshGenerationOption = meshGenerationOption
        };
        this.materials.Add(instancingMaterial);
        return instancingMaterial;
    }

    /// <summary>
    /// Repeats the small mesh, moved by its matrix, once per instance slot; the slot number is in
    /// the x of the second UV channel. UVs, normals, tangents and colours are copied when the mesh
    /// generation option of the material asks for them.
    /// </summary>
    private void CreateBatchMesh(HeldMesh heldMesh)
    {
        Mesh source = heldMesh.Source.Mesh;
        // The mesh is cleared so a mesh from the hook starts empty. It is stored before the null
        // check, so a null source leaves an empty batch mesh that Draw does not try to rebuild
        // each frame.
        Mesh batchMesh = this.meshAllocationHook != null ? this.meshAllocationHook() : new Mesh();
        batchMesh.Clear();
        heldMesh.BatchMesh = batchMesh;
        if (source == null)
        {
            return;
        }

        int option = heldMesh.InstancingMaterial.MeshGenerationOption;
        int[] sourceIndices = source.GetIndices(heldMesh.Source.SubMeshIndex);
        Vector3[] sourceVertices = source.vertices;
        Vector2[] sourceUVs = source.uv;
        Vector3[] sourceNormals = source.normals;
        Vector4[] sourceTangents = source.tangents;
        Color32[] sourceColors = source.colors32;
        int vertexCount = sourceVertices.Length;
        // For example, a source with 4 vertices and 6 indices at 10 per batch gives 40 vertices
        // and 60 indices.
        int count = heldMesh.InstanceCountPerBatch;

        List<Vector3> vertices = new List<Vector3>(vertexCount * count);
        List<Vector2> instanceSlots = new List<Vector2>(vertexCount * count);
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector4> tangents = new List<Vector4>();
        List<Color32> colors = new List<Color32>();
        int[] indices = new int[sourceIndices.Length * count];
        for (int slot = 0; slot < count; slot++)
        {
            for (int vertex = 0; vertex < vertexCount; vertex++)
            {
                vertices.Add(heldMesh.Matrix.MultiplyPoint3x4(sourceVertices[vertex]));
                instanceSlots.Add(new Vector2(slot, 0f));
                // An attribute is copied only when its bit is set and the source has one value per
                // vertex. That holds for every vertex or for none, so each list ends up either
                // full or empty.
                if ((option & UVOption) != 0 && sourceUVs.Length == vertexCount)
                {
                    uvs.Add(sourceUVs[vertex]);
                }
                if ((option & NormalOption) != 0 && sourceNormals.Length == vertexCount)
                {
                    // Normals are turned by the matrix and normalized again; tangents are copied
                    // without being transformed.
                    normals.Add(heldMesh.Matrix.MultiplyVector(sourceNormals[vertex]).normalized);
                }
                if ((option & TangentOption) != 0 && sourceTangents.Length == vertexCount)
                {
                    tangents.Add(sourceTangents[vertex]);
                }
                if ((option & ColorOption) != 0 && sourceColors.Length == vertexCount)
                {
                    colors.Add(sourceColors[vertex]);
                }
            }

            for (int index = 0; index < sourceIndices.Length; index++)
            {
                // Each copy's indices are shifted past the earlier copies' vertices: slot 2 with 4
                // vertices turns index 1 into 9.
                indices[slot * sourceIndices.Length + index] = sourceIndices[index] + slot * vertexCount;
            }
        }

        batchMesh.SetVertices(vertices);
        batchMesh.SetUVs(1, instanceSlots);
        if (uvs.Count > 0)
        {
            batchMesh.SetUVs(0, uvs);
        }
        if (normals.Count > 0)
        {
            batchMesh.normals = normals.ToArray();
        }
        if (tangents.Count > 0)
        {
            batchMesh.tangents = tangents.ToArray();
        }
        if (colors.Count > 0)
        {
            batchMesh.SetColors(colors);
        }

        // The batch mesh has a single submesh, 0, with the source submesh's topology.
        batchMesh.SetIndices(indices, source.GetTopology(heldMesh.Source.SubMeshIndex), 0);
        // Bounds are fixed to a 1000-unit cube around the origin instead of being computed from
        // the vertices.
        batchMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
    }

    private void DrawHeldMesh(HeldMesh heldMesh, Matrix4x4 drawMatrix, Camera camera, int layer)
    {
        int pixelsPerInstance = heldMesh.PixelsPerInstance;
        // Each instance takes pixelsPerInstance colours, so one batch needs InstanceCountPerBatch
        // times that many.
        int batchPixelCount = heldMesh.InstanceCountPerBatch * pixelsPerInstance;
        Vector4[] batchColors = new Vector4[batchPixelCount];
        int instanceCount = 0;
        for (int range = 0; range < heldMesh.Blocks.Count; range++)
        {
            InstanciedMeshBlock block = heldMesh.Blocks[range];
            int end = heldMesh.Ranges[range * 2 + 1];
            for (int instance = heldMesh.Ranges[range * 2]; instance < end; instance++)
            {
                for (int pixel = 0; pixel < pixelsPerInstance; pixel++)
                {
                    // Instance i of a block reads colours i*p to i*p+p-1 of that block; with p=2,
                    // instance 3 reads colours 6 and 7. A colour past the block's list becomes
                    // zero.
                    int colorIndex = instance * pixelsPerInstance + pixel;
                    // Colours are written at the batch's running instance count, so instances from
                    // different blocks and ranges pack one after another.
                    batchColors[instanceCount * pixelsPerInstance + pixel] = colorIndex < block.MeshColors.Count ? (Vector4)(Color)block.MeshColors[colorIndex] : Vector4.zero;
                }

                instanceCount++;
                // A full batch is drawn at once, and a fresh array starts the next batch.
                if (instanceCount == heldMesh.InstanceCountPerBatch)
                {
                    this.DrawBatch(heldMesh, drawMatrix, camera, layer, batchColors, instanceCount);
                    batchColors = new Vector4[batchPixelCount];
                    instanceCount = 0;
                }
            }
        }

        // The last batch may be partial: its unused slots stay zero, and its instance count is
        // passed with it.
        if (instanceCount > 0)
        {
            this.DrawBatch(heldMesh, drawMatrix, camera, layer, batchColors, instanceCount);
        }
    }

    private void DrawBatch(HeldMesh heldMesh, Matrix4x4 drawMatrix, Camera camera, int layer, Vector4[] batchColors, int instanceCount)
    {
        // Each draw gets its own property block holding its colours and its instance count, and it
        // draws submesh 0 of the batch mesh.
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        properties.SetVectorArray(InstanceColorsPropertyName, batchColors);
        properties.SetFloat(InstanceCountPropertyName, instanceCount);
        Graphics.DrawMesh(heldMesh.BatchMesh, drawMatrix, heldMesh.InstancingMaterial.Material, layer, camera, 0, properties);
        this.DrawCall++;
    }

    private readonly int maxMeshCount;
    private readonly int maxMaterialCount;
    private readonly int maxPooledBlockCount;
    private readonly InstanciedMeshBlock[] blockHeads;
    private readonly List<HeldMesh> meshes = new List<HeldMesh>();
    private readonly List<InstancingMaterial> materials = new List<InstancingMaterial>();
    private readonly Stack<InstanciedMeshBlock> blockPool = new Stack<InstanciedMeshBlock>();
    private readonly List<int> drawOrder = new List<int>();
    private readonly Func<Mesh> meshAllocationHook;
    private readonly GetInstancingShaderDelegate getInstancingShader;
    private readonly bool verbose;
    private Matrix4x4 matrix;
    private Vector3 offset;
}
