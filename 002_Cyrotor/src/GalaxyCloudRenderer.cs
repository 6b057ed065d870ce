using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;

public class GalaxyCloudRenderer : Cyrotor.Unity.Graphics.HxFxBehaviour
{
    private static readonly String DebugColorPropertyName = "_DebugColor";
    private static int debugColorPropertyId = -1;

    private static readonly String BaseIndexPropertyName = "_BaseIndex";
    private static readonly String MaxIndexPropertyName = "_MaxIndex";
    private static readonly String TransformOffsetPropertyName = "_TransformOffset";
    private static readonly String OddEvenMergeSortPropertyName = "_OddEvenMergeSort";
    private static readonly String GalaxyBBoxMinPropertyName = "_GalaxyCloudBBoxMin";
    private static readonly String GalaxyBBoxMaxPropertyName = "_GalaxyCloudBBoxMax";
    private static readonly String RandomTexturePropertyName = "_RandomTex";

    private static int baseIndexPropertyId = -1;
    private static int maxIndexPropertyId = -1;
    private static int oddEvenMergeSortPropertyId = -1;
    private static int transformOffsetPropertyID = -1;
    private static int galaxyBBoxMinPropertyID = -1;
    private static int galaxyBBoxMaxPropertyID = -1;
    private static int randomTexturePropertyID = -1;

    [System.NonSerialized]
    public int ShowTextureCurrentStatus;

    [System.NonSerialized]
    public bool ShowMaterialProperties;

    [System.NonSerialized]
    public bool ShowMaterial0;

    [System.NonSerialized]
    public bool ShowMaterial1;

    [System.NonSerialized]
    public bool ShowMaterial2;

    [System.NonSerialized]
    public bool ShowMaterial3;

    [System.NonSerialized]
    public bool ShowTree;

    [System.NonSerialized]
    public bool ShowGrid;

    [System.NonSerialized]
    public bool TrackMaterialChange;

    public Material DebugMaterial;

    [SerializeField]
    private Material[] primaryGeneratorMaterials;

    [SerializeField]
    private Material clearTransformMaterial;

    [SerializeField]
    private Material transformMaterial;

    [SerializeField]
    private Material copyMaterial;

    [SerializeField]
    private Material sortMaterial;

    private bool[] generatorPassEnabled;

    private MaterialInformationForAutoUpdate[] primaryGeneratorMaterialInfos;
    private MaterialInformationForAutoUpdate clearTransformMaterialInfo;
    private MaterialInformationForAutoUpdate transformMaterialInfo;
    private MaterialInformationForAutoUpdate sortMaterialInfo;
    private MaterialInformationForAutoUpdate particleMaterialInfo;

    private GalaxyCloudGeneratorComponent[] cpuRenderers;

    [SerializeField]
    private bool autoGenerateAtStart = true;

    [SerializeField]
    private bool doAParticleTree = true;

    private bool regenerateEveryTurn;

    [SerializeField]
    private int randomSeed = -1;

    [NonSerialized]
    [HideInInspector]
    public int MaxDrawIndex = -1;

    [SerializeField]
    private string renderTexturePropertyName = "_ParticleLookup";

    [SerializeField]
    private int particleAtlasWidth = 256;

    [SerializeField]
    private int particleAtlasHeight = 256;

    [SerializeField]
    private int particlePixelCount = 4;

    [SerializeField]
    private int maxParticlePerDrawCall = 1024;

    [SerializeField]
    private int lightedParticlePerPass = 256;

    [SerializeField]
    private Material particleMaterial;

    [SerializeField]
    private bool usePointGeometry;

    [SerializeField]
    private Vector4 bboxMin = new Vector4(-200.0f, -200.0f, -200.0f, 0.0f);

    [SerializeField]
    private Vector4 bboxMax = new Vector4(200.0f, 200.0f, 200.0f, 6.0f);

    private int currentOffset;
    private int firstPowerOfTwoAboveOrEqualMaxParticleCount;

    private LookupTextureHandler randomTextureHandler;
    private LookupTextureHandler encodedParticleLookupTextureHandler;
    private LookupTextureHandler packedParticleLookupTextureHandler;

    [SerializeField]
    private String rendererName = String.Empty;

    private int stepsLeft = -1;
    private int currentStage = -1;
    private int currentPass = -1;
    private int maxEndOffset = 1024;

    private int maxParticleCount = -1;
    private int particlePerCloudMesh;

    private Mesh cloudMesh;
    private MaterialPropertyBlock materialPropertyBlock;
    private String renderTextureTexelPropertyName;

    private List<ParticleTreeNode> particleTree;

    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered = null;
    private ICameraService cameraService;
    private IPrimitiveMaskFilterService primitiveMaskFilterService;
    private int currentDrawIndex;

    private enum ParticleTreeNodeType
    {
        Leaf = 0,
        XSplittedNode = 1,
        YSplittedNode = 2,
        ZSplittedNode = 3
    }

    /// <summary>
    /// For inner nodes, firstValue is the second son's index and the first son sits right after the
    /// node. For leaves, firstValue and secondValue are the particle range. Bounds start inverted,
    /// so an empty leaf keeps min 65535 and max 0.
    /// </summary>
    private struct ParticleTreeNode
    {
        private ParticleTreeNodeType nodeType;

        private int firstValue;
        private int secondValue;

        private int minX;
        private int minY;
        private int minZ;

        private int maxX;
        private int maxY;
        private int maxZ;

        public ParticleTreeNode(ParticleTreeNodeType nodeType)
        {
            this.nodeType = nodeType;
            this.firstValue = -1;
            this.secondValue = -1;
            this.minX = 65535;
            this.minY = 65535;
            this.minZ = 65535;
            this.maxX = 0;
            this.maxY = 0;
            this.maxZ = 0;
        }

        public ParticleTreeNode(ParticleTreeNodeType nodeType, int begin, int end)
        {
            this.nodeType = nodeType;
            this.firstValue = begin;
            this.secondValue = end;
            this.minX = 65535;
            this.minY = 65535;
            this.minZ = 65535;
            this.maxX = 0;
            this.maxY = 0;
            this.maxZ = 0;
        }

        public bool IsANode { get { return (nodeType != ParticleTreeNodeType.Leaf); } }
        public ParticleTreeNodeType NodeType { get { return nodeType; } }

        public int SecondSonIndex { get { return firstValue; } }
        public int Begin { get { return firstValue; } }
        public int End { get { return secondValue; } }

        public int MinX { get { return minX; } }
        public int MinY { get { return minY; } }
        public int MinZ { get { return minZ; } }

