/*
 * Forwards each interaction state to every modifier on the direct children. In play mode it uses
 * the AgeTransform Children list. In edit mode it walks the child Transforms directly and reads
 * their AgeTransform, so it does not depend on that list.
 */
using UnityEngine;

[RequireComponent(typeof(AgeTransform))]
[ExecuteInEditMode]
public class AgeModifierInteractionPropagator : AgeModifier
{
	public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		if (Application.isPlaying)
		{
			for (int i = 0; i < this.AgeTransform.Children.Count; i++)
			{
				if (this.AgeTransform.Children[i].AgeModifiers != null)
				{
					for (int j = 0; j < this.AgeTransform.Children[i].AgeModifiers.Length; j++)
					{
						this.AgeTransform.Children[i].AgeModifiers[j].OnUpdateInteraction(state);
					}
				}
			}
		}
		else
		{
			foreach (Transform item in base.transform)
			{
				AgeTransform component = item.GetComponent<AgeTransform>();
				if (component.AgeModifiers != null)
				{
					for (int k = 0; k < component.AgeModifiers.Length; k++)
					{
						component.AgeModifiers[k].OnUpdateInteraction(state);
					}
				}
			}
		}
	}
}
