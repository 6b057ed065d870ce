/*
 * Fills one category group with a localized header, a table of value items and a label of special
 * capacities. The group starts hidden and becomes visible only when some item row or the specials
 * label ends up visible, so a category with nothing to show disappears. The provider sits in a
 * field only during the table refresh, because the row callback has no parameter for it.
 */
using UnityEngine;

public class PanelFeatureModuleEffectsGroup : GuiBehaviour
{
	public void Refresh(PanelFeatureModuleEffectsDefinition.Category category, IModuleEffectsProvider moduleEffectsProvider)
	{
		this.HeaderLabel.Text = Gui.Localize(category.Title);
		// Reset before the items run, because RefreshItem only ORs visibility into it.
		base.AgeTransform.Visible = false;
		if (category.Items != null)
		{
			this.RefreshItems(category.Items, moduleEffectsProvider);
			this.ItemTable.ArrangeChildren(false);
		}
		// A null descriptor array hides the specials group outright; a non-null one can still hide
		// it when the provider has none of those descriptors.
		this.SpecialCapacitiesGroup.AgeTransform.Visible = (category.SpecialDescriptors != null);
		if (this.SpecialCapacitiesGroup.AgeTransform.Visible)
		{
			this.SpecialCapacitiesGroup.Refresh(category.SpecialDescriptors, moduleEffectsProvider);
			base.AgeTransform.Visible |= this.SpecialCapacitiesGroup.AgeTransform.Visible;
		}
		if (base.AgeTransform.Visible)
		{
			base.AgeTransform.ArrangeChildren(false);
		}
	}

	private void RefreshItems(PanelFeatureModuleEffectsDefinition.Item[] items, IModuleEffectsProvider moduleEffectsProvider)
	{
		this.moduleEffectsProvider = moduleEffectsProvider;
		this.ItemTable.ReserveChildren(items.Length, this.ItemPrefab.transform, "Item");
		this.ItemTable.RefreshChildrenArray<PanelFeatureModuleEffectsDefinition.Item>(items, new AgeTransform.RefreshTableItem<PanelFeatureModuleEffectsDefinition.Item>(this.RefreshItem));
		this.moduleEffectsProvider = null;
	}

	private void RefreshItem(AgeTransform child, PanelFeatureModuleEffectsDefinition.Item item, int index)
	{
		PanelFeatureModuleEffectsItem component = child.GetComponent<PanelFeatureModuleEffectsItem>();
		Gui.AssertNotNull(component);
		component.Refresh(item, this.moduleEffectsProvider);
		// Any single visible row makes the whole group visible.
		this.AgeTransform.Visible |= child.Visible;
	}

	public AgePrimitiveLabel HeaderLabel;

	public Transform ItemPrefab;

	public AgeTransform ItemTable;

	public PanelFeatureModuleEffectsSpecialItems SpecialCapacitiesGroup;

	private IModuleEffectsProvider moduleEffectsProvider;
}
