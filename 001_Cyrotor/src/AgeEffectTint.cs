/*
 * Tints everything rendered between Push and Pop by pushing Tint as a color context onto the
 * command buffer and keeping the returned id. Pop pops that same id and resets it to invalid. The
 * asserts require each Push to be matched by one Pop before the next.
 */
using UnityEngine;


/// <summary>
/// Tints its parent rendering
/// </summary>
[RequireComponent(typeof(AgeTransform))]
[RequireComponent(typeof(AgePrimitiveEffect))]
public class AgeEffectTint : AgeComponent, IAgeEffect
{
    #region IAgeEffect implementation
    private AgeTransform ageTransform;
    private AgeRenderDataId colorContextId;

    public Color Tint = Color.white;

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
        // An inactive component pushes nothing and returns false.
        if (!isActiveAndEnabled)
            return false;

        Age.Assert(!colorContextId.IsValid);
        colorContextId = commandBuffer.PushColorContext(Tint);
        return true;
    }

    /// <see cref="IAgeEffect"/>
    public virtual void Pop(AgeCommandBuffer commandBuffer)
    {
        Age.Assert(colorContextId.IsValid);
        commandBuffer.PopColorContext(colorContextId);
        colorContextId = AgeRenderDataId.Invalid;
    }
    #endregion
}
