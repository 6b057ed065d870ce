/*
 * Base slot item in the ship design editor. Bind sizes a square for the slot, centers it on the
 * given position and applies a module category filter. The slot is enabled when the filter is All,
 * when the slot has no restrictions, when one restriction matches the filter, or when an
 * unrecognized restriction is present, which is logged. Otherwise it is disabled.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ShipDesignBaseSlotItem : GuiBehaviour
{
	/// <summary>
	/// Large slots are drawn 1.3 times the standard width.
	/// </summary>
	public const float LargeSlotUpscale = 1.3f;

	public AgeTooltip SlotTooltip;

	protected GameObject client;

	private ShipDesignEditionPanel.ModuleCategoryFilter lastFilter;

	public GuiSlot GuiSlot { get; private set; }

	public void Bind(GuiSlot guiSlot, Vector2 position, GameObject client, object context, float standardWidth, ShipDesignEditionPanel.ModuleCategoryFilter filter)
	{
		this.client = client;
		this.GuiSlot = guiSlot;
		float upscale = 1f;
		if (guiSlot.Slot.Definition.IsLargeSlot)
		{
			upscale = ShipDesignBaseSlotItem.LargeSlotUpscale;
		}
		// For example, a standard width of 40 at factor 1 gives 40, or 52 for a large slot. The
		// position is the center, so X becomes position.x - 26.
		float slotSize = standardWidth * AgeUtils.CurrentUpscaleFactor() * upscale;
		base.AgeTransform.Width = slotSize;
		base.AgeTransform.Height = slotSize;
		base.AgeTransform.X = position.x - 0.5f * base.AgeTransform.Width;
		base.AgeTransform.Y = position.y - 0.5f * base.AgeTransform.Height;
		// The filter is applied after GuiSlot is set, so the refresh actually runs.
		this.SetCurrentFilter(filter);
	}

	public virtual void Unbind()
	{
		this.lastFilter = ShipDesignEditionPanel.ModuleCategoryFilter.All;
		this.client = null;
		this.GuiSlot = null;
		this.SlotTooltip.ReleaseData();
	}

	public void SetCurrentFilter(ShipDesignEditionPanel.ModuleCategoryFilter moduleCategory)
	{
		this.lastFilter = moduleCategory;
		// Before Bind, GuiSlot is null, so the filter is only stored here and applied later by
		// Bind.
		if (this.GuiSlot != null)
		{
			this.RefreshCurrentFilter();
		}
	}

	protected void RefreshCurrentFilter()
	{
		if (this.lastFilter == ShipDesignEditionPanel.ModuleCategoryFilter.All)
		{
			base.AgeTransform.Enable = true;
			return;
		}
		// The slot starts disabled. Each branch below that matches the filter enables it and
		// returns at once.
		base.AgeTransform.Enable = false;
		bool hasUnknownCategory = false;
		ModuleCategory[] restrictedModuleCategories = this.GuiSlot.Slot.Definition.RestrictedModuleCategories;
		if (restrictedModuleCategories == null)
		{
			base.AgeTransform.Enable = true;
			return;
		}
		for (int i = 0; i < restrictedModuleCategories.Length; i++)
		{
			switch (restrictedModuleCategories[i])
			{
			// The Weapon filter matches both Weapon and Destruction restrictions.
			case ModuleCategory.Weapon:
			case ModuleCategory.Destruction:
				if (this.lastFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Weapon)
				{
					base.AgeTransform.Enable = true;
					return;
				}
				break;
			case ModuleCategory.Defense:
				if (this.lastFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Defense)
				{
					base.AgeTransform.Enable = true;
					return;
				}
				break;
			case ModuleCategory.Support:
				if (this.lastFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Support)
				{
					base.AgeTransform.Enable = true;
					return;
				}
				break;
			case ModuleCategory.Squadron:
				if (this.lastFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Squadron)
				{
					base.AgeTransform.Enable = true;
					return;
				}
				break;
			// An unknown category is only flagged and the loop goes on, so a later matching
			// category still returns enabled without a warning.
			default:
				hasUnknownCategory = true;
				break;
			}
		}
		if (hasUnknownCategory)
		{
			// The names are joined with trailing spaces so the message reads [ A B ].
			string categoryNames = string.Empty;
			for (int j = 0; j < restrictedModuleCategories.Length; j++)
			{
				categoryNames = categoryNames + restrictedModuleCategories[j] + " ";
			}
			Gui.LogWarning("[ShipDesignSlotItem] Module restriction [ {0}] for Slot {1} could not be recognized. Slot enabled by default...", new object[]
			{
				categoryNames,
				this.GuiSlot.Slot.Definition.Name
			});
			base.AgeTransform.Enable = true;
		}
	}
}
