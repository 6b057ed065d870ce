/*
 * Drives the ship design editor: it binds a working copy of a design (new, editable or read-only),
 * lets the player fill its slots by dragging modules or auto-equipping, and keeps stats, costs and
 * external buttons in step with it. BindShipDesign builds a fresh ShipDesign tied to a phantom
 * garrison, copies the base design into it unless creating, and hands it to the base panel as
 * GuiShipDesign. Edits go through AddModuleToSlot and RemoveModuleFromSlot, which refresh the
 * design, re-evaluate IsDesignModified and set Dirty so Refresh redraws the panel. The Verify
 * methods read CurrentMode and IsDesignModified to set button states, and ApplyShipDesign posts an
 * order built from the working copy. Load must run before binding, since binding asserts on the
 * audio services it fetches.
 */
using Cyrotor.Extensions;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

/// <summary>
/// Implements IDragDropClient so the drag window calls back ApplyDrop or OnDragDropCancelled after
/// a drag started by OnModuleItemDragStarted or OnSlotItemDragStarted.
/// </summary>
public class ShipDesignEditionPanel : ShipDesignBasePanel, IDragDropClient
{
	/// <summary>
	/// Creation is chosen when no base design is bound, Edition when one is bound and changes are
	/// allowed, ReadOnly when changes are not allowed; most visibility and enable decisions branch
	/// on this value.
	/// </summary>
	public enum Mode
	{
		Creation,

		Edition,

		ReadOnly
	}

	/// <summary>
	/// The value is cast straight from the radio group selection index in OnModuleCategorySwitchCb,
	/// so member order must match the order of the category buttons. Weapon also admits Destruction
	/// modules (see CanShowModule).
	/// </summary>
	public enum ModuleCategoryFilter
	{
		All,

		Weapon,

		Defense,

		Support,

		Squadron
	}

	/// <summary>
	/// Applied as the name field's maximum length in Load.
	/// </summary>
	public const int ShipDesignMaximumNameLength = 20;

	/// <summary>
	/// Flag passed to prerequisite checks for hulls, roles and modules when deciding what the
	/// editor offers.
	/// </summary>
	public static StaticString FlagEdition = new StaticString("Edition");

	/// <summary>
	/// When a module's failed prerequisite check reports this flag, the module is still listed,
	/// carrying its failure infos, instead of hidden.
	/// </summary>
	public static StaticString FlagDisable = new StaticString("Disable");

	public static StaticString FlagDiscard = new StaticString("Discard");

	/// <summary>
	/// A design carrying this tag shows no construction cost group.
	/// </summary>
	public static StaticString FlagHideConstructionCost = new StaticString("HideConstructionCost");

	/// <summary>
	/// Target property names matched in FillPenetrationValues to decide which of the two factors a
	/// weapon modifier sets.
	/// </summary>
	public static StaticString ShieldPenetrationFactor = new StaticString("ShieldPenetrationFactor");

	public static StaticString HullPlatingPenetrationFactor = new StaticString("HullPlatingPenetrationFactor");

	/// <summary>
	/// Sound types paired with a "CategoryModule" plus category name when a module is equipped or
	/// removed.
	/// </summary>
	public static StaticString OnEquipModuleSoundType = new StaticString("OnEquipModule");

	public static StaticString OnUnequipModuleSoundType = new StaticString("OnUnequipModule");

	/// <summary>
	/// Prefab instantiated for each entry of the filtered module list in RefreshAvailableModules.
	/// </summary>
	public Transform ShipDesignModulePrefab;

	public AgeTransform TopLeftTable;

	public AgeTransform TopLeftTableMainContent;

	public AgeTransform CharacteristicsTable;

	public AgeControlTextField NameTextField;

	public GuiReadOnlyModifier NameTextFieldReadOnlyModifier;

	public AgeControlDropList HullDropList;

	public AgeTooltip HullDropListTooltip;

	public AgePrimitiveLabel HullLabel;

	public AgeTooltip HullLabelTooltip;

	public AgePrimitiveLabel SizeLabel;

	public AgeTooltip SizeLabelTooltip;

	public AgePrimitiveLabel SizeModuleMultiplierLabel;

	public AgeTooltip SizeModuleMultiplierLabelTooltip;

	public AgePrimitiveLabel RoleLabel;

	public AgeTooltip RoleLabelTooltip;

	public AgeTransform BonusesGroup;

	public AgePrimitiveLabel Bonus1Label;

	public AgeTooltip Bonus1LabelTooltip;

	public AgePrimitiveLabel Bonus2Label;

	public AgeTooltip Bonus2LabelTooltip;

	public AgeTransform CostsTable;

	/// <summary>
	/// Used for the sorted strategic construction and upgrade costs; the large prefab below holds
	/// the main industry and essence costs.
	/// </summary>
	public Transform ResourceItemPrefab;

	public Transform ResourceItemLargePrefab;

	public AgeTransform ConstructionCostGroup;

	public AgePrimitiveLabel ConstructionCostTitle;

	public AgeTransform ConstructionCostMainGroup;

	public AgeTransform ConstructionCostStrategyGroup;

	public AgeTransform UpgradeCostGroup;

	public AgePrimitiveLabel UpgradeCostTitle;

	/// <summary>
	/// Shows the EmpireMoney part of the retrofit cost, which RefreshCosts pulls out of the list
	/// before the rest are laid out.
	/// </summary>
	public ShipDesignResourceItem UpgradeCostDust;

	public AgeTransform UpgradeCostStrategyGroup;

	public AgePrimitiveLabel UpkeepLabel;

	public AgeTooltip UpkeepTooltip;

	public ResourcesPanel EmpireResourcesPanel;

	public AgePrimitiveLabel EmpireMoneyLabel;

	public AgePrimitiveLabel ArksVisualNoticeLabel;

	public AgeTransform ModulesGroup;

	public GuiRadioGroup ModuleCategoriesGroup;

	public AgeControlScrollView ModulesScrollView;

	public AgeTransform ModulesTable;

	/// <summary>
	/// When off, each module family lists only its highest displayable level; see
	/// RebuildListOfAvailableModules.
	/// </summary>
	public AgeControlToggle ShowObsoleteModulesToggle;

	public AgeTransform StatisticsTable;

	public RepartitionHorizontalGauge OffensiveBalanceGauge;

	public RepartitionHorizontalGauge DefensiveBalanceGauge;

	public AgeTransform RangeEfficienciesTable;

	public AgePrimitiveLabel LongRangeEfficiencyLabel;

	public AgePrimitiveLabel MediumRangeEfficiencyLabel;

	public AgePrimitiveLabel ShortRangeEfficiencyLabel;

	/// <summary>
	/// Its state drives ShowOrHide on each entry of DetailedStatsPanels.
	/// </summary>
	public AgeControlToggle ShowDetailedStatsToggle;

	public AgePrimitiveLabel ShowDetailedStatsTitle;

	public GuiPanel[] DetailedStatsPanels;

	/// <summary>
	/// In mothership designs the four power labels show a range such as "12-30", built in
	/// RefreshOffensiveAndDefensiveStats.
	/// </summary>
	public AgePrimitiveLabel KineticPowerLabel;

	public AgeTooltip KineticPowerTooltip;

	public AgePrimitiveLabel MissilePowerLabel;

	public AgeTooltip MissilePowerTooltip;

	public AgePrimitiveLabel LaserPowerLabel;

	public AgeTooltip LaserPowerTooltip;

	public AgePrimitiveLabel BeamPowerLabel;

	public AgeTooltip BeamPowerTooltip;

	public AgePrimitiveLabel FighterCountLabel;

	public AgePrimitiveLabel BomberCountLabel;

	public AgePrimitiveLabel PlatingHealthBonusLabel;

	public AgePrimitiveLabel PlatingAbsorptionLabel;

	public AgeTooltip PlatingAbsorptionTooltip;

	public AgePrimitiveLabel ShieldCapacityLabel;

	public AgePrimitiveLabel ShieldAbsorptionLabel;

	public AgeTooltip ShieldAbsorptionTooltip;

	public AgePrimitiveLabel LongRangeDPSLabel;

	public AgePrimitiveLabel MediumRangeDPSLabel;

	public AgePrimitiveLabel ShortRangeDPSLabel;



	/// <summary>
	/// Raised on every assignment to IsDesignModified that has subscribers, even when the stored
	/// value does not change.
	/// </summary>
	public event EventHandler OnDesignModified;

	/// <summary>
	/// Set only by OnPlayerEmpireChanged; BindShipDesign calls GetAgency on it without a check, so
	/// it must be set before binding.
	/// </summary>
	public Empire InspectedEmpire { get; private set; }

	/// <summary>
	/// When set, ApplyShipDesign creates and applies the design to this ship, the apply buttons
	/// check retrofit rules, construction costs are hidden, and a hero ship's skills are added to
	/// the working copy.
	/// </summary>
	public GuiShip GuiShip { get; set; }

	/// <summary>
	/// The design being edited or viewed; the panel does not edit it but copies it into a new
	/// working design held in GuiShipDesign, and compares against it for modification and retrofit
	/// costs.
	/// </summary>
	public GuiShipDesign BaseGuiShipDesign { get; set; }

	public Mode CurrentMode;

	public bool IsDesignNameValid;

	public ModuleCategoryFilter CurrentModuleCategoryFilter { get; set; }

	/// <summary>
	/// Setting true in Edition or ReadOnly does not store true directly: it compares the module of
	/// each base slot with the working slot at the same index and stores true only if one differs,
	/// so undoing a change by hand clears the flag. For example, equipping a module and removing it
	/// again leaves the flag false. Setting false, or any value in Creation, is stored as given. If
	/// BaseGuiShipDesign is null in those modes, the stored value is left as it was.
	/// </summary>
	public bool IsDesignModified
	{
		get
		{
			return this.isDesignModified;
		}
		set
		{
			if (value && this.CurrentMode != Mode.Creation)
			{
				if (this.BaseGuiShipDesign != null)
				{
					bool slotChanged = false;
					// Indexes the working layout with the base layout's slot count, so both must
					// list their slots in the same order with at least as many working slots.
					for (int i = 0; i < this.BaseGuiShipDesign.ShipDesign.Layout.Slots.Count; i++)
					{
						if (this.BaseGuiShipDesign.ShipDesign.Layout.Slots[i].ModuleDefinition != this.GuiShipDesign.ShipDesign.Layout.Slots[i].ModuleDefinition)
						{
							slotChanged = true;
							break;
						}
					}
					if (slotChanged)
					{
						this.isDesignModified = true;
					}
					else
					{
						this.isDesignModified = false;
					}
				}
			}
			else
			{
				this.isDesignModified = value;
			}
			if (this.OnDesignModified != null)
			{
				this.OnDesignModified(this, new EventArgs());
			}
		}
	}



