/*
 * Fills a ship design overview with the bound design's name, hull, size, role and up to two
 * optional bonuses, each with its own tooltip. Each slot item gets its slot, a 2D position
 * computed from the item, slot and index, the player's empire and this panel's game object. When a
 * design is bound and a loading indicator exists, a coroutine keeps the indicator visible until
 * the renderer reports slot dummy info ready for the current view, or until the panel hides.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class ShipDesignOverviewPanel : ShipDesignBasePanel
{
	public AgePrimitiveLabel TitleLabel;

	public AgeTransform LoadingInfo;

	public AgePrimitiveLabel NameLabel;

	public AgePrimitiveLabel HullLabel;

	public AgeTooltip HullTooltip;

	public AgePrimitiveLabel SizeLabel;

	public AgeTooltip SizeTooltip;

	public AgePrimitiveLabel RoleLabel;

	public AgeTooltip RoleTooltip;

	public AgeTransform Bonus1Group;

	public AgePrimitiveLabel Bonus1Label;

	public AgeTooltip Bonus1Tooltip;

	public AgeTransform Bonus2Group;

	public AgePrimitiveLabel Bonus2Label;

	public AgeTooltip Bonus2Tooltip;

	public override void BindShipDesign(GuiShipDesign guiShipDesign, bool allowChanges = true)
	{
		base.BindShipDesign(guiShipDesign, allowChanges);
		if (LoadingInfo != null)
		{
			UnityCoroutine.StartCoroutine(this, UpdateLoadingInfo(), Gui.CoroutineExceptionCb);
		}
	}

	protected override void Refresh()
	{
		// Without a design this returns before base.Refresh, so every label keeps whatever it
		// showed before.
		if (GuiShipDesign.ShipDesign == null)
		{
			return;
		}
		base.Refresh();
		NameLabel.Text = GuiShipDesign.GetFullTitle(NameLabel, false);
		HullLabel.Text = GuiShipDesign.GuiHull.Title;
		HullTooltip.Content = GuiShipDesign.GuiHull.Description;
		SizeLabel.Text = GuiShipDesign.ShipStatSizeProperty;
		SizeTooltip.Content = GuiShipDesign.ShipStatSizeTooltip;
		RoleLabel.Text = GuiShipDesign.ShipStatRoleProperty;
		RoleTooltip.Content = GuiShipDesign.ShipStatRoleTooltip;
		// A missing bonus only hides its group and leaves the old text in the label, so the group
		// must be hidden rather than left showing stale content.
		if (GuiShipDesign.HasShipStatBonus1)
		{
			Bonus1Group.Visible = true;
			Bonus1Label.Text = GuiShipDesign.ShipStatBonus1Property;
			Bonus1Tooltip.Content = GuiShipDesign.ShipStatBonus1Tooltip;
		}
		else
		{
			Bonus1Group.Visible = false;
		}
		if (GuiShipDesign.HasShipStatBonus2)
		{
			Bonus2Group.Visible = true;
			Bonus2Label.Text = GuiShipDesign.ShipStatBonus2Property;
			Bonus2Tooltip.Content = GuiShipDesign.ShipStatBonus2Tooltip;
		}
		else
		{
			Bonus2Group.Visible = false;
		}
	}

	protected override void RefreshSlotItem(AgeTransform item, GuiSlot guiSlot, int index)
	{
		base.RefreshSlotItem(item, guiSlot, index);
		ShipDesignOverviewSlotItem component = item.GetComponent<ShipDesignOverviewSlotItem>();
		if (component != null)
		{
			UnityEngine.Vector2 position = ComputeModuleSlotPosition2D(item, guiSlot.Slot, index);
			component.Bind(guiSlot, position, Gui.PlayerEmpire, base.gameObject);
		}
	}

    /// <summary>
    /// Runs in three waits. First it waits, with no time limit, for the panel to be shown. Then it
    /// waits for a non-negative view index and a renderer service with a target. Last it waits for
    /// that target's slot dummy info for the view. The later waits also end when the panel hides,
    /// and the indicator is hidden either way.
    /// </summary>
    private System.Collections.IEnumerator UpdateLoadingInfo()
    {
        LoadingInfo.Visible = true;
        LoadingInfo.StartAllModifiers(true, true);
        while (!base.Shown)
        {
            yield return null;
        }
        while (base.Shown && (currentViewIndex < 0 || shipDesignRendererService == null || shipDesignRendererService.Target == null))
        {
            yield return null;
        }
        // Shown is checked first, so if the previous loop ended because the panel hid, Target is
        // never read here.
        while (base.Shown && !shipDesignRendererService.Target.SlotDummyInfoReady(currentViewIndex))
        {
            yield return null;
        }
        LoadingInfo.Visible = false;
    }
}
