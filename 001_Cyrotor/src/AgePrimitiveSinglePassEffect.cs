using System.Linq;
using UnityEngine;

/// <summary>
/// This primitive manages IAgeEffect implementation, the effect itself is drawn by the AgeRenderManager from a queue
/// of commands built at UpdateGUI. This primitive is responsible to push the effect and its hierarhcy into that queue
/// at UpdateGUI, in order to identify the actual drawing order.
/// The effect's push and pop are called into a CommandBufferContainer current using during the UpdateGUI. All command
/// in the associated AgeCommandBuffer  will be drawn before any other command of the same priority. This allow to apply
/// a logic of depth inside effects.
/// The Drawing order from grant-parent to its childs is control by the country order of the GameObject node in the
/// hierarchy. The first child will be drawn first.
/// </summary>
public class AgePrimitiveSinglePassEffect : AgePrimitiveEffect
{
    private IAgeEffect effect;

    public IAgeEffect Effect
    {
        get
        {
            if (effect == null)
            {
                effect = GetComponent<IAgeEffect>();
            }
            return effect;
        }
    }

    /// <summary>
    /// With an effect, children or the effect's own transform are drawn between Push and Pop so the
    /// effect wraps them; Pop only runs when Push returned true.
    /// </summary>
    public override void UpdateGUI()
    {
        // Prepare the command buffer context
        AgeCommandBuffer mainCommandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;

        // Get the effect component
        IAgeEffect effect = Effect;

        // If no effect, default to children
        if (this.effect == null)
        {
            ChildrenUpdateGUI();
        }
        else if (effect.Push(mainCommandBuffer))
        {
            // Determine whether the effect is to be drawn as is or at other position
            AgeTransform effectTransform = effect.EffectTransform;

            // Process children
            if (effectTransform == this.AgeTransform)
            {
                ChildrenUpdateGUI();
            }
            else
            {
                effectTransform.PrimitiveUpdateGUI();
            }

            effect.Pop(mainCommandBuffer);
        }
    }
}