        public int MaxX { get { return maxX; } }
        public int MaxY { get { return maxY; } }
        public int MaxZ { get { return maxZ; } }

        public void SetSecondSonIndex(int secondSonIndex)
        {
            this.firstValue = secondSonIndex;
        }

        public void SetBBox(int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
        {
            this.minX = minX;
            this.minY = minY;
            this.minZ = minZ;
            this.maxX = maxX;
            this.maxY = maxY;
            this.maxZ = maxZ;
        }

        public void SetBeginEnd(int begin, int end)
        {
            this.firstValue = begin;
            this.secondValue = end;
        }
    }

    public bool DoAParticleTree { get { return doAParticleTree; } set { doAParticleTree = value; } }

    public bool RegenerateEveryTurn { get { return regenerateEveryTurn; } set { regenerateEveryTurn = value; } }

    public Material[] PrimaryGeneratorMaterials { get { return primaryGeneratorMaterials; } set { primaryGeneratorMaterials = value; CreateOrUpdateGeneratorPassEnabled(); } }

    public Material ClearTransformMaterial { get { return clearTransformMaterial; } set { clearTransformMaterial = value; } }

    public Material TransformMaterial { get { return transformMaterial; } set { transformMaterial = value; } }

    public Material SortMaterial { get { return sortMaterial; } set { sortMaterial = value; } }

    public bool[] GeneratorPassEnabled { get { return generatorPassEnabled; } }

    public void RegenerateGalaxy()
    {
        for (int i = 0; i < primaryGeneratorMaterialInfos.Length; i++)
        {
            EnsureBBoxMinAndMaxArePropertySetted(primaryGeneratorMaterialInfos[i].MaterialCopy);
        }

        EnsureBBoxMinAndMaxArePropertySetted(clearTransformMaterialInfo.MaterialCopy);
        EnsureBBoxMinAndMaxArePropertySetted(transformMaterialInfo.MaterialCopy);

        // The tree is cleared on every regeneration. With doAParticleTree off it stays empty, and
        // OnPreCullHook draws fixed-size chunks instead.
        particleTree.Clear();

        if (primaryGeneratorMaterialInfos != null)
        {
            // Cleared so that slots past the new total do not keep particles from an earlier
            // regeneration.
            packedParticleLookupTextureHandler.Fill(new Color32(0, 0, 0, 0));

            int currentMaxParticleCount = 0;
            for (int i = 0; i < primaryGeneratorMaterialInfos.Length; i++)
            {
                Material material = primaryGeneratorMaterialInfos[i].MaterialCopy;
                if (material != null && material.shader != null && material.shader.isSupported && generatorPassEnabled[i])
                {
                    material.SetTexture(randomTexturePropertyID, randomTextureHandler.Texture);
                    // These four calls run in this order so that ColorBuffer holds this
                    // generator's output before Pack reads it.
                    encodedParticleLookupTextureHandler.Apply();
                    encodedParticleLookupTextureHandler.ApplyMaterial(material);
                    encodedParticleLookupTextureHandler.CaptureRenderTextureToTexture();
                    encodedParticleLookupTextureHandler.FillColorBufferFromTexture();

                    int particleCount = Pack(encodedParticleLookupTextureHandler.ColorBuffer, particlePixelCount);
                    int encodedParticleCount = particleCount * particlePixelCount;

                    Color32[] colorBuffer = encodedParticleLookupTextureHandler.ColorBuffer;
                    Color32[] packedColorBuffer = packedParticleLookupTextureHandler.ColorBuffer;

                    // Generator output is appended after the particles already collected. The
                    // combined count must fit the atlas capacity of width × height particles,
                    // because the packed buffer has exactly that many slots.
                    int offsetDest = currentMaxParticleCount * particlePixelCount;
                    for (int j = 0; j < encodedParticleCount; j++)
                    {
                        packedColorBuffer[offsetDest + j] = colorBuffer[j];
                    }

                    currentMaxParticleCount += particleCount;
                }
            }

            int cpuRendererLength = cpuRenderers != null ? cpuRenderers.Length : 0;
            for (int iCPURenderer = 0; iCPURenderer < cpuRendererLength; ++iCPURenderer)
            {
                var cpuRenderer = cpuRenderers[iCPURenderer];
                if (cpuRenderer.enabled)
                {
                    // CPU components write into the encoded buffer from index 0, using it as
                    // scratch space. Their particles are then appended to the packed buffer after
                    // everything already collected.
                    int localParticleCount = cpuRenderer.AddParticles(encodedParticleLookupTextureHandler.ColorBuffer, bboxMin, bboxMax, particlePixelCount, this);

                    int encodedLocalParticleCount = localParticleCount * particlePixelCount;

                    Color32[] colorBuffer = encodedParticleLookupTextureHandler.ColorBuffer;
                    Color32[] packedColorBuffer = packedParticleLookupTextureHandler.ColorBuffer;

                    int offsetDest = currentMaxParticleCount * particlePixelCount;
                    for (int j = 0; j < encodedLocalParticleCount; j++)
                    {
                        packedColorBuffer[offsetDest + j] = colorBuffer[j];
                    }

                    currentMaxParticleCount += localParticleCount;
                }
            }

            this.maxParticleCount = currentMaxParticleCount;

            // Reset so the sort recomputes its power of two for the new particle count.
            firstPowerOfTwoAboveOrEqualMaxParticleCount = -1;
            // The encoded buffer receives and uploads the packed set. The tree below partitions
            // this copy in place and writes the aligned layout into the packed buffer.
            packedParticleLookupTextureHandler.ColorBuffer.CopyTo(encodedParticleLookupTextureHandler.ColorBuffer, 0);
            encodedParticleLookupTextureHandler.Apply();

            // Perform a tree construction
            if (doAParticleTree)
            {
                FillTree(particleTree, encodedParticleLookupTextureHandler.ColorBuffer, particlePixelCount,
                    maxParticleCount, maxParticlePerDrawCall);

                maxParticleCount = AlignTreeRecursive(particleTree, 0, encodedParticleLookupTextureHandler.ColorBuffer,
                    packedParticleLookupTextureHandler.ColorBuffer, particlePixelCount, maxParticlePerDrawCall, 0);

                firstPowerOfTwoAboveOrEqualMaxParticleCount = -1;

                // Brings the aligned layout back into the encoded buffer; Apply below uploads it.
                packedParticleLookupTextureHandler.ColorBuffer.CopyTo(encodedParticleLookupTextureHandler.ColorBuffer, 0);
            }

            if (copyMaterial != null)
            {
                encodedParticleLookupTextureHandler.Apply();
                encodedParticleLookupTextureHandler.ApplyMaterial(copyMaterial);
            }
        }

        // Regeneration always ends by restarting the transform passes.
        this.RetransformGalaxy();
    }

