/*
 * Shows the diplomacy window for a minor faction as seen by the player's major empire: faction
 * identity, traits and population, relation state and gauge, resources gained from the relation,
 * temporary relation modifiers, and a row of diplomatic action buttons. Load builds the action
 * buttons once from the window's GUI element, Bind attaches a minor empire and game node, and
 * OnBeginShow fills the static parts and binds the buttons. Event handlers from the treasury,
 * foreign affairs departments and end-turn service only set Dirty, and Refresh rebuilds the
 * dynamic parts from live simulation data. OnBeginHide unbinds everything, and OnEndHide detaches
 * the end-turn service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfForeignAffairs;
using Cyrotor.Xna.Simulation;

public class MinorFactionDiplomacyModalWindow : GuiModalWindow
{
	/// <summary>
	/// GUI colour key used by RefreshMinorRelationGauge to tint the gauge while the relation is not
	/// at war.
	/// </summary>
	public static readonly string ColorPositiveGreen = "ColorPositiveGreen";

	/// <summary>
	/// GUI colour key used to tint the gauge red when the relation is in the War state.
	/// </summary>
	public static readonly string ColorNegativeRed = "ColorNegativeRed";

	public static readonly StaticString MinorRelationWithMajorPraise = "MinorRelationWithMajorPraise";

	public static readonly StaticString MinorRelationWithMajorCuriosityRevealed = "MinorRelationWithMajorCuriosityRevealed";

	/// <summary>
	/// GUI element key looked up in RefreshRelationInfo for the modifier line shown when the node
	/// is influenced by one of the player's systems.
	/// </summary>
	public static readonly StaticString MinorRelationWithMajorUnderInfluence = "MinorRelationWithMajorUnderInfluence";

	/// <summary>
	/// Prefab instantiated by Load, once per diplomatic action, inside
	/// MinorEmpireInteractionsTable.
	/// </summary>
	public Transform MinorEmpireInteractionPrefab;

	/// <summary>
	/// Prefab instantiated by RefreshRelationInfo, once per distinct temporary relation effect,
	/// inside MinorRelationModifiersTable.
	/// </summary>
	public Transform MinorRelationModifierLinePrefab;

	public AgePrimitiveLabel EmpireNameLabel;

	public AgePrimitiveImage EmpireImage;

	public AgePrimitiveLabel EmpireDescription;

	public AgePrimitiveLabel MajorTraitLabel;

	public AgePrimitiveLabel MinorTraitLabel;

	public PanelFeatureEffects PopulationEffects;

	public PanelFeaturePoliticalOpinion PopulationPoliticalOpinion;

	public AgePrimitiveLabel RelationEffectNoneLabel;

	public AgeControlScrollView RelationEffectScrollview;

	public AgePrimitiveLabel GainedResourcesLabel;

	public AgePrimitiveLabel RelationLabel;

	public AgePrimitiveLabel RelationTrendLabel;

	public ProgressGaugeWithAdaptiveBackground RelationGauge;

	public AgePrimitiveImage RelationGaugeCursor;

	/// <summary>
	/// Tooltip areas over the relation gauge; Refresh hides all of them while the relation is in a
	/// war state.
	/// </summary>
	public List<AgeTransform> GaugeTooltipsTransformList;

	public AgePrimitiveLabel AllyLabel;

	public AgeTransform MinorRelationModifiersTitle;

	public MinorRelationModifierLine MinorRelationInfluenceModifierLine;

	public AgeTransform MinorRelationModifiersTable;

	public AgeControlScrollView MinorEmpireInteractionsSW;

	public AgeTransform MinorEmpireInteractionsTable;

	public AgePrimitiveLabel MoneyLabel;

	public AgePrimitiveLabel EmpirePointLabel;

	/// <summary>
	/// Resolved in Load and read there for the list of minor actions; cleared in Unload.
	/// </summary>
	private MinorFactionDiplomacyModalWindowGuiElement windowGuiElement;

	/// <summary>
	/// Buttons found under MinorEmpireInteractionsTable after Load; OnBeginShow, OnBeginHide,
	/// Refresh and OnPlayerEmpireChanged all index it, so they need Load to have run first.
	/// </summary>
	private EmpireActionButtonMinorDiplomacy[] buttons;

	/// <summary>
	/// The minor empire's foreign affairs agency, cached in Bind; Refresh and RefreshRelationInfo
	/// read relation data from it, so Bind must precede a refresh.
	/// </summary>
	private DepartmentOfForeignAffairs minorDepartmentOfForeignAffairs;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Reusable buffer cleared and refilled by each RefreshRelationInfo call; it holds at most one
	/// effect per definition name.
	/// </summary>
	private List<TemporaryEffect> temporaryEffects = new List<TemporaryEffect>();

	/// <summary>
	/// Set only by OnPlayerEmpireChanged, which also moves the treasury and foreign affairs
	/// subscriptions to the new empire.
	/// </summary>
	public MajorEmpire PlayerEmpire { get; private set; }

	public MinorEmpire MinorEmpire { get; set; }

	public GameNode GameNode { get; set; }

	public GuiEmpire GuiMinorEmpire { get; set; }

	public MinorDiplomaticRelation MinorDiplomaticRelation { get; set; }

	public GuiPopulationDefinition GuiPopulationDefinition { get; set; }

	/// <summary>
	/// Setting this property moves the GameClientStateChange subscription from the old service to
	/// the new one. Assigning the same service twice unsubscribes before subscribing again, so the
	/// handler is never attached twice, and assigning null detaches it.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Static so other windows can draw the same gauge. Unknown shows an empty gauge with no trend,
	/// War a full red gauge, Brainwashed a full green gauge, and any other state green with the
	/// points clamped to 0..100 plus the trend. For example, 130 points draws 100 and -5 draws 0.
	/// The cursor is placed at the same percentage.
	/// </summary>
	public static void RefreshMinorRelationGauge(DiplomaticRelation minorDiplomaticRelation, float points, float trend, ProgressGaugeWithAdaptiveBackground progressGauge, AgeTransform gaugeCursor)
	{
		float progressValue = 100f;
		float gaugeTrend = 0f;
		if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Unknown)
		{
			progressValue = 0f;
		}
		else if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.War)
		{
            progressGauge.MainGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorNegativeRed, false);
		}
		else if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Brainwashed)
		{
            progressGauge.MainGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
		}
		else
		{
            progressGauge.MainGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
			progressValue = Mathf.Clamp(points, 0f, 100f);
			gaugeTrend = trend;
		}
		progressGauge.Refresh(0f, 100f, progressValue, gaugeTrend);
		gaugeCursor.PercentLeft = progressValue;
	}

	/// <summary>
	/// Has to be called before the window is shown, because OnBeginShow aborts when MinorEmpire is
	/// null. It subscribes to the minor empire's relation point changes so the window refreshes
	/// when the player's points move; Unbind removes that subscription.
	/// </summary>
	public void Bind(MinorEmpire minorEmpire, GameNode gameNode)
	{
		this.MinorEmpire = minorEmpire;
		this.GameNode = gameNode;
		this.minorDepartmentOfForeignAffairs = this.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
		this.minorDepartmentOfForeignAffairs.OnRelationPointsChanged += this.MinorDepartmentOfForeignAffairs_OnRelationPointsChanged;
		this.GuiMinorEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.MinorEmpire);
		// The population wrapper comes from the name of the faction's major population and feeds
		// the effects and political opinion panels in OnBeginShow.
		this.GuiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.MinorEmpire.Faction.FindMajorPopulation().Name);
	}

	/// <summary>
	/// Undoes Bind in reverse. The null check allows a call when Bind never ran, because
	/// OnBeginHide always calls this.
	/// </summary>
	public void Unbind()
	{
		this.GuiPopulationDefinition = null;
		this.GuiMinorEmpire = null;
		if (this.minorDepartmentOfForeignAffairs != null)
		{
			this.minorDepartmentOfForeignAffairs.OnRelationPointsChanged -= this.MinorDepartmentOfForeignAffairs_OnRelationPointsChanged;
		}
		this.minorDepartmentOfForeignAffairs = null;
		this.GameNode = null;
		this.MinorEmpire = null;
	}

	/// <summary>
	/// Hides the window immediately if no minor empire was bound, or if the minor empire is already
	/// integrated, since integrated minors have no diplomacy to show. Otherwise it fills the parts
	/// that do not change while the window is open, binds every action button to the minor and
	/// player empires, and marks the window dirty so the relation data is drawn.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (this.MinorEmpire == null)
		{
			Game.LogError("Trying to show MinorFactionDiplomacy modal window without assigning its MinorEmpire. Aborting.", new object[0]);
			Gui.GuiService.HideWindow(this, true);
			return;
		}
		if (this.MinorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
		{
			Gui.GuiService.HideWindow(this, true);
			return;
		}
		this.EmpireNameLabel.Text = this.GuiMinorEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
		this.EmpireImage.Image = this.GuiMinorEmpire.GuiFaction.GetImage(Gui.ImageSize.Large);
		this.EmpireDescription.Text = this.GuiMinorEmpire.Description;
		// Each panel is unbound before it is bound again, so reopening the window for a different
		// faction does not stack old bindings.
		this.PopulationEffects.Unbind();
		this.PopulationEffects.Bind(this.GuiPopulationDefinition.Name, this.GuiPopulationDefinition, this.PlayerEmpire);
		this.PopulationEffects.AgeTransform.Visible = true;
		this.PopulationPoliticalOpinion.Unbind();
		this.PopulationPoliticalOpinion.Bind(this.GuiPopulationDefinition.Name, this.GuiPopulationDefinition, this.PlayerEmpire);
		this.PopulationPoliticalOpinion.AgeTransform.Visible = true;
		this.RefreshTrait(this.MajorTraitLabel, this.MajorTraitLabel.AgeTransform.AgeTooltip, this.MinorEmpire.MinorFaction.MajorTrait.Name);
		this.RefreshTrait(this.MinorTraitLabel, this.MinorTraitLabel.AgeTransform.AgeTooltip, this.MinorEmpire.MinorFaction.MinorTrait.Name);
		for (int i = 0; i < this.buttons.Length; i++)
		{
			this.buttons[i].Bind(this.MinorEmpire, this.PlayerEmpire, base.gameObject);
			this.buttons[i].RefreshContent();
			// Resets scale on every open, so a scale left by an earlier state does not carry over.
			this.buttons[i].AgeTransform.UniformScale = 1f;
		}
		// Attaching the service here lets turn state changes re-enable or disable the action table
		// while the window is open; OnEndHide detaches it.
		this.EndTurnService = Services.GetService<IEndTurnService>();
		base.Dirty = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		// Unbind runs before the buttons are released, so later relation point events no longer
		// mark this window dirty.
		this.Unbind();
		for (int i = 0; i < this.buttons.Length; i++)
		{
			this.buttons[i].Unbind();
		}
	}

	/// <summary>
	/// The end-turn subscription is dropped only once hiding ends, so state changes that arrive
	/// during the hide still reach the window.
	/// </summary>
	protected override void OnEndHide()
	{
		this.EndTurnService = null;
		base.OnEndHide();
	}

	/// <summary>
	/// Builds the action buttons once per load. Each configured action name is looked up in the
	/// entity action database, and entries that are missing or are not empire diplomatic actions
	/// are skipped. One prefab child is reserved per remaining definition, LoadButton initialises
	/// each one, and the button array is then collected from the table's children.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		Cyrotor.Unity.Framework.IDatabase<EntityActionDefinition> entityActionDefinitionsDatabase = Databases.GetDatabase<EntityActionDefinition>(false);
		Game.AssertNotNull(entityActionDefinitionsDatabase);
		this.windowGuiElement = (Gui.GetGuiElement("MinorFactionDiplomacyModalWindow") as MinorFactionDiplomacyModalWindowGuiElement);
		Gui.AssertNotNull(this.windowGuiElement);
		List<EmpireDiplomaticActionDefinition> actionsList = new List<EmpireDiplomaticActionDefinition>();
		if (this.windowGuiElement.MinorActions != null)
		{
			for (int i = 0; i < this.windowGuiElement.MinorActions.Length; i++)
			{
				EmpireDiplomaticActionDefinition empireDiplomaticActionDefinition = entityActionDefinitionsDatabase.GetValue(this.windowGuiElement.MinorActions[i].ActionDefinitionName) as EmpireDiplomaticActionDefinition;
				if (!(empireDiplomaticActionDefinition == null))
				{
					actionsList.Add(empireDiplomaticActionDefinition);
				}
			}
		}
		// Reserves exactly as many children as there are valid definitions; if none are valid the
		// table gets no buttons.
		this.MinorEmpireInteractionsTable.ReserveChildren(actionsList.Count, this.MinorEmpireInteractionPrefab, "EmpireAction");
		this.MinorEmpireInteractionsTable.RefreshChildrenIList(actionsList, new AgeTransform.RefreshTableItem<EmpireDiplomaticActionDefinition>(this.LoadButton));
		this.buttons = this.MinorEmpireInteractionsTable.GetComponentsInChildren<EmpireActionButtonMinorDiplomacy>();
		Gui.AssertNotNull(this.buttons);
		yield break;
	}

	protected override void Unload()
	{
		base.Unload();
		this.buttons = null;
		this.windowGuiElement = null;
	}

	/// <summary>
	/// Rebuilds everything that depends on live data. It takes the current relation from the
	/// minor's foreign affairs with the player empire, draws the effects and relation info, hides
	/// the gauge tooltips during war, and refreshes each button.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.MinorDiplomaticRelation = (this.minorDepartmentOfForeignAffairs.GetDiplomaticRelation(this.PlayerEmpire) as MinorDiplomaticRelation);
		this.RefreshRelationEffects();
		this.RefreshRelationInfo();
		if (this.MinorDiplomaticRelation.State.IsWarState)
		{
			this.ToggleGaugeTooltips(false);
		}
		else
		{
			this.ToggleGaugeTooltips(true);
		}
		for (int i = 0; i < this.buttons.Length; i++)
		{
			this.buttons[i].RefreshContent();
		}
		// The children are arranged first so the table width used below is current.
		this.MinorEmpireInteractionsTable.ArrangeChildren(false);
		// If the action row is at least as wide as the main container, the scroll view spans the
		// whole width. Otherwise it is centred: placed at 50 percent with a negative offset of
		// half the table width, so a 400-pixel table is shifted left by 200 and sized to 400.
		if (this.MinorEmpireInteractionsTable.Width >= this.MainContainer.Width)
		{
			this.MinorEmpireInteractionsSW.AgeTransform.PercentLeft = 0f;
			this.MinorEmpireInteractionsSW.AgeTransform.PixelOffsetLeft = 0f;
			this.MinorEmpireInteractionsSW.AgeTransform.AttachRight = true;
		}
		else
		{
			this.MinorEmpireInteractionsSW.AgeTransform.PercentLeft = 50f;
			this.MinorEmpireInteractionsSW.AgeTransform.PixelOffsetLeft = -0.5f * this.MinorEmpireInteractionsTable.Width;
			this.MinorEmpireInteractionsSW.AgeTransform.AttachRight = false;
			this.MinorEmpireInteractionsSW.AgeTransform.Width = this.MinorEmpireInteractionsTable.Width;
		}
		// Actions are clickable only while the client is in a ready state;
		// EndTurnService_GameClientStateChange marks the window dirty so this is checked again
		// when the turn state moves.
		this.MinorEmpireInteractionsTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
		this.MoneyLabel.Text = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.BankAccount).ToString(0, false, false);
		this.EmpirePointLabel.Text = this.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock).ToString(0, false, false);
	}

	private void ToggleGaugeTooltips(bool toggle)
	{
		foreach (AgeTransform gaugeTooltipTransform in this.GaugeTooltipsTransformList)
		{
			gaugeTooltipTransform.Visible = toggle;
		}
	}

	/// <summary>
	/// Shows the trait's title and points the tooltip at the trait wrapper. If no wrapper exists
	/// for the name, it shows the raw name with a colour prefix and releases the tooltip's data, so
	/// no stale trait stays attached. A null tooltip is allowed in both cases.
	/// </summary>
	private void RefreshTrait(AgePrimitiveLabel label, AgeTooltip tooltip, string traitName)
	{
		GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(traitName);
		if (guiFactionTrait != null)
		{
			label.Text = guiFactionTrait.Title;
			if (tooltip != null)
			{
				tooltip.Class = guiFactionTrait.TooltipClass;
				tooltip.Content = string.Empty;
				tooltip.Target = guiFactionTrait;
			}
		}
		else
		{
			label.Text = "#FF0000#" + traitName;
			if (tooltip != null)
			{
				tooltip.ReleaseData();
			}
		}
	}

	/// <summary>
	/// Lists each gained resource on its own line in the form "+value symbol title", with the value
	/// to one decimal place, so 2.35 becomes "+2.3" or "+2.4" depending on rounding. With no gained
	/// resources the scroll view is hidden and the "none" label is shown.
	/// </summary>
	private void RefreshRelationEffects()
	{
		List<KeyValuePair<StaticString, float>> gainedResources = this.GetGainedResources();
		if (gainedResources.Count > 0)
		{
			this.RelationEffectScrollview.AgeTransform.Visible = true;
			this.RelationEffectNoneLabel.Visible = false;
			string gainedResourcesText = string.Empty;
			for (int i = 0; i < gainedResources.Count; i++)
			{
				GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(gainedResources[i].Key);
				string symbolName;
				string resourceTitle;
				// Keys for which no resource wrapper exists are the property names kept by
				// GetGainedResources, so their symbol, colour and title come from the extended GUI
				// element instead.
				if (guiResource == null)
				{
					ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(gainedResources[i].Key);
					symbolName = Gui.ColorizeText(extendedGuiElement.SymbolString, extendedGuiElement.Color);
					resourceTitle = Gui.Localize(extendedGuiElement.Title);
				}
				else
				{
					symbolName = guiResource.SymbolString;
					resourceTitle = guiResource.Title;
				}
				gainedResourcesText += string.Format("+{0} {1} {2}", gainedResources[i].Value.ToString("N1"), symbolName, resourceTitle);
				// A line break goes only between entries, so the text has no trailing empty line.
				if (i < gainedResources.Count - 1)
				{
					gainedResourcesText += "\n";
				}
			}
			this.GainedResourcesLabel.Text = gainedResourcesText;
		}
		else
		{
			this.RelationEffectScrollview.AgeTransform.Visible = false;
			this.RelationEffectNoneLabel.Visible = true;
		}
	}

	/// <summary>
	/// Fills the relation state title and tooltip, the points and trend label, the gauge, the ally
	/// label, the influence modifier line and the table of temporary relation modifiers. The
	/// modifiers title is shown only when one of those two modifier sources is visible.
	/// </summary>
	private void RefreshRelationInfo()
	{
		float minorRelationPoints = this.minorDepartmentOfForeignAffairs.GetMinorRelationPoints(this.PlayerEmpire);
		float minorRelationTrend = this.minorDepartmentOfForeignAffairs.GetMinorRelationTrend(this.PlayerEmpire);
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(this.MinorDiplomaticRelation.State.Name);
		this.RelationLabel.Text = Gui.Localize(extendedGuiElement.Title);
		if (this.RelationLabel.AgeTransform.AgeTooltip != null)
		{
			this.RelationLabel.AgeTransform.AgeTooltip.Content = Gui.Localize(extendedGuiElement.Description);
		}
		this.RelationTrendLabel.Text = minorRelationPoints.ToString(0, false, false);
		// The per-turn trend is appended only when it is non-zero and the relation is known, so an
		// unknown relation shows only the points.
		if (minorRelationTrend != 0f && this.MinorDiplomaticRelation.State.Name != DiplomaticRelationState.Names.Minor.Unknown)
		{
			AgePrimitiveLabel relationTrendLabel = this.RelationTrendLabel;
			relationTrendLabel.Text = relationTrendLabel.Text + " (" + minorRelationTrend.ToString(0, false, true) + "[blue-gray]/[turn])";
		}
		MinorFactionDiplomacyModalWindow.RefreshMinorRelationGauge(this.MinorDiplomaticRelation, minorRelationPoints, minorRelationTrend, this.RelationGauge, this.RelationGaugeCursor.AgeTransform);
		// An owner is named only when the ownership is not private. The player sees the owner's
		// leader name if that empire is known to them, and an unknown-empire title otherwise.
		if (this.MinorEmpire.Owner != null && this.MinorEmpire.OwnershipType != MinorEmpireOwnershipType.Private)
		{
			if (GuiEmpire.IsKnownByLookingPlayer(this.MinorEmpire.Owner, Gui.PlayerEmpire))
			{
				GuiEmpire guiEmpire = new GuiEmpire(this.MinorEmpire.Owner);
				this.AllyLabel.Text = guiEmpire.GetLeaderName(this.MinorEmpire.Owner, false, true, true, false, "%EmpireYouTitle");
			}
			else
			{
				this.AllyLabel.Text = "%EmpireUnknownTitle";
			}
		}
		else
		{
			this.AllyLabel.Text = "%MinorFactionNoAllyTitle";
		}
		// The influence line appears only when the node's influencing system belongs to an empire
		// whose index matches the player empire's.
		if (this.GameNode.SystemWhichInfluences != null && this.GameNode.SystemWhichInfluences.Empire != null && this.GameNode.SystemWhichInfluences.Empire.Index == this.PlayerEmpire.Index)
		{
			GuiElement guiElement = Gui.GetGuiElement(MinorFactionDiplomacyModalWindow.MinorRelationWithMajorUnderInfluence);
			this.MinorRelationInfluenceModifierLine.Refresh(guiElement);
		}
		else
		{
			this.MinorRelationInfluenceModifierLine.AgeTransform.Visible = false;
		}
		// Collects the minor's active temporary effects that are minor relation effects and that
		// target the player's relation simulation object.
		this.temporaryEffects.Clear();
		DepartmentOfDevelopment departmentOfDevelopment = this.MinorEmpire.GetAgency<DepartmentOfDevelopment>();
		SimulationObject simulationObject = this.minorDepartmentOfForeignAffairs.GetMinorRelationSimulationWrapper(this.PlayerEmpire).SimulationObject;
		for (int i = 0; i < departmentOfDevelopment.ActiveTemporaryEffects.Count; i++)
		{
			TemporaryEffect temporaryEffect = departmentOfDevelopment.ActiveTemporaryEffects[i];
			if (temporaryEffect != null && temporaryEffect.Definition is TemporaryEffectMinorRelationDefinition && temporaryEffect.Targets.Contains(simulationObject))
			{
				// Effects are de-duplicated by definition name, keeping the one with the most
				// remaining turns. Effects with 3 and 5 turns give one line showing 5. On a tie
				// the first one found stays.
				bool isAlreadyListed = false;
				for (int j = 0; j < this.temporaryEffects.Count; j++)
				{
					if (this.temporaryEffects[j].Definition.Name == temporaryEffect.Definition.Name)
					{
						if (temporaryEffect.RemainingTurns > this.temporaryEffects[j].RemainingTurns)
						{
							this.temporaryEffects[j] = temporaryEffect;
						}
						isAlreadyListed = true;
						break;
					}
				}
				if (!isAlreadyListed)
				{
					this.temporaryEffects.Add(temporaryEffect);
				}
			}
		}
		if (this.temporaryEffects.Count > 0)
		{
			this.MinorRelationModifiersTable.Visible = true;
			this.MinorRelationModifiersTable.ReserveChildren(this.temporaryEffects.Count, this.MinorRelationModifierLinePrefab, "MinorRelationModifierLine");
			this.MinorRelationModifiersTable.RefreshChildrenIList(this.temporaryEffects, new AgeTransform.RefreshTableItem<TemporaryEffect>(this.RefreshMinorRelationModifierLine));
			this.MinorRelationModifiersTable.ArrangeChildren(false);
		}
		else
		{
			this.MinorRelationModifiersTable.Visible = false;
		}
		this.MinorRelationModifiersTitle.Visible = (this.MinorRelationInfluenceModifierLine.AgeTransform.Visible || this.MinorRelationModifiersTable.Visible);
	}

	/// <summary>
	/// Table callback that draws one temporary effect. Items without a MinorRelationModifierLine
	/// component are left untouched.
	/// </summary>
	private void RefreshMinorRelationModifierLine(AgeTransform tableItem, TemporaryEffect temporaryEffect, int index)
	{
		MinorRelationModifierLine component = tableItem.GetComponent<MinorRelationModifierLine>();
		if (component != null)
		{
			component.Refresh(temporaryEffect, null, null, AgeTooltipAnchorMode.ScreenMiddle);
		}
	}

	/// <summary>
	/// Table callback used by Load that hands one action definition to its button. Items without
	/// the button component are skipped.
	/// </summary>
	private void LoadButton(AgeTransform tableItem, EmpireDiplomaticActionDefinition empireActionDefinition, int index)
	{
		EmpireActionButtonMinorDiplomacy component = tableItem.GetComponent<EmpireActionButtonMinorDiplomacy>();
		if (component != null)
		{
			component.Load(empireActionDefinition);
		}
	}

	/// <summary>
	/// Reads the properties of the player's relation object toward this minor. For each property,
	/// every "Net" is removed from its name, and the property is kept only when its value is
	/// non-zero and the resulting name is a resource definition. For example, a property "NetX"
	/// with value 3 is kept if "X" is a resource. The returned key goes back to the full property
	/// name when a GUI element exists for that name.
	/// </summary>
	private List<KeyValuePair<StaticString, float>> GetGainedResources()
	{
		List<KeyValuePair<StaticString, float>> gainedResources = new List<KeyValuePair<StaticString, float>>();
		Cyrotor.Unity.Framework.IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
		SimulationObjectWrapper majorRelationSimulationWrapper = departmentOfForeignAffairs.GetMajorRelationSimulationWrapper(this.MinorEmpire);
		foreach (SimulationProperty simulationProperty in majorRelationSimulationWrapper.SimulationObject.Properties)
		{
			if (simulationProperty != null)
			{
				StaticString key = simulationProperty.Name.ToString().Replace("Net", string.Empty);
				if (simulationProperty != null && simulationProperty.Value != 0f && database.GetValue(key) != null)
				{
					key = ((Gui.GetGuiElement(simulationProperty.Name) == null) ? key : simulationProperty.Name);
					gainedResources.Add(new KeyValuePair<StaticString, float>(key, simulationProperty.Value));
				}
			}
		}
		return gainedResources;
	}

	/// <summary>
	/// Moves the treasury and foreign affairs subscriptions from the previous player empire to the
	/// new one. It then binds the buttons to the new pair of empires, or unbinds them when either
	/// empire is missing, and marks the window dirty. The buttons array must already exist because
	/// both branches index it.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire empire)
	{
		if (this.PlayerEmpire != null)
		{
			DepartmentOfForeignAffairs oldForeignAffairs = this.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (oldForeignAffairs != null)
			{
				oldForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
			DepartmentOfTheTreasury oldTreasury = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
			if (oldTreasury != null)
			{
				oldTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
				oldTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
		this.PlayerEmpire = (empire as MajorEmpire);
		if (this.PlayerEmpire != null)
		{
			DepartmentOfForeignAffairs newForeignAffairs = this.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (newForeignAffairs != null)
			{
				newForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
			DepartmentOfTheTreasury newTreasury = this.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
			if (newTreasury != null)
			{
				newTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
				newTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
			}
		}
		if (this.PlayerEmpire != null && this.MinorEmpire != null)
		{
			for (int i = 0; i < this.buttons.Length; i++)
			{
				this.buttons[i].Bind(this.MinorEmpire, this.PlayerEmpire, base.gameObject);
				this.buttons[i].RefreshContent();
			}
		}
		else
		{
			for (int j = 0; j < this.buttons.Length; j++)
			{
				this.buttons[j].Unbind();
			}
		}
		base.Dirty = true;
	}

	/// <summary>
	/// Closes the window through the same input path as the exit action.
	/// </summary>
	private void OnCloseCb()
	{
		base.HandleInput(InputAction.Exit);
	}

	/// <summary>
	/// Closes the window when the started action's GUI element asks for that, and otherwise only
	/// marks it dirty so the buttons and relation reflect the action.
	/// </summary>
	private void OnEntityActionStartedCb(EmpireActionButtonMinorDiplomacy actionButton)
	{
		EmpireDiplomaticActionGuiElement empireDiplomaticActionGuiElement = Gui.GetGuiElement(actionButton.EmpireDiplomaticActionDefinition.Name) as EmpireDiplomaticActionGuiElement;
		if (empireDiplomaticActionGuiElement != null && empireDiplomaticActionGuiElement.CloseWindowOnActionStart)
		{
			base.HandleInput(InputAction.Exit);
		}
		else
		{
			base.Dirty = true;
		}
	}

	private void OnActionRefresh(EmpireActionButtonMinorDiplomacy actionButton)
	{
		base.Dirty = true;
	}

	/// <summary>
	/// Works only in god mode. It posts an order setting the player's relation points to the
	/// current value plus 25, or minus 25 while left Control is held, so 40 points become 65 or 15.
	/// The result is applied by the order, not here.
	/// </summary>
	private void OnGaugeButtonCb()
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			float pointsDelta = 25f;
			if (global::UnityEngine.Input.GetKey(KeyCode.LeftControl))
			{
				pointsDelta *= -1f;
			}
			DepartmentOfForeignAffairs departmentOfForeignAffairs = this.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			OrderSetMinorRelationPoints order = new OrderSetMinorRelationPoints(Gui.PlayerEmpire.Index, this.MinorEmpire.Index, departmentOfForeignAffairs.GetMinorRelationPoints(Gui.PlayerEmpire as MajorEmpire) + pointsDelta);
			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Dead, Unknown and Integrated relations leave nothing to negotiate, so the window hides.
	/// Every other state change only marks the window dirty.
	/// </summary>
	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if (e.DiplomaticRelationState.Name == DiplomaticRelationState.Names.Minor.Dead || e.DiplomaticRelationState.Name == DiplomaticRelationState.Names.Minor.Unknown || e.DiplomaticRelationState.Name == DiplomaticRelationState.Names.Minor.Integrated)
		{
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			base.Dirty = true;
		}
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
	{
		base.Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		base.Dirty = true;
	}

	/// <summary>
	/// The minor empire raises this for changes with any major empire; only changes for the current
	/// player empire mark the window dirty.
	/// </summary>
	private void MinorDepartmentOfForeignAffairs_OnRelationPointsChanged(MajorEmpire empire)
	{
		if (empire == this.PlayerEmpire)
		{
			base.Dirty = true;
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of 100 money to the player empire, or of -100
	/// while left Control is held.
	/// </summary>
	private void OnClickTreasuryCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			int value = (global::UnityEngine.Input.GetKey(KeyCode.LeftControl) ? -1 : 1) * 100;
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, value);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of 49900 money, negated while left Control is
	/// held.
	/// </summary>
	private void OnDoubleClickTreasuryCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			int value = (global::UnityEngine.Input.GetKey(KeyCode.LeftControl) ? -1 : 1) * 49900;
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, value);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of -10 money, with no modifier key.
	/// </summary>
	private void OnMiddleClickTreasuryCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, -10f);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of 100 empire points, or of -100 while left
	/// Control is held.
	/// </summary>
	private void OnClickInfluenceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			int value = (global::UnityEngine.Input.GetKey(KeyCode.LeftControl) ? -1 : 1) * 100;
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, value);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of 49900 empire points, negated while left
	/// Control is held.
	/// </summary>
	private void OnDoubleClickInfluenceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			int value = (global::UnityEngine.Input.GetKey(KeyCode.LeftControl) ? -1 : 1) * 49900;
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, value);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Works only in god mode. It posts a transfer of -10 empire points.
	/// </summary>
	private void OnMiddleClickInfluenceCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Order order = new OrderTransferResource(this.PlayerEmpire.Index, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -10f);
			this.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
		}
	}

	/// <summary>
	/// Only moves into the main turn state or the finished-and-locked state trigger a redraw. These
	/// are when the ready check in Refresh can change the action table's enabled state.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			base.Dirty = true;
		}
	}
}
