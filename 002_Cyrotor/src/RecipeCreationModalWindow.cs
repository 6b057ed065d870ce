/*
 * A modal window for building a recipe for one slot. The player picks luxury ingredients, plus
 * strategic ones when the treasury allows it, and the window previews the resulting recipe and its
 * effects. It then posts an order that creates or updates that slot's recipe. Binding an empire
 * fills the two ingredient lists from the ingredient database and subscribes to treasury events.
 * Clicks on ingredient items and slots edit the ordered selection and set Dirty, and Refresh
 * rebuilds the tables. Refresh also asks the treasury for a blueprint from the selection and
 * drives the buttons and effect panels from that blueprint.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class RecipeCreationModalWindow : GuiModalWindow
{
	public Transform IngredientHeaderPrefab;
	public AgeTransform IngredientHeaderLuxuriesTable;
	public AgeTransform IngredientHeaderStrategicsTable;
	public Transform IngredientItemPrefab;
	public Transform RecipeLinePrefab;
	public AgeTransform ContentTable;
	public AgeTransform AvailableIngredientsLuxuriesGroup;
	public AgeTransform AvailableIngredientsStrategicsGroup;
	public AgeTransform RecipeContentGroup;
	public AgeTransform IngredientItemsLuxuriesTable;
	public AgeTransform IngredientItemsStrategicsTable;
	public AgeTransform RecipeContainer;
	public GuiEffectMapper RecipeEffectMapper;
	public GuiPanel RecipeSpecialEffectPanel;
	public GuiEffectMapper RecipeSpecialEffectMapper;
	public AgeControlButton ResetRecipeButton;
	public AgeControlButton CreateRecipeButton;

	public GuiRecipeSlot GuiRecipeSlot { get; set; }
	public Empire PlayerEmpire { get; private set; }
	public bool RecipeModified { get; private set; }

	/// <summary>
	/// Maximum ingredient count for the current slot, read from the treasury on each show;
	/// OnClickIngredientItem caps the selection with it.
	/// </summary>
	private int numberOfSlots;
	/// <summary>
	/// Recipe built by Refresh from the current selection; cleared on hide, and read by the create
	/// button, the special effect panel and the create order.
	/// </summary>
	private Recipe creatableBlueprint;
	private List<GuiIngredient> guiIngredientsLuxuries = new List<GuiIngredient>();
	private List<GuiIngredient> guiIngredientsStrategics = new List<GuiIngredient>();
	/// <summary>
	/// Ordered selection; CurrentResources yields it in this order to BuildRecipe, and when it is
	/// full its last entry is the one replaced.
	/// </summary>
	private List<GuiIngredient> currentRecipeIngredients = new List<GuiIngredient>();
	private RecipeLine recipeLine;
	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;
	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// The setter moves both event subscriptions from the old treasury to the new one, so assigning
	/// null unsubscribes; both handlers only set Dirty.
	/// </summary>
	private DepartmentOfTheTreasury DepartmentOfTheTreasury {
		get {
			return this.privateDepartmentOfTheTreasury;
		}
		set {
			if (this.privateDepartmentOfTheTreasury != null) {
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
			this.privateDepartmentOfTheTreasury = value;
			if (this.privateDepartmentOfTheTreasury != null) {
				this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
				this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
	}
	/// <summary>
	/// Yields lazily, so the names reflect the selection at the moment BuildRecipe enumerates them.
	/// </summary>
	private IEnumerable<StaticString> CurrentResources {
		get {
			for (int i = 0; i < this.currentRecipeIngredients.Count; i++) {
				yield return this.currentRecipeIngredients[i].ResourceName;
			}
			yield break;
		}
	}

	/// <summary>
	/// Subscribed on show and cleared once hiding ends, so client state changes refresh the window
	/// only while it is in use.
	/// </summary>
	private IEndTurnService EndTurnService {
		get {
			return this.privateEndTurnService;
		}
		set {
			if (this.privateEndTurnService != null) {
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null) {
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// True when the empire property is positive; needs PlayerEmpire to be bound.
	/// </summary>
	private bool CanUseStrategic {
		get { return this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.CanUseStrategicForRecipe) > 0f; }
	}

	/// <summary>
	/// Right-click and exit are always consumed. With unsaved changes, a confirmation box appears
	/// and OnConfirmLoseChanges closes the window only on Ok.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			if (this.RecipeModified)
			{
				Gui.GuiService.ShowMessage("%RecipeCreationConfirmLoseChangesDescription", 
				MessageBoxType.INFORMATIVE, this.OnConfirmLoseChanges,
				"%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
			}
			else
			{
				Gui.GuiService.HideWindow(this, false);
			}
			return true;
		}

		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The single preview line is created once per load in creation mode; Unload destroys it
		// through the container's DestroyAllChildren.
		this.recipeLine = this.RecipeContainer.InstantiateChild<RecipeLine>(this.RecipeLinePrefab, "RecipeLine");
		this.recipeLine.CreationMode = true;
	}

	protected override void Unload()
	{
		this.RecipeContainer.DestroyAllChildren();
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		List<GuiResource> allLuxuries = new List<GuiResource>();
		List<GuiResource> allStrategics = new List<GuiResource>();

		// fill guiResourceLuxury and guiResourceStrategic
		foreach (GuiResource guiResource in Gui.GuiWrapperProviderService.GuiResources)
		{
			if (guiResource.ResourceType == ResourceDefinition.Type.Luxury)
				allLuxuries.Add(guiResource);
			else if (guiResource.ResourceType == ResourceDefinition.Type.Strategic)
				allStrategics.Add(guiResource);

			// Collection stops at the eighth luxury, so any resource listed after it, strategic
			// ones included, gets no header.
			if (allLuxuries.Count == 8)
			{
				break;
			}
		}

		// One header is reserved per collected resource so that RefreshChildrenIList binds each
		// header to exactly one resource.
		this.IngredientHeaderLuxuriesTable.ReserveChildren(allLuxuries.Count, this.IngredientHeaderPrefab, "LuxuryHeader");
		this.IngredientHeaderLuxuriesTable.RefreshChildrenIList(allLuxuries, this.RefreshIngredientHeader);
		this.IngredientHeaderStrategicsTable.ReserveChildren(allStrategics.Count, this.IngredientHeaderPrefab, "StrategicHeader");
		this.IngredientHeaderStrategicsTable.RefreshChildrenIList(allStrategics, this.RefreshIngredientHeader);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// GuiRecipeSlot must be set before showing; its SlotIndex drives the slot size and every
		// blueprint built later.
		Gui.AssertNotNull(this.GuiRecipeSlot);

		this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();

		this.currentRecipeIngredients.Clear();
		this.RecipeModified = false;
		// Needs a bound empire, since the treasury comes from BindPlayerEmpire.
		this.numberOfSlots = this.DepartmentOfTheTreasury.GetNbIngredientsOfSlot(this.GuiRecipeSlot.SlotIndex);
		// One effect line is reserved per ingredient slot of this recipe.
		this.RecipeEffectMapper.EffectLinesTable.ReserveChildren(this.numberOfSlots, this.RecipeEffectMapper.EffectLinePrefab, "EffectLineRecipe");
		this.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		// Both are reset on hide, so each show needs a freshly assigned GuiRecipeSlot.
		this.GuiRecipeSlot = null;
		this.creatableBlueprint = null;
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.IngredientItemsLuxuriesTable.StrictVisibility = true;
		// The table is sized to the ingredient list, each item is bound by RefreshIngredientItem,
		// and then the group height is fitted to the arranged items.
		this.IngredientItemsLuxuriesTable.ReserveChildren(guiIngredientsLuxuries.Count, IngredientItemPrefab, "IngredientItem");
		this.IngredientItemsLuxuriesTable.RefreshChildrenIList(guiIngredientsLuxuries, RefreshIngredientItem);
		this.IngredientItemsLuxuriesTable.ArrangeChildren(false);
		this.AvailableIngredientsLuxuriesGroup.FitToLastVisibleChildVertically();

		// Strategic ingredients are shown only when the treasury permits them; while hidden, their
		// table is not refreshed.
		this.AvailableIngredientsStrategicsGroup.Visible = this.DepartmentOfTheTreasury.CanUseStrategicForRecipe;
		if(this.AvailableIngredientsStrategicsGroup.Visible)
		{
			this.IngredientItemsStrategicsTable.StrictVisibility = true;
			this.IngredientItemsStrategicsTable.ReserveChildren(guiIngredientsStrategics.Count, IngredientItemPrefab, "IngredientItem");
			this.IngredientItemsStrategicsTable.RefreshChildrenIList(guiIngredientsStrategics, RefreshIngredientItem);
			this.IngredientItemsStrategicsTable.ArrangeChildren(false);
			this.AvailableIngredientsStrategicsGroup.FitToLastVisibleChildVertically();
		}

		// Recipe creatable
		this.creatableBlueprint = this.DepartmentOfTheTreasury.BuildRecipe((GameEntityGUID)0UL, this.CurrentResources, this.GuiRecipeSlot.SlotIndex);
		// The preview is bound to a new slot wrapper holding the blueprint just built from the
		// selection with a zero GUID, not to the window's own GuiRecipeSlot.
		GuiRecipeSlot guiRecipeSlot = new GuiRecipeSlot(this.creatableBlueprint, this.GuiRecipeSlot.SlotIndex);
		this.recipeLine.Bind(guiRecipeSlot, this.DepartmentOfTheTreasury, base.gameObject, -1, true);
		this.RecipeContentGroup.FitToLastVisibleChildVertically();

		// Recipe effects
		List<SimulationEffect.EffectDescription> effects = new List<SimulationEffect.EffectDescription>();
		// Effects of the whole blueprint are parsed into one list and loaded into the recipe
		// effect mapper.
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseDescriptorEffectProvider(this.creatableBlueprint, ref effects);
		this.RecipeEffectMapper.LoadEffects(effects);

		// Special effects
		this.RecipeSpecialEffectPanel.AgeTransform.Visible = true;

		// Reset is offered only when at least one ingredient is selected.
		this.ResetRecipeButton.Enable = this.currentRecipeIngredients.Count > 0;
		this.RefreshCreateRecipeButton();
		// RefreshSpecialEffect hides the panel made visible above and shows it again only when the
		// blueprint has special effects.
		this.RefreshSpecialEffect();
	}

	#region Initialize Generic elements

	/// <summary>
	/// Assigning the treasury subscribes to its events. The ingredient lists are then rebuilt from
	/// the database by resource type, and ingredients of any other type are left out.
	/// </summary>
	private void BindPlayerEmpire(Empire empire)
	{
		this.PlayerEmpire = empire;
		this.DepartmentOfTheTreasury = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();

		// fill guiIngredients
		this.guiIngredientsLuxuries.Clear();
		this.guiIngredientsStrategics.Clear();
		foreach (RecipeIngredientDefinition ingredient in Databases.GetDatabase<RecipeIngredientDefinition>())
		{
			if (ingredient.Resource.ResourceType == ResourceDefinition.Type.Luxury)
				guiIngredientsLuxuries.Add(new GuiIngredient(ingredient));
			if (ingredient.Resource.ResourceType == ResourceDefinition.Type.Strategic)
				guiIngredientsStrategics.Add(new GuiIngredient(ingredient));
		}
	}

	/// <summary>
	/// Clears the lists and the treasury, which also unsubscribes. It closes the window if shown,
	/// since its content depends on the bound empire.
	/// </summary>
	private void UnbindPlayerEmpire()
	{
		this.guiIngredientsLuxuries.Clear();
		this.guiIngredientsStrategics.Clear();
		this.DepartmentOfTheTreasury = null;
		this.PlayerEmpire = null;

		if (Shown)
			Gui.GuiService.HideWindow(this, false);
	}

	#endregion

	#region Bind methods

	/// <summary>
	/// Failure states are checked in order; any other validity enables the button only when the
	/// current client state is ready. For example, AlreadyExists gives a failure tooltip and a
	/// disabled button.
	/// </summary>
	private void RefreshCreateRecipeButton()
	{
		AgeTooltip tooltip = this.CreateRecipeButton.AgeTransform.AgeTooltip;
		bool enable = false;
		const string message = "%RecipeCreateButtonDescription";

		if (this.creatableBlueprint.Validity == RecipeValidityState.IncompleteIngredients)
			tooltip.Content = Gui.FormatFailure(message, FailureFlags.IncompleteIngredients);
		else if (this.creatableBlueprint.Validity == RecipeValidityState.WrongNumberOfIngredients)
			tooltip.Content = Gui.FormatFailure(message, FailureFlags.WrongNumberOfIngredients);
		else if (this.creatableBlueprint.Validity == RecipeValidityState.AlreadyExists)
			tooltip.Content = Gui.FormatFailure(message, FailureFlags.AlreadyExists);
		else
		{
			tooltip.Content = message;
			enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		}
		
		this.CreateRecipeButton.Enable = enable;
	}

	/// <summary>
	/// Image, tint and tooltip come from the extended GUI element of the resource's target effect,
	/// and the tooltip is anchored to the header item.
	/// </summary>
	private void RefreshIngredientHeader(AgeTransform item, GuiResource guiResource, int index)
	{
		AgePrimitiveImage primitiveImage = item.GetComponent<AgePrimitiveImage>();
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(guiResource.TargetEffect);
		primitiveImage.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small);
		primitiveImage.TintColor = extendedGuiElement.Color;
		primitiveImage.AgeTransform.AgeTooltip.Content = extendedGuiElement.Description;
		primitiveImage.AgeTransform.AgeTooltip.Anchor = item;
	}

	/// <summary>
	/// Items without an IngredientItem component are skipped. Selected ingredients are disabled
	/// here, so an item cannot be picked twice from the list.
	/// </summary>
	private void RefreshIngredientItem(AgeTransform tableItem, GuiIngredient guiIngredient, int index)
	{
		IngredientItem ingredient = tableItem.GetComponent<IngredientItem>();
		if (ingredient == null)
			return;

		ingredient.Bind(guiIngredient, this.DepartmentOfTheTreasury, this.PlayerEmpire, base.gameObject);

		if (this.currentRecipeIngredients.Contains(guiIngredient))
			ingredient.AgeTransform.Enable = false;
	}

	/// <summary>
	/// Slots lacking an IngredientSlot component are skipped; the rest are bound with the current
	/// slot index.
	/// </summary>
	private void RefreshIngredientSlot(AgeTransform tableItem, GuiIngredient guiIngredient, int index)
	{
		IngredientSlot ingredient = tableItem.GetComponent<IngredientSlot>();
		if (ingredient == null)
			return;

		ingredient.Bind(this.PlayerEmpire, guiIngredient, this.GuiRecipeSlot.SlotIndex, base.gameObject);
	}

	/// <summary>
	/// The panel is hidden first, so a blueprint with no special effects leaves it hidden;
	/// otherwise the effects of every special effect go into one list.
	/// </summary>
	private void RefreshSpecialEffect()
	{
		this.RecipeSpecialEffectPanel.AgeTransform.Visible = false;
		if (this.creatableBlueprint.SpecialEffects.Length <= 0)
			return;

		List<SimulationEffect.EffectDescription> effects = new List<SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		for (int i = 0; i < this.creatableBlueprint.SpecialEffects.Length; i++)
		{
			simulationEffectParser.ParseDescriptorEffectProvider(this.creatableBlueprint.SpecialEffects[i], ref effects);
		}
		this.RecipeSpecialEffectMapper.LoadEffects(effects);
		this.RecipeSpecialEffectMapper.EffectLinesTable.ArrangeChildren(false);
		this.RecipeSpecialEffectPanel.Show();
	}

	#endregion

	#region Events

	/// <summary>
	/// Always unbinds first; a null empire leaves the window unbound and closes it if shown.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.UnbindPlayerEmpire();
		if (playerEmpire != null)
		{
			this.BindPlayerEmpire(playerEmpire);
			this.Dirty = true;
		}
	}

	private void OnClickIngredientItem(IngredientItem ingredientItem)
	{
		// A full selection replaces its last ingredient: with 3 slots and [A, B, C], clicking D
		// gives [A, B, D]. With 0 slots, the first click adds one ingredient and later clicks keep
		// replacing it.
		if (this.currentRecipeIngredients.Count > 0 && this.currentRecipeIngredients.Count >= this.numberOfSlots)
		{
			this.currentRecipeIngredients.RemoveAt(this.currentRecipeIngredients.Count - 1);
		}
		this.RecipeModified = true;
		this.currentRecipeIngredients.Add(ingredientItem.GuiIngredient);
		this.Dirty = true;

		// The tutorial notification is skipped when no event service is registered.
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			EventTutorial_IngredientSelectedForRecipe message = new EventTutorial_IngredientSelectedForRecipe(this.PlayerEmpire, ingredientItem.GuiIngredient.ResourceName);
			eventService.Notify(message);
		}
	}

	/// <summary>
	/// Removes only the first selected entry with the same resource name and leaves RecipeModified
	/// unchanged.
	/// </summary>
	private void OnClickIngredientSlot(IngredientSlot ingredientSlot)
	{
		for (int i = 0; i < this.currentRecipeIngredients.Count; i++)
		{
			if (this.currentRecipeIngredients[i].ResourceName == ingredientSlot.GuiIngredient.ResourceName)
			{
				this.currentRecipeIngredients.RemoveAt(i);
				this.Dirty = true;
				break;
			}
		}
	}

	/// <summary>
	/// Clears the selection without resetting RecipeModified.
	/// </summary>
	private void OnResetRecipeCb(GameObject obj = null)
	{
		this.currentRecipeIngredients.Clear();
		this.Dirty = true;
	}

	/// <summary>
	/// Posts an update when the blueprint's slot already has a recipe and a create order otherwise,
	/// then closes the window right after posting.
	/// </summary>
	private void OnCreateRecipeCb(GameObject obj = null)
	{
		PlayerController playerController = Gui.GetActivePlayerController();
		Recipe existingRecipe = this.DepartmentOfTheTreasury.GetRecipeBySlotIndex(this.creatableBlueprint.SlotIndex);

		if (existingRecipe == null)
		{
			Cyrotor.Unity.Game.Orders.Order orderCreateRecipe = new OrderCreateRecipe(this.PlayerEmpire.Index, this.creatableBlueprint);
			playerController.PostOrder(orderCreateRecipe);
		}
		else
		{
			Cyrotor.Unity.Game.Orders.Order orderUpdateRecipe = new OrderUpdateRecipe(this.PlayerEmpire.Index, existingRecipe.GUID, this.creatableBlueprint);
			playerController.PostOrder(orderUpdateRecipe);
		}

		Gui.GuiService.HideWindow(this, false);
	}

	private void OnConfirmLoseChanges(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
			Gui.GuiService.HideWindow(this, false);
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Only the finished-and-locked and main turn states trigger a refresh, which re-evaluates the
	/// create button's readiness check.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (object.Equals(e.GameClientStateType, typeof(GameClientState_Turn_FinishedAndLocked))
			|| object.Equals(e.GameClientStateType, typeof(GameClientState_Turn_Main)))
		{
			this.Dirty = true;
		}
	}

	#endregion
}