    public void RetransformGalaxy()
    {
        EnsureBBoxMinAndMaxArePropertySetted(sortMaterialInfo.MaterialCopy);

        if (clearTransformMaterialInfo.MaterialCopy != null)
        {
            encodedParticleLookupTextureHandler.ApplyMaterial(clearTransformMaterialInfo.MaterialCopy);
        }

        // Restarts the transform passes in ApplyTransform from offset 0.
        currentOffset = 0;
    }

    private static void FillTree(List<ParticleTreeNode> tree, Color32[] colorBuffer, int pixelCountPerParticle, int particleCount, int maxParticlePerLeaf)
    {
        FillTreeRecursive(tree, colorBuffer, pixelCountPerParticle, maxParticlePerLeaf, 0, particleCount);
    }

    private static void FillTreeRecursive(List<ParticleTreeNode> tree, Color32[] colorBuffer, int pixelCountPerParticle,
        int maxParticlePerLeaf, int begin, int end)
    {
        int minX = 65535;
        int minY = 65535;
        int minZ = 65535;

        int maxX = 0;
        int maxY = 0;
        int maxZ = 0;

        if (begin < end)
        {
            ExtractBoundingBox(colorBuffer, pixelCountPerParticle,
                begin, end, out minX, out minY, out minZ, out maxX, out maxY, out maxZ);
        }

        int currentNodeIndex = tree.Count;

        int totalParticleCount = end - begin;
        // A range becomes a leaf only while it holds fewer than maxParticlePerLeaf particles.
        if (totalParticleCount < maxParticlePerLeaf)
        {
            ParticleTreeNode node = new ParticleTreeNode(ParticleTreeNodeType.Leaf, begin, end);
            if (begin < end)
            {
                node.SetBBox(minX, minY, minZ, maxX, maxY, maxZ);
            }

            tree.Add(node);
        }
        else
        {
            int width = maxX - minX;
            int height = maxY - minY;
            int depth = maxZ - minZ;

            // Splits along the widest extent. Ties fall to Y: equal width and height, or depth
            // equal to height, both choose a Y split.
            ParticleTreeNodeType currentNodeType = ParticleTreeNodeType.XSplittedNode;
            if (width > depth)
            {
                if (width > height)
                {
                    currentNodeType = ParticleTreeNodeType.XSplittedNode;
                }
                else
                {
                    currentNodeType = ParticleTreeNodeType.YSplittedNode;
                }
            }
            else
            {
                if (depth > height)
                {
                    currentNodeType = ParticleTreeNodeType.ZSplittedNode;
                }
                else
                {
                    currentNodeType = ParticleTreeNodeType.YSplittedNode;
                }
            }

            ParticleTreeNode node = new ParticleTreeNode(currentNodeType);
            int secondBegin = -1;
            switch (currentNodeType)
            {
                case ParticleTreeNodeType.XSplittedNode:
                    // Midpoint of the box along the chosen axis; integer division rounds down.
                    int xPivot = (minX + maxX) / 2;
                    secondBegin = SortAlongAPlane(colorBuffer, pixelCountPerParticle, begin, end, xPivot, 0, 0);
                    break;
                case ParticleTreeNodeType.YSplittedNode:
                    int yPivot = (minY + maxY) / 2;
                    secondBegin = SortAlongAPlane(colorBuffer, pixelCountPerParticle, begin, end, yPivot, 0, 2);
                    break;
                case ParticleTreeNodeType.ZSplittedNode:
                    int zPivot = (minZ + maxZ) / 2;
                    secondBegin = SortAlongAPlane(colorBuffer, pixelCountPerParticle, begin, end, zPivot, 1, 0);
                    break;
                default:
                    break;
            }

            node.SetBBox(minX, minY, minZ, maxX, maxY, maxZ);
            tree.Add(node);

            FillTreeRecursive(tree, colorBuffer, pixelCountPerParticle, maxParticlePerLeaf, begin, secondBegin);
            node.SetSecondSonIndex(tree.Count);
            // ParticleTreeNode is a struct, so the node added above is only a copy, and this
            // write-back is what stores the second son's index in the list. That index is known
            // only once the first subtree has been appended, because nodes are laid out in
            // preorder with the first son right after its parent.
            tree[currentNodeIndex] = node;
            FillTreeRecursive(tree, colorBuffer, pixelCountPerParticle, maxParticlePerLeaf, secondBegin, end);
        }
    }

    private static int AlignTreeRecursive(List<ParticleTreeNode> tree, int treeIndex,
        Color32[] colorBufferSrc, Color32[] colorBufferDst, int pixelCountPerParticle, int maxParticlePerLeaf, int currentDestIndex)
    {
        ParticleTreeNode treeNode = tree[treeIndex];

        // If this is a node
        if (treeNode.IsANode)
        {
            int nextDestIndex = AlignTreeRecursive(tree, treeIndex + 1,
                colorBufferSrc, colorBufferDst, pixelCountPerParticle, maxParticlePerLeaf, currentDestIndex);
            nextDestIndex = AlignTreeRecursive(tree, treeNode.SecondSonIndex,
                colorBufferSrc, colorBufferDst, pixelCountPerParticle, maxParticlePerLeaf, nextDestIndex);

            return nextDestIndex;
        }

        int colorBufferTargetLength = colorBufferDst.Length / pixelCountPerParticle;

        Color32 emptyValue = new Color32(0, 0, 0, 0);

        int initialDestIndex = currentDestIndex;
        // The count is clamped to the slots left in the destination buffer. When no slots are
        // left, nothing is copied and the leaf ends up empty, but its block is still counted.
        int count = Math.Min(colorBufferTargetLength - currentDestIndex, treeNode.End - treeNode.Begin);
        if (count > 0)
        {
            // Base material color lookup buffer fill
            int totalParticleCount = pixelCountPerParticle * count;
            int destOffset = (initialDestIndex) * pixelCountPerParticle;
            int srcOffset = treeNode.Begin * pixelCountPerParticle;
            for (int iParticlePixel = 0; iParticlePixel < totalParticleCount; iParticlePixel++)
            {
                colorBufferDst[destOffset + iParticlePixel] = colorBufferSrc[srcOffset + iParticlePixel];
            }

            // Paint null on remaining parts
            int remainingTotalParticleCount = (maxParticlePerLeaf - count) * pixelCountPerParticle;
            int remainingDestOffset = (initialDestIndex + count) * pixelCountPerParticle;
            for (int iParticlePixel = 0; iParticlePixel < remainingTotalParticleCount; iParticlePixel++)
            {
                colorBufferDst[remainingDestOffset + iParticlePixel] = emptyValue;
            }
        }

        // Leaf ranges are rewritten from source indices to their new aligned positions.
        // RecursiveDraw passes these positions as _BaseIndex.
        treeNode.SetBeginEnd(initialDestIndex, initialDestIndex + count);
        tree[treeIndex] = treeNode;

        // Every leaf takes exactly maxParticlePerLeaf slots, even when it holds fewer particles or
        // none, so leaf blocks start at multiples of it. Example: leaves of 700 and 300 particles
        // with 1024 per leaf land at 0..700 and 1024..1324, and the returned 2048 becomes
        // maxParticleCount.
        return initialDestIndex + maxParticlePerLeaf;
    }

