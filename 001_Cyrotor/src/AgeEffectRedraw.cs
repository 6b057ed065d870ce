using UnityEngine;

/// <summary>
/// Redraws its parent rendering.
/// Note: Redraw can be used to transforms parent rendering.
///       Try it out by attaching a sprite to an Age Effect Redraw object!
/// </summary>
[RequireComponent(typeof(AgeTransform))]
[RequireComponent(typeof(AgePrimitiveEffect))]
public class AgeEffectRedraw : AgeComponent, IAgeEffect
{
    public enum Unit
    {
        /// <summary>
        ///  Unit as in Photoshop or Unity's 2D Canvas.
        /// </summary>
        Pixel = 0,
        /// <summary>
        /// Default Unity unit for 3D stuff.
        /// Will be relative to the actual AgeEffect Gameobject position.
        /// </summary>
        Space3D
    }


    public Vector3 Offset = new Vector3();

    public Color Tint = Color.white;

    public Unit OffsetUnit = Unit.Space3D;

    /// <summary>
    /// Unlike the other effects, the transform here is serialized or assigned, not fetched from
    /// this object, so Space3D pushes need it set first.
    /// </summary>
    [SerializeField]
    private AgeTransform effectTransform;

    private AgeTransform ageTransform;

    private Matrix4x4 matrix = Matrix4x4.identity;
    private AgeRenderDataId matrixContextId;

    private AgeRenderDataId colorContextId;

    #region IAgeEffect implementation
    /// <see cref="IAgeEffect"/>
    public virtual AgeTransform EffectTransform
    {
        get
        {
            return effectTransform;
        }
        set
        {
            effectTransform = value;
        }
    }

    public virtual AgeTransform AgeTransform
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

        // Both ids must be invalid, so each Push needs a matching Pop first.
        Age.Assert(!matrixContextId.IsValid);
        Age.Assert(!colorContextId.IsValid);

        if (OffsetUnit == Unit.Space3D)
        {
            var uToP = EffectTransform.Screen.PixelToUniformMatrix;
            // Offset is applied in uniform space, then mapped back to pixels, so the same Offset
            // moves content relative to the screen size.
            matrix = uToP.inverse * Matrix4x4.TRS(Offset, Quaternion.identity, Vector3.one) * uToP;
        }
        else if (OffsetUnit == Unit.Pixel)
        {
            matrix = Matrix4x4.TRS(Offset, Quaternion.identity, Vector3.one);
        }
        else
        {
            // On an unknown unit the matrix from the previous Push is reused, since the field is
            // not reset.
            Age.LogError("Unsupported Space");
        }

        matrixContextId = commandBuffer.PushMatrixContext(matrix);
        colorContextId = commandBuffer.PushColorContext(Tint);
        return true;
    }

    /// <see cref="IAgeEffect"/>
    public virtual void Pop(AgeCommandBuffer commandBuffer)
    {
        Age.Assert(matrixContextId.IsValid);
        Age.Assert(colorContextId.IsValid);

        // Contexts are popped in reverse order of the push: colour first, then matrix.
        commandBuffer.PopColorContext(colorContextId);
        commandBuffer.PopMatrixContext(matrixContextId);
        matrixContextId = AgeRenderDataId.Invalid;
        colorContextId = AgeRenderDataId.Invalid;
    }
    #endregion
}
