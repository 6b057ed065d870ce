/*
 * Shows a ship module's effects grouped by category. The target's ModuleCategory selects a
 * definition from the database, and each category in that definition becomes one group row built
 * from GroupPrefab. Bind keeps the provider in tmpTarget before refreshing, because the table
 * callback that fills each group receives only the row, the category and an index. When the
 * category has no definition, an error is logged and the rows are left untouched.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PanelFeatureModuleEffects : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IModuleEffectsProvider moduleEffectsProvider = this.target as IModuleEffectsProvider;
		if (moduleEffectsProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", new object[]
			{
				this.target
			});
			return;
		}
		this.tmpTarget = moduleEffectsProvider;
		this.RefreshTooltip(moduleEffectsProvider.ModuleCategory);
		base.AgeTransform.ArrangeChildren(false);
	}

	/// <summary>
	/// Looks up the definition keyed by the enum value's name. On a miss it logs an error and
	/// returns null, which RefreshTooltip treats as nothing to draw.
	/// </summary>
	private PanelFeatureModuleEffectsDefinition FindDefinition(ModuleCategory category)
	{
		PanelFeatureModuleEffectsDefinition result = null;
		IDatabase<PanelFeatureModuleEffectsDefinition> database = Databases.GetDatabase<PanelFeatureModuleEffectsDefinition>(false);
		if (!database.TryGetValue(new StaticString(category.ToString()), out result))
		{
			Gui.LogError("No PanelFeatureModuleEffectsDefinition available for {0}", new object[]
			{
				category
			});
		}
		return result;
	}

	private void RefreshTooltip(ModuleCategory moduleCategory)
	{
		PanelFeatureModuleEffectsDefinition panelFeatureModuleEffectsDefinition = this.FindDefinition(moduleCategory);
		if (panelFeatureModuleEffectsDefinition != null)
		{
			// Rows are reserved to match the category count before the array refresh passes each
			// category, in order, to RefreshGroup.
			base.AgeTransform.ReserveChildren(panelFeatureModuleEffectsDefinition.Categories.Length, this.GroupPrefab.transform, "Item");
			base.AgeTransform.RefreshChildrenArray<PanelFeatureModuleEffectsDefinition.Category>(panelFeatureModuleEffectsDefinition.Categories, new AgeTransform.RefreshTableItem<PanelFeatureModuleEffectsDefinition.Category>(this.RefreshGroup));
		}
	}

	/// <summary>
	/// Each row must carry a PanelFeatureModuleEffectsGroup, which receives its category and the
	/// provider held in tmpTarget.
	/// </summary>
	private void RefreshGroup(AgeTransform child, PanelFeatureModuleEffectsDefinition.Category category, int index)
	{
		PanelFeatureModuleEffectsGroup component = child.GetComponent<PanelFeatureModuleEffectsGroup>();
		Gui.AssertNotNull(component);
		component.Refresh(category, this.tmpTarget);
	}

	public Transform GroupPrefab;

	private IModuleEffectsProvider tmpTarget;
}