    /// <summary>
    /// Compacts enabled particles to the front in place, keeping their order, and zeroes everything
    /// after them. Returns how many particles were kept. Example: with flags set on particles 0, 2
    /// and 5, those particles move to slots 0, 1 and 2, and the rest of the buffer is cleared.
    /// </summary>
    private static int Pack(Color32[] colorBuffer, int pixelCountPerParticle)
    {
        int particleCount = colorBuffer.Length / pixelCountPerParticle;

        int currentParticleCount = 0;
        for (int particleIndex = 0; particleIndex < particleCount; particleIndex++)
        {
            int offsetSrc = particleIndex * pixelCountPerParticle;

            // The red channel of pixel 3 is the enabled flag, so each particle needs at least 4
            // pixels.
            Color32 color = colorBuffer[offsetSrc + 3];

            byte enabled = color.r;
            if (enabled > 0)
            {
                int offsetDest = currentParticleCount * pixelCountPerParticle;

                // A particle already in its final slot is not copied onto itself.
                if (currentParticleCount < particleIndex)
                {
                    for (int pixelIndex = 0; pixelIndex < pixelCountPerParticle; pixelIndex++)
                    {
                        colorBuffer[offsetDest + pixelIndex] = colorBuffer[offsetSrc + pixelIndex];
                    }
                }

                currentParticleCount++;
            }
        }

        Color32 empty = new Color32(0, 0, 0, 0);
        for (int empties = currentParticleCount * pixelCountPerParticle; empties < colorBuffer.Length; empties++)
        {
            colorBuffer[empties] = empty;
        }

        return currentParticleCount;
    }

    private static void ExtractBoundingBox(Color32[] colorBuffer, int pixelCountPerParticle, int begin, int end,
        out int minX, out int minY, out int minZ, out int maxX, out int maxY, out int maxZ)
    {
        // An empty range leaves the box inverted, with min 65535 and max 0.
        minX = 65535;
        minY = 65535;
        minZ = 65535;

        maxX = 0;
        maxY = 0;
        maxZ = 0;

        for (int particleIndex = begin; particleIndex < end; particleIndex++)
        {
            int srcOffset = particleIndex * pixelCountPerParticle;

            Color32 pixel0 = colorBuffer[srcOffset];
            Color32 pixel1 = colorBuffer[srcOffset + 1];

            // Combine color pixel
            int pixelX = pixel0.r + pixel0.g * 256;
            int pixelY = pixel0.b + pixel0.a * 256;
            int pixelZ = pixel1.r + pixel1.g * 256;

            minX = Math.Min(minX, pixelX);
            minY = Math.Min(minY, pixelY);
            minZ = Math.Min(minZ, pixelZ);

            maxX = Math.Max(maxX, pixelX);
            maxY = Math.Max(maxY, pixelY);
            maxZ = Math.Max(maxZ, pixelZ);
        }
    }

    /// <summary>
    /// Partitions the particles in [begin, end) by one 16-bit coordinate. Returns the first index
    /// whose value is &gt;= pivot, so every particle before it is below the pivot. Swaps move whole
    /// particles, all pixelCountPerParticle pixels at once.
    /// </summary>
    private static int SortAlongAPlane(Color32[] colorBuffer, int pixelCountPerParticle, int begin, int end,
        int pivot, int particlePixelIndex, int subPixelIndex)
    {
        int lowIndex = begin;
        int hiIndex = end - 1;

        int index1 = subPixelIndex == 0 ? 1 : 0;
        int index256 = subPixelIndex == 0 ? 256 : 0;
        int index65536 = subPixelIndex == 0 ? 0 : 1;
        int index16777216 = subPixelIndex == 0 ? 0 : 256;

        while (lowIndex < hiIndex)
        {
            int offsetSrc = lowIndex * pixelCountPerParticle;

            Color32 color = colorBuffer[offsetSrc + particlePixelIndex];

            // subPixelIndex 0 reads r + g*256 and subPixelIndex 2 reads b + a*256. This matches
            // how ExtractBoundingBox decodes X and Y from pixel 0 and Z from pixel 1.
            int particlePixelValue = color.r * index1 + color.g * index256 + color.b * index65536 + color.a * index16777216;
            if (particlePixelValue >= pivot)
            {
                int hiZValue = 0;
                while (true)
                {
                    int hiOffsetSrc = hiIndex * pixelCountPerParticle;
                    Color32 hiColor = colorBuffer[hiOffsetSrc + particlePixelIndex];
                    hiZValue = hiColor.r * index1 + hiColor.g * index256 + hiColor.b * index65536 + hiColor.a * index16777216;
                    if (hiIndex <= lowIndex)
                    {
                        break;
                    }

                    if (hiZValue < pivot)
                    {
                        // Swap
                        for (int pixelIndex = 0; pixelIndex < pixelCountPerParticle; pixelIndex++)
                        {
                            Color32 tmpColor = colorBuffer[offsetSrc + pixelIndex];
                            colorBuffer[offsetSrc + pixelIndex] = colorBuffer[hiOffsetSrc + pixelIndex];
                            colorBuffer[hiOffsetSrc + pixelIndex] = tmpColor;
                        }

                        lowIndex++;
                        hiIndex--;
                        break;
                    }

                    hiIndex--;
                }
            }
            else
            {
                lowIndex++;
            }
        }

        int index = 0;
        int srcOffset = hiIndex * pixelCountPerParticle;
        Color32 colorHi = colorBuffer[srcOffset + particlePixelIndex];
        int pixelValue = colorHi.r * index1 + colorHi.g * index256 + colorHi.b * index65536 + colorHi.a * index16777216;
        // The loop stops with hiIndex at or next to the boundary, so that element is tested to
        // decide which side the split falls on.
        index = pixelValue >= pivot ? hiIndex : hiIndex + 1;

        return index;
    }

