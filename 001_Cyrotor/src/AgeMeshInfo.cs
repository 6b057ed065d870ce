using UnityEngine;

/// <summary>
/// What the render data holds for a mesh primitive: the mesh, where it is drawn and with what.
/// </summary>
public struct AgeMeshInfo
{
    public enum MeshRenderingMode
    {
        Standard,
        DistanceField,
    }

    public Mesh Mesh;
    public Matrix4x4 ObjectToWorldMatrix;
    public Color Color;
    public AgeAssetDataId MaterialId;
    public AgeAssetDataId TextureId;
    public MeshRenderingMode RenderingMode;
}
