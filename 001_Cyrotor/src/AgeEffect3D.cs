/*
 * Moves, rotates and scales whatever is rendered between its Push and Pop by pushing a matrix
 * context onto an AgeCommandBuffer. Push builds the matrix and keeps the returned id. Pop pops
 * that same id and resets it to invalid. The asserts require each Push to be matched by one Pop
 * before the next Push.
 */
using UnityEngine;

/// <summary>
/// Transform the screen
/// </summary>
[RequireComponent(typeof(AgeTransform))]
[RequireComponent(typeof(AgePrimitiveEffect))]
public class AgeEffect3D : AgeComponent, IAgeEffect
{
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2
    }

    public HorizontalAlignment HorizontalAlign;
    public VerticalAlignment VerticalAlign;

    public bool UseCustomOffset = true;
    public Vector3 Offset = Vector3.zero;
    public Vector3 Rotation = Vector3.zero;
    public Vector3 Scale = Vector3.one;

    private Matrix4x4 matrix = Matrix4x4.identity;
    private AgeTransform ageTransform;
    private AgeRenderDataId matrixContextId;

    #region IAgeEffect implementation
    /// <see cref="IAgeEffect"/>
    public virtual AgeTransform EffectTransform
    {
        get
        {
            if (ageTransform == null)
            {
                ageTransform = GetComponent<AgeTransform>();
            }
            return ageTransform;
        }
    }

    /// <see cref="IAgeEffect"/>
    public virtual bool Push(AgeCommandBuffer commandBuffer)
    {
        if (!isActiveAndEnabled)
            return false;

        Age.Assert(!matrixContextId.IsValid);

        Vector3 offset;
        if (UseCustomOffset)
        {
            offset = Offset;
        }
        else
        {
            // When no custom offset is used, each axis offset is the alignment's integer value
            // (Left/Top 0, Center 1, Right/Bottom 2) times 1/tan(half the field of view), divided
            // by that axis's diagonal projection entry. So Left or Top gives 0 on that axis, and
            // Right gives twice the Center offset.
            float fov = 1 / Mathf.Tan(EffectTransform.Screen.Camera.FieldOfView * Mathf.Deg2Rad * 0.5f);
            float projectionMatrixX = EffectTransform.Screen.Camera.ProjectionMatrix[0, 0];
            float projectionMatrixY = EffectTransform.Screen.Camera.ProjectionMatrix[1, 1];

            offset = Vector3.zero;
            offset.x = (int)HorizontalAlign * fov / projectionMatrixX;
            offset.y = (int)VerticalAlign * fov / projectionMatrixY;
        }

        var uToP = EffectTransform.Screen.PixelToUniformMatrix;
        // The TRS sits between the pixel-to-uniform matrix and its inverse. A pixel point is taken
        // to uniform space, offset, rotated and scaled there, then mapped back to pixels.
        matrix = uToP.inverse * Matrix4x4.TRS(offset, Quaternion.Euler(Rotation), Scale) * uToP;

        matrixContextId = commandBuffer.PushMatrixContext(matrix);
        return true;
    }

    /// <see cref="IAgeEffect"/>
    public virtual void Pop(AgeCommandBuffer commandBuffer)
    {
        Age.Assert(matrixContextId.IsValid);
        commandBuffer.PopMatrixContext(matrixContextId);
        matrixContextId = AgeRenderDataId.Invalid;
    }
    #endregion
}
