/*
 * Renders a rotating mothership and its highlight quad as one carousel entry. Init takes the mesh,
 * material and a dash flag from the view's prefab, fetches the dash and encoded-mesh services,
 * creates the property blocks and encodes the mesh, so it must run before Update and Render.
 * Update advances the base highlight fade, spins the transform and writes the shader values that
 * RenderHighlight draws with, and Render draws the encoded dash mesh.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class ElectionCarouselMothership : ElectionCarouselContent
{
    /// <summary>
    /// Null while no Mothership is set.
    /// </summary>
    public ExploitedStarSystem ExploitedStarSystem
    {
        get
        {
            if (this.Mothership == null)
            {
                return null;
            }
            else
            {
                return this.Mothership.ExploitedStarSystem;
            }
        }
    }

    public Mothership Mothership { get; set; }

    public Mesh Mesh;
    public Material Material;

    /// <summary>
    /// Set in Init to the council's representative count and sent to the highlight shader as
    /// _HighlightSections.
    /// </summary>
    public float HighlighSections;

    private float currentRotationAngle;

    private DashRendererManager dashRendererManager;
    private EncodedMeshInTextureManager encodedMeshInTextureManager;

    private EncodedMeshInTextureManager.EncodedMesh encodedMesh;

    private MaterialPropertyBlock materialPropertyBlock;
    private bool dontDrawDiagonalUV = true;

    MaterialPropertyBlock highlightProperties;

    public override void Init()
    {
        Gui.AssertNotNull(this.Mothership);
        Gui.AssertNotNull(this.View);

        var mothershipMeshFilter = this.View.RenderingParams.MothershipPrefab.GetComponentInChildren<MeshFilter>();
        var dashMeshRenderer = this.View.RenderingParams.MothershipPrefab.GetComponentInChildren<DashedMeshRenderer>();
        this.Mesh = mothershipMeshFilter.sharedMesh;
        this.Material = this.View.RenderingParams.MothershipMat;
        this.dontDrawDiagonalUV = dashMeshRenderer.DontDrawDiagonalUV;

        // The services must be fetched before InitEncodedMeshIFN, which reads the encoded-mesh
        // manager.
        ExtractRendererService();
        // Each block is made only once, so a repeated Init keeps the existing ones.
        if (materialPropertyBlock == null)
        {
            materialPropertyBlock = UnityGraphicObjectPool.Singleton.GetOrCreateMaterialPropertyBlock();
        }
        if(highlightProperties == null)
        {
            highlightProperties = new MaterialPropertyBlock();
        }

        InitEncodedMeshIFN();

        var council = this.Mothership.GetCouncil();
        Gui.AssertNotNull(council);
        this.HighlighSections = council.RepresentativesCount;
    }

    public override void Clean()
    {
    }

    public override void Render()
    {

        // Nothing is drawn until Init has encoded the mesh and a material is set.
        if (this.encodedMesh != null && this.Material != null)
        {
            this.encodedMeshInTextureManager.FillMaterialPropertyBlock(this.materialPropertyBlock, encodedMesh);
            // The world matrix chains the object's transform, the uniform carousel Scale, then the
            // per-mothership TRS matrix.
            Matrix4x4 worldMatrix = transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one * this.Scale);
            worldMatrix = worldMatrix * this.View.RenderingParams.GetMothershipParameters(this.Mothership).TRSMatrix;
            // The mesh drawn is the dash mesh picked by the encoded mesh's DashMeshIndex, with the
            // property block filled just above.
            Graphics.DrawMesh(dashRendererManager.DashMeshes[encodedMesh.DashMeshIndex], worldMatrix, this.Material, this.View.RenderingParams.Layer, this.View.Camera, 0, materialPropertyBlock);
        }
    }

    public override void RenderHighlight()
    {
        
        // Uses the shader values last written by Update.
        Graphics.DrawMesh(this.View.RenderingParams.QuadMesh, this.transform.localToWorldMatrix, this.View.RenderingParams.PlanetHighlighMat, this.View.RenderingParams.Layer, this.View.Camera, 0, highlightProperties);
    }

    public override void Update()
    {
        // base.Update advances HighlightVisibility, which is written to _Visible below.
        base.Update();

        var mothershipRenderingParams = this.View.RenderingParams.GetMothershipParameters(this.Mothership);

        float highlightSize = mothershipRenderingParams.HighlightSize;
        Vector3 highlightOffset = mothershipRenderingParams.HighlightOffset;

        float rotationSpeed = mothershipRenderingParams.RotationSpeed;

        // The angle in degrees keeps growing without wrapping, and AngleAxis turns it about the
        // local Z axis.
        currentRotationAngle += Time.deltaTime * rotationSpeed;

        this.transform.localRotation = Quaternion.AngleAxis(currentRotationAngle, Vector3.forward);

        highlightProperties.SetFloat("_Visible", this.HighlightVisibility);
        highlightProperties.SetFloat("_HighlightSections", this.HighlighSections);
        highlightProperties.SetFloat("_Radius", highlightSize);
        highlightProperties.SetVector("_PlanetPosition", highlightOffset);
        // The shader gets the highlight offset as _PlanetPosition and this object's world position
        // as _SunPosition.
        highlightProperties.SetVector("_SunPosition", this.transform.position);
    }

    private void InitEncodedMeshIFN()
    {
        // Encodes at most once, and only when both a mesh and a material are set.
        if (this.Mesh != null && this.Material != null && this.encodedMesh == null)
        {
            this.encodedMesh = this.encodedMeshInTextureManager.GetOrCreateEncodedMesh(Mesh, this.dontDrawDiagonalUV);
        }
    }

    private void ExtractRendererService()
    {
        this.dashRendererManager = Cyrotor.Unity.Framework.Services.GetService<DashRendererManager>();
        this.encodedMeshInTextureManager = Cyrotor.Unity.Framework.Services.GetService<EncodedMeshInTextureManager>();
    }
}