	/// <summary>
	/// A null slot source means the drag began in the module list, and the module is placed only if
	/// it landed on a slot. A slot source goes to ApplyDropDraggedFromSlotItem even when the
	/// destination is null, which there means removal. The shared dragged-item state is cleared
	/// afterwards and slot items are rebound from current data.
	/// </summary>
	void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
	{
		ShipDesignEditionSlotItem destinationSlotItem = dragDropTarget as ShipDesignEditionSlotItem;
		ShipDesignEditionSlotItem component = this.dragDropWindow.ShipDesignModuleDraggedItem.SourceItem as ShipDesignEditionSlotItem;
		if (component == null)
		{
			if (destinationSlotItem != null)
			{
				this.ApplyDropDraggedFromModuleItem(destinationSlotItem);
			}
		}
		else
		{
			this.ApplyDropDraggedFromSlotItem(destinationSlotItem, component);
		}
		this.dragDropWindow.ShipDesignModuleDraggedItem.SourceItem = null;
		this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule = null;
		this.dragDropWindow.ShipDesignModuleDraggedItem.EditedShipDesign = null;
		this.RefreshShipSlots();
	}

	/// <summary>
	/// Clears the dragged module and edited design and redraws the slots; the design itself is left
	/// unchanged.
	/// </summary>
	void IDragDropClient.OnDragDropCancelled()
	{
		this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule = null;
		this.dragDropWindow.ShipDesignModuleDraggedItem.EditedShipDesign = null;
		this.RefreshShipSlots();
	}

	/// <summary>
	/// Caches weak references to the audio services that Load/UnloadHullSoundBank assert on, builds
	/// the per-family module lists from the database, fetches the drag window and reads the
	/// penetration factors quoted in the power tooltips. The localized default name is stored here
	/// and compared against later to detect an untouched name field.
	/// </summary>
	public override void Load()
	{
		base.Load();
		this.audioModuleService = Services.GetServiceWeakRef<IAudioModulesService>();
		this.audioService = Services.GetServiceWeakRef<IAudioService>();
		this.NameTextField.TextMaxLength = ShipDesignEditionPanel.ShipDesignMaximumNameLength;
		this.nameTextFieldDefaultValue = Gui.Localize("%ShipDesignEnterNewShipDesignNameTitle");
		this.NameTextField.OnResetInteraction();
		this.ModuleCategoriesGroup.Load();
		this.CreateGuiModulesByFamilies();
		this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
		// Each call reads the ClassModuleWeapon descriptor for one damage type; a factor stays 0
		// if its descriptor or modifier is absent.
		this.FillPenetrationValues(ref this.kineticShieldPenetrationFactor, ref this.kineticHullPlatingPenetrationFactor, "Kinetic");
		this.FillPenetrationValues(ref this.missileShieldPenetrationFactor, ref this.missileHullPlatingPenetrationFactor, "Missile");
		this.FillPenetrationValues(ref this.laserShieldPenetrationFactor, ref this.laserHullPlatingPenetrationFactor, "Laser");
		this.FillPenetrationValues(ref this.beamShieldPenetrationFactor, ref this.beamHullPlatingPenetrationFactor, "Beam");
	}

	/// <summary>
	/// Unbinds every module item before clearing the family lists they were bound to, then drops
	/// the service references before the base unload.
	/// </summary>
	public override void Unload()
	{
		this.dragDropWindow = null;
		foreach (ShipDesignModuleItem shipDesignModuleItem in this.ModulesTable.GetChildren<ShipDesignModuleItem>(true))
		{
			shipDesignModuleItem.Unbind();
		}
		this.guiEditionModulesByFamilies.Clear();
		this.audioModuleService = null;
		this.audioService = null;
		base.Unload();
	}

	/// <summary>
	/// The client argument is not read; the ship is set before BindShipDesign so hero skills reach
	/// the working copy.
	/// </summary>
	public void BindShipAndShipDesign(GameObject client, GuiShip guiShip, GuiShipDesign baseGuiShipDesign, bool allowChanges = true)
	{
		this.GuiShip = guiShip;
		this.BindShipDesign(baseGuiShipDesign, allowChanges);
	}

	/// <summary>
	/// Builds a fresh working design rather than editing the base: a new ShipDesign is created,
	/// bound to a phantom garrison, filled from the base model unless in Creation, given the hero's
	/// ship skills and the mothership descriptor where needed, then wrapped in a new GuiShipDesign
	/// for the base panel. Afterwards the name field, the hull drop list (Creation only) and the
	/// hull sound bank are set up and the modified flag reset. Unbind releases what this creates.
	/// </summary>
	public override void BindShipDesign(GuiShipDesign baseGuiShipDesign, bool allowChanges = true)
	{
		this.BaseGuiShipDesign = baseGuiShipDesign;
		if (allowChanges)
		{
			// With changes allowed, a null base design means a new design (Creation) and any other
			// means Edition.
			this.CurrentMode = ((this.BaseGuiShipDesign == null) ? ShipDesignEditionPanel.Mode.Creation : (this.CurrentMode = ShipDesignEditionPanel.Mode.Edition));
		}
		else
		{
			this.CurrentMode = ShipDesignEditionPanel.Mode.ReadOnly;
		}
		// The working design starts empty with an invalid model and a zero GUID; it is the object
		// every edit in this panel changes.
		ShipDesign shipDesign = this.departmentOfDefense.CreateShipDesign(GameEntityGUID.Zero, ShipDesign.ModelInvalid, 0U);
		// Undone in Unbind through UnbindShipFromPhantomGarrison.
		this.departmentOfDefense.BindShipToPhantomGarrison(shipDesign.Ship, false);
		if (this.CurrentMode == ShipDesignEditionPanel.Mode.Edition || this.CurrentMode == ShipDesignEditionPanel.Mode.ReadOnly)
		{
			// Copies the base model into the working design, so edits in this panel leave the base
			// design untouched.
			shipDesign.BuildShipDesignFromModel(this.BaseGuiShipDesign.ShipDesign);
		}
		// Hero ship skills are added to the working ship so the stats shown include them; Refresh
		// applies the new descriptors.
		HeroShip heroShip = (this.GuiShip != null) ? (this.GuiShip.Ship as HeroShip) : null;
		if (heroShip != null)
		{
			Hero hero = heroShip.Hero;
			List<SimulationDescriptor> shipSkillDescriptors = hero.GetShipSkillDescriptors();
			for (int i = 0; i < shipSkillDescriptors.Count; i++)
			{
				shipDesign.Ship.AddDescriptor(shipSkillDescriptors[i], false);
			}
			shipDesign.Ship.Refresh(false);
		}
		// A mothership design whose ship lacks the Mothership class tag gets that descriptor from
		// the database; if it cannot be found an error is logged and binding continues without it.
		if (shipDesign.IsMothershipDesign && !shipDesign.Ship.GetTags().Contains(Mothership.SimulationClass))
		{
			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			Game.AssertNotNull<IDatabase<SimulationDescriptor>>(database);
			SimulationDescriptor descriptor;
			if (database.TryGetValue(Mothership.SimulationClass, out descriptor))
			{
				shipDesign.Ship.AddDescriptor(descriptor, false);
				shipDesign.Ship.Refresh(false);
			}
			else
			{
				Diagnostics.LogError(Diagnostics.Flags.Data, "The descriptor '{0}' cannot be found in the database", new object[]
				{
					Mothership.SimulationClass
				});
			}
		}
		// From here on GuiShipDesign is the working copy, distinct from BaseGuiShipDesign.
		base.BindShipDesign(new GuiShipDesign(shipDesign), allowChanges);
		this.InitializeNameTextField();
		if (this.CurrentMode == ShipDesignEditionPanel.Mode.Creation)
		{
			this.InitializeHullDropList();
		}
		this.LoadHullSoundBank();
		// In Edition the value false is stored directly, so the panel starts unmodified in every
		// mode.
		this.IsDesignModified = false;
		this.EmpireResourcesPanel.Bind(this.InspectedEmpire, this.InspectedEmpire.GetAgency<DepartmentOfTheTreasury>());
		// The module list is interactive only when changes are allowed; RefreshAvailableModules
		// later sets the same flag from CurrentMode.
		this.ModulesTable.Enable = allowChanges;
		if (this.ArksVisualNoticeLabel != null)
		{
			// The arks notice shows only for mothership designs.
			this.ArksVisualNoticeLabel.Visible = (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign != null && this.GuiShipDesign.ShipDesign.IsMothershipDesign);
		}
	}

	/// <summary>
	/// Undoes BindShipDesign: the sound bank is unloaded while GuiShipDesign still has its hull,
	/// the working ship leaves the phantom garrison and is released, module items are unbound, then
	/// the base unbind runs before the ship and base design references are cleared.
	/// </summary>
	public override void Unbind()
	{
		this.EmpireResourcesPanel.Unbind();
		this.UnloadHullSoundBank();
		if (this.GuiShipDesign != null)
		{
			if (this.departmentOfDefense != null)
			{
				this.departmentOfDefense.UnbindShipFromPhantomGarrison(this.GuiShipDesign.ShipDesign.Ship, false);
			}
			this.GuiShipDesign.ReleaseShipDesign();
		}
		foreach (AgeTransform child in this.ModulesTable.Children)
		{
			child.GetComponent<ShipDesignModuleItem>().Unbind();
		}
		base.Unbind();
		this.GuiShip = null;
		this.BaseGuiShipDesign = null;
	}

