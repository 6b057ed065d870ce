/*
 * Base for screen GUI techniques, which supply the matrix a screen's GUI is drawn with and convert
 * points between camera and local space. Derived classes override ComputeGuiMatrix. The result is
 * cached in guiMatrix and recomputed on the first GuiMatrix read after DirtyMatrix is set. Push
 * puts that matrix on a command buffer and keeps the returned context id, and Pop hands that id
 * back, so each Push must be closed by its Pop before the next Push.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public abstract class AgeGuiTechnique : IAgeGuiTechnique
{
    [Serializable]
    public abstract class Settings
    {
        [FormerlySerializedAs("camera")]
        [SerializeField]
        public Camera Camera = null;

        [FormerlySerializedAs("screenRect")]
        [SerializeField]
        public Rect ScreenRect;
    }

    private Matrix4x4       guiMatrix;
    /// <summary>
    /// Holds the id from the latest Push; a second Push without a Pop overwrites it.
    /// </summary>
    private AgeRenderDataId matrixContext;

    public AgeGuiTechnique(AgeScreen screen, Settings settings)
    {
        Screen = screen;
    }

    public abstract Vector2 CameraToLocalPoint(Vector2 cameraPoint);
    public abstract Vector2 LocalToCameraPoint(Vector2 localPoint);

    // Parent Screen
    public AgeScreen    Screen { get; private set; }

    // dirty matrix section
    private bool        isMatrixDirty = true;
    public bool         DirtyMatrix
    {
        get { return isMatrixDirty; }
        // The flag is one-way here: assigning false is ignored, and only RefreshMatrix clears it.
        set
        {
            if (value == true)
            {
                isMatrixDirty = true;
            }
            // else do nothing
        }
    }
    public Matrix4x4    GuiMatrix
    {
        get
        {
            if (isMatrixDirty)
            {
                RefreshMatrix();
            }
            return guiMatrix;
        }
    }

    // Other Read only Matrix
    public virtual Matrix4x4 PixelToUniformMatrix
    {
        get
        {
            return Matrix4x4.identity;
        }
    }

    // Core Matrix computation
    public virtual Matrix4x4 ComputeGuiMatrix()
    {
        return Matrix4x4.identity;
    }

    // Matrix state section
    public void RefreshMatrix()
    {
        guiMatrix       = ComputeGuiMatrix();
        isMatrixDirty   = false;
    }

    public virtual void Push(AgeCommandBuffer commandBuffer)
    {
        matrixContext = commandBuffer.PushMatrixContext(GuiMatrix);
    }

    public virtual void Pop(AgeCommandBuffer commandBuffer)
    {
        commandBuffer.PopMatrixContext(matrixContext);
    }

    public virtual void DrawGizmos()
    {
        // By default we don't draw anything
    }
}