    /// <summary>
    /// The same seed always yields the same texels. Bytes are drawn 1024 at a time, four per texel.
    /// </summary>
    private static void FillWithRandomValues(Color32[] colorBuffer, int seed)
    {
        System.Random random = new System.Random(seed);
        byte[] bytes = new byte[4 * 256];

        int currentIndex = bytes.Length;

        int wantedColorCount = colorBuffer.Length;
        for (int colorIndex = 0; colorIndex < wantedColorCount; colorIndex++)
        {
            if (currentIndex + 4 >= bytes.Length)
            {
                random.NextBytes(bytes);
                currentIndex = 0;
            }

            Color32 color = new Color32(bytes[currentIndex], bytes[currentIndex + 1], bytes[currentIndex + 2], bytes[currentIndex + 3]);
            currentIndex += 4;

            colorBuffer[colorIndex] = color;
        }
    }

    private void ApplyTransform()
    {
        // currentOffset counts transform passes, and -1 means they are done so sort steps run
        // instead. Only one transform pass runs per call, so the work restarted by
        // RetransformGalaxy is spread over several frames.
        if (currentOffset != -1)
        {
            if (transformMaterial != null)
            {
                // Link used to derived the rules : https://developer.nvidia.com/gpugems/GPUGems2/gpugems2_chapter46.html
                int height = maxParticleCount / encodedParticleLookupTextureHandler.RenderTextureWidth;
                if (height * encodedParticleLookupTextureHandler.RenderTextureWidth < height)
                    height++;

                // The pass count is rounded up: 1000 particles at 256 per pass gives 4 passes.
                int totalPassCount = maxParticleCount / lightedParticlePerPass;
                if (totalPassCount * lightedParticlePerPass < maxParticleCount)
                    totalPassCount++;

                int range = currentOffset / 2;
                // Offsets alternate around zero. For currentOffset 0, 1, 2, 3, 4 the index is 0,
                // -1, 1, -2, 2.
                int index = (currentOffset) % 2 == 0 ? range : -(range + 1);

                transformMaterialInfo.MaterialCopy.SetVector(transformOffsetPropertyID,
                    new Vector4(currentOffset, index, totalPassCount, maxParticleCount));

                encodedParticleLookupTextureHandler.ApplyMaterial(transformMaterialInfo.MaterialCopy);
                currentOffset++;

                // This also ends the transform phase after one pass when maxParticleCount is 0,
                // since totalPassCount is then 0.
                if (currentOffset >= totalPassCount)
                {
                    currentOffset = -1;
                }
            }
            else
            {
                // Without a transform material, the offset drops from 0 straight to -1, so sorting
                // starts on the next call.
                currentOffset--;
            }
        }
        else if (sortMaterial != null)
        {
            // With a tree, each leaf is a fixed block of maxParticlePerDrawCall slots, so the sort
            // network is sized to one block. Without a tree, the network spans the whole set
            // rounded up to a power of two; 1000 particles gives 1024.
            int iMaxParticleCount = maxParticlePerDrawCall;

            if (!doAParticleTree)
            {
                if (firstPowerOfTwoAboveOrEqualMaxParticleCount < maxParticleCount)
                {
                    firstPowerOfTwoAboveOrEqualMaxParticleCount = 1;
                    while (firstPowerOfTwoAboveOrEqualMaxParticleCount < maxParticleCount)
                    {
                        firstPowerOfTwoAboveOrEqualMaxParticleCount *= 2;
                    }
                }

                iMaxParticleCount = firstPowerOfTwoAboveOrEqualMaxParticleCount;
            }

            if (stepsLeft <= 0)
            {
                int numStages = 0;
                for (int s = 1; s < iMaxParticleCount; s *= 2)
                {
                    ++numStages;
                }

                // A network over 2^n elements takes n(n+1)/2 steps: 1024 gives 10 stages and 55
                // steps. One step runs per call, so a full sort spans that many frames and then
                // starts over.
                stepsLeft = numStages * (numStages + 1) / 2;
                currentStage = -1;
                currentPass = -1;
            }

            // Passes run from the current stage down to 0 before the stage increases, giving the
            // (stage, pass) sequence (0,0), (1,1), (1,0), (2,2), (2,1), (2,0), and so on.
            currentPass--;

            if (currentPass < 0)
            {
                ++currentStage;
                currentPass = currentStage;
            }

            --stepsLeft;

            int p = 1 << currentStage;
            int k = 1 << currentPass;

            // With p = 2^stage and k = 2^pass: p=4, k=2 gives (8, 2, 5, 2), and p=4, k=4 gives (8,
            // 0, 7, 4).
            Vector4 mergeSortVector = new Vector4(p + p, k % p, p + p - k % p - 1, k);

            sortMaterialInfo.MaterialCopy.SetVector(oddEvenMergeSortPropertyId, mergeSortVector);

            // The x component alternates between 0 and 1 from one frame to the next.
            sortMaterialInfo.MaterialCopy.SetVector(transformOffsetPropertyID, 
                new Vector4(Time.frameCount % 2, 1, iMaxParticleCount, maxParticleCount));

            encodedParticleLookupTextureHandler.ApplyMaterial(sortMaterialInfo.MaterialCopy);
        }
    }

    private void EnsureBBoxMinAndMaxArePropertySetted(Material material)
    {
        if (material == null)
        {
            return;
        }

        // Writes only when the material declares the property and its value differs.
        if (material.HasProperty(galaxyBBoxMinPropertyID) && material.GetVector(galaxyBBoxMinPropertyID) != bboxMin)
        {
            material.SetVector(galaxyBBoxMinPropertyID, bboxMin);
        }

        if (material.HasProperty(galaxyBBoxMaxPropertyID) && material.GetVector(galaxyBBoxMaxPropertyID) != bboxMax)
        {
            material.SetVector(galaxyBBoxMaxPropertyID, bboxMax);
        }
    }

    private void CreateOrUpdateGeneratorPassEnabled()
    {
        bool[] oldGeneratorPassEnabled = this.generatorPassEnabled;

        if (this.primaryGeneratorMaterials != null)
        {
            this.generatorPassEnabled = new bool[this.primaryGeneratorMaterials.Length];
            for (int i = 0; i < this.primaryGeneratorMaterials.Length; i++)
            {
                // Existing flags are kept by index when the array is rebuilt, and new entries
                // default to enabled.
                this.generatorPassEnabled[i] = oldGeneratorPassEnabled != null && i < oldGeneratorPassEnabled.Length ? oldGeneratorPassEnabled[i] : true;
            }
        }
        else
        {
            this.generatorPassEnabled = new bool[0];
        }
    }