	/// <summary>
	/// With a ship bound, posts an order that creates the design and applies it to that ship;
	/// otherwise posts an order that only creates the design. The working design goes into both
	/// orders, and eventHandler is handed to PostOrder with the order.
	/// </summary>
	public void ApplyShipDesign(EventHandler<TicketRaisedEventArgs> eventHandler)
	{
		if (this.GuiShip != null)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Cyrotor.Unity.Game.Orders.Order order = new OrderCreateAndApplyShipDesign(this.InspectedEmpire.Index, this.GuiShipDesign.ShipDesign, this.GuiShip.Ship);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, eventHandler);
		}
		else
		{
			PlayerController playerController = Gui.GetActivePlayerController();
			Cyrotor.Unity.Game.Orders.Order createDesignOrder = new OrderCreateShipDesign(this.InspectedEmpire.Index, this.GuiShipDesign.ShipDesign, true);
			Ticket createDesignTicket;
			playerController.PostOrder(createDesignOrder, out createDesignTicket, eventHandler);
		}
	}

	/// <summary>
	/// Lets the design fill its own slots. Only a positive count of placed modules refreshes the
	/// slot items and marks the design modified, so a run placing nothing changes no panel state.
	/// The setter then compares with the base, so auto-placing exactly the base modules leaves an
	/// Edition design unmodified.
	/// </summary>
	public void AutoDesign()
	{
		if (this.GuiShipDesign == null || this.GuiShipDesign.ShipDesign == null)
		{
			return;
		}
		int placedModuleCount = this.GuiShipDesign.ShipDesign.AutoDesign();
		if (placedModuleCount > 0)
		{
			for (int i = 0; i < this.GuiShipDesign.GuiSlots.Count; i++)
			{
				this.GuiShipDesign.GuiSlots[i].ForceRefreshModule();
			}
			this.IsDesignModified = true;
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Restores the working design from the base design; BaseGuiShipDesign must not be null here,
	/// which holds in Edition, the only mode whose reset button VerifyResetAndExplain shows.
	/// </summary>
	public void ResetShipDesign()
	{
		if (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign != null)
		{
			this.GuiShipDesign.ResetShipDesign(this.BaseGuiShipDesign.ShipDesign);
			this.IsDesignModified = false;
			this.Dirty = true;
		}
	}

	/// <summary>
	/// The button shows only in Edition and is enabled only when the design is modified; otherwise
	/// its tooltip explains the DesignUnchanged failure.
	/// </summary>
	public void VerifyResetAndExplain(AgeControlButton resetButton)
	{
		resetButton.Visible = (this.CurrentMode == ShipDesignEditionPanel.Mode.Edition);
		if (resetButton.Visible)
		{
			string staticString = string.Empty;
			if (!this.IsDesignModified)
			{
				staticString = "DesignUnchanged";
			}
			resetButton.Enable = string.IsNullOrEmpty(staticString);
			AgeTooltip ageTooltip = resetButton.AgeTransform.AgeTooltip;
			if (string.IsNullOrEmpty(staticString))
			{
				resetButton.Enable = true;
				ageTooltip.Content = "%ShipDesignResetDesignDescription";
			}
			else
			{
				resetButton.Enable = false;
				ageTooltip.Content = Gui.FormatFailure("%ShipDesignResetDesignDescription", staticString, null, null, null);
			}
		}
	}

	/// <summary>
	/// Apply and Upgrade share their checks through RefreshApplyButtonAndExplain and differ only in
	/// the localization key prefix.
	/// </summary>
	public void VerifyApplyAndExplain(AgeControlButton applyButton)
	{
		applyButton.Visible = (this.CurrentMode == ShipDesignEditionPanel.Mode.Edition);
		if (applyButton.Visible)
		{
			this.RefreshApplyButtonAndExplain(applyButton, "ShipDesignApplyDesign");
		}
	}

	public void VerifyUpgradeAndExplain(AgeControlButton upgradeButton)
	{
		upgradeButton.Visible = (this.CurrentMode == ShipDesignEditionPanel.Mode.Edition);
		if (upgradeButton.Visible)
		{
			this.RefreshApplyButtonAndExplain(upgradeButton, "ShipDesignUpgradeShip");
		}
	}

	/// <summary>
	/// Checks in order and reports only the first failure: empty or default name, name already
	/// used, no hull, invalid design, unchanged design. A design with a fresh name but no hull
	/// reports DesignMissingHull even though it is also invalid. With no failure the button still
	/// stays disabled until the client state is ready.
	/// </summary>
	public void VerifyCreateAndExplain(AgeControlButton createButton)
	{
		createButton.Visible = (this.CurrentMode == ShipDesignEditionPanel.Mode.Creation);
		if (createButton.Visible)
		{
			string staticString = string.Empty;
			// A name made only of spaces counts as empty, and so does the untouched default prompt
			// text.
			if (this.NameTextField.Label.Text.Trim().Length == 0 || this.NameTextField.Label.Text == this.nameTextFieldDefaultValue)
			{
				staticString = "DesignNameEmpty";
			}
			else if (this.IsShipDesignNameAlreadyUsed())
			{
				staticString = "DesignNameAlreadyUsed";
			}
			else if (this.GuiShipDesign.ShipDesign.Hull == null)
			{
				staticString = "DesignMissingHull";
			}
			else if (!this.GuiShipDesign.ShipDesign.IsValid)
			{
				staticString = "DesignInvalid";
			}
			else if (!this.IsDesignModified)
			{
				staticString = "DesignUnchanged";
			}
			AgeTooltip ageTooltip = createButton.AgeTransform.AgeTooltip;
			if (string.IsNullOrEmpty(staticString))
			{
				createButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
				ageTooltip.Content = "%ShipDesignCreateDesignDescription";
			}
			else
			{
				createButton.Enable = false;
				ageTooltip.Content = Gui.FormatFailure("%ShipDesignCreateDesignDescription", staticString, null, null, null);
			}
		}
	}

	/// <summary>
	/// Visible in Creation and Edition; enabled only once the working design has both a hull and a
	/// role, otherwise the tooltip carries the invalid-design failure.
	/// </summary>
	public void VerifyAutoAndExplain(AgeControlButton autoButton)
	{
		autoButton.Visible = (this.CurrentMode != ShipDesignEditionPanel.Mode.ReadOnly);
		autoButton.Enable = (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign != null && this.GuiShipDesign.ShipDesign.Hull != null && this.GuiShipDesign.ShipDesign.Role != null);
		AgeTooltip ageTooltip = autoButton.AgeTransform.AgeTooltip;
		ageTooltip.Content = "%ShipDesignAutoDesignDescription";
		if (!autoButton.Enable)
		{
			ageTooltip.Content = Gui.FormatFailure(ageTooltip.Content, FailureFlags.ShipDesignIsInvalid, null, null, null);
		}
	}

	/// <summary>
	/// Shown only in ReadOnly when the department knows a design of the same model other than the
	/// one viewed.
	/// </summary>
	public void VerifyEditLatestAndExplain(AgeControlButton editLatestButton)
	{
		editLatestButton.Visible = false;
		if (this.CurrentMode == ShipDesignEditionPanel.Mode.ReadOnly)
		{
			ShipDesign latestShipDesignOfModel = this.departmentOfDefense.GetLatestShipDesignOfModel(this.BaseGuiShipDesign.Model);
			if (latestShipDesignOfModel != null && latestShipDesignOfModel != this.BaseGuiShipDesign.ShipDesign)
			{
				editLatestButton.Visible = true;
			}
		}
	}

	/// <summary>
	/// In ReadOnly the tooltip tells why editing is blocked: a newer design exists (named in the
	/// text), the viewed design is itself the latest, or no design of the model is known. The text
	/// is recomputed and centred whether or not the label is visible.
	/// </summary>
	public void VerifyReadOnlyAndExplain(AgePrimitiveLabel readOnlyLabel)
	{
		readOnlyLabel.Visible = (this.CurrentMode == ShipDesignEditionPanel.Mode.ReadOnly);
		if (readOnlyLabel.Visible)
		{
			ShipDesign latestShipDesignOfModel = this.departmentOfDefense.GetLatestShipDesignOfModel(this.BaseGuiShipDesign.Model);
			if (latestShipDesignOfModel != null)
			{
				if (latestShipDesignOfModel != this.BaseGuiShipDesign.ShipDesign)
				{
					readOnlyLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%CannotEditOutdatedShipDesignDescription", new object[]
					{
						latestShipDesignOfModel.LocalizedName
					});
				}
				else
				{
					readOnlyLabel.AgeTransform.AgeTooltip.Content = "%CannotEditDefaultShipDesignDescription";
				}
			}
			else
			{
				readOnlyLabel.AgeTransform.AgeTooltip.Content = "%CannotEditMissingShipDesignDescription";
			}
		}
		readOnlyLabel.ComputeText();
		readOnlyLabel.AgeTransform.CenterOnParentHorizontally();
	}

	protected override void Awake()
	{
		base.Awake();
		// Created once per component life, before Refresh feeds it to the money label.
		this.guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The base panel does not show without a design or a view, and nothing below runs then.
		if (!base.Shown)
		{
			return;
		}
		// Each show resets the category filter and its radio selection to All and scrolls the
		// module list back, so a filter from a previous visit is not kept.
		this.CurrentModuleCategoryFilter = ShipDesignEditionPanel.ModuleCategoryFilter.All;
		this.ModuleCategoriesGroup.CurrentSelection = 0;
		this.ModulesScrollView.ResetLeft();
		this.EmpireResourcesPanel.Show();
		// Localizes the detailed stats title once: after the first show the text no longer starts
		// with the percent key prefix, so this is skipped.
		if (this.ShowDetailedStatsTitle.Text.StartsWith("%"))
		{
			this.ShowDetailedStatsTitle.Text = Gui.Localize(this.ShowDetailedStatsTitle.Text);
			this.ShowDetailedStatsToggle.AgeTransform.ArrangeChildren(false);
		}
		this.NameTextField.OnResetInteraction();
		// Extents are computed before the immediate refresh that lays out the tables.
		base.AgeTransform.ComputeExtents(0f, 0f);
		this.RefreshNow();
		// Applies the current detailed stats toggle state to its panels as if the toggle had been
		// clicked.
		this.OnSwitchShowDetailedStatsCb(null);
		// Reports the screen opening by the panel's object name, only when the service exists.
		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		if (prismGameService != null)
		{
			prismGameService.Notify(PrismDataType.ScreenOpened, base.name, null);
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		// The viewport's pending interaction is reset before the base hide starts.
		this.ShipViewport.AgeControl.OnResetInteraction();
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		this.EmpireResourcesPanel.Hide();
		// Hull drop list data is cleared on hide; it is rebuilt only when a design is bound in
		// Creation.
		this.ClearHullDropList();
		base.OnEndHide();
	}

	/// <summary>
	/// Runs when the panel is Dirty. Hull, size, role and bonuses always refresh; costs,
	/// statistics, the module list and the ship view refresh only while the working design is
	/// valid, and their groups are hidden otherwise. The money label gets the dust color tag
	/// appended after the shared banner helper writes it.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.RefreshHull();
		this.RefreshSize();
		this.RefreshRole();
		this.RefreshBonuses();
		this.CharacteristicsTable.ArrangeChildren(false);
		if (this.GuiShipDesign.ShipDesign.IsValid)
		{
			this.CostsTable.Visible = true;
			this.RefreshCosts();
			this.StatisticsTable.Visible = true;
			this.RefreshPowerBalance();
			this.RefreshOffensiveAndDefensiveStats();
			this.RefreshRangeEfficiency();
			this.ModulesGroup.Visible = true;
			this.RefreshAvailableModules();
			this.RefreshShipView(this.GuiShipDesign.ShipDesign);
		}
		else
		{
			this.CostsTable.Visible = false;
			this.StatisticsTable.Visible = false;
			this.ModulesGroup.Visible = false;
		}
		this.TopLeftTableMainContent.ArrangeChildren(false);
		this.TopLeftTable.ArrangeChildren(false);
		EmpireBanner.RefreshEmpireMoneyLabel(this.guiSimPropertyNetEmpireMoney, this.EmpireMoneyLabel, this.InspectedEmpire, true, true, false);
		this.EmpireMoneyLabel.Text += " [dustColored]";
		this.EmpireResourcesPanel.RefreshNow();
	}

	protected override void RefreshShipSlots()
	{
		// The base refresh refills slotItems through RefreshSlotItem, so it is emptied first to
		// avoid duplicate entries.
		this.slotItems.Clear();
		base.RefreshShipSlots();
	}

	/// <summary>
	/// Each edition slot item is bound with its 2D position and the current category filter, and
	/// collected in slotItems for drag targets and auto-equip.
	/// </summary>
	protected override void RefreshSlotItem(AgeTransform item, GuiSlot guiSlot, int index)
	{
		base.RefreshSlotItem(item, guiSlot, index);
		ShipDesignEditionSlotItem component = item.GetComponent<ShipDesignEditionSlotItem>();
		if (component != null)
		{
			Vector2 position = base.ComputeModuleSlotPosition2D(item, guiSlot.Slot, index);
			component.Bind(guiSlot, position, base.gameObject, this.InspectedEmpire, this.CurrentModuleCategoryFilter);
			this.slotItems.Add(component);
		}
	}

	/// <summary>
	/// Reports at most one failure among invalid design, retrofit refused for the bound ship, and
	/// unchanged design, checked in that order. The retrofit check runs only with a ship bound and
	/// also fills retrofitCosts; without a ship the list stays empty and the no-cost text is used.
	/// For a valid modified design on a ship with two retrofit costs, the Description key gets both
	/// costs formatted, plus any failure infos.
	/// </summary>
	private void RefreshApplyButtonAndExplain(AgeControlButton button, string descriptionPiece)
	{
		bool hasFailure = false;
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		List<RetrofitCost> retrofitCosts = new List<RetrofitCost>();
		if (!this.GuiShipDesign.ShipDesign.IsValid)
		{
			FailureInfo.Add(FailureFlags.ShipDesignIsInvalid, failureInfos);
			hasFailure = true;
		}
		else if (this.GuiShip != null && !DepartmentOfDefense.CanRetrofitShip(this.InspectedEmpire, this.GuiShip.Ship, this.GuiShipDesign.ShipDesign, out retrofitCosts, failureInfos))
		{
			hasFailure = true;
		}
		else if (!this.IsDesignModified)
		{
			FailureInfo.Add(FailureFlags.ShipDesignIsUnchanged, failureInfos);
			hasFailure = true;
		}
		button.Enable = (!hasFailure && Gui.GuiGameWindowService.IsCurrentClientStateReady());
		string tooltipText;
		// Null and empty cost lists both select the no-cost description.
		if (retrofitCosts == null || retrofitCosts.Count == 0)
		{
			tooltipText = Gui.Localize("%" + descriptionPiece + "NoCostDescription");
		}
		else
		{
			tooltipText = Gui.Localize("%" + descriptionPiece + "Description", new object[]
			{
				Gui.FormatCosts(retrofitCosts.ToArray(), Gui.PlayerEmpire, null)
			});
		}
		button.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(tooltipText, failureInfos);
	}

	/// <summary>
	/// Sends the load event for the working design to the audio modules and allows ship-tagged
	/// audio, only when a hull is set; the asserts require Load to have run.
	/// </summary>
	private void LoadHullSoundBank()
	{
		Gui.AssertNotNull<Cyrotor.WeakReference<IAudioModulesService>>(this.audioModuleService);
		Gui.AssertNotNull<IAudioModulesService>(this.audioModuleService.Target);
		Gui.AssertNotNull<Cyrotor.WeakReference<IAudioService>>(this.audioService);
		Gui.AssertNotNull<IAudioService>(this.audioService.Target);
		if (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign.Hull != null)
		{
			this.audioModuleService.Target.SendEventToAudioModules(Audio.ModuleEvents.ShipDesignLoad, new object[]
			{
				this.GuiShipDesign.ShipDesign
			});
			this.audioService.Target.AllowAudioEntitiesByTag(Audio.ShipTags);
		}
	}

	/// <summary>
	/// Mirrors LoadHullSoundBank in reverse order under the same hull condition;
	/// OnHullDropListSelectionCb calls it before the hull changes so the unload matches the hull
	/// that was loaded.
	/// </summary>
	private void UnloadHullSoundBank()
	{
		Gui.AssertNotNull<Cyrotor.WeakReference<IAudioModulesService>>(this.audioModuleService);
		Gui.AssertNotNull<IAudioModulesService>(this.audioModuleService.Target);
		Gui.AssertNotNull<Cyrotor.WeakReference<IAudioService>>(this.audioService);
		Gui.AssertNotNull<IAudioService>(this.audioService.Target);
		if (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign.Hull != null)
		{
			this.audioService.Target.IgnoreAudioEntitiesByTag(Audio.ShipTags);
			this.audioModuleService.Target.SendEventToAudioModules(Audio.ModuleEvents.ShipDesignUnload, new object[]
			{
				this.GuiShipDesign.ShipDesign
			});
		}
	}

	/// <summary>
	/// Groups every non-hidden module definition by family, creating a list the first time a family
	/// appears, then sorts each list highest level first; RebuildListOfAvailableModules relies on
	/// that order to stop early.
	/// </summary>
	private void CreateGuiModulesByFamilies()
	{
		this.guiEditionModulesByFamilies.Clear();
		foreach (ModuleDefinition moduleDefinition in Databases.GetDatabase<ModuleDefinition>(true))
		{
			if (!moduleDefinition.IsHidden)
			{
				if (!this.guiEditionModulesByFamilies.ContainsKey(moduleDefinition.Family))
				{
					this.guiEditionModulesByFamilies.Add(moduleDefinition.Family, new List<GuiEditionModule>());
				}
				this.guiEditionModulesByFamilies[moduleDefinition.Family].Add(GuiModule.Create(moduleDefinition, new List<FailureInfo>()));
			}
		}
		foreach (KeyValuePair<StaticString, List<GuiEditionModule>> familyModules in this.guiEditionModulesByFamilies)
		{
			familyModules.Value.Sort(new Comparison<GuiEditionModule>(this.HighestLevelModuleFirstComparison));
		}
	}

	/// <summary>
	/// Lists the roles the hull offers for the player empire; outside ReadOnly each role must also
	/// pass its Edition prerequisites. Definitions and names share indexes, and
	/// OnHullDropListSelectionCb takes index 0 as the role to set.
	/// </summary>
	private void RebuildListOfAvailableRoles()
	{
		this.shipRoleDefinitions.Clear();
		this.shipRoleNames.Clear();
		if (this.GuiShipDesign.ShipDesign.Hull != null)
		{
			foreach (ShipRoleDefinition shipRoleDefinition in this.GuiShipDesign.ShipDesign.Hull.GetAvailableRoles(this.playerEmpirePrerequisiteContext))
			{
				if (this.CurrentMode == ShipDesignEditionPanel.Mode.ReadOnly || Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.playerEmpirePrerequisiteContext, shipRoleDefinition, ShipDesignEditionPanel.FlagEdition))
				{
					this.shipRoleDefinitions.Add(shipRoleDefinition);
					this.shipRoleNames.Add(Gui.GetTitle(shipRoleDefinition.Name));
				}
			}
			// A hull must yield at least one role here.
			Gui.Assert(this.shipRoleNames.Count > 0);
		}
	}

	/// <summary>
	/// Each family list is sorted highest level first. While obsolete modules are hidden, the scan
	/// stops at the first module below the highest level shown so far. For levels 3, 3, 2, 1 where
	/// a level-3 module passes, only the level-3 modules are listed. If no level-3 module passes,
	/// highestLevelShown stays 0 and the level-2 modules are listed instead.
	/// </summary>
	private void RebuildListOfAvailableModules()
	{
		// The GuiEditionModule objects persist across rebuilds, so failure infos from the last
		// build are cleared first or they would pile up.
		for (int i = 0; i < this.filteredGuiEditionModules.Count; i++)
		{
			this.filteredGuiEditionModules[i].FailureInfos.Clear();
		}
		this.filteredGuiEditionModules.Clear();
		// One scratch list is reused for every module; CanShowModule clears it before each check.
		List<StaticString> failureInfos = new List<StaticString>();
		foreach (KeyValuePair<StaticString, List<GuiEditionModule>> familyModules in this.guiEditionModulesByFamilies)
		{
			List<GuiEditionModule> value = familyModules.Value;
			int highestLevelShown = 0;
			for (int i = 0; i < value.Count; i++)
			{
				if (!this.ShowObsoleteModulesToggle.State && value[i].Level < highestLevelShown)
				{
					break;
				}
				if (this.CanShowModule(value[i], ref failureInfos))
				{
					highestLevelShown = value[i].Level;
					// A module shown despite failing, such as one flagged Disable, gets those
					// failure flags copied onto it for its item.
					for (int j = 0; j < failureInfos.Count; j++)
					{
						FailureInfo.Add(failureInfos[j], value[i].FailureInfos);
					}
					this.filteredGuiEditionModules.Add(value[i]);
				}
			}
		}
	}

	/// <summary>
	/// Returns false when the module is outside the current category, when its Edition
	/// prerequisites fail without reporting the Disable flag, or when it is a Destruction module on
	/// a mothership design whose maximum mothership level is under 2. A module whose failures
	/// include Disable passes and is listed with them.
	/// </summary>
	private bool CanShowModule(GuiModule guiModule, ref List<StaticString> failureInfos)
	{
		failureInfos.Clear();
		if (this.CurrentModuleCategoryFilter != ShipDesignEditionPanel.ModuleCategoryFilter.All)
		{
			// Weapon admits both Weapon and Destruction categories; each other filter admits only
			// its own category.
			if ((this.CurrentModuleCategoryFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Weapon && guiModule.ModuleCategory != ModuleCategory.Weapon && guiModule.ModuleCategory != ModuleCategory.Destruction) || (this.CurrentModuleCategoryFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Defense && guiModule.ModuleCategory != ModuleCategory.Defense) || (this.CurrentModuleCategoryFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Support && guiModule.ModuleCategory != ModuleCategory.Support) || (this.CurrentModuleCategoryFilter == ShipDesignEditionPanel.ModuleCategoryFilter.Squadron && guiModule.ModuleCategory != ModuleCategory.Squadron))
			{
				return false;
			}
		}
		if (!guiModule.CheckPrerequisites(this.modulePrerequisiteContext, ref failureInfos, ShipDesignEditionPanel.FlagEdition) && !failureInfos.Contains(ShipDesignEditionPanel.FlagDisable))
		{
			return false;
		}
		if (this.GuiShipDesign != null && this.GuiShipDesign.ShipDesign != null && this.GuiShipDesign.ShipDesign.IsMothershipDesign && guiModule.ModuleCategory == ModuleCategory.Destruction)
		{
			float maximumMothershipLevel = this.GuiShipDesign.Ship.GetPropertyValue(SimulationProperties.Mothership.MaximumMothershipLevel);
			if (maximumMothershipLevel < 2f)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// New designs show the default prompt and stay editable; edited or read-only designs show the
	/// design title and lock the field.
	/// </summary>
	private void InitializeNameTextField()
	{
		if (this.CurrentMode == ShipDesignEditionPanel.Mode.Creation)
		{
			this.NameTextField.ReplaceInputText(this.nameTextFieldDefaultValue);
		}
		else
		{
			this.NameTextField.ReplaceInputText(this.GuiShipDesign.Title);
		}
		this.NameTextFieldReadOnlyModifier.SetReadOnly(this.CurrentMode != ShipDesignEditionPanel.Mode.Creation);
	}

	/// <summary>
	/// Index 0 of guiHulls, hullNames and hullTooltipTargets is the no-hull entry with null hull
	/// and tooltip, keeping the three lists aligned with drop list indexes. Only hulls passing
	/// their Edition prerequisites for the player are added.
	/// </summary>
	private void InitializeHullDropList()
	{
		this.ClearHullDropList();
		this.guiHulls.Add(null);
		this.hullNames.Add("%ShipDesignNoHullTitle");
		this.hullTooltipTargets.Add(null);
		for (int i = 0; i < Gui.GuiWrapperProviderService.GuiHulls.Count; i++)
		{
			GuiHull guiHull = Gui.GuiWrapperProviderService.GuiHulls[i];
			if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.playerEmpirePrerequisiteContext, guiHull.HullDefinition, ShipDesignEditionPanel.FlagEdition))
			{
				this.guiHulls.Add(guiHull);
				this.hullNames.Add(guiHull.Title);
				this.hullTooltipTargets.Add(new AgeTooltipTarget(guiHull, guiHull.TooltipClass, this.InspectedEmpire, null));
			}
		}
		this.HullDropList.SetLabels(this.hullNames);
		this.HullDropList.SetTooltipTargets(this.hullTooltipTargets);
		this.HullDropListTooltip.Context = this.InspectedEmpire;
	}

	private void ClearHullDropList()
	{
		this.HullDropListTooltip.ReleaseData();
		this.guiHulls.Clear();
		this.hullNames.Clear();
		this.hullTooltipTargets.Clear();
	}

	/// <summary>
	/// In Creation the drop list selects the working hull's index, or entry 0 when the hull is null
	/// (found at 0) or not listed (IndexOf gives -1). In other modes a fixed label shows the hull,
	/// which must exist.
	/// </summary>
	private void RefreshHull()
	{
		if (this.CurrentMode == ShipDesignEditionPanel.Mode.Creation)
		{
			this.HullDropList.AgeTransform.Visible = true;
			this.HullLabel.AgeTransform.Visible = false;
			int hullIndex = this.guiHulls.IndexOf(this.GuiShipDesign.GuiHull);
			if (hullIndex > 0)
			{
				this.HullDropList.SelectedItem = hullIndex;
			}
			else
			{
				this.HullDropList.SelectedItem = 0;
			}
		}
		else
		{
			this.HullDropList.AgeTransform.Visible = false;
			this.HullLabel.AgeTransform.Visible = true;
			Gui.AssertNotNull<GuiHull>(this.GuiShipDesign.GuiHull);
			this.HullLabel.Text = this.GuiShipDesign.GuiHull.Title;
			this.HullLabelTooltip.Content = this.GuiShipDesign.GuiHull.Description;
			this.HullLabelTooltip.Target = this.GuiShipDesign.GuiHull;
			this.HullLabelTooltip.Context = this.InspectedEmpire;
		}
	}

	/// <summary>
	/// The multiplier label shows only for hulls whose slot multiplier exceeds 1, and is placed
	/// just right of the size label.
	/// </summary>
	private void RefreshSize()
	{
		if (this.GuiShipDesign.ShipDesign.IsValid)
		{
			this.SizeLabel.Text = this.GuiShipDesign.ShipStatSizeProperty;
			this.SizeLabelTooltip.Content = this.GuiShipDesign.ShipStatSizeTooltip;
			this.SizeModuleMultiplierLabel.Visible = (this.GuiShipDesign.GuiHull.SlotMultiplier > 1f);
			if (this.SizeModuleMultiplierLabel.Visible)
			{
				this.SizeModuleMultiplierLabel.AgeTransform.PixelMarginLeft = this.SizeLabel.AgeTransform.Right;
				// The localized text passes through string.Format again with no arguments, so it
				// must hold no leftover placeholders such as {0}, or the call throws.
				this.SizeModuleMultiplierLabel.Text = string.Format(Gui.Localize("%ShipStatSizeModuleMultiplierTitle", new object[]
				{
					this.GuiShipDesign.GuiHull.SlotMultiplier
				}), new object[0]);
				this.SizeModuleMultiplierLabelTooltip.Content = string.Format(Gui.Localize("%ShipStatSizeModuleMultiplierDescription", new object[]
				{
					this.GuiShipDesign.GuiHull.SlotMultiplier
				}), new object[0]);
			}
		}
		else
		{
			this.SizeLabel.Text = string.Empty;
			this.SizeLabelTooltip.Content = string.Empty;
			this.SizeModuleMultiplierLabel.Visible = false;
		}
	}

	/// <summary>
	/// Rebuilds the role list on every refresh; with a hull exactly one role is expected and its
	/// name shown.
	/// </summary>
	private void RefreshRole()
	{
		this.RebuildListOfAvailableRoles();
		if (this.GuiShipDesign.ShipDesign.Hull != null)
		{
			Gui.Assert(this.shipRoleNames.Count == 1);
			this.RoleLabel.Text = this.shipRoleNames[0];
		}
		else
		{
			this.RoleLabel.Text = "%ShipDesignSelectAHullTitle";
		}
		if (this.GuiShipDesign.HasShipStatRole)
		{
			this.RoleLabelTooltip.Content = this.GuiShipDesign.ShipStatRoleTooltip;
		}
		else
		{
			this.RoleLabelTooltip.Content = "%ShipDesignSelectAHullDescription";
		}
	}

	private void RefreshBonuses()
	{
		if (this.GuiShipDesign.HasShipStatBonus1)
		{
			this.Bonus1Label.Visible = true;
			this.Bonus1Label.Text = this.GuiShipDesign.ShipStatBonus1Property;
			this.Bonus1LabelTooltip.Content = this.GuiShipDesign.ShipStatBonus1Tooltip;
		}
		else
		{
			this.Bonus1Label.Visible = false;
		}
		if (this.GuiShipDesign.HasShipStatBonus2)
		{
			this.Bonus2Label.Visible = true;
			this.Bonus2Label.Text = this.GuiShipDesign.ShipStatBonus2Property;
			this.Bonus2LabelTooltip.Content = this.GuiShipDesign.ShipStatBonus2Tooltip;
		}
		else
		{
			this.Bonus2Label.Visible = false;
		}
		// The bonuses group hides when neither bonus applies.
		this.BonusesGroup.Visible = (this.Bonus1Label.Visible || this.Bonus2Label.Visible);
	}

	/// <summary>
	/// The offensive gauge splits total power into projectile (kinetic plus missile) and energy
	/// (laser plus beam): kinetic 10, missile 5, laser 20, beam 0 give total 35 split 15 and 20.
	/// The defensive gauge splits total absorption into plating and shield.
	/// </summary>
	private void RefreshPowerBalance()
	{
		float projectilePower = this.GuiShipDesign.KineticPower + this.GuiShipDesign.MissilePower;
		float energyPower = this.GuiShipDesign.LaserPower + this.GuiShipDesign.BeamPower;
		float totalOffensivePower = projectilePower + energyPower;
		this.OffensiveBalanceGauge.Refresh(totalOffensivePower, projectilePower, energyPower);
		float totalAbsorption = this.GuiShipDesign.PlatingAbsorption + this.GuiShipDesign.ShieldAbsorption;
		this.DefensiveBalanceGauge.Refresh(totalAbsorption, this.GuiShipDesign.PlatingAbsorption, this.GuiShipDesign.ShieldAbsorption);
	}

	private void RefreshRangeEfficiency()
	{
		// The map must hold Long, Medium and Short keys; the dictionary indexer throws on a
		// missing one. Each efficiency gets its DPS in parentheses beside it.
		Dictionary<StaticString, float> rangeEfficiencies = this.GuiShipDesign.GetRangeEfficiencies();
		this.LongRangeEfficiencyLabel.Text = rangeEfficiencies[new StaticString("Long")].ToString(0, true, false);
		this.MediumRangeEfficiencyLabel.Text = rangeEfficiencies[new StaticString("Medium")].ToString(0, true, false);
		this.ShortRangeEfficiencyLabel.Text = rangeEfficiencies[new StaticString("Short")].ToString(0, true, false);
		this.LongRangeDPSLabel.Text = "(" + this.GuiShipDesign.DPSAtLongRange.ToString(0, false, false) + ")";
		this.MediumRangeDPSLabel.Text = "(" + this.GuiShipDesign.DPSAtMediumRange.ToString(0, false, false) + ")";
		this.ShortRangeDPSLabel.Text = "(" + this.GuiShipDesign.DPSAtShortRange.ToString(0, false, false) + ")";
	}

	/// <summary>
	/// Scans the modifiers of the ClassModuleWeapon descriptor for the damage type, for example
	/// ClassModuleWeaponLaser, and writes each single modifier whose value parses as a float into
	/// the factor matching its target property. Unparsable values and other targets are skipped;
	/// when several modifiers target the same property, the last one wins.
	/// </summary>
	private void FillPenetrationValues(ref float shieldFactor, ref float hullPlatingFactor, string damageType)
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor simulationDescriptor;
		if (database.TryGetValue(new StaticString("ClassModuleWeapon" + damageType), out simulationDescriptor))
		{
			for (int i = 0; i < simulationDescriptor.SimulationModifierDescriptors.Length; i++)
			{
				SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
				if (singleSimulationModifierDescriptor != null)
				{
					float parsedFactor;
					if (float.TryParse(singleSimulationModifierDescriptor.Value, out parsedFactor))
					{
						if (singleSimulationModifierDescriptor.TargetPropertyName == ShipDesignEditionPanel.ShieldPenetrationFactor)
						{
							shieldFactor = parsedFactor;
						}
						else if (singleSimulationModifierDescriptor.TargetPropertyName == ShipDesignEditionPanel.HullPlatingPenetrationFactor)
						{
							hullPlatingFactor = parsedFactor;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills power, defense and squadron labels; each power tooltip quotes the hull plating factor
	/// then the shield factor read in Load.
	/// </summary>
	private void RefreshOffensiveAndDefensiveStats()
	{
		this.KineticPowerLabel.Text = this.GuiShipDesign.KineticPower.ToString(0, false, false);
		this.KineticPowerTooltip.Content = Gui.Localize("%KineticPowerDescription", new object[]
		{
			this.kineticHullPlatingPenetrationFactor.ToString(0, true, false),
			this.kineticShieldPenetrationFactor.ToString(0, true, false)
		});
		this.MissilePowerLabel.Text = this.GuiShipDesign.MissilePower.ToString(0, false, false);
		this.MissilePowerTooltip.Content = Gui.Localize("%MissilePowerDescription", new object[]
		{
			this.missileHullPlatingPenetrationFactor.ToString(0, true, false),
			this.missileShieldPenetrationFactor.ToString(0, true, false)
		});
		this.LaserPowerLabel.Text = this.GuiShipDesign.LaserPower.ToString(0, false, false);
		this.LaserPowerTooltip.Content = Gui.Localize("%LaserPowerDescription", new object[]
		{
			this.laserHullPlatingPenetrationFactor.ToString(0, true, false),
			this.laserShieldPenetrationFactor.ToString(0, true, false)
		});
		this.BeamPowerLabel.Text = this.GuiShipDesign.BeamPower.ToString(0, false, false);
		this.BeamPowerTooltip.Content = Gui.Localize("%BeamPowerDescription", new object[]
		{
			this.beamHullPlatingPenetrationFactor.ToString(0, true, false),
			this.beamShieldPenetrationFactor.ToString(0, true, false)
		});
		// For a mothership, each power is read twice: at the current level, then after setting
		// MothershipLevel to the maximum, giving labels like "12-30". The level is then set back
		// to 0 and the ship refreshed, so the working ship ends at level 0 whatever level it had
		// before.
		if (this.GuiShipDesign.ShipDesign.IsMothershipDesign)
		{
			Ship ship = this.GuiShipDesign.ShipDesign.Ship;
			float maximumMothershipLevel = ship.GetPropertyValue(SimulationProperties.Mothership.MaximumMothershipLevel);
			if (maximumMothershipLevel > 0f)
			{
				ship.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, maximumMothershipLevel);
				ship.Refresh(true);
				AgePrimitiveLabel kineticPowerLabel = this.KineticPowerLabel;
				kineticPowerLabel.Text = kineticPowerLabel.Text + "-" + this.GuiShipDesign.KineticPower.ToString(0, false, false);
				AgePrimitiveLabel missilePowerLabel = this.MissilePowerLabel;
				missilePowerLabel.Text = missilePowerLabel.Text + "-" + this.GuiShipDesign.MissilePower.ToString(0, false, false);
				AgePrimitiveLabel laserPowerLabel = this.LaserPowerLabel;
				laserPowerLabel.Text = laserPowerLabel.Text + "-" + this.GuiShipDesign.LaserPower.ToString(0, false, false);
				AgePrimitiveLabel beamPowerLabel = this.BeamPowerLabel;
				beamPowerLabel.Text = beamPowerLabel.Text + "-" + this.GuiShipDesign.BeamPower.ToString(0, false, false);
				ship.SetPropertyBaseValue(SimulationProperties.Mothership.MothershipLevel, 0f);
				ship.Refresh(true);
				// Each power tooltip gets a blank line and the mothership note appended.
				string content = "\n\n" + Gui.Localize("%ShipStatMothershipIncreasingStatDescription");
				this.KineticPowerTooltip.Content += content;
				this.MissilePowerTooltip.Content += content;
				this.LaserPowerTooltip.Content += content;
				this.BeamPowerTooltip.Content += content;
			}
		}
		this.PlatingHealthBonusLabel.Text = this.GuiShipDesign.HealthBonus.ToString(0, false, false);
		this.PlatingAbsorptionLabel.Text = this.GuiShipDesign.PlatingAbsorption.ToString(0, true, false);
		this.PlatingAbsorptionTooltip.Content = Gui.Localize("%PlatingAbsorptionDescription", new object[]
		{
			this.GuiShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption),
			this.GuiShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness)
		});
		this.ShieldCapacityLabel.Text = this.GuiShipDesign.ShieldCapacity.ToString(0, false, false);
		this.ShieldAbsorptionLabel.Text = this.GuiShipDesign.ShieldAbsorption.ToString(0, true, false);
		this.ShieldAbsorptionTooltip.Content = Gui.Localize("%ShieldAbsorptionDescription", new object[]
		{
			this.GuiShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption),
			this.GuiShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness)
		});
		this.FighterCountLabel.Text = this.GuiShipDesign.FighterUnitsCount.ToString(0, false, false);
		this.BomberCountLabel.Text = this.GuiShipDesign.BomberUnitsCount.ToString(0, false, false);
		// The -1 sentinel means the laser column's base width has not been captured yet; it is
		// taken once and reused, so repeated widening never compounds.
		if (this.baseOffensiveWidth == -1f)
		{
			this.baseOffensiveWidth = this.LaserPowerLabel.AgeTransform.Parent.Width;
		}
		// Kinetic and missile columns are always 1.5 times the base width. Laser and beam widen
		// only when either label exceeds 5 characters, as "1200-3400" with 9 does, which also
		// moves the OffensivePowerLabel's parent down by the beam column's height.
		this.KineticPowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth * 1.5f;
		this.MissilePowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth * 1.5f;
		if (this.LaserPowerLabel.Text.Length > 5 || this.BeamPowerLabel.Text.Length > 5)
		{
			this.LaserPowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth * 1.5f;
			this.BeamPowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth * 1.5f;
			this.OffensivePowerLabel.AgeTransform.Parent.PixelMarginTop = this.BeamPowerLabel.AgeTransform.Parent.Height;
		}
		else
		{
			this.LaserPowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth;
			this.BeamPowerLabel.AgeTransform.Parent.Width = this.baseOffensiveWidth;
			this.OffensivePowerLabel.AgeTransform.Parent.PixelMarginTop = 0f;
		}
	}

	private void RefreshAvailableModules()
	{
		// Existing items are unbound before the list is rebuilt, then rebound through
		// RefreshModuleItem.
		this.UnbindAllModuleItems();
		this.RebuildListOfAvailableModules();
		this.ModulesTable.ReserveChildren(this.filteredGuiEditionModules.Count, this.ShipDesignModulePrefab, "Module");
		this.ModulesTable.RefreshChildrenIList<GuiEditionModule>(this.filteredGuiEditionModules, new AgeTransform.RefreshTableItem<GuiEditionModule>(this.RefreshModuleItem));
		// The list is interactive in Creation and Edition only.
		this.ModulesTable.Enable = (this.CurrentMode != ShipDesignEditionPanel.Mode.ReadOnly);
	}

	private void RefreshModuleItem(AgeTransform item, GuiEditionModule guiEditionModule, int index)
	{
		ShipDesignModuleItem component = item.GetComponent<ShipDesignModuleItem>();
		if (component != null)
		{
			component.Bind(guiEditionModule, base.gameObject, this.InspectedEmpire);
		}
	}

	/// <summary>
	/// Shared by the main and strategic construction cost tables.
	/// </summary>
	private void RefreshConstructionCostItem(AgeTransform child, Pair<Gui.CostProperties, float> kvp, int index)
	{
		ShipDesignResourceItem component = child.GetComponent<ShipDesignResourceItem>();
		if (component != null)
		{
			component.RefreshCost(kvp.First.ResourceName, kvp.Second, this.InspectedEmpire);
		}
	}

	private void RefreshStrategicUpgradeCostItem(AgeTransform child, RetrofitCost cost, int index)
	{
		ShipDesignResourceItem component = child.GetComponent<ShipDesignResourceItem>();
		if (component != null)
		{
			component.RefreshCost(cost.ResourceName, cost.Value, this.InspectedEmpire);
		}
	}

	/// <summary>
	/// Construction costs show only for a design not bound to a ship and not tagged
	/// HideConstructionCost. Industry and essence are moved out of the merged dictionary into the
	/// main group, in that order, and the rest are sorted by resource name into the strategic
	/// group. Upgrade costs show outside Creation once the design is modified: EmpireMoney goes to
	/// the dust item and the rest, sorted by name, to the strategic group.
	/// </summary>
	private void RefreshCosts()
	{
		if (this.GuiShip == null && !this.GuiShipDesign.ShipDesign.Tags.Contains(ShipDesignEditionPanel.FlagHideConstructionCost))
		{
			Dictionary<Gui.CostProperties, float> dictionary = Gui.MergeCosts(this.GuiShipDesign.ShipDesign, this.InspectedEmpire, null);
			if (dictionary.Count > 0)
			{
				this.ConstructionCostGroup.Visible = true;
				List<Pair<Gui.CostProperties, float>> mainCosts = new List<Pair<Gui.CostProperties, float>>();
				float industryCost = 0f;
				if (dictionary.TryGetValue(this.industryCostPropertiesTemplate, out industryCost))
				{
					mainCosts.Add(new Pair<Gui.CostProperties, float>(this.industryCostPropertiesTemplate, industryCost));
					dictionary.Remove(this.industryCostPropertiesTemplate);
				}
				float essenceCost = 0f;
				if (dictionary.TryGetValue(this.essenceCostPropertiesTemplate, out essenceCost))
				{
					mainCosts.Add(new Pair<Gui.CostProperties, float>(this.essenceCostPropertiesTemplate, essenceCost));
					dictionary.Remove(this.essenceCostPropertiesTemplate);
				}
				this.ConstructionCostMainGroup.ReserveChildren(mainCosts.Count, this.ResourceItemLargePrefab, "ConstructionMainCosts");
				this.ConstructionCostMainGroup.RefreshChildrenIList<Pair<Gui.CostProperties, float>>(mainCosts, new AgeTransform.RefreshTableItem<Pair<Gui.CostProperties, float>>(this.RefreshConstructionCostItem));
				this.ConstructionCostMainGroup.ArrangeChildren(false);
				Pair<Gui.CostProperties, float>[] strategicCosts = new Pair<Gui.CostProperties, float>[dictionary.Count];
				int costIndex = 0;
				foreach (KeyValuePair<Gui.CostProperties, float> mergedCost in dictionary)
				{
					strategicCosts[costIndex++] = new Pair<Gui.CostProperties, float>(mergedCost.Key, mergedCost.Value);
				}
				Array.Sort<Pair<Gui.CostProperties, float>>(strategicCosts, (Pair<Gui.CostProperties, float> lhs, Pair<Gui.CostProperties, float> rhs) => lhs.First.ResourceName.CompareTo(rhs.First.ResourceName));
				this.ConstructionCostStrategyGroup.ReserveChildren(strategicCosts.Length, this.ResourceItemPrefab, "ConstructionStratCosts");
				this.ConstructionCostStrategyGroup.RefreshChildrenArray<Pair<Gui.CostProperties, float>>(strategicCosts, new AgeTransform.RefreshTableItem<Pair<Gui.CostProperties, float>>(this.RefreshConstructionCostItem));
				this.ConstructionCostStrategyGroup.ArrangeChildren(false);
				// The group takes the taller of its two sub-table heights.
				this.ConstructionCostGroup.Height = Mathf.Max(this.ConstructionCostStrategyGroup.Height, this.ConstructionCostMainGroup.Height);
			}
			else
			{
				this.ConstructionCostGroup.Visible = false;
			}
		}
		else
		{
			this.ConstructionCostGroup.Visible = false;
		}
		if (this.CurrentMode != ShipDesignEditionPanel.Mode.Creation && this.IsDesignModified)
		{
			// Retrofit costs run from the base design's ship to the working design.
			List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(this.InspectedEmpire, this.BaseGuiShipDesign.ShipDesign.Ship, this.GuiShipDesign.ShipDesign);
			this.UpgradeCostGroup.Visible = true;
			// Iterates backwards so RemoveAt does not skip the entry after each removed one.
			for (int i = retrofitCosts.Count - 1; i >= 0; i--)
			{
				if (retrofitCosts[i].ResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
				{
					this.UpgradeCostDust.RefreshCost(DepartmentOfTheTreasury.Resources.EmpireMoney, retrofitCosts[i].Value, this.InspectedEmpire);
					retrofitCosts.RemoveAt(i);
				}
			}
			retrofitCosts.Sort((RetrofitCost lhs, RetrofitCost rhs) => lhs.ResourceName.CompareTo(rhs.ResourceName));
			this.UpgradeCostStrategyGroup.ReserveChildren(retrofitCosts.Count, this.ResourceItemPrefab, "UpgradeStratCosts");
			this.UpgradeCostStrategyGroup.RefreshChildrenIList<RetrofitCost>(retrofitCosts, new AgeTransform.RefreshTableItem<RetrofitCost>(this.RefreshStrategicUpgradeCostItem));
			this.UpgradeCostStrategyGroup.ArrangeChildren(false);
			this.UpgradeCostGroup.Height = Mathf.Max(this.UpgradeCostStrategyGroup.Height, this.UpgradeCostDust.AgeTransform.Height);
		}
		else
		{
			this.UpgradeCostGroup.Visible = false;
		}
		this.UpkeepLabel.Text = this.GuiShipDesign.Upkeep;
		// The upkeep tooltip quotes command points and the count of equipped slots.
		this.UpkeepTooltip.Content = Gui.Localize("%ShipDesignUpkeepDescription", new object[]
		{
			this.GuiShipDesign.ShipStatCommandPointsProperty,
			this.ComputeEquipedModulesCount()
		});
		this.CostsTable.ArrangeChildren(false);
	}

	/// <summary>
	/// Compares lower-case, trimming only the typed text: the default prompt counts as used, and so
	/// does any available design other than the working one whose internal or localized name
	/// matches. Typing " Scout " collides with a design named "scout".
	/// </summary>
	private bool IsShipDesignNameAlreadyUsed()
	{
		string a = this.NameTextField.Label.Text.Trim().ToLower();
		if (a == this.nameTextFieldDefaultValue.ToLower())
		{
			return true;
		}
		for (int i = 0; i < this.departmentOfDefense.AvailableShipDesigns.Count; i++)
		{
			ShipDesign shipDesign = this.departmentOfDefense.AvailableShipDesigns[i];
			if (shipDesign != this.GuiShipDesign.ShipDesign)
			{
				if (shipDesign.Name.ToString().ToLower() == a)
				{
					return true;
				}
				if (shipDesign.LocalizedName.ToLower() == a)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Counts slots whose GuiSlot holds a module.
	/// </summary>
	private int ComputeEquipedModulesCount()
	{
		int equipedCount = 0;
		for (int i = 0; i < this.GuiShipDesign.GuiSlots.Count; i++)
		{
			if (this.GuiShipDesign.GuiSlots[i].GuiModule != null)
			{
				equipedCount++;
			}
		}
		return equipedCount;
	}

	/// <summary>
	/// Skips children with no module item component.
	/// </summary>
	private void UnbindAllModuleItems()
	{
		foreach (AgeTransform child in this.ModulesTable.Children)
		{
			ShipDesignModuleItem component = child.GetComponent<ShipDesignModuleItem>();
			if (null != component)
			{
				component.Unbind();
			}
		}
	}

	/// <summary>
	/// Binds the module, shows equip feedback and optionally plays the category sound, then
	/// refreshes the design before re-evaluating the modified flag, which compares slot modules.
	/// Every slot item refreshes its module, not only the edited one, and Dirty schedules the full
	/// panel refresh.
	/// </summary>
	private void AddModuleToSlot(ShipDesignEditionSlotItem slotItem, ModuleDefinition moduleDefinition, bool playSound = true)
	{
		slotItem.GuiSlot.Slot.BindModule(moduleDefinition, false, false);
		slotItem.FeedbackEquipment();
		if (playSound)
		{
			Gui.PlaySound("CategoryModule" + moduleDefinition.Category, ShipDesignEditionPanel.OnEquipModuleSoundType);
		}
		this.GuiShipDesign.ShipDesign.Refresh();
		this.IsDesignModified = true;
		for (int i = 0; i < this.GuiShipDesign.GuiSlots.Count; i++)
		{
			this.GuiShipDesign.GuiSlots[i].ForceRefreshModule();
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Does nothing on an empty slot. The sound name is built before unbinding, while the module
	/// definition is still readable.
	/// </summary>
	private void RemoveModuleFromSlot(ShipDesignEditionSlotItem slotItem, bool playSound = true)
	{
		if (slotItem.GuiSlot.Slot.ModuleDefinition != null)
		{
			StaticString soundEvent = "CategoryModule" + slotItem.GuiSlot.Slot.ModuleDefinition.Category;
			slotItem.GuiSlot.Slot.UnbindModule(false);
			slotItem.RefreshTooltip(this.InspectedEmpire);
			if (playSound)
			{
				Gui.PlaySound(soundEvent, ShipDesignEditionPanel.OnUnequipModuleSoundType);
			}
			this.GuiShipDesign.ShipDesign.Refresh();
			this.IsDesignModified = true;
			for (int i = 0; i < this.GuiShipDesign.GuiSlots.Count; i++)
			{
				this.GuiShipDesign.GuiSlots[i].ForceRefreshModule();
			}
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Drops the old empire's department and prerequisite context, then builds fresh ones from the
	/// new empire; a null empire leaves both null and the panel not marked Dirty.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.departmentOfDefense != null)
		{
			this.departmentOfDefense = null;
		}
		if (this.playerEmpirePrerequisiteContext != null)
		{
			this.playerEmpirePrerequisiteContext.InterpreterContext.Clear();
			this.playerEmpirePrerequisiteContext.SimulationObject = null;
			this.playerEmpirePrerequisiteContext = null;
		}
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			this.InspectedEmpire = playerEmpire;
			this.departmentOfDefense = this.InspectedEmpire.GetAgency<DepartmentOfDefense>();
			this.playerEmpirePrerequisiteContext = new PrerequisiteContext(this.InspectedEmpire.SimulationObject);
			// Registers the empire's simulation object under the interpreter context name so
			// prerequisite expressions can reach it.
			this.playerEmpirePrerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.InspectedEmpire.SimulationObject);
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Places the dragged list module into the target slot with sound, then notifies the tutorial
	/// of the placement.
	/// </summary>
	private void ApplyDropDraggedFromModuleItem(ShipDesignEditionSlotItem destinationSlotItem)
	{
		Gui.AssertNotNull<ShipDesignEditionSlotItem>(destinationSlotItem);
		ModuleDefinition moduleDefinition = this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule.ModuleDefinition;
		Gui.AssertNotNull<ModuleDefinition>(moduleDefinition);
		this.AddModuleToSlot(destinationSlotItem, moduleDefinition, true);
		IEventService eventService = Services.GetService<IEventService>();
		Gui.AssertNotNull<IEventService>(eventService);
		eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "ShipDesignEditionPlaceModule"));
	}

	/// <summary>
	/// Dropping on the source slot does nothing, and dropping outside any slot removes the module.
	/// On an empty slot the module moves. On an occupied slot the two modules swap when the source
	/// slot accepts the destination's module; otherwise both slots are emptied and the dragged
	/// module alone lands on the destination.
	/// </summary>
	private void ApplyDropDraggedFromSlotItem(ShipDesignEditionSlotItem destinationSlotItem, ShipDesignEditionSlotItem sourceSlotItem)
	{
		Gui.AssertNotNull<ShipDesignEditionSlotItem>(sourceSlotItem);
		if (destinationSlotItem == sourceSlotItem)
		{
			return;
		}
		ModuleDefinition moduleDefinition = sourceSlotItem.GuiSlot.GuiModule.ModuleDefinition;
		Gui.AssertNotNull<ModuleDefinition>(moduleDefinition);
		if (destinationSlotItem != null)
		{
			if (Input.IsControlKeyDown())
			{
				this.AddModuleToSlot(destinationSlotItem, moduleDefinition, true);
			}
			if (destinationSlotItem.GuiSlot.GuiModule != null)
			{
				ModuleDefinition destinationModule = destinationSlotItem.GuiSlot.GuiModule.ModuleDefinition;
				if (sourceSlotItem.GuiSlot.Slot.Definition.CanModuleBeBound(destinationModule, this.GuiShipDesign.ShipDesign.SlotPrerequisitesContext))
				{
					// No sound for the module sent back to the source; the destination placement
					// below plays it.
					this.AddModuleToSlot(sourceSlotItem, destinationModule, false);
				}
				else
				{
					this.RemoveModuleFromSlot(destinationSlotItem, false);
					this.RemoveModuleFromSlot(sourceSlotItem, false);
				}
				this.AddModuleToSlot(destinationSlotItem, moduleDefinition, true);
			}
			else
			{
				this.RemoveModuleFromSlot(sourceSlotItem, false);
				this.AddModuleToSlot(destinationSlotItem, moduleDefinition, true);
			}
		}
		else
		{
			this.RemoveModuleFromSlot(sourceSlotItem, true);
		}
	}

	/// <summary>
	/// Puts the module into the first empty slot, in slotItems order, whose definition accepts it,
	/// then stops; nothing happens when no slot accepts it.
	/// </summary>
	private void OnModuleAutoEquip(ModuleDefinition moduleDefinition)
	{
		for (int i = 0; i < this.slotItems.Count; i++)
		{
			if (this.slotItems[i] != null && this.slotItems[i].GuiSlot.Slot.ModuleDefinition == null && this.slotItems[i].GuiSlot.Slot.Definition.CanModuleBeBound(moduleDefinition, this.GuiShipDesign.ShipDesign.SlotPrerequisitesContext))
			{
				this.AddModuleToSlot(this.slotItems[i], moduleDefinition, true);
				IEventService eventService = Services.GetService<IEventService>();
				Gui.AssertNotNull<IEventService>(eventService);
				eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "ShipDesignEditionPlaceModule"));
				return;
			}
		}
	}

	/// <summary>
	/// Publishes the dragged module and working design through the drag window, splits current slot
	/// items into valid and invalid drop targets by whether each slot accepts the module, then
	/// starts the drag with this panel as client.
	/// </summary>
	private void OnModuleItemDragStarted(ShipDesignModuleItem sourceModuleItem)
	{
		this.dragDropWindow.ShipDesignModuleDraggedItem.SourceItem = sourceModuleItem;
		this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule = sourceModuleItem.GuiEditionModule;
		this.dragDropWindow.ShipDesignModuleDraggedItem.EditedShipDesign = this.GuiShipDesign.ShipDesign;
		this.validDragDropTargets.Clear();
		this.invalidDragDropTargets.Clear();
		for (int i = 0; i < this.slotItems.Count; i++)
		{
			if (this.slotItems[i].GuiSlot.Slot.Definition.CanModuleBeBound(sourceModuleItem.ModuleDefinition, this.GuiShipDesign.ShipDesign.SlotPrerequisitesContext))
			{
				this.validDragDropTargets.Add(this.slotItems[i]);
			}
			else
			{
				this.invalidDragDropTargets.Add(this.slotItems[i]);
			}
		}
		this.dragDropWindow.StartDragDrop(this, this.dragDropWindow.ShipDesignModuleDraggedItem, this.validDragDropTargets, this.invalidDragDropTargets, false);
		this.RefreshShipSlots();
	}

	/// <summary>
	/// Same as a module list drag, but the source is an occupied slot, which must hold a module.
	/// </summary>
	private void OnSlotItemDragStarted(ShipDesignEditionSlotItem sourceSlotItem)
	{
		Gui.AssertNotNull<GuiModule>(sourceSlotItem.GuiSlot.GuiModule);
		this.dragDropWindow.ShipDesignModuleDraggedItem.SourceItem = sourceSlotItem;
		this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule = sourceSlotItem.GuiSlot.GuiModule;
		this.dragDropWindow.ShipDesignModuleDraggedItem.EditedShipDesign = this.GuiShipDesign.ShipDesign;
		this.validDragDropTargets.Clear();
		this.invalidDragDropTargets.Clear();
		for (int i = 0; i < this.slotItems.Count; i++)
		{
			if (this.slotItems[i].GuiSlot.Slot.Definition.CanModuleBeBound(sourceSlotItem.GuiSlot.GuiModule.ModuleDefinition, this.GuiShipDesign.ShipDesign.SlotPrerequisitesContext))
			{
				this.validDragDropTargets.Add(this.slotItems[i]);
			}
			else
			{
				this.invalidDragDropTargets.Add(this.slotItems[i]);
			}
		}
		this.dragDropWindow.StartDragDrop(this, this.dragDropWindow.ShipDesignModuleDraggedItem, this.validDragDropTargets, this.invalidDragDropTargets, false);
		this.RefreshShipSlots();
	}

	private void OnSlotUnequiped(ShipDesignEditionSlotItem slotItem)
	{
		this.RemoveModuleFromSlot(slotItem, true);
	}

	/// <summary>
	/// The selection index maps directly onto ModuleCategoryFilter; both the module list and every
	/// slot item get the new filter.
	/// </summary>
	private void OnModuleCategorySwitchCb(int selection)
	{
		this.CurrentModuleCategoryFilter = (ShipDesignEditionPanel.ModuleCategoryFilter)selection;
		this.RefreshAvailableModules();
		foreach (ShipDesignBaseSlotItem shipDesignBaseSlotItem in this.ShipDesignSlotItemsContainer.GetChildren<ShipDesignBaseSlotItem>(true))
		{
			shipDesignBaseSlotItem.SetCurrentFilter(this.CurrentModuleCategoryFilter);
		}
	}

	/// <summary>
	/// Slot item modifiers pause while the ship is dragged and restart on completion.
	/// </summary>
	private void OnShipDragStartedCb(GameObject obj)
	{
		this.ShipDesignSlotItemsContainer.StartAllModifiers(false, false);
	}

	private void OnShipDragMovedCb(Vector2 offset)
	{
		// Turns horizontal drag into rotation: offset.x times 0.15915494, negated, so 10 pixels
		// gives about -1.59. A zero result or a missing renderer does nothing.
		float rotationAngle = -offset.x * 0.15915494f;
		if (rotationAngle != 0f && this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
		{
			this.shipDesignRendererService.Target.RotateView(this.currentViewIndex, rotationAngle);
		}
	}

	private void OnShipDragCompletedCb(GameObject obj)
	{
		// Restarts slot modifiers and snaps the view rotation back when the drag ends.
		this.ShipDesignSlotItemsContainer.StartAllModifiers(true, false);
		if (this.shipDesignRendererService != null && this.shipDesignRendererService.Target != null)
		{
			this.shipDesignRendererService.Target.ResetViewRotation(this.currentViewIndex);
		}
	}

	/// <summary>
	/// Clears the default prompt so the player types into an empty field.
	/// </summary>
	private void OnNameTextFieldGainFocusCb(GameObject obj = null)
	{
		if (this.NameTextField.Label.Text == this.nameTextFieldDefaultValue)
		{
			this.NameTextField.ReplaceInputText(string.Empty);
		}
	}

	/// <summary>
	/// Acts only while visible: a non-empty name becomes the design's user name, an empty one
	/// restores the prompt. The design is marked modified only once a hull is set.
	/// </summary>
	private void OnNameTextFieldLoseFocusCb(GameObject obj = null)
	{
		if (base.Visible)
		{
			if (!string.IsNullOrEmpty(this.NameTextField.Label.Text))
			{
				this.GuiShipDesign.ShipDesign.UserName = this.NameTextField.Label.Text;
			}
			else
			{
				this.NameTextField.ReplaceInputText(this.nameTextFieldDefaultValue);
			}
			if (this.GuiShipDesign != null && this.GuiShipDesign.GuiHull != null)
			{
				this.IsDesignModified = true;
			}
		}
	}

	private void OnNameTextFieldValidateCb(GameObject obj = null)
	{
		// Clearing the focused control ends editing of the field.
		AgeManager.Instance.FocusedControl = null;
		this.IsDesignModified = true;
	}

	/// <summary>
	/// Outside Creation the setter compares only slot modules, so a name change alone does not keep
	/// the flag true there.
	/// </summary>
	private void OnNameTextFieldChangeCb(GameObject obj = null)
	{
		this.IsDesignModified = true;
	}

	/// <summary>
	/// Unloads the old hull's sounds before the hull changes and loads the new ones after. Index 0
	/// or an out-of-range selection clears the hull and resets the list to 0. With a hull, the
	/// first available role is set and slot items shown; without one they are hidden. The design is
	/// then refreshed, marked modified and Dirty, and the tutorial notified.
	/// </summary>
	private void OnHullDropListSelectionCb(GameObject obj = null)
	{
		this.UnloadHullSoundBank();
		if (this.HullDropList.SelectedItem > 0 && this.HullDropList.SelectedItem < this.guiHulls.Count)
		{
			this.GuiShipDesign.SetGuiHull(this.guiHulls[this.HullDropList.SelectedItem]);
		}
		else
		{
			this.HullDropList.SelectedItem = 0;
			this.GuiShipDesign.SetGuiHull(null);
		}
		this.HullDropListTooltip.Target = this.GuiShipDesign.GuiHull;
		this.LoadHullSoundBank();
		if (this.GuiShipDesign.ShipDesign.Hull != null)
		{
			this.RebuildListOfAvailableRoles();
			this.GuiShipDesign.ShipDesign.SetRole(this.shipRoleDefinitions[0], true);
			this.ShipDesignSlotItemsContainer.Visible = true;
			this.ShipDesignSlotItemsContainer.StartAllModifiers(true, false);
		}
		else
		{
			this.ShipDesignSlotItemsContainer.Visible = false;
		}
		this.GuiShipDesign.ShipDesign.Refresh();
		this.IsDesignModified = true;
		this.Dirty = true;
		IEventService eventService = Services.GetService<IEventService>();
		Gui.AssertNotNull<IEventService>(eventService);
		eventService.Notify(new EventTutorial_SimpleActionExecuted(Gui.PlayerEmpire, "ShipDesignEditionSelectHull"));
	}

	private void OnSwitchShowObsoleteModulesCb(GameObject obj = null)
	{
		// Rebuilds the module list under the new obsolete setting and plays the click sound.
		this.RefreshAvailableModules();
		Gui.PlaySound(2801122287U);
	}

	private void OnSwitchShowDetailedStatsCb(GameObject obj = null)
	{
		// Shows or hides each detailed panel to match the toggle, then re-lays out the range table
		// and statistics table.
		for (int i = 0; i < this.DetailedStatsPanels.Length; i++)
		{
			this.DetailedStatsPanels[i].ShowOrHide(this.ShowDetailedStatsToggle.State, false);
			Gui.PlaySound(2801122287U);
		}
		this.RangeEfficienciesTable.ArrangeChildren(false);
		this.StatisticsTable.ArrangeChildren(false);
	}

	private int HighestLevelModuleFirstComparison(GuiEditionModule left, GuiEditionModule right)
	{
		// Negated comparison puts higher levels first; equal levels compare as 0.
		return -left.Level.CompareTo(right.Level);
	}

	/// <summary>
	/// Localized prompt set in Load; compared with the field text to detect an untouched name.
	/// </summary>
	private string nameTextFieldDefaultValue = string.Empty;

	/// <summary>
	/// Edition slot items from the last slot refresh, in refresh order; used for drop targets and
	/// auto-equip.
	/// </summary>
	private List<ShipDesignEditionSlotItem> slotItems = new List<ShipDesignEditionSlotItem>();

	private List<IDragDropTarget> validDragDropTargets = new List<IDragDropTarget>();

	private List<IDragDropTarget> invalidDragDropTargets = new List<IDragDropTarget>();

	/// <summary>
	/// Aligned by index with hullNames, hullTooltipTargets and the HullDropList entries; index 0 is
	/// the no-hull entry.
	/// </summary>
	private List<GuiHull> guiHulls = new List<GuiHull>();

	private List<string> hullNames = new List<string>();

	private List<AgeTooltipTarget> hullTooltipTargets = new List<AgeTooltipTarget>();

	/// <summary>
	/// -1 until measured; see RefreshOffensiveAndDefensiveStats.
	/// </summary>
	private float baseOffensiveWidth = -1f;

	/// <summary>
	/// Role definitions and their names at matching indexes, rebuilt by
	/// RebuildListOfAvailableRoles.
	/// </summary>
	private List<ShipRoleDefinition> shipRoleDefinitions = new List<ShipRoleDefinition>();

	private List<string> shipRoleNames = new List<string>();

	/// <summary>
	/// Module family mapped to its modules sorted highest level first, built in Load.
	/// </summary>
	private Dictionary<StaticString, List<GuiEditionModule>> guiEditionModulesByFamilies = new Dictionary<StaticString, List<GuiEditionModule>>();

	/// <summary>
	/// Modules currently listed; the same objects held in the family lists.
	/// </summary>
	private List<GuiEditionModule> filteredGuiEditionModules = new List<GuiEditionModule>();

	/// <summary>
	/// Backing field of IsDesignModified.
	/// </summary>
	private bool isDesignModified;

	/// <summary>
	/// Key templates that pull industry and essence out of the merged cost dictionary in
	/// RefreshCosts.
	/// </summary>
	private Gui.CostProperties industryCostPropertiesTemplate = new Gui.CostProperties("SystemProduction", false, false);

	private Gui.CostProperties essenceCostPropertiesTemplate = new Gui.CostProperties("EmpireLifeforce", true, false);

	/// <summary>
	/// Department of the inspected empire; null until OnPlayerEmpireChanged receives an empire.
	/// </summary>
	private DepartmentOfDefense departmentOfDefense;

	/// <summary>
	/// Weak references obtained in Load and cleared in Unload.
	/// </summary>
	private Cyrotor.WeakReference<IAudioModulesService> audioModuleService;

	private Cyrotor.WeakReference<IAudioService> audioService;

	/// <summary>
	/// Drag window shared by every drag; its dragged item carries the source, module and design of
	/// the current drag.
	/// </summary>
	private DragDropWindow dragDropWindow;

	/// <summary>
	/// Prerequisite context for the inspected empire, used for hull and role checks.
	/// </summary>
	private PrerequisiteContext playerEmpirePrerequisiteContext;

	private GuiSimulationProperty guiSimPropertyNetEmpireMoney;

	/// <summary>
	/// Penetration factors per damage type, filled once in Load; 0 where no matching modifier
	/// exists.
	/// </summary>
	private float kineticShieldPenetrationFactor;

	private float kineticHullPlatingPenetrationFactor;

	private float missileShieldPenetrationFactor;

	private float missileHullPlatingPenetrationFactor;

	private float laserShieldPenetrationFactor;

	private float laserHullPlatingPenetrationFactor;

	private float beamShieldPenetrationFactor;

	private float beamHullPlatingPenetrationFactor;
}
