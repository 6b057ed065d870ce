/*
 * Shows one planet in an orbital star-system view: its name, size and type, outpost timer, decay
 * warning, FIDSI yields, resource deposits, anomalies, curiosities, and the colonize, buy-outpost,
 * destroy, minor-faction and pirate-lair controls. BindPlanet wires tooltips, button callbacks and
 * the encounter-change subscription, and UnbindPlanet reverses them. Refresh does nothing while
 * the label is hidden or has no planet, and otherwise runs the section refreshers in a fixed
 * order: the pirate-lair check reads the colonize button's visibility, and the container table
 * counts rows the anomaly, curiosity and deposit refreshers produced. The colonization,
 * destruction and anomaly code share a single failureInfos list, which each status refresher
 * clears before filling.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class PlanetLabel_SystemOrbital : PlanetLabel
{
	#region Global Gui references

	public AgePrimitiveImage PlanetCardBackground;

	public AgePrimitiveLabel PlanetName;

	public AgePrimitiveLabel PlanetSizeAndType;

	public AgePrimitiveLabel ColonizeStatus;

	public AgePrimitiveLabel OutpostTimer;

	public AgeTooltip OutpostTooltip;

	public AgeTransform OutpostCancelIcon;

	public AgeTransform HuntingGroundsIcon;

	/// <summary>
	/// Shows the colonized planet's yields; its FidsiProperties list also supplies the rows of
	/// FidsiScoreTable when the planet is not colonized.
	/// </summary>
	public FidsiEnumerator FidsiEnumerator;

	public Transform FidsiScoreLinePrefab;

	/// <summary>
	/// Holds one row per FidsiEnumerator property, built from FidsiScoreLinePrefab; RefreshFIDSI
	/// shows this table in place of the enumerator when there is no colonized planet.
	/// </summary>
	public AgeTransform FidsiScoreTable;

	public Transform OrbitalFeatureContainerPrefab;

	/// <summary>
	/// Receives one container from OrbitalFeatureContainerPrefab for each visible anomaly, deposit
	/// and curiosity row; RefreshOrbitalContainersTable sizes and binds it.
	/// </summary>
	public AgeTransform OrbitalFeatureContainersTable;

	public AgeTransform PlanetAnomaliesTable;

	public Transform PlanetAnomalyItemPrefab;

	public AgeTransform PlanetCuriositiesTable;

	public Transform PlanetCuriosityItemPrefab;

	public Transform ResourceDepositPrefab;

	public AgeTransform ResourceDepositsGroup;

	public AgeTooltip PlanetInfoTooltip;

	public AgeControlButton ColonizeButton;

	/// <summary>
	/// Shown in place of the colonize button when colonizing is not offered and the player's
	/// defense department has motherships.
	/// </summary>
	public AgeControlButton VodyaniHintButton;

	public AgeControlButton BuyOutpostButton;

	public AgeTransform ColonizeWave;

	public AgeTransform BuyOutpostWave;

	/// <summary>
	/// This icon and ColonizeWithResourcesIcon are toggled as a pair; exactly one is shown after
	/// the colonize branch of RefreshColonizationStatus.
	/// </summary>
	public AgeTransform ColonizeWithoutResourcesIcon;

	public AgeTransform ColonizeWithResourcesIcon;

	public AgeControlButton DestroyButton;

	public AgeControlButton MinorFactionButton;

	public AgePrimitiveImage MinorFactionIcon;

	public AgeTransform PirateLairGroup;

	public AgePrimitiveImage PirateIcon;

	/// <summary>
	/// Fleet whose colonize action is checked; when it is null and the planet is neither
	/// root-colonizable nor super-colonizable, the FleetNoneAppropriateInOrbit failure is added.
	/// </summary>
	public Fleet ColonizeFleet { get; set; }

	/// <summary>
	/// Fleet checked for the super-colonize action; a null value selects the not-orbiting tooltip
	/// text, and a destroyed one falls through to the decaying or default text.
	/// </summary>
	public Fleet SuperColonizeFleet { get; set; }

	/// <summary>
	/// Fleet handed to curiosity items; when null, RefreshPlanetCuriosityItem uses any entity of
	/// the player docked at the star system node.
	/// </summary>
	public Fleet ExpeditionFleet { get; set; }

	/// <summary>
	/// A null value hides the destroy button and releases its tooltip data.
	/// </summary>
	public Fleet DestructionFleet { get; set; }

	/// <summary>
	/// Resolved by name in Load; its FidsThresholds are passed to each score row when it is bound
	/// and refreshed.
	/// </summary>
	public FidsiParametersGuiElement FidsiParametersGuiElement { get; private set; }

	/// <summary>
	/// True when some colonized system on this planet's node is in decay and contains this planet.
	/// The repository is queried on every read, so Refresh performs three separate scans when decay
	/// is found.
	/// </summary>
	private bool IsPlanetDecaying
	{
		get
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(base.Planet.StarSystemNode.NodePosition))
			{
				if (colonizedStarSystem.IsInDecay && colonizedStarSystem.GetColonizedPlanet(base.Planet) != null)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Unlike IsPlanetDecaying, any decaying system on the node counts, even one that does not
	/// contain this planet; this decides the lost-system wording in the colonize and buyout
	/// tooltips.
	/// </summary>
	private bool IsSystemDecaying
	{
		get
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(base.Planet.StarSystemNode.NodePosition))
			{
				if (colonizedStarSystem.IsInDecay)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Uses the same match as IsPlanetDecaying and returns the first match's causing empire, or
	/// null when nothing matches.
	/// </summary>
	private Empire EmpireWhoCausedDecay
	{
		get
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(base.Planet.StarSystemNode.NodePosition))
			{
				if (colonizedStarSystem.IsInDecay && colonizedStarSystem.GetColonizedPlanet(base.Planet) != null)
				{
					return colonizedStarSystem.EmpireWhoCausedDecay;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Returns the owning Empire of the first decaying system that contains this planet; Refresh
	/// compares it with EmpireWhoCausedDecay to detect self-caused decay.
	/// </summary>
	private Empire EmpireWhoOwnedPlanet
	{
		get
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(base.Planet.StarSystemNode.NodePosition))
			{
				if (colonizedStarSystem.IsInDecay && colonizedStarSystem.GetColonizedPlanet(base.Planet) != null)
				{
					return colonizedStarSystem.Empire;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The setter removes the handler from the old service before adding it to the new one.
	/// Assigning the same service again therefore leaves exactly one subscription, and assigning
	/// null in UnbindPlanet detaches it.
	/// </summary>
	private IEncounterRepositoryService EncounterRepositoryService
	{
		get
		{
			return this.privateEncounterRepositoryService;
		}
		set
		{
			if (this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.EncounterRepositoryChange -= new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepository_EncounterRepositoryChange);
			}
			this.privateEncounterRepositoryService = value;
			if (this.privateEncounterRepositoryService != null)
			{
				this.privateEncounterRepositoryService.EncounterRepositoryChange += new EventHandler<EncounterRepositoryChangeEventArgs>(this.EncounterRepository_EncounterRepositoryChange);
			}
		}
	}

	/// <summary>
	/// Resolved in Load and cleared in Unload; only its ColonizationTemporaryEffect is read here,
	/// to work out the golden-age duration shown in the tooltip.
	/// </summary>
	private SuperColonizeFleetActionDefinition SuperColonizeActionDefinition { get; set; }

	#endregion

    /// <summary>
    /// Cursor into OrbitalFeatureContainersTable. RefreshOrbitalContainersTable resets it to 0,
    /// BindContainer advances it once per bound host, and afterwards it equals the number of bound
    /// containers.
    /// </summary>
    private int containerIndex = 0;

	/// <summary>
	/// Clearing first keeps repeated loads from stacking duplicates. BindScoreLine pairs symbol i
	/// with FIDSI property i, so the order of these five entries must follow the enumerator's
	/// property order.
	/// </summary>
	public override void Load()
	{
		base.Load();
        this.fidsiSymbols.Clear();
        this.fidsiSymbols.Add("[foodColored]");
        this.fidsiSymbols.Add("[industryColored]");
        this.fidsiSymbols.Add("[dustColored]");
        this.fidsiSymbols.Add("[scienceColored]");
        this.fidsiSymbols.Add("[prestigeColored]");
        this.FidsiScoreTable.StrictVisibility = true;
        this.FidsiParametersGuiElement = Gui.GetGuiElement((StaticString)"FidsiParameters") as FidsiParametersGuiElement;
        SuperColonizeActionDefinition = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference) as SuperColonizeFleetActionDefinition;
        // Load stops at this assertion when the super-colonize definition does not resolve to a
        // SuperColonizeFleetActionDefinition.
        Gui.AssertNotNull(SuperColonizeActionDefinition);
	}

	public override void Unload()
	{
		base.Unload();
		this.SuperColonizeActionDefinition = null;
	}

	/// <summary>
	/// base.BindPlanet runs first so that Planet and IsNodeRevealed are set before they are read
	/// below.
	/// </summary>
	public override void BindPlanet(Planet planet, float planetRadiusFactor)
	{
		base.BindPlanet(planet, planetRadiusFactor);
        // Assigning through the property also subscribes
        // EncounterRepository_EncounterRepositoryChange.
        this.EncounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        Gui.AssertNotNull(this.EncounterRepositoryService);
        this.FidsiEnumerator.LoadPlanet(planet, null, AgeTooltipAnchorMode.CenterLeft);
        // Score rows are created and bound only when the planet is uncolonized at bind time; later
        // refreshes only update them through RefreshScoreLine.
        if (!planet.IsColonized)
        {
            this.FidsiEnumerator.AgeTransform.Visible = false;
            this.FidsiScoreTable.ReserveChildren(this.FidsiEnumerator.FidsiProperties.Count, this.FidsiScoreLinePrefab, "Item");
            this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, new AgeTransform.RefreshTableItem<GuiSimulationProperty>(this.BindScoreLine));
        }
        GuiPlanet guiPlanet = new GuiPlanet(this.Planet);
        // A revealed node gets planet-class tooltips targeting a GuiPlanet. An unrevealed node
        // gets a plain unknown-status text that both tooltips anchor at the info tooltip's
        // transform.
        if (this.IsNodeRevealed)
        {
            this.PlanetTooltipFrame.Class = "Planet";
            this.PlanetTooltipFrame.Anchor = null;
            this.PlanetTooltipFrame.AnchorMode = AgeTooltipAnchorMode.CenterLeft;
            this.PlanetTooltipFrame.Target = guiPlanet;
            this.PlanetInfoTooltip.Class = "Planet";
            this.PlanetInfoTooltip.Anchor = null;
            this.PlanetInfoTooltip.AnchorMode = AgeTooltipAnchorMode.CenterLeft;
            this.PlanetInfoTooltip.Target = guiPlanet;
        }
        else
        {
            this.PlanetTooltipFrame.Class = string.Empty;
            this.PlanetTooltipFrame.Content = "%PlanetStatusUnknownDescription";
            this.PlanetTooltipFrame.Anchor = this.PlanetInfoTooltip.AgeTransform;
            this.PlanetTooltipFrame.AnchorMode = AgeTooltipAnchorMode.AbsolutePosition;
            this.PlanetInfoTooltip.Class = string.Empty;
            this.PlanetInfoTooltip.Content = "%PlanetStatusUnknownDescription";
            this.PlanetInfoTooltip.Anchor = this.PlanetInfoTooltip.AgeTransform;
            this.PlanetInfoTooltip.AnchorMode = AgeTooltipAnchorMode.AbsolutePosition;
        }
        // Each button invokes the method named by this string on this label's game object, so
        // renaming OnColonizePlanetCb or the other callbacks requires changing these strings as
        // well.
        this.ColonizeButton.OnActivateObject = base.gameObject;
        this.ColonizeButton.OnActivateMethod = "OnColonizePlanetCb";
        this.BuyOutpostButton.OnActivateObject = base.gameObject;
        this.BuyOutpostButton.OnActivateMethod = "OnBuyOutpostCb";
        this.DestroyButton.OnActivateObject = base.gameObject;
        this.DestroyButton.OnActivateMethod = "OnDestroyPlanetCb";
        this.MinorFactionButton.OnActivateObject = base.gameObject;
        this.MinorFactionButton.OnActivateMethod = "OnMinorFactionCb";

	}

	/// <summary>
	/// Everything BindPlanet and Refresh attached is released here: tooltips, button targets,
	/// anomaly and curiosity item bindings, the tutorial key and the encounter subscription.
	/// base.UnbindPlanet runs last, so Planet is still available during this cleanup.
	/// </summary>
	public override void UnbindPlanet()
	{
		this.FidsiEnumerator.ReleaseTooltips();
        this.PlanetTooltipFrame.ReleaseData();
        this.PlanetInfoTooltip.ReleaseData();
        this.ColonizeButton.OnActivateObject = null;
        this.BuyOutpostButton.OnActivateObject = null;
        this.DestroyButton.OnActivateObject = null;
        this.MinorFactionButton.OnActivateObject = null;
        for (int i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
        {
            PlanetAnomalyItem anomalyItem = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
            anomalyItem.Unbind();
        }
        for (int j = 0; j < this.PlanetCuriositiesTable.Children.Count; j++)
        {
            PlanetCuriosityItem curiosityItem = this.PlanetCuriositiesTable.Children[j].GetComponent<PlanetCuriosityItem>();
           curiosityItem.Unbind();
        }
        // A key exists only while the colonize button was last enabled, so it is removed here and
        // the field reset to null, matching the removal path in RefreshColonizationStatus.
        if (!string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            tutorialManagementService.RemoveKey(this.colonizeButtonTutorialKey);
            this.colonizeButtonTutorialKey = null;
        }
        this.EncounterRepositoryService = null;
        base.UnbindPlanet();
	}

	/// <summary>
	/// The order matters. RefreshColonizationStatus must run before RefreshPirateFaction, which
	/// reads ColonizeButton.Visible. The deposit, anomaly and curiosity refreshers must run before
	/// RefreshOrbitalContainersTable, which counts their visible rows.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
        if (!base.Shown || this.Planet == null)
        {
            return;
        }
        // Unrevealed nodes skip every status and action refresher and show only size, curiosities
        // and containers.
        if (!this.IsNodeRevealed)
        {
            this.RefreshAsUnrevealedNode();
            return;
        }
        this.RefreshPlanetInformation();
        this.RefreshOutpostStatus();
        this.RefreshColonizationStatus();
        this.RefreshDestructionStatus();
        this.RefreshMinorFaction();
        this.RefreshPirateFaction();
        // Chooses the decay explanation in this order. A causing empire with motherships gets the
        // Vampirilis text, and a pirate causer gets the pirate text. When the owner caused its own
        // decay and can root systems, the Unfallen text is used. Otherwise the generic text is
        // used and the icon is hidden for players whose faction affinity is Vampirilis.
        if (this.IsPlanetDecaying)
        {
            Empire empireWhoCausedDecay = this.EmpireWhoCausedDecay;
            Empire empireWhoOwnedPlanet = this.EmpireWhoOwnedPlanet;
            if (empireWhoCausedDecay != null && empireWhoCausedDecay.HasMotherships)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingVampirilisDescription";
            }
            else if (empireWhoCausedDecay != null && empireWhoCausedDecay is PirateEmpire)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingPiratesDescription";
            }
            else if (empireWhoOwnedPlanet == empireWhoCausedDecay && empireWhoOwnedPlanet != null && empireWhoOwnedPlanet.CanRootSystems)
            {
                this.HuntingGroundsIcon.Visible = true;
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingUnfallenDescription";
            }
            else
            {
                this.HuntingGroundsIcon.Visible = ((StaticString)Gui.PlayerEmpire.Faction.Affinity != FactionTrait.AffinityGameplayVampirilis);
                this.HuntingGroundsIcon.AgeTooltip.Content = "%PlanetIsDecayingDescription";
            }
        }
        else
        {
            this.HuntingGroundsIcon.Visible = false;
        }
        this.RefreshFIDSI();
        this.RefreshResourceDeposits();
        this.RefreshPlanetAnomalies();
        this.RefreshPlanetCuriosities();
        this.RefreshOrbitalContainersTable();
	}

    /// <summary>
    /// Precondition: ReserveChildren has already created at least as many containers as there are
    /// hosts to bind in this pass.
    /// </summary>
    private void BindContainer(AgeTransform host)
    {
        AgeTransform ageTransform = this.OrbitalFeatureContainersTable.Children[this.containerIndex];
        ageTransform.Visible = true;
        PlanetOrbitalFeatureContainer component = ageTransform.GetComponent<PlanetOrbitalFeatureContainer>();
        component.Bind(host);
        this.containerIndex++;
    }

    /// <summary>
    /// Rows at or beyond DisplayedProperties are hidden. Shown rows index fidsiSymbols, which Load
    /// fills with five entries, so DisplayedProperties must stay at five or below.
    /// </summary>
    private void BindScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < this.FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine component = item.GetComponent<FidsScoreLine>();
            component.Bind(this.fidsiSymbols[index], this.FidsiParametersGuiElement.FidsThresholds, Gui.GetColor(property.Name, false));
        }
        else
        {
            item.Visible = false;
        }
    }

    /// <summary>
    /// Reads the property's current value from the planet's simulation object on every refresh,
    /// then points the row tooltip at the property with the planet as context.
    /// </summary>
    private void RefreshScoreLine(AgeTransform item, GuiSimulationProperty property, int index)
    {
        if (index < this.FidsiEnumerator.DisplayedProperties)
        {
            FidsScoreLine component = item.GetComponent<FidsScoreLine>();
            component.RefreshSimple(this.Planet.SimulationObject.GetPropertyValue(property.Name), this.FidsiParametersGuiElement.FidsThresholds);
            if (component.Tooltip != null)
            {
                component.Tooltip.Content = (string)property.Name;
                component.Tooltip.Class = property.TooltipClass;
                component.Tooltip.Context = this.Planet.SimulationObject;
                component.Tooltip.Target = property;
            }
        }
        else
        {
            item.Visible = false;
        }
    }

    /// <summary>
    /// Size is still revealed but type is not. Every action button is hidden, and the anomaly table
    /// and deposit group are hidden before the container table is recomputed, so only curiosity
    /// rows can produce containers here.
    /// </summary>
    private void RefreshAsUnrevealedNode()
    {
        this.PlanetName.Text = "%PlanetStatusUnknownTitle";
        this.PlanetSizeAndType.Text = Gui.Localize("%PlaneSizeAndTypeFormat", new object[]
        {
            Gui.Localize(Gui.GetTitle(this.Planet.Size)),
            Gui.Localize("%PlanetTypeUnknownTitle")
        });
        this.PlanetCardBackground.TintColor = Color.black;
        this.ColonizeStatus.Text = "%PlanetStatusUnknownTitle";
        this.ColonizeStatus.TintColor = Gui.GetColor("PlanetLabelUncolonizable");
        this.ResourceDepositsGroup.Visible = false;
        this.PlanetAnomaliesTable.Visible = false;
        this.RefreshPlanetCuriosities();
        this.RefreshOrbitalContainersTable();
        this.FidsiEnumerator.AgeTransform.Visible = false;
        this.FidsiScoreTable.Visible = false;
        this.BuyOutpostButton.Visible = false;
        this.ColonizeButton.Visible = false;
        this.VodyaniHintButton.Visible = false;
        this.DestroyButton.Visible = false;
        this.MinorFactionButton.Visible = false;
    }

    /// <summary>
    /// RefreshPlanetStatus sets the status label's tint, and the name and background then copy it,
    /// so the status call must come before those assignments.
    /// </summary>
    private void RefreshPlanetInformation()
    {
        PlanetLabel.RefreshPlanetTitle(this.Planet, this.PlanetName);
        this.PlanetSizeAndType.Text = Gui.Localize("%PlaneSizeAndTypeFormat", new object[]
        {
            Gui.Localize(Gui.GetTitle(this.Planet.Size)),
            Gui.Localize(Gui.GetTitle(this.Planet.Type))
        });
        PlanetLabel.RefreshPlanetStatus(this.Planet, this.ColonizeStatus, null);
        this.PlanetName.TintColor = this.ColonizeStatus.TintColor;
        if (this.Planet.IsColonized)
        {
            this.PlanetCardBackground.TintColor = this.ColonizeStatus.TintColor;
        }
        else
        {
            this.PlanetCardBackground.TintColor = Color.black;
        }
    }

    /// <summary>
    /// The tooltip is cleared on every call, so it carries text only in the growth branch for an
    /// outpost the player does not own. Systems that are not outposts hide both timer and cancel
    /// icon.
    /// </summary>
    private void RefreshOutpostStatus()
    {
        this.OutpostTooltip.Content = (string)StaticString.Empty;
        if (!this.Planet.IsColonized || this.Planet.ColonizedPlanet.ColonizedStarSystem.State != StarSystemState.Outpost)
        {
            this.OutpostTimer.Visible = false;
            this.OutpostCancelIcon.Visible = false;
            return;
        }
        this.OutpostTimer.Visible = true;
        ColonizedStarSystem colonizedStarSystem = this.Planet.ColonizedPlanet.ColonizedStarSystem;
        // Decolonization takes priority over both growth and production timers.
        if (colonizedStarSystem.IsScheduledForDecolonization)
        {
            this.OutpostTimer.Text = "- [turnColored]";
            this.OutpostCancelIcon.Visible = true;
            this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingDecolonizedDescription";
        }
        else if (colonizedStarSystem.PopulationTypesWhichShouldGrowCount > 0)
        {
            GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(colonizedStarSystem);
            int turnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;
            // Over 99 turns shows the infinite symbol; zero or fewer shows a dash.
            if (turnsBeforeChange > 99)
            {
                this.OutpostTimer.Text = "[infinite][turnColored]";
            }
            else if (turnsBeforeChange <= 0)
            {
                this.OutpostTimer.Text = "- [turnColored]";
            }
            else
            {
                this.OutpostTimer.Text = guiSystemGrowth.TurnsBeforeChange + "[turnColored]";
                if (this.Planet.ColonizedPlanet.Empire != Gui.PlayerEmpire)
                {
                    this.OutpostTooltip.Content = Gui.Localize("%OutpostColonizationTooltipDescription", new object[]
                    {
                        guiSystemGrowth.TurnsBeforeChange
                    });
                }
            }
            // The cancel icon marks shrinking population, for example a NetSystemGrowth of -0.5.
            this.OutpostCancelIcon.Visible = (guiSystemGrowth.NetSystemGrowth < 0f);
            this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingLostDescription";
        }
        else
        {
            // With no growing population the timer comes from production stock. Net 15, stock 40
            // and maximum 100 give ceil(60/15) = 4 turns to fill. Net -7 with stock 30 gives
            // ceil(30/7) = 5 turns until the stock runs out and shows the cancel icon. Math.Max
            // keeps the count at 1 or more, for example when the stock is already full.
            float productionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemProductionStock);
            float maximumProductionStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemProductionStock);
            float netProduction = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction);
            int turnCount;
            if (netProduction > 0f)
            {
                turnCount = (int)Math.Max(1.0, Math.Ceiling((double)((maximumProductionStock - productionStock) / netProduction)));
                this.OutpostTimer.Text = turnCount + "[turnColored]";
                this.OutpostCancelIcon.Visible = false;
            }
            else if (netProduction < 0f)
            {
                turnCount = (int)Math.Max(1.0, Math.Ceiling((double)(productionStock / -netProduction)));
                this.OutpostTimer.Text = turnCount + "[turnColored]";
                this.OutpostCancelIcon.Visible = true;
                this.OutpostCancelIcon.AgeTooltip.Content = "%OutpostBeingLostIndustryDescription";
            }
            else
            {
                this.OutpostTimer.Text = "- [turnColored]";
                this.OutpostCancelIcon.Visible = false;
            }
        }
    }

    /// <summary>
    /// The colonize button, its tooltip and its hint are built from one failureInfos list. Every
    /// check below, including IsEmpireAbleToColonize and CanBeRootColonized, appends its reasons to
    /// that list.
    /// </summary>
    private void RefreshColonizationStatus()
    {
        this.failureInfos.Clear();
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        bool noBlockingSystem = true;
        // For super-colonizer players, any system on the node that is not Lost blocks
        // colonization. The loop breaks on the first one, so the flag is added only once.
        if (Gui.PlayerEmpire.HasSuperColonizer)
        {
            IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(this.Planet.StarSystemNode.NodePosition);
            foreach (ColonizedStarSystem systemOnNode in values)
            {
                if (systemOnNode.State != StarSystemState.Lost)
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, this.failureInfos);
                    noBlockingSystem = false;
                    break;
                }
            }
        }
        // Because of short-circuiting, IsEmpireAllowedToColonize runs and adds its reasons only
        // when the department can colonize. noBlockingSystem is last, so its SystemAlreadyColonized reason is
        // already in the list either way.
        bool isEmpireAllowedToColonize = this.DepartmentOfTheInterior.CanColonize && this.Planet.IsEmpireAllowedToColonize(Gui.PlayerEmpire, this.failureInfos) && noBlockingSystem;
        // Counts systems of any empire on the node; only the rooting-empire paths use it.
        bool nodeHasColonizedSystem = colonizedStarSystemRepositoryService.GetNumberOfColonizedStarSystemsOnNode(this.Planet.StarSystemNode.NodePosition) > 0;
        bool isPlanetHabitable = this.Planet.IsEmpireAbleToColonize(Gui.PlayerEmpire, this.failureInfos);
        bool canBuyOutposts = this.DepartmentOfTheInterior.CanBuyOutposts || this.DepartmentOfTheInterior.CanBuyAllOutposts;
        bool canBeRootColonized = this.Planet.CanBeRootColonized(Gui.PlayerEmpire, true, this.failureInfos, this.DepartmentOfTheInterior);
        bool colonizeButtonEnabled = false;
        // Over-colonization triggers when SystemCount reaches the threshold: a threshold of 4 with
        // 4 systems already counts. value is the negated OverColonizationConstant, so a constant
        // of 3 is shown as -3 in the warning.
        int overColonizationThreshold = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
        int systemCount = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
        int value = -1 * (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant);
        bool isOverColonized = systemCount >= overColonizationThreshold;
        // Empires that can buy outposts never get the active colonize button; they fall through to
        // the rooted branch or the hidden branch, and the buyout button is offered instead.
        if (isEmpireAllowedToColonize && !canBuyOutposts)
        {
            this.ColonizeButton.Visible = true;
            this.VodyaniHintButton.Visible = false;
            bool canColonize = false;
            bool canSuperColonize = false;
            // Flooring means a remaining value such as 0.6 counts as 0, which the tooltip and icon
            // treat as fully charged.
            int turnsBeforeFreeSuperColonization = Mathf.FloorToInt(this.DepartmentOfTheInterior.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
            if (isPlanetHabitable)
            {
                // Root colonization is preferred over super colonization, which is preferred over
                // the ordinary colonize fleet.
                if (canBeRootColonized)
                {
                    canColonize = true;
                }
                else if (this.DepartmentOfTheInterior.HasSuperColonizer && this.SuperColonizeFleet != null)
                {
                    // A null context or a failed CanBeExecuted leaves canSuperColonize false, with
                    // that check's reasons added to failureInfos.
                    EntityActionContext entityActionContext = PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition.BuildEntityActionContext(this.SuperColonizeFleet, new object[]
					{
						this.Planet
					});
                    if (entityActionContext != null && PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition.CanBeExecuted(this.SuperColonizeFleet, entityActionContext, this.failureInfos))
                    {
                        canSuperColonize = true;
                    }
                }
                else
                {
                    if (this.ColonizeFleet != null)
                    {
                        // A rooting empire on a node that already has a colonized system, with no
                        // failure so far, gets the button hidden. The action check below still
                        // runs and can still set canColonize.
                        if (this.DepartmentOfTheInterior.CanUseRoots() && !canBeRootColonized && nodeHasColonizedSystem && this.failureInfos.Count == 0)
                        {
                            this.ColonizeButton.Visible = false;
                        }
                        EntityActionContext entityActionContext = PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition.BuildEntityActionContext(this.ColonizeFleet, new object[]
						{
							this.Planet
						});
                        if (entityActionContext != null && PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition.CanBeExecuted(this.ColonizeFleet, entityActionContext, this.failureInfos))
                        {
                            canColonize = true;
                        }
                    }
                    else
                    {
                        // This reason ends up in the disabled tooltip and the button hint.
                        this.failureInfos.Add(new FailureInfo(FailureFlags.FleetNoneAppropriateInOrbit));
                    }
                }
            }
            // Tooltip text priority is rooted text, then super-colonize with a live fleet, then
            // super-colonizer with no fleet, then the lost-system text, then the default. A
            // super-colonize fleet that exists but is destroyed matches neither super-colonize
            // case.
            string text = string.Empty;
            if (this.DepartmentOfTheInterior.CanUseRoots())
            {
                text = Gui.Localize("%ColonizePlanetRootedButtonDescription");
            }
            else if (this.DepartmentOfTheInterior.HasSuperColonizer && this.SuperColonizeFleet != null && !this.SuperColonizeFleet.Destroyed)
            {
                // With no home system yet, the first super colonization uses the home-system text
                // and skips the charge and golden-age lines.
                if (this.DepartmentOfTheInterior.HomeSystemNode == null)
                {
                    string costs = Gui.FormatCosts(PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition.Costs, this.SuperColonizeFleet, null);
                    text = Gui.Localize("%SuperColonizeHomeSystemButtonDescription", new object[]
					{
						costs
					});
                }
                else
                {
                    string superColonizeCosts = Gui.FormatCosts(PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition.Costs, this.SuperColonizeFleet, null);
                    string chargeDescription = string.Empty;
                    int goldenAgeDuration = -1;
                    SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference colonizationTemporaryEffect = this.SuperColonizeActionDefinition.ColonizationTemporaryEffect;
                    if (!StaticString.IsNullOrEmpty(colonizationTemporaryEffect.DurationProperty))
                    {
                        // goldenAgeDuration stays −1 when the effect has no duration property. Only a duration
                        // of exactly 0 drops the golden-age line from the tooltip.
                        goldenAgeDuration = (int)Math.Floor((double)this.DepartmentOfTheInterior.Empire.GetPropertyValue(colonizationTemporaryEffect.DurationProperty));
                    }
                    string goldenAgeDescription = Gui.Localize("%SuperColonizePlanetGoldenAgeDescription", new object[]
                    {
                        Gui.HighlightText(goldenAgeDuration.ToString())
                    });
                    // turnsBeforeFreeSuperColonization is floored, so any value below 1 counts as fully charged.
                    if (turnsBeforeFreeSuperColonization <= 0)
                    {
                        chargeDescription = Gui.Localize("%SuperColonizePlanetFullyChargedButtonDescription", new object[]
						{
							superColonizeCosts
						});
                    }
                    else
                    {
                        chargeDescription = Gui.Localize("%SuperColonizePlanetNotFullyChargedButtonDescription", new object[]
						{
							superColonizeCosts
						});
                    }
                    // A duration of 0 yields the charge line alone; any other value adds the
                    // golden-age line after a newline.
                    if (goldenAgeDuration == 0)
                    {
                        text = chargeDescription;
                    }
                    else
                    {
                        text = string.Format("{0}{1}{2}", chargeDescription, "\n", goldenAgeDescription);
                    }
                }
            }
            else if (this.DepartmentOfTheInterior.HasSuperColonizer && this.SuperColonizeFleet == null)
            {
                text = Gui.Localize("%SuperColonizePlanetNotOrbitingButtonDescription");
            }
            else if (this.IsSystemDecaying)
            {
                text = Gui.Localize("%ColonizePlanetOnLostSystemButtonDescription");
            }
            else
            {
                text = Gui.Localize("%ColonizePlanetButtonDescription");
            }
            // The warning is appended whatever text was chosen above, including the failure path.
            if (isOverColonized)
            {
                text = text + "\n" + Gui.Localize("%OverColonizationWarningDescription", new object[]
				{
					Gui.HighlightText(value.ToString())
				});
            }
            // Both success paths enable the button only while the client state is ready. colonizeButtonEnabled
            // follows the final enable state and decides the tutorial key below.
            if (canSuperColonize)
            {
                this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                this.ColonizeWave.Visible = true;
                this.ColonizeButton.AgeTransform.AgeTooltip.Content = text;
                colonizeButtonEnabled = this.ColonizeButton.Enable;
            }
            else if (canColonize)
            {
                this.ColonizeButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                this.ColonizeWave.Visible = true;
                this.ColonizeButton.AgeTransform.AgeTooltip.Content = text;
                colonizeButtonEnabled = this.ColonizeButton.Enable;
            }
            else
            {
                // On failure the chosen text is kept, and Gui.FormatFailureInfos wraps it with the
                // reasons collected above.
                this.ColonizeButton.Enable = false;
                this.ColonizeWave.Visible = false;
                this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos);
            }
            // The hint is derived from failureInfos in all three outcomes, including success.
            Gui.FormatButtonHint(this.ColonizeButton.AgeTransform, this.failureInfos, true);
            // Super colonizers still waiting on a charge see the resource-cost icon; every other
            // case shows the free icon.
            if (this.DepartmentOfTheInterior.HasSuperColonizer && turnsBeforeFreeSuperColonization > 0)
            {
                this.ColonizeWithoutResourcesIcon.Visible = false;
                this.ColonizeWithResourcesIcon.Visible = true;
            }
            else
            {
                this.ColonizeWithoutResourcesIcon.Visible = true;
                this.ColonizeWithResourcesIcon.Visible = false;
            }
        }
        else if (this.DepartmentOfTheInterior.CanUseRoots() && !nodeHasColonizedSystem)
        {
            this.ColonizeButton.Visible = true;
            this.VodyaniHintButton.Visible = false;
            this.ColonizeButton.Enable = false;
            string rootedText = Gui.Localize("%ColonizePlanetRootedButtonDescription");
            if (isOverColonized)
            {
                rootedText = rootedText + "\n" + Gui.Localize("%OverColonizationWarningDescription", new object[]
				{
					Gui.HighlightText(value.ToString())
				});
            }
            this.ColonizeButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(rootedText, this.failureInfos);
        }
        else
        {
            this.ColonizeButton.Visible = false;
            this.ColonizeButton.AgeTransform.AgeTooltip.ReleaseData();
            DepartmentOfDefense agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
            if (agency.HasMotherships)
            {
                this.VodyaniHintButton.Visible = true;
                Gui.FormatButtonHint(this.VodyaniHintButton.AgeTransform, this.failureInfos, true);
            }
        }
        IColonizedStarSystemRepositoryService starSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(starSystemRepositoryService);
        ColonizedStarSystem colonizedStarSystem;
        // If the player already holds a system on this node, buying an outpost is allowed only
        // when that system is Lost. isEmpireAllowedToColonize is changed only after the colonize button is set up, so
        // this affects the buyout button alone.
        if (starSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.Planet.StarSystemNode.NodePosition, out colonizedStarSystem))
        {
            isEmpireAllowedToColonize &= (colonizedStarSystem.State == StarSystemState.Lost);
        }
        // failureInfos still holds the colonization reasons at this point, and the buyout tooltip
        // may show them.
        this.RefreshLumerisColonizationBuyout(isEmpireAllowedToColonize, isPlanetHabitable, canBuyOutposts);
        // Registers the tutorial key once, when the button becomes enabled, and removes it when
        // the button is no longer enabled. The key uses the runtime type name, for example
        // PlanetLabel_SystemOrbital_ColonizeButton.
        if (colonizeButtonEnabled)
        {
            if (string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialManagementService);
                this.colonizeButtonTutorialKey = string.Format("{0}_ColonizeButton", base.GetType());
                tutorialManagementService.AddKey(this.colonizeButtonTutorialKey);
                return;
            }

        }
        else if (!string.IsNullOrEmpty(this.colonizeButtonTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            tutorialManagementService.RemoveKey(this.colonizeButtonTutorialKey);
            this.colonizeButtonTutorialKey = null;
        }
    }

    /// <summary>
    /// The flags arrive as isEmpireAllowedToColonize, isPlanetHabitable and canBuyOutposts from RefreshColonizationStatus, and isEmpireAllowedToColonize may
    /// already have been narrowed by the Lost-system rule there.
    /// </summary>
    private void RefreshLumerisColonizationBuyout(bool isEmpireAllowedToColonize, bool isPlanetHabitable, bool isLumeris)
    {
        // isLumeris receives canBuyOutposts from the caller, so the button appears only for
        // empires that may buy outposts and are allowed to colonize here.
        if (isEmpireAllowedToColonize && isLumeris)
        {
            this.BuyOutpostButton.Visible = true;
            // The cost is rounded up for display, so 152.3 is shown as 153.
            float outpostBuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(this.Planet, Gui.PlayerEmpire);
            string str = this.IsSystemDecaying ? "%ColonizePlanetOnLostSystemWithDustButtonDescription" : "%ColonizePlanetWithDustButtonDescription";
            str = Gui.Localize(str, new object[]
            {
                Mathf.Ceil(outpostBuyoutCost).ToString()
            });
            // CanBuyAllOutposts lets the buyout be offered on planets the empire cannot otherwise
            // settle.
            if (isPlanetHabitable || this.DepartmentOfTheInterior.CanBuyAllOutposts)
            {
                // When this influence check fails, the tooltip shows
                // BuyoutOutpostBlockedBecauseOfInfluence instead of the collected reasons.
                if (DepartmentOfTheTreasury.CanBuyoutOutpostInStarSystem(this.Planet.StarSystemNode, Gui.PlayerEmpire))
                {
                    // The cost is passed as a negative amount, by reference, to test whether the
                    // treasury can cover the withdrawal.
                    float buyoutWithdrawal = -outpostBuyoutCost;
                    DepartmentOfTheTreasury agency = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
                    if (agency.IsTransferOfResourcePossible(Gui.PlayerEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref buyoutWithdrawal))
                    {
                        this.BuyOutpostButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                        this.BuyOutpostWave.Visible = true;
                        this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = str;
                    }
                    else
                    {
                        this.BuyOutpostButton.Enable = false;
                        this.BuyOutpostWave.Visible = false;
                        this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(str, new FailureInfo(FailureFlags.CannotAffordOutpostBuyout));
                    }
                }
                else
                {
                    this.BuyOutpostButton.Enable = false;
                    this.BuyOutpostWave.Visible = false;
                    this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(str, new FailureInfo(FailureFlags.BuyoutOutpostBlockedBecauseOfInfluence));
                }
            }
            else
            {
                this.BuyOutpostButton.Enable = false;
                this.BuyOutpostWave.Visible = false;
                // Uses the reasons gathered by RefreshColonizationStatus, since isPlanetHabitable
                // came from that list.
                this.BuyOutpostButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(str, this.failureInfos);
            }
            Gui.FormatButtonHint(this.BuyOutpostButton.AgeTransform, this.failureInfos, true);
        }
        else
        {
            // Releasing the tooltip data keeps a hidden button from holding a stale target.
            this.BuyOutpostButton.Visible = false;
            this.BuyOutpostButton.AgeTransform.AgeTooltip.ReleaseData();
        }
    }

    /// <summary>
    /// Clears failureInfos, so after this call the list holds only destruction reasons.
    /// </summary>
    private void RefreshDestructionStatus()
    {
        this.failureInfos.Clear();
        if (this.DestructionFleet != null)
        {
            // The button is hidden when the planet is already destroyed or the fleet cannot
            // destroy planets, but the action check below still runs and sets Enable and the
            // tooltip.
            this.DestroyButton.Visible = (!this.Planet.IsDestroyed && this.DestructionFleet.CanDestroyPlanets());
            bool canDestroy = false;
            EntityActionContext entityActionContext = PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition.BuildEntityActionContext(this.DestructionFleet, new object[]
            {
                this.Planet
            });
            if (entityActionContext != null && PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition.CanBeExecuted(this.DestructionFleet, entityActionContext, this.failureInfos))
            {
                canDestroy = true;
            }
            string content = "%PlanetDestroyDescription";
            if (canDestroy)
            {
                this.DestroyButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                this.DestroyButton.AgeTransform.AgeTooltip.Content = content;
                // Clearing Class and Target removes the read-only action tooltip a previous failed
                // refresh may have left.
                this.DestroyButton.AgeTransform.AgeTooltip.Class = string.Empty;
                this.DestroyButton.AgeTransform.AgeTooltip.Target = null;
            }
            else
            {
                // On failure the tooltip switches to the read-only action class, targeting a
                // GuiDestroyPlanetFleetAction refreshed from this fleet, with the failure reasons
                // in its content.
                GuiDestroyPlanetFleetAction guiDestroyPlanetFleetAction = new GuiDestroyPlanetFleetAction(PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition);
                guiDestroyPlanetFleetAction.RefreshFromFleet(this.DestructionFleet);
                this.DestroyButton.Enable = false;
                this.DestroyButton.AgeTransform.AgeTooltip.Class = (string)FleetActionButtonDestroyPlanet.ReadOnlyTooltipClass;
                this.DestroyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(content, this.failureInfos);
                this.DestroyButton.AgeTransform.AgeTooltip.Target = guiDestroyPlanetFleetAction;
            }
        }
        else
        {
            this.DestroyButton.Visible = false;
            this.DestroyButton.AgeTransform.AgeTooltip.ReleaseData();
        }
    }

    /// <summary>
    /// A colonized planet shows the enumerator's live values; otherwise the score table from
    /// BindPlanet is refreshed row by row through RefreshScoreLine.
    /// </summary>
    private void RefreshFIDSI()
    {
        if (this.ColonizedPlanet != null)
        {
            this.FidsiEnumerator.AgeTransform.Visible = true;
            this.FidsiScoreTable.Visible = false;
            this.FidsiEnumerator.Refresh(this.ColonizedPlanet);
            this.FidsiEnumerator.FidsiGroup.ArrangeChildren(false);
        }
        else
        {
            this.FidsiEnumerator.AgeTransform.Visible = false;
            this.FidsiScoreTable.Visible = true;
            this.FidsiScoreTable.RefreshChildrenIList(this.FidsiEnumerator.FidsiProperties, new AgeTransform.RefreshTableItem<GuiSimulationProperty>(this.RefreshScoreLine));
            this.FidsiScoreTable.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// The player's own colonized planet lists its colonized deposits; anyone else's planet, or an
    /// uncolonized one, lists the raw planet deposits. Making the group visible also undoes the
    /// hide done in RefreshAsUnrevealedNode.
    /// </summary>
    private void RefreshResourceDeposits()
    {
        this.ResourceDepositsGroup.Visible = true;
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == Gui.PlayerEmpire)
        {
            this.ResourceDepositsGroup.ReserveChildren(this.ColonizedPlanet.ColonizedResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
            this.ResourceDepositsGroup.RefreshChildrenIList(this.ColonizedPlanet.ColonizedResourceDeposits, new AgeTransform.RefreshTableItem<ColonizedResourceDeposit>(this.RefreshColonizedResourceDepositItem));
            return;
        }
        this.ResourceDepositsGroup.ReserveChildren(this.Planet.ResourceDeposits.Count, this.ResourceDepositPrefab, "ResourceDepositItem");
        this.ResourceDepositsGroup.RefreshChildrenIList(this.Planet.ResourceDeposits, new AgeTransform.RefreshTableItem<ResourceDeposit>(this.RefreshResourceDepositItem));
    }

    /// <summary>
    /// Rows without a ResourceDepositItem component are skipped.
    /// </summary>
    private void RefreshResourceDepositItem(AgeTransform tableItem, ResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem component = tableItem.GetComponent<ResourceDepositItem>();
        if (component != null)
        {
            GuiResourceDeposit refresh = new GuiResourceDeposit(resourceDeposit);
            component.Refresh(refresh);
        }
    }

    private void RefreshColonizedResourceDepositItem(AgeTransform tableItem, ColonizedResourceDeposit resourceDeposit, int index)
    {
        ResourceDepositItem component = tableItem.GetComponent<ResourceDepositItem>();
        if (component != null)
        {
            GuiResourceDeposit refresh = new GuiResourceDeposit(resourceDeposit);
            component.Refresh(refresh);
        }
    }

    /// <summary>
    /// Every existing row is unbound first, including rows beyond the current anomaly count, before
    /// the table is resized and rebound. The table shows only when the planet has at least one
    /// anomaly.
    /// </summary>
    private void RefreshPlanetAnomalies()
    {
        for (int i = 0; i < this.PlanetAnomaliesTable.Children.Count; i++)
        {
            PlanetAnomalyItem component = this.PlanetAnomaliesTable.Children[i].GetComponent<PlanetAnomalyItem>();
            component.Unbind();
        }
        this.PlanetAnomaliesTable.Visible = (this.Planet.Anomalies.Count > 0);
        if (this.PlanetAnomaliesTable.Visible)
        {
            this.PlanetAnomaliesTable.ReserveChildren(this.Planet.Anomalies.Count, this.PlanetAnomalyItemPrefab, "PlanetAnomalyItem");
            this.PlanetAnomaliesTable.RefreshChildrenIList(this.Planet.Anomalies, new AgeTransform.RefreshTableItem<Anomaly>(this.RefreshPlanetAnomalyItem));
        }
    }

    private void RefreshPlanetAnomalyItem(AgeTransform tableItem, Anomaly anomaly, int index)
    {
        PlanetAnomalyItem component = tableItem.GetComponent<PlanetAnomalyItem>();
        if (component != null)
        {
            // failureInfos here is the shared list in the state RefreshDestructionStatus left it
            // during the same Refresh.
            component.Bind(anomaly.AnomalyDefinition, this.Planet, this.anomalyReductionDefinitionDatabase, this.failureInfos, null);
        }
    }

    /// <summary>
    /// Only curiosities still remaining for the player are listed. When there are none, the table
    /// is hidden and its old items are not unbound.
    /// </summary>
    private void RefreshPlanetCuriosities()
    {
        ReadOnlyCollection<Curiosity> remainingCuriosities = guiPlanet.GetRemainingCuriosities(Gui.PlayerEmpire);
        this.PlanetCuriositiesTable.Visible = (remainingCuriosities.Count > 0);
        if (this.PlanetCuriositiesTable.Visible)
        {
            foreach (PlanetCuriosityItem planetCuriosityItem in this.PlanetCuriositiesTable.GetChildren<PlanetCuriosityItem>(true))
            {
                planetCuriosityItem.Unbind();
            }
            this.PlanetCuriositiesTable.ReserveChildren(remainingCuriosities.Count, this.PlanetCuriosityItemPrefab, "PlanetCuriosityItem");
            this.PlanetCuriositiesTable.RefreshChildrenIList(remainingCuriosities, new AgeTransform.RefreshTableItem<Curiosity>(this.RefreshPlanetCuriosityItem));
            // Items can be used only while the client state is ready.
            this.PlanetCuriositiesTable.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
    }

    private void RefreshPlanetCuriosityItem(AgeTransform tableItem, Curiosity planetCuriosity, int index)
    {
        PlanetCuriosityItem component = tableItem.GetComponent<PlanetCuriosityItem>();
        if (component != null)
        {
            // Prefers the expedition fleet and otherwise uses an entity of the player docked at
            // this star system node.
            Fleet fleet = this.ExpeditionFleet ?? this.Planet.StarSystemNode.GetAnyDockedEntityOfEmpire(Gui.PlayerEmpire);
            component.Bind(planetCuriosity, this.Client, PlanetCuriosityItem.CuriosityInteraction.Fleet, fleet, true, null);
            component.Refresh();
        }
    }

    /// <summary>
    /// Counts the visible rows of the three tables; for example 2 anomalies, 1 curiosity and 3
    /// deposits reserve 6 containers. Containers are bound in anomaly, deposit, curiosity order,
    /// each to the first N children of its table by index.
    /// </summary>
    private void RefreshOrbitalContainersTable()
    {
        int visibleChildrenCount = 0;
        if (this.PlanetAnomaliesTable.Visible)
        {
            visibleChildrenCount += this.PlanetAnomaliesTable.GetVisibleChildrenCount();
        }
        if (this.PlanetCuriositiesTable.Visible)
        {
            visibleChildrenCount += this.PlanetCuriositiesTable.GetVisibleChildrenCount();
        }
        if (this.ResourceDepositsGroup.Visible)
        {
            visibleChildrenCount += this.ResourceDepositsGroup.GetVisibleChildrenCount();
        }
        this.OrbitalFeatureContainersTable.Visible = (visibleChildrenCount > 0);
        if (this.OrbitalFeatureContainersTable.Visible)
        {
            this.OrbitalFeatureContainersTable.ReserveChildren(visibleChildrenCount, this.OrbitalFeatureContainerPrefab, "OrbitalFeatureContainer");
            // Starts from the containerIndex left by the previous pass and re-shows containers
            // from there on, so they take part in ArrangeChildren before binding.
            for (int i = this.containerIndex; i < this.OrbitalFeatureContainersTable.Children.Count; i++)
            {
                this.OrbitalFeatureContainersTable.Children[i].Visible = true;
            }
            this.OrbitalFeatureContainersTable.ArrangeChildren(false);
            this.containerIndex = 0;
            if (this.PlanetAnomaliesTable.Visible)
            {
                for (int j = 0; j < this.PlanetAnomaliesTable.GetVisibleChildrenCount(); j++)
                {
                    this.BindContainer(this.PlanetAnomaliesTable.Children[j]);
                }
            }
            if (this.ResourceDepositsGroup.Visible)
            {
                for (int k = 0; k < this.ResourceDepositsGroup.GetVisibleChildrenCount(); k++)
                {
                    this.BindContainer(this.ResourceDepositsGroup.Children[k]);
                }
            }
            if (this.PlanetCuriositiesTable.Visible)
            {
                for (int l = 0; l < this.PlanetCuriositiesTable.GetVisibleChildrenCount(); l++)
                {
                    this.BindContainer(this.PlanetCuriositiesTable.Children[l]);
                }
            }
            // Hides containers past the last bound one; for example, with 8 children and 6 hosts,
            // containers 6 and 7 are hidden.
            for (int m = this.containerIndex; m < this.OrbitalFeatureContainersTable.Children.Count; m++)
            {
                this.OrbitalFeatureContainersTable.Children[m].Visible = false;
            }
        }
    }

    /// <summary>
    /// The button shows only for a planet colonized by a minor empire; its tooltip targets that
    /// empire, with the colonized system as context.
    /// </summary>
    private void RefreshMinorFaction()
    {
        if (this.ColonizedPlanet != null)
        {
            MinorEmpire minorEmpire = this.ColonizedPlanet.Empire as MinorEmpire;
            this.MinorFactionButton.Visible = (minorEmpire != null);
            if (minorEmpire != null)
            {
                this.MinorFactionIcon.Image = Gui.GetTexture(minorEmpire.MinorFaction.AffinityMapping.Name, Gui.ImageSize.Medium, null);
                this.MinorFactionButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemLabelMinorFactionDescription");
                this.MinorFactionButton.AgeTransform.AgeTooltip.Target = minorEmpire;
                this.MinorFactionButton.AgeTransform.AgeTooltip.Context = this.ColonizedPlanet.ColonizedStarSystem;
            }
            // Enable is set even when the button is hidden.
            this.MinorFactionButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
        else
        {
            this.MinorFactionButton.Visible = false;
        }
    }

    private void RefreshPirateFaction()
    {
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        // Requires the shared content, a hidden colonize button, a planet inside a pirate lair
        // system, and a planet that holds the lair. It therefore depends on
        // RefreshColonizationStatus having run first in the same Refresh.
        this.PirateLairGroup.Visible = (service.IsShared(DownloadableContent9.ReadOnlyName) && !this.ColonizeButton.Visible && this.Planet.IsPlanetInPirateLairStarSystem() && this.Planet.IsPirateLairHolder);
        if (this.PirateLairGroup.Visible)
        {
            IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
            Gui.AssertNotNull(piratesManagementService);
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(piratesManagementService.PirateEmpire);
            this.PirateIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
        }
    }

    #region GUI Changes Callbacks

    /// <summary>
    /// While a hint is active on the button, a click shows the hint and the colonize message is not
    /// sent to the client.
    /// </summary>
    private void OnColonizePlanetCb()
    {
        if (Gui.IsHintActive(this.ColonizeButton.AgeTransform))
        {
            Gui.ActivateHint(this.ColonizeButton.AgeTransform);
            return;
        }
        this.Client.SendMessage("OnColonizePlanet", this.Planet);
    }

    /// <summary>
    /// Only activates the hint; it sends no message.
    /// </summary>
    private void OnHintCb()
    {
        if (Gui.IsHintActive(this.VodyaniHintButton.AgeTransform))
        {
            Gui.ActivateHint(this.VodyaniHintButton.AgeTransform);
        }
    }

    private void OnBuyOutpostCb()
    {
        if (Gui.IsHintActive(this.BuyOutpostButton.AgeTransform))
        {
            Gui.ActivateHint(this.BuyOutpostButton.AgeTransform);
            return;
        }
        this.Client.SendMessage("OnBuyOutpost", this.Planet);
    }

    /// <summary>
    /// Unlike the colonize and buyout callbacks, this one has no hint check.
    /// </summary>
    private void OnDestroyPlanetCb()
    {
        this.Client.SendMessage("OnDestroyPlanet", this.Planet);
    }

    private void OnMinorFactionCb()
    {
        this.Client.SendMessage("OnMinorFaction", this.ColonizedPlanet);
    }

    /// <summary>
    /// Re-checks the lair condition when clicked and logs an error when the pirate service or its
    /// empire is missing; otherwise it binds and shows the diplomacy window for the pirate empire.
    /// </summary>
    private void OnClickPirateDiplomacyButtonCb()
    {
        if (!this.Planet.IsPlanetInPirateLairStarSystem() || !this.Planet.IsPirateLairHolder)
        {
            return;
        }
        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        if (piratesManagementService == null || piratesManagementService.PirateEmpire == null)
        {
            Gui.LogError("Couldn't found Pirate Empire using Pirate Service.");
            return;
        }
        PirateDiplomacyModalWindow window = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>(true);
        window.Bind(piratesManagementService.PirateEmpire);
        Gui.GuiService.ShowWindow(window, false);
    }

    #endregion
    private IEncounterRepositoryService privateEncounterRepositoryService;
    /// <summary>
    /// Shared by the colonization, buyout, destruction and anomaly code; each status refresher
    /// clears it before appending.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    private List<string> fidsiSymbols = new List<string>();
    /// <summary>
    /// Non-null only while a tutorial key is registered with the tutorial service.
    /// </summary>
    private string colonizeButtonTutorialKey = null;
    /// <summary>
    /// Sets Dirty only for an encounter found in the repository whose orbit GUID equals this star
    /// system node's GUID; other encounters are ignored.
    /// </summary>
    private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
    {
        Encounter encounter;
        if (this.EncounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter) && encounter != null && this.galaxyStarSystem.Node != null && this.galaxyStarSystem.Node.GUID == encounter.Orbit.GUID)
        {
            this.Dirty = true;
        }
    }
}