    private void CreatePrimaryGeneratorMaterials()
    {
        if (primaryGeneratorMaterials != null)
        {
            primaryGeneratorMaterialInfos = new MaterialInformationForAutoUpdate[primaryGeneratorMaterials.Length];
            for (int i = 0; i < primaryGeneratorMaterials.Length; i++)
            {
                primaryGeneratorMaterialInfos[i] = new MaterialInformationForAutoUpdate(primaryGeneratorMaterials[i]);
                primaryGeneratorMaterialInfos[i].AddToIgnoreList(galaxyBBoxMinPropertyID);
                primaryGeneratorMaterialInfos[i].AddToIgnoreList(galaxyBBoxMaxPropertyID);
                primaryGeneratorMaterialInfos[i].AddToIgnoreList(randomTexturePropertyID);
            }
        }
        else
        {
            primaryGeneratorMaterialInfos = new MaterialInformationForAutoUpdate[0];
        }
    }

    public String RendererName { get { return rendererName; } }

    public IEnumerator Start()
    {
        // Property IDs are static and are looked up once, by the first instance to start; -1 marks
        // them as unset.
        if (GalaxyCloudRenderer.baseIndexPropertyId == -1)
        {
            GalaxyCloudRenderer.baseIndexPropertyId = Shader.PropertyToID(GalaxyCloudRenderer.BaseIndexPropertyName);
            GalaxyCloudRenderer.maxIndexPropertyId = Shader.PropertyToID(GalaxyCloudRenderer.MaxIndexPropertyName);
            GalaxyCloudRenderer.transformOffsetPropertyID = Shader.PropertyToID(GalaxyCloudRenderer.TransformOffsetPropertyName);
            GalaxyCloudRenderer.oddEvenMergeSortPropertyId = Shader.PropertyToID(GalaxyCloudRenderer.OddEvenMergeSortPropertyName);

            GalaxyCloudRenderer.galaxyBBoxMinPropertyID = Shader.PropertyToID(GalaxyCloudRenderer.GalaxyBBoxMinPropertyName);
            GalaxyCloudRenderer.galaxyBBoxMaxPropertyID = Shader.PropertyToID(GalaxyCloudRenderer.GalaxyBBoxMaxPropertyName);
            GalaxyCloudRenderer.randomTexturePropertyID = Shader.PropertyToID(GalaxyCloudRenderer.RandomTexturePropertyName);
        }

        InitUnityMesh();

        cameraService = Cyrotor.Unity.Framework.Services.GetService<ICameraService>();

        var cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>();
        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook += OnPreCullHook;
            cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
        }

        // Each particle takes particlePixelCount consecutive texels in a row, so capacity is
        // particleAtlasWidth × particleAtlasHeight particles. The defaults give a 1024×256 texture
        // holding 65536 particles.
        encodedParticleLookupTextureHandler = new LookupTextureHandler(
            String.Empty,
            particleAtlasWidth * particlePixelCount, particleAtlasHeight, TextureWrapMode.Clamp, FilterMode.Point);

        int seed = randomSeed;
        // A seed of -1 takes a new seed from the rendered frame count; any other value produces a
        // repeatable random texture.
        if (seed == -1)
        {
            seed = Time.renderedFrameCount;
        }

        randomTextureHandler = new LookupTextureHandler(GalaxyCloudRenderer.RandomTexturePropertyName, 512, 512, TextureWrapMode.Repeat, FilterMode.Point);
        FillWithRandomValues(randomTextureHandler.ColorBuffer, seed);
        randomTextureHandler.Apply();

        renderTextureTexelPropertyName = string.Format("{0}_TexelInfo", renderTexturePropertyName);

        String[] nullMaterials = new String[0];
        encodedParticleLookupTextureHandler.AddARenderLookupRenderTexture(String.Empty,
            particleAtlasWidth * particlePixelCount, particleAtlasHeight,
            nullMaterials, FilterMode.Point, true);

        packedParticleLookupTextureHandler = new LookupTextureHandler(
            String.Empty,
            particleAtlasWidth * particlePixelCount, particleAtlasHeight, TextureWrapMode.Clamp, FilterMode.Point);

        // Until regeneration runs, the draw covers the whole atlas.
        maxParticleCount = particleAtlasWidth * particleAtlasHeight;
        firstPowerOfTwoAboveOrEqualMaxParticleCount = -1;

        particleTree = new List<ParticleTreeNode>();

        CreatePrimaryGeneratorMaterials();
        CreateOrUpdateGeneratorPassEnabled();

        clearTransformMaterialInfo = new MaterialInformationForAutoUpdate(clearTransformMaterial);
        clearTransformMaterialInfo.AddToIgnoreList(galaxyBBoxMinPropertyID);
        clearTransformMaterialInfo.AddToIgnoreList(galaxyBBoxMaxPropertyID);

        transformMaterialInfo = new MaterialInformationForAutoUpdate(transformMaterial);
        transformMaterialInfo.AddToIgnoreList(galaxyBBoxMinPropertyID);
        transformMaterialInfo.AddToIgnoreList(galaxyBBoxMaxPropertyID);
        transformMaterialInfo.AddToIgnoreList(transformOffsetPropertyID);

        particleMaterialInfo = new MaterialInformationForAutoUpdate(particleMaterial);
        particleMaterialInfo.AddToIgnoreList(galaxyBBoxMinPropertyID);
        particleMaterialInfo.AddToIgnoreList(galaxyBBoxMaxPropertyID);

        sortMaterialInfo = new MaterialInformationForAutoUpdate(sortMaterial);
        sortMaterialInfo.AddToIgnoreList(galaxyBBoxMinPropertyID);
        sortMaterialInfo.AddToIgnoreList(galaxyBBoxMaxPropertyID);
        sortMaterialInfo.AddToIgnoreList(transformOffsetPropertyID);
        sortMaterialInfo.AddToIgnoreList(oddEvenMergeSortPropertyId);

        // Includes inactive children, then keeps only those whose RendererName matches this
        // renderer's; the result is null when none match.
        var maybeCpuRenderers = transform.GetComponentsInChildren<GalaxyCloudGeneratorComponent>(true);
        List<GalaxyCloudGeneratorComponent> trueCPURenderers = new List<GalaxyCloudGeneratorComponent>();
        for (int i = 0; i < maybeCpuRenderers.Length; ++i)
        {
            if (maybeCpuRenderers[i].RendererName == this.RendererName)
            {
                trueCPURenderers.Add(maybeCpuRenderers[i]);
            }
        }

