using UnityEngine;

/// <summary>
/// Base of the primitives drawn as a mesh: a subclass builds the mesh in ComputeMesh when the
/// structure is dirty; the mesh is drawn at the transform's place with the tint, texture and
/// material registered.
/// </summary>
public abstract class AgePrimitiveMesh : AgePrimitive
{
    protected Mesh mesh;
    protected AgeMeshInfo meshInfo;
    protected AgeRenderDataId meshId;

    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        AgeRenderData renderData = AgeRenderManager.RenderData;
        if (renderData != null && cleanFlags.HasCleanFlag(AgeCleanFlags.RenderData))
        {
            renderData.Release(ref meshId);
        }
        base.CleanGUI(cleanFlags);
    }

    protected abstract void ComputeMesh();

    protected override void UpdateRenderData()
    {
        UpdatePositionAndSizeIfNeeded();
        if (DirtyStructure)
        {
            ComputeMesh();
            ResetDirtyStructure();
        }
        meshInfo.Mesh = mesh;
        meshInfo.Color = TintColor;
        meshInfo.TextureId = textureId;
        meshInfo.MaterialId = materialId;
        ComputeObjectToWorldMatrix(ref meshInfo.ObjectToWorldMatrix);
        AgeRenderData renderData = AgeRenderManager.RenderData;
        if (!meshId.IsValid)
        {
            meshId = renderData.ReserveMesh();
        }
        renderData.SetMeshInfo(meshId, meshInfo);
        base.UpdateRenderData();
    }

    protected override void DrawGUI()
    {
        if (mesh != null && meshId.IsValid)
        {
            AgeRenderManager.CommandBufferContainer.MainCommandBuffer.Draw(meshId, layerIndex.Index);
        }
    }
}
