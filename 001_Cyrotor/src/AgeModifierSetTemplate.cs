using UnityEngine;

/// <summary>
/// Modifier set template.
/// Contains data that can usually be shared between AgeModifierSet (run-time data such as references to AgePrimitives are not serialized).
/// </summary>
public class AgeModifierSetTemplate : ScriptableObject
{
	[SerializeField]
	private AgeModifierItem[] modifierItems;

	public AgeModifierItem[] ModifierItems
	{
		get
		{
			return modifierItems;
		}

		set
		{
			modifierItems = value;
		}
	}

	/// <summary>
	/// Copies clones of the set's items into the template. An empty or null source keeps the
	/// template's previous items.
	/// </summary>
	public void ApplyModifierSet( AgeModifierSet modifierSet )
	{
		if (modifierSet.ModifierItems != null && modifierSet.ModifierItems.Length > 0)
		{
			modifierItems = new AgeModifierItem[modifierSet.ModifierItems.Length];
			for (int i = 0; i < modifierItems.Length; i++)
			{
				modifierItems[i] = modifierSet.ModifierItems[i].Clone();
			}
		}
	}
}
