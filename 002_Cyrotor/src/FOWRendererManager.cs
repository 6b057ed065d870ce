using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using UnityEngine;

/// <summary>
/// Render Fog Of War sur un plan avec un material secondaire.
/// </summary>
public class FOWRendererManager : FOWRendererService
{
    /// <summary>
    /// Keep a copy of parameters for debugging
    /// </summary>
    [System.NonSerialized]
    public DebugTextureParameters DebugParameters;

    /// <summary>
    /// Old value of testunitaire to detect changes
    /// </summary>
    bool previousTestUnitaire = false;

    /// <summary>
    /// Material qui permet de rendre le fog Of War a l'ecran
    /// </summary>
    [SerializeField]
    private Material[] renderMaterials = null;
    [SerializeField]
    private int renderMaterialIndex = 0;
    [SerializeField]
    private bool chooseMaterialFromQualityLevel = false;

    /// <summary>
    /// Element to hide Fog of War from logistic dominion overview
    /// </summary>
    private IPrimitiveMaskFilterService primitiveMaskFilterService;

    /// <summary>
    /// Internal Mesh generated to draw the plane
    /// </summary>
    private Mesh[] planeMeshes;

    /// <summary>
    /// Minimum value is 1 sector == 1 quad.
    /// High value also often use more ram and reduce performances.
    /// </summary>
    [SerializeField]
    private int meshSubdivision = 64;

    public void DebugLoad()
    {
    }

    public void DebugUnload()
    {
    }

    private void OnPreCullHookDebug(Camera camera)
    {
        if (TestUnitaire != previousTestUnitaire)
        {
            previousTestUnitaire = TestUnitaire;
            if (!TestUnitaire)
            {
            }
        }

        if (TestUnitaire)
        {
        }
    }

    public override IEnumerator Load()
    {
        yield return (base.Load());
        // Meshes depend only on meshSubdivision and are built once per Load. A change takes effect
        // only after the next reload.
        InitUnityMesh();
    }

    public override void Unload()
    {
        // base will unsubscribe as hook
        base.Unload();

        // just clean some references
        primitiveMaskFilterService = null;

        // Destroy previous unity mesh to limit memory usage
        DestroyMeshIFN();
    }

    protected override void OnDestroy()
    {
        // do not conflict with the partial class function
        this.DestroyMeshIFN();

        // Destroying the meshes is guarded by a null check, so Unload followed by OnDestroy is
        // harmless.
        base.OnDestroy();
    }

    /// <summary>
    /// Raises the pre cull hook event, when rendering of a camera has started in a doing prepass.
    /// </summary>
    /// <param name="camera"></param>
    protected override void OnPreCullHook(Camera camera)
    {
        base.OnPreCullHook(camera);

        if (chooseMaterialFromQualityLevel)
        {
            // The quality level is used directly as an index into renderMaterials; an index
            // outside the array skips drawing below.
            renderMaterialIndex = QualitySettings.GetQualityLevel();
        }

        // Bind output to hide Aging Texture on tactical battle and tactical strike View
        ulong primitiveLayerMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
        if (primitiveMaskFilterService == null)
        {
            // Looked up lazily and cached. It is cleared on Unload so a fresh lookup happens after
            // reload.
            primitiveMaskFilterService = Cyrotor.Unity.Graphics.Services.GetService<IPrimitiveMaskFilterService>((int)RendererContextIndex.World);
        }
        if (primitiveMaskFilterService != null)
        {
            // The layer is drawn only if both the user preference and the current filter enable
            // it.
            primitiveLayerMask &= primitiveMaskFilterService.GetCurrentPrimitiveMask();
        }
        // Bit 0x400 is the coloured fog layer; when it is off, nothing is drawn for this camera.
        if ((primitiveLayerMask & 0x400UL/* GraphicPrimitiveLayerType.ColoredFow */) == 0)
        {
            return;
        }

        // Render the Fog of War texture ---
        if (Loaded == true && renderMaterialIndex >= 0 && renderMaterialIndex < renderMaterials.Length)
        {
            // DrawMesh queues each strip for this camera and this frame only, so it has to be
            // called on every pre-cull.
            for (int i = 0; i < planeMeshes.Length; ++i)
            {
                Graphics.DrawMesh(this.planeMeshes[i], Matrix4x4.identity, renderMaterials[renderMaterialIndex], 0, camera);
            }
        }
    }

