/*
 * Collects GUI lines and circles and draws them into a CommandBuffer using one shared strip mesh.
 * Primitives come from per-type pools. ShowPrimitive appends one to a visible list and stores its
 * slot in InternalIndex, and HidePrimitive removes it by swapping in the last entry. Render issues
 * one DrawMesh per visible primitive, passing its vectors and colours through a reused
 * MaterialPropertyBlock and picking the shader pass by type. Start calls Init to resolve property
 * IDs, create the pools and build the mesh. OnDestroy returns the mesh and block to the shared
 * graphic object pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class GuiPrimitiveRendererManager : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// Stack-style pool: Get pops the most recently released object or constructs a new one.
    /// Release neither resets the object nor checks for duplicates, so each object must be released
    /// once and re-initialised after Get.
    /// </summary>
    public class PrimitivePool<T> where T : new()
    {
        private System.Collections.Generic.List<T> pool = new System.Collections.Generic.List<T>();

        public PrimitivePool()
        {
        }

        public T Get()
        {
            if (pool.Count > 0)
            {
                T result = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                return result;
            }
            return new T();
        }

        public void Release(T toRecycle)
        {
            pool.Add(toRecycle);
        }
    }

    // Material name constants
    private static readonly string ProjectionMatrixMaterialPropertyName = "_Age_Projection";
    private static readonly string GuiMatrixMaterialPropertyName = "_GuiMatrix";
    private static readonly string DataVector0MaterialPropertyName = "_GuiData0";
    private static readonly string DataVector1MaterialPropertyName = "_GuiData1";
    private static readonly string DataVector2MaterialPropertyName = "_GuiData2";
    private static readonly string Color0MaterialPropertyName = "_GuiColor0";
    private static readonly string Color1MaterialPropertyName = "_GuiColor1";
    /// <summary>
    /// With no initializer this is 0. Both pass values line up with the Line and Circle enum
    /// values.
    /// </summary>
    private static readonly int LinePass;
    private static readonly int CirclePass = 1;
    private AgeScreen ageScreen;
    private Matrix4x4 projectionMatrix;
    private Matrix4x4 guiMatrix;

    // Property IDs
    private static int projectionMatrixMaterialPropertyId = -1;
    private static int guiMatrixMaterialPropertyId = -1;
    private static int dataVector0MaterialPropertyId = -1;
    private static int dataVector1MaterialPropertyId = -1;
    private static int dataVector2MaterialPropertyId = -1;
    private static int color0MaterialPropertyId = -1;
    private static int color1MaterialPropertyId = -1;

    [SerializeField]
    private Material[] materials;
    private PrimitivePool<GuiLineToRender> linePool;
    private PrimitivePool<GuiCircleToRender> circlePool;
    private Mesh lineMesh;
    private MaterialPropertyBlock materialPropertyBlock;
    private System.Collections.Generic.List<GuiPrimitiveToRender> primitiveToRenders = new System.Collections.Generic.List<GuiPrimitiveToRender>();

    public AgeScreen AgeScreen
    {
        get
        {
            // Looked up in the parents on first use and cached. If no AgeScreen exists, the lookup
            // repeats on each access and returns null.
            if (ageScreen == null) ageScreen = GetComponentInParent<AgeScreen>();
            return ageScreen;
        }
    }

    public Matrix4x4 ProjectionMatrix
    {
        get { return projectionMatrix; }
        set { projectionMatrix = value; }
    }

    public Matrix4x4 GuiMatrix
    {
        get { return guiMatrix; }
        set { guiMatrix = value; }
    }

    public Material[] Materials { get { return materials; } }

    /// <summary>
    /// Returns a pooled object still holding whatever data it had when released. The caller must
    /// fill it before showing it.
    /// </summary>
    public GuiLineToRender CreateLine()
    {
        GuiLineToRender guiLineToRender = linePool.Get();
        return guiLineToRender;
    }

    public GuiLineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType)
    {
        GuiLineToRender guiLineToRender = linePool.Get();
        guiLineToRender.Init(position0, position1, width, color0, color1, materialType);
        return guiLineToRender;
    }

    public GuiCircleToRender CreateCircle()
    {
        GuiCircleToRender guiCircleToRender = circlePool.Get();
        return guiCircleToRender;
    }

    public GuiCircleToRender CreateCircle(Vector3 position, Vector3 axis, float minAngle, float maxAngle, float minRadius, float maxRadius, Color32 color, int materialType)
    {
        GuiCircleToRender guiCircleToRender = circlePool.Get();
        guiCircleToRender.Init(position, axis, minAngle, maxAngle, minRadius, maxRadius, color, materialType);
        return guiCircleToRender;
    }

    /// <summary>
    /// materialType is not used here. None and Count log an error and return null.
    /// </summary>
    public GuiPrimitiveToRender CreatePrimitive(GuiPrimitiveToRender.PrimitiveType type, int materialType)
    {
        switch (type)
        {
            case GuiPrimitiveToRender.PrimitiveType.Line:
                return linePool.Get();
            case GuiPrimitiveToRender.PrimitiveType.Circle:
                return circlePool.Get();
            default:
                Gui.LogError("Unsupported Primitive Type");
                return null;
        }
    }

    /// <summary>
    /// A visible primitive is hidden first, so the visible list never keeps an object that is back
    /// in the pool.
    /// </summary>
    public void ReleasePrimitive(GuiPrimitiveToRender primitive)
    {
        if (primitive.Visible)
            HidePrimitive(primitive);

        switch (primitive.Type)
        {
            case GuiPrimitiveToRender.PrimitiveType.Line:
                linePool.Release(primitive as GuiLineToRender);
                break;
            case GuiPrimitiveToRender.PrimitiveType.Circle:
                circlePool.Release(primitive as GuiCircleToRender);
                break;
            default:
                Gui.LogError("Unsupported Primitive Type");
                break;
        }
    }

    public void ShowPrimitive(GuiPrimitiveToRender primitiveToRender)
    {
        // Precondition: the primitive is not already shown. Its position in the list becomes its
        // InternalIndex.
        Gui.Assert(!primitiveToRender.Visible);
        Gui.Assert(primitiveToRender.InternalIndex == -1);
        primitiveToRenders.Add(primitiveToRender);
        primitiveToRender.InternalIndex = primitiveToRenders.Count - 1;
    }

    public void HidePrimitive(GuiPrimitiveToRender primitiveToRender)
    {
        Gui.Assert(primitiveToRenders != null);
        Gui.Assert(primitiveToRender.InternalIndex < primitiveToRenders.Count);
        Gui.Assert(primitiveToRender.InternalIndex >= 0);
        int internalIndex = primitiveToRender.InternalIndex;
        Gui.Assert(primitiveToRenders[internalIndex] == primitiveToRender);
        // Swap-remove example: hiding A from [A, B, C] moves C to slot 0, sets C's index to 0 and
        // leaves [C, B]. Hiding the last entry copies it onto itself before removal. Draw order is
        // therefore not preserved.
        primitiveToRenders[internalIndex] = primitiveToRenders[primitiveToRenders.Count - 1];
        primitiveToRenders[internalIndex].InternalIndex = internalIndex;
        primitiveToRenders.RemoveAt(primitiveToRenders.Count - 1);
        primitiveToRender.InternalIndex = -1;
    }

    public void Render(CommandBuffer commandBuffer)
    {
        Render(commandBuffer, GuiMatrix, ProjectionMatrix);
    }

    public void Render(CommandBuffer commandBuffer, Matrix4x4 guiMatrix, Matrix4x4 projectionMatrix)
    {
        for (int i = 0; i < primitiveToRenders.Count; i++)
        {
            GuiPrimitiveToRender guiPrimitiveToRender = primitiveToRenders[i];
            // One block is cleared and refilled for each primitive, so no values carry over from
            // the previous one.
            materialPropertyBlock.Clear();
            materialPropertyBlock.SetMatrix(projectionMatrixMaterialPropertyId, projectionMatrix);
            materialPropertyBlock.SetMatrix(guiMatrixMaterialPropertyId, guiMatrix);
            materialPropertyBlock.SetVector(dataVector0MaterialPropertyId, guiPrimitiveToRender.DataVector0);
            materialPropertyBlock.SetVector(dataVector1MaterialPropertyId, guiPrimitiveToRender.DataVector1);
            materialPropertyBlock.SetVector(dataVector2MaterialPropertyId, guiPrimitiveToRender.DataVector2);
            materialPropertyBlock.SetColor(color0MaterialPropertyId, guiPrimitiveToRender.DataColor0);
            materialPropertyBlock.SetColor(color1MaterialPropertyId, guiPrimitiveToRender.DataColor1);
            Gui.Assert(guiPrimitiveToRender.MaterialType < materials.Length);
            Gui.Assert(guiPrimitiveToRender.MaterialType >= 0);
            // Primitives whose MaterialType is past the end of materials are skipped rather than
            // drawn.
            if (guiPrimitiveToRender.MaterialType < materials.Length)
            {
                // GetPass returns -1 for a type other than Line or Circle.
                int pass = GetPass(guiPrimitiveToRender.Type);
                // The mesh carries no placement and is drawn with the identity matrix. Position,
                // width and colour have to come from the matrices and data in the property block.
                commandBuffer.DrawMesh(lineMesh, Matrix4x4.identity, materials[guiPrimitiveToRender.MaterialType], 0, pass, materialPropertyBlock);
            }
        }
    }

    protected virtual void Init()
    {
        // Property names are resolved to IDs only once per process, but each Init still builds
        // fresh pools and a fresh mesh.
        if (dataVector0MaterialPropertyId == -1)
        {
            projectionMatrixMaterialPropertyId = Shader.PropertyToID(ProjectionMatrixMaterialPropertyName);
            guiMatrixMaterialPropertyId = Shader.PropertyToID(GuiMatrixMaterialPropertyName);
            dataVector0MaterialPropertyId = Shader.PropertyToID(DataVector0MaterialPropertyName);
            dataVector1MaterialPropertyId = Shader.PropertyToID(DataVector1MaterialPropertyName);
            dataVector2MaterialPropertyId = Shader.PropertyToID(DataVector2MaterialPropertyName);
            color0MaterialPropertyId = Shader.PropertyToID(Color0MaterialPropertyName);
            color1MaterialPropertyId = Shader.PropertyToID(Color1MaterialPropertyName);
        }
        linePool = new PrimitivePool<GuiLineToRender>();
        circlePool = new PrimitivePool<GuiCircleToRender>();
        InitUnityMesh();
    }

    protected virtual void Clean()
    {
        // The null check makes Clean do nothing if Init never ran or Clean already ran.
        if (lineMesh != null)
        {
            UnityGraphicObjectPool.Singleton.Release(lineMesh, PrimitiveLayer.Index.Line);
            UnityGraphicObjectPool.Singleton.Release(materialPropertyBlock);
            lineMesh = null;
            materialPropertyBlock = null;
        }
    }

    /// <summary>
    /// Init runs before the base Start, so pools and mesh exist before any later start-up step uses
    /// them.
    /// </summary>
    protected override IEnumerator Start()
    {
        Init();
        return base.Start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Clean();
    }

    private static int GetPass(GuiPrimitiveToRender.PrimitiveType primitiveType)
    {
        int pass = 0;
        switch (primitiveType)
        {
            case GuiPrimitiveToRender.PrimitiveType.Line:
                pass = LinePass;
                break;
            case GuiPrimitiveToRender.PrimitiveType.Circle:
                pass = CirclePass;
                break;
            default:
                return -1;
        }
        return pass;
    }

    private void InitUnityMesh()
    {
        // No shared pool exists yet, so one is constructed. The assert checks that constructing it
        // made it the singleton.
        if (UnityGraphicObjectPool.Singleton == null)
        {
            new UnityGraphicObjectPool();
            Gui.Assert(UnityGraphicObjectPool.Singleton != null);
        }
        lineMesh = UnityGraphicObjectPool.Singleton.GetOrCreateMesh(PrimitiveLayer.Index.Line);
        materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
        // Builds a strip of 4 segments, giving 10 vertices with two per station at x = 0, 0.25,
        // 0.5, 0.75 and 1. In each pair both vertices share a position; uv.x of +1 or -1 marks the
        // side and uv.y is the fraction along the strip. Segment i uses triangles (2i, 2i+3, 2i+1)
        // and (2i, 2i+2, 2i+3), so segment 0 gives 0,3,1 and 0,2,3. The largest index is 9, so the
        // modulo never alters a value.
        int segmentCount = 4;
        int vertexCount = 2 * (segmentCount + 1);
        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        int[] indices = new int[6 * segmentCount];
        for (int i = 0; i <= segmentCount; i++)
        {
            Vector3 vertex = new Vector3(i / (float)segmentCount, 0f, 0f);
            vertices[i * 2] = vertex;
            vertices[i * 2 + 1] = vertex;
            float y = i / (float)segmentCount;
            uv[i * 2] = new Vector2(1f, y);
            uv[i * 2 + 1] = new Vector2(-1f, y);
            if (i < segmentCount)
            {
                indices[i * 6] = i * 2 % vertexCount;
                indices[i * 6 + 1] = (i * 2 + 3) % vertexCount;
                indices[i * 6 + 2] = (i * 2 + 1) % vertexCount;
                indices[i * 6 + 3] = i * 2 % vertexCount;
                indices[i * 6 + 4] = (i * 2 + 2) % vertexCount;
                indices[i * 6 + 5] = (i * 2 + 3) % vertexCount;
            }
        }
        lineMesh.vertices = vertices;
        lineMesh.uv = uv;
        lineMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // The bounds are wide so the mesh is not culled, because its shared positions do not
        // describe where it is actually drawn.
        lineMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
    }
}