        cpuRenderers = trueCPURenderers.Count > 0 ? trueCPURenderers.ToArray() : null;

        loaded = true;

        if (autoGenerateAtStart)
        {
            RegenerateGalaxy();
        }

        yield return null;
    }

    public void OnDestroy()
    {
        if(encodedParticleLookupTextureHandler != null)
        {
            encodedParticleLookupTextureHandler.Unload();
            encodedParticleLookupTextureHandler = null;
        }

        if (randomTextureHandler != null)
        {
            randomTextureHandler.Unload();
            randomTextureHandler = null;
        }

        if (packedParticleLookupTextureHandler != null)
        {
            packedParticleLookupTextureHandler.Unload();
            packedParticleLookupTextureHandler = null;
        }

        if (primaryGeneratorMaterialInfos != null)
        {
            for (int i = 0; i < primaryGeneratorMaterialInfos.Length; i++)
            {
                primaryGeneratorMaterialInfos[i].Unload();
            }

            primaryGeneratorMaterialInfos = null;
        }

        if (clearTransformMaterialInfo != null)
        {
            clearTransformMaterialInfo.Unload();
            clearTransformMaterialInfo = null;
        }

        if (transformMaterialInfo != null)
        {
            transformMaterialInfo.Unload();
            transformMaterialInfo = null;
        }

        if (sortMaterialInfo != null)
        {
            sortMaterialInfo.Unload();
            sortMaterialInfo = null;
        }

        if (particleMaterialInfo != null)
        {
            particleMaterialInfo.Unload();
            particleMaterialInfo = null;
        }

        if (cloudMesh != null)
        {
            UnityGraphicObjectPool.Singleton.Release(cloudMesh, PrimitiveLayer.Index.GalaxyCloud);
            UnityGraphicObjectPool.Singleton.Release(materialPropertyBlock);
            cloudMesh = null;
            materialPropertyBlock = null;
        }

        if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= OnPreCullHook;
        }
        cameraPreRenderHookHandlerWhereHookIsRegistered = null;
        primitiveMaskFilterService = null;

        if (cloudMesh != null)
        {
            DestroyImmediate(cloudMesh, true);
            cloudMesh = null;
        }