    /// <summary>
    /// Destroys internal asset IF NOT NULL
    /// </summary>
    private void DestroyMeshIFN()
    {
        if (planeMeshes != null)
        {
            for (int i = 0; i < planeMeshes.Length; ++i)
            {
                // don't destroy asset, they use too many memory
                DestroyImmediate(this.planeMeshes[i], false);
                this.planeMeshes[i] = null;
            }
            // Nulling the array makes a second call a no-op.
            this.planeMeshes = null;
        }
    }

    private void InitUnityMesh()
    {
        // Max 65535 vertices per buffer with 3 floats position
        // Max subdivisions = 255
        // Max subdivisions * 4 vertices <= 65000 vertices

        List<Mesh> meshes = new List<Mesh>();

        int startY = 0;
        int endY = 0;

        // Splits the plane into full-width horizontal strips. A meshSubdivision of 0 or less
        // yields no mesh and nothing is drawn.
        while (endY < meshSubdivision)
        {
            // A row is added if the strip's vertex count with that row stays at most 65000. With the default 64, a
            // row is 256 vertices, so all 64 rows (16384 vertices) fit in one mesh.
            while (endY < meshSubdivision && (endY == startY || (endY + 1 - startY) * meshSubdivision * 4 <= 65000))
            {
                ++endY;
            }

            meshes.Add(CreateUnityMesh(0, startY, meshSubdivision, endY));
            startY = endY;
        }

        this.planeMeshes = meshes.ToArray();
        meshes.Clear();
    }

    private Mesh CreateUnityMesh(int startSectorX, int startSectorY, int endSectorX, int endSectorY)
    {
        if (this.Verbose)
        {
            View.Log("FOWRendererManager.Creating Mesh {0}-{1} to {2}-{3}", startSectorX, startSectorY, endSectorX, endSectorY);
        }
        Mesh mesh = new Mesh();
        int numberOfSubdivisionsPerXorY = this.meshSubdivision;
        int sectorCountX = endSectorX - startSectorX;
        int sectorCountY = endSectorY - startSectorY;
        int vertexCount = 4 * sectorCountX * sectorCountY;
        int indexCount = 6 * sectorCountX * sectorCountY;
        Vector3[] points = new Vector3[vertexCount];
        Vector2[] textureCoords = new Vector2[vertexCount];
        Color32[] colors = new Color32[vertexCount];
        int[] indices = new int[indexCount];
        int lowByteMask = 255;
        int highByteMask = 65280;
        for (int j = 0; j < sectorCountY; j++)
        {
            for (int i = 0; i < sectorCountX; i++)
            {
                // Each sector gets 4 unshared vertices so its quad carries its own colour, plus 6
                // indices for two triangles.
                int destinationIndex = ((i + j * sectorCountX) * 4);
                int indexOffset = ((i + j * sectorCountX) * 6);
                int sectorX = i + startSectorX;
                int sectorY = j + startSectorY;
                // The sector coordinates are packed into the vertex colour: r/g hold the low/high
                // byte of X, and b/a the low/high byte of Y. That covers up to 65535 per axis.
                Color32 color = new Color32((byte)(sectorX & lowByteMask), (byte)((sectorX & highByteMask) >> 8), (byte)(sectorY & lowByteMask), (byte)((sectorY & highByteMask) >> 8));
                for (int index = 0; index < 4; index++)
                {
                    // Positions are normalised to 0..1 on the XZ plane at y = 0. index % 2 steps X
                    // and index / 2 steps Z, giving corner order (0,0), (1,0), (0,1), (1,1).
                    points[destinationIndex + index] = new Vector3((sectorX + (index % 2)) / ((float)numberOfSubdivisionsPerXorY), 0, (sectorY + (index / 2)) / ((float)numberOfSubdivisionsPerXorY));
                    textureCoords[destinationIndex + index] = new Vector2(index % 2, index / 2);
                    colors[destinationIndex + index] = color;
                }

                // The two triangles are 0-1-3 and 0-3-2, following that corner order.
                indices[indexOffset] = destinationIndex;
                indices[indexOffset + 1] = destinationIndex + 1;
                indices[indexOffset + 2] = destinationIndex + 3;
                indices[indexOffset + 3] = destinationIndex;
                indices[indexOffset + 4] = destinationIndex + 3;
                indices[indexOffset + 5] = destinationIndex + 2;
            }
        }

        mesh.vertices = points;
        mesh.colors32 = colors;
        mesh.uv = textureCoords;
        mesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // Fixed bounds well beyond the 0..1 plane. Unity culls by these bounds, not by the
        // vertices.
        mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
        return mesh;
    }
}
