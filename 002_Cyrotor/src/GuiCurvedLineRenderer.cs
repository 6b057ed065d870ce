/*
 * Acts as the curved line service inside the GUI. Line creation, release, showing, hiding and
 * material lookups all go to one CurvedLineRenderer, built from Parameters on first use. When this
 * primitive draws, it reads the current matrix and color from the main command buffer and stores
 * them in a two-slot property block. It then refreshes the renderer's own command buffer and runs
 * it on this primitive's layer after applying those properties, so the lines follow the GUI
 * transform and tint.
 */
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class GuiCurvedLineRenderer : AgePrimitive, ICurvedLineRendererService, IService
{
    private static readonly string GuiMatrixMaterialPropertyName = "_GuiMatrix";

    private static readonly string GuiTintMaterialPropertyName = "_GuiTint";

    private static readonly int PropertyBlockCapacity = 2;

    // Parameters needed for a new curvedLineRenderer
    public CurvedLineRenderer.Parameters Parameters;

    private AgeMaterialPropertyBlock propertyBlock;

    private AgeMaterialPropertyId guiMatrixPropertyId;

    private AgeMaterialPropertyId guiTintPropertyId;

    // private curved line renderer object
    private CurvedLineRenderer curvedLineRenderer;

    private CurvedLineRenderer Renderer
    {
        get
        {
            // Init runs once, right after construction, before any line call reaches the renderer.
            if (curvedLineRenderer == null)
            {
                curvedLineRenderer = new CurvedLineRenderer(Parameters);
                curvedLineRenderer.Init();
            }
            return curvedLineRenderer;
        }
    }

    public CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        return Renderer.CreateLine(position0, handle0, position1, handle1, width, color0, color1, materialType);
    }

    public CurvedLineToRender CreateLine(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        return Renderer.CreateLine(position0, abscissa0, handle0, position1, abscissa1, handle1, width, color0, color1, materialType);
    }

    public void ReleaseLine(CurvedLineToRender lineToRender)
    {
        Renderer.ReleaseLine(lineToRender);
    }

    public void ShowLine(CurvedLineToRender lineToRender)
    {
        Renderer.ShowLine(lineToRender);
    }

    public void HideLine(CurvedLineToRender lineToRender)
    {
        Renderer.HideLine(lineToRender);
    }

    public int GetMaterialIndex(Material material)
    {
        return Renderer.GetMaterialIndex(material);
    }

    protected override void DrawGUI()
    {
        AgeCommandBuffer mainCommandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        Matrix4x4 matrix = mainCommandBuffer.ComputeCurrentMatrixContext();
        Color color = mainCommandBuffer.ComputeCurrentColorContext();

        if (propertyBlock == null)
        {
            // Sized for exactly the two properties added below.
            propertyBlock = new AgeMaterialPropertyBlock(PropertyBlockCapacity);
        }

        // The ids start invalid, so both properties are added once with neutral values and then
        // overwritten with the live values on every draw.
        if (!guiMatrixPropertyId.IsValid || !guiTintPropertyId.IsValid)
        {
            guiMatrixPropertyId = propertyBlock.AddMatrix(GuiMatrixMaterialPropertyName, Matrix4x4.identity);
            guiTintPropertyId = propertyBlock.AddColor(GuiTintMaterialPropertyName, Color.white);
        }

        propertyBlock.SetMatrix(guiMatrixPropertyId, matrix);
        propertyBlock.SetColor(guiTintPropertyId, color);

        Renderer.RefreshCommandBuffer(null);

        // Properties are applied before the line buffer executes so its draws use this frame's
        // matrix and tint.
        mainCommandBuffer.ApplyShaderProperties(propertyBlock, layerIndex.Index);
        mainCommandBuffer.ExecuteCommandBuffer(Renderer.CommandBuffer, layerIndex.Index);
    }
}