        loaded = false;
    }

    protected void OnPreCullHook(Camera camera)
    {
        // We should always check the primitive mask before rendering anything
        ulong mask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
        if (primitiveMaskFilterService == null)
        {
            primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>();
        }

        // The preference mask is ANDed with the filter service's mask when the service exists, so
        // either mask can turn the cloud off.
        if (primitiveMaskFilterService != null)
        {
            mask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
        }

        if ((mask & 0x100) == 0)
        {
            return;
        }

        if (!gameObject.activeInHierarchy || !enabled)
        {
            return;
        }

        if (regenerateEveryTurn)
        {
            RegenerateGalaxy();
        }

        int cpuRendererLength = cpuRenderers != null ? cpuRenderers.Length : 0;
        if (cpuRendererLength > 0)
        {
            bool requirePostRegeneration = false;
            for (int iCPURenderer = 0; iCPURenderer < cpuRenderers.Length; ++iCPURenderer)
            {
                // The || operator short-circuits, so once one renderer reports true, the rest are
                // not asked this frame.
                requirePostRegeneration = (requirePostRegeneration || cpuRenderers[iCPURenderer].NeedRegeneration());
            }

            if (requirePostRegeneration)
            {
                RegenerateGalaxy();
            }
        }

        Camera localCamera = camera;

        // One transform pass or sort step runs per frame, before the draw that reads the lookup
        // texture.
        ApplyTransform();

        EnsureBBoxMinAndMaxArePropertySetted(particleMaterialInfo.MaterialCopy);

        if ((GameManager.Preferences.GameGraphicSettings.ShowInstancingMeshInScene))
        {
            // A null camera makes DrawMesh draw the mesh in every camera.
            localCamera = null;
        }

        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;

        RenderTexture particleLookupRenderTexture = encodedParticleLookupTextureHandler.RenderTexture;

        materialPropertyBlock.SetTexture(renderTexturePropertyName, particleLookupRenderTexture);
        Vector4 texelInfo = new Vector4(
            1.0f / particleLookupRenderTexture.width, 1.0f / particleLookupRenderTexture.height,
            particleLookupRenderTexture.width, particleLookupRenderTexture.height);
        materialPropertyBlock.SetVector(renderTextureTexelPropertyName, texelInfo);

        if (particleTree != null && particleTree.Count > 0)
        {
            Vector3 eyePosition = camera.transform.position;
            float largestValue = 65535.0f;
            // Maps the camera onto the same 0..65535 scale as the packed positions, relative to
            // bboxMin and bboxMax. With the default ±200 box, x = 0 gives Math.Round(32767.5) =
            // 32768. A camera outside the box yields values outside that range, which still
            // compare correctly against the pivots.
            int camPosX = (int)Math.Round(largestValue * (eyePosition.x - bboxMin.x) / (bboxMax.x - bboxMin.x));
            int camPosY = (int)Math.Round(largestValue * (eyePosition.y - bboxMin.y) / (bboxMax.y - bboxMin.y));
            int camPosZ = (int)Math.Round(largestValue * (eyePosition.z - bboxMin.z) / (bboxMax.z - bboxMin.z));

            currentDrawIndex = 0;
            RecursiveDraw(localCamera, localToWorldMatrix, camPosX, camPosY, camPosZ, particleTree, 0);
        }
        else
        {
            // The chunk count is rounded up so a final partial mesh is still drawn. _MaxIndex
            // passes the number of particles remaining from each chunk's base.
            int numMeshes = maxParticleCount / particlePerCloudMesh;
            if (numMeshes * particlePerCloudMesh < maxParticleCount)
                ++numMeshes;

            for (int chunkIndex = 0; chunkIndex < numMeshes; ++chunkIndex)
            {
                int index = chunkIndex * particlePerCloudMesh;
                materialPropertyBlock.SetFloat(baseIndexPropertyId, index);
                materialPropertyBlock.SetFloat(maxIndexPropertyId, maxParticleCount - index);

                UnityEngine.Graphics.DrawMesh(
                    cloudMesh,
                    localToWorldMatrix,
                    particleMaterialInfo.MaterialCopy,
                    0,
                    localCamera,
                    0,
                    materialPropertyBlock);
            }
        }
    }

    private void RecursiveDraw(Camera camera, Matrix4x4 matrix, int encodedCameraPosX, int encodedCameraPosY, int encodedCameraPosZ, List<ParticleTreeNode> tree, int treeIndex)
    {
        ParticleTreeNode node = tree[treeIndex];
        if (node.IsANode)
        {
            bool swapSons = false;

            ParticleTreeNode firstSon = tree[treeIndex + 1];
            ParticleTreeNode secondSon = tree[node.SecondSonIndex];

            switch (node.NodeType)
            {
                case ParticleTreeNodeType.XSplittedNode:
                    // The split pivot is not stored, so it is rebuilt halfway between the first
                    // son's upper bound and the second son's lower bound.
                    int xPivot = (firstSon.MaxX + secondSon.MinX) / 2;
                    swapSons = encodedCameraPosX > xPivot;
                    break;
                case ParticleTreeNodeType.YSplittedNode:
                    int yPivot = (firstSon.MaxY + secondSon.MinY) / 2;
                    swapSons = encodedCameraPosY > yPivot;
                    break;
                case ParticleTreeNodeType.ZSplittedNode:
                    int zPivot = (firstSon.MaxZ + secondSon.MinZ) / 2;
                    swapSons = encodedCameraPosZ > zPivot;
                    break;
            }

            // Sons hold the lower and upper halves along the split axis. When the camera is above
            // the split, the lower son is farther away and is drawn first; otherwise the upper son
            // goes first. Either way the far half is drawn before the near one, which gives
            // back-to-front order.
            int firstSonIndex =  swapSons ? treeIndex + 1 : node.SecondSonIndex;
            int secondSonIndex = swapSons ? node.SecondSonIndex : treeIndex + 1;

            RecursiveDraw(camera, matrix, encodedCameraPosX, encodedCameraPosY, encodedCameraPosZ, tree, firstSonIndex);
            RecursiveDraw(camera, matrix, encodedCameraPosX, encodedCameraPosY, encodedCameraPosZ, tree, secondSonIndex);
        }
        else
        {
            materialPropertyBlock.SetFloat(baseIndexPropertyId, node.Begin);
            materialPropertyBlock.SetFloat(maxIndexPropertyId, node.End - node.Begin);

            UnityEngine.Graphics.DrawMesh(
                cloudMesh,
                matrix,
                particleMaterialInfo.MaterialCopy,
                0,
                camera,
                0,
                materialPropertyBlock);

            currentDrawIndex++;
        }
    }

    private void InitUnityMesh()
    {
        if (UnityGraphicObjectPool.Singleton == null)
            new UnityGraphicObjectPool();

        if (usePointGeometry)
        {
            InitUnityGeometryShaderMesh();
        }
        else
        {
            InitUnityClassicMesh();
        }

        materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
    }

    private void InitUnityClassicMesh()
    {
        // 16383 quads make 65532 vertices, which stays under the 65536 that a 16-bit index buffer
        // can address.
        particlePerCloudMesh = Math.Min(16383, maxParticlePerDrawCall);
        int wantedVertexCount = particlePerCloudMesh * 4;

        Vector3[] vertices = new Vector3[wantedVertexCount];
        Color32[] colors = new Color32[wantedVertexCount];
        int[] triangles = new int[particlePerCloudMesh * 6];

        int first = 0xFF;
        int second = 0xFF00;
        int third = 0xFF0000;

        for (int iParticle = 0; iParticle < particlePerCloudMesh; ++iParticle)
        {
            int offsetVertex = iParticle * 4;
            vertices[offsetVertex] = new Vector3(-1.0f, -1.0f, 0.0f);
            vertices[offsetVertex + 1] = new Vector3(1.0f, -1.0f, 0.0f);
            vertices[offsetVertex + 2] = new Vector3(-1.0f, 1.0f, 0.0f);
            vertices[offsetVertex + 3] = new Vector3(1.0f, 1.0f, 0.0f);

            // Each particle's vertices carry its index in r, g, b with the low byte first and
            // alpha 0; particle 300 gives (44, 1, 0, 0).
            Color32 values = new Color32(
                (byte)(iParticle & first),
                (byte)((iParticle & second) >> 8),
                (byte)((iParticle & third) >> 16),
                0);

            colors[offsetVertex] = values;
            colors[offsetVertex + 1] = values;
            colors[offsetVertex + 2] = values;
            colors[offsetVertex + 3] = values;

            triangles[iParticle * 6] = offsetVertex;
            triangles[iParticle * 6 + 1] = offsetVertex + 1;
            triangles[iParticle * 6 + 2] = offsetVertex + 3;
            triangles[iParticle * 6 + 3] = offsetVertex;
            triangles[iParticle * 6 + 4] = offsetVertex + 3;
            triangles[iParticle * 6 + 5] = offsetVertex + 2;
        }

        cloudMesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.GalaxyCloud);
        cloudMesh.vertices = vertices;
        cloudMesh.colors32 = colors;
        cloudMesh.SetTriangles(triangles, 0);
        // The vertices are only quad corners near the origin, so fixed large bounds keep the mesh
        // from being culled on their basis.
        cloudMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000.0f);
    }

    private void InitUnityGeometryShaderMesh()
    {
        particlePerCloudMesh = Math.Min(16383, maxParticlePerDrawCall);
        int wantedVertexCount = particlePerCloudMesh;

        Vector3[] vertices = new Vector3[wantedVertexCount];
        Color32[] colors = new Color32[wantedVertexCount];
        int[] indices = new int[wantedVertexCount];

        int first = 0xFF;
        int second = 0xFF00;
        int third = 0xFF0000;

        for (int iParticle = 0; iParticle < particlePerCloudMesh; ++iParticle)
        {
            int offsetVertex = iParticle;
            // Point topology uses one vertex per particle, all at the origin; only the
            // colour-encoded index tells them apart.
            vertices[offsetVertex] = new Vector3(0.0f, 0.0f, 0.0f);

            Color32 values = new Color32(
                (byte)(iParticle & first),
                (byte)((iParticle & second) >> 8),
                (byte)((iParticle & third) >> 16),
                0);

            colors[offsetVertex] = values;

            indices[iParticle] = offsetVertex;
        }

        cloudMesh = new Mesh();
        cloudMesh.vertices = vertices;
        cloudMesh.colors32 = colors;
        cloudMesh.SetIndices(indices, MeshTopology.Points, 0);
        cloudMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000.0f);
    }
}
