/*
 * Builds and maintains the floating label drawn over one galaxy map node, which is either a star
 * system or a special node. The label shows the node's name, owner colours, planets, deposits,
 * population and construction queue, contextual icons, garrisons and diplomacy controls.
 * BindStarSystemNode attaches the label: the GameNode setter subscribes to node events, then
 * RebuildColonizedStarSystemsList picks the main colony, whose setter wires its construction
 * queue, hangar and department events. Refresh redraws every line in a fixed order, while most
 * event handlers only set Dirty and a few redraw one line at once. ShowOrHideIfVisibleByEmpire
 * decides visibility, RefreshPositionAndSize places the label from a camera, and LabelMetaModifier
 * components gathered in Awake animate it between map layers; UnbindStarSystemNode undoes every
 * subscription so the label can be rebound.
 */
using Cyrotor.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using AI;

public class StarSystemLabel : GuiPanel
{
	/// <summary>
	/// Orders empires so the player's empire comes first and every other empire follows by
	/// ascending Index. When x is the player's empire it returns -1 before y is looked at.
	/// </summary>
	private class PlayerEmpireFirst : IComparer<Empire>
	{
		public int Compare(Empire x, Empire y)
		{
			if (x == Gui.PlayerEmpire)
			{
				return -1;
			}
			if (y == Gui.PlayerEmpire)
			{
				return 1;
			}
			return x.Index.CompareTo(y.Index);
		}
	}

	/// <summary>
	/// Layer keys matched against the LayerDescriptorNames lists of LabelMetaModifier components.
	/// RebuildLabelSize looks up InformativeGalaxyLayer and ConstellationLayer by index in those
	/// lists, and OnLayerDescriptorChanged compares the incoming layer with GalaxyMapLayer.
	/// </summary>
	private class LayerDescriptorNames
	{
		public static readonly StaticString PaintingLayer = "PaintingLayer";

		public static readonly StaticString GalaxyMapLayer = "GalaxyMapLayer";

		public static readonly StaticString InformativeGalaxyLayer = "InformativeGalaxyLayer";

		public static readonly StaticString ConstellationLayer = "ConstellationLayer";

		public static readonly StaticString SystemsLayer = "SystemsLayer";

		public static readonly StaticString SystemLayer = "SystemLayer";

		public static readonly StaticString SystemOverviewLayer = "SystemOverviewLayer";

		public static readonly StaticString SystemManagementLayer = "SystemManagementLayer";

		public static readonly StaticString PlanetOverviewLayer = "PlanetOverviewLayer";
	}

	/// <summary>
	/// Tag and effect names exposed to other code. In this class GoldenAgeInProgressTag is compared
	/// with temporary effect definition names in RefreshHomeSystemLine to find the golden age
	/// effect.
	/// </summary>
	public static readonly StaticString GroundBattleInProgressTag = "GroundBattleInProgress";

	public static readonly StaticString GuardedColonizedStarSystem = "GuardedColonizedStarSystem";

	public static readonly StaticString BlockadedColonizedStarSystem = "BlockadedColonizedStarSystem";

	public static readonly StaticString ProtectedColonizedStarSystem = "ProtectedColonizedStarSystem";

	public static readonly StaticString FrozenColonizedStarSystem = "TimeBubbleFreezeTime";

	public static readonly StaticString GoldenAgeInProgressTag = "GoldenAge";

	/// <summary>
	/// Colour key passed to Gui.GetColor for the name background when no owner colour applies, and
	/// while a conversion preview replaces the owner colour.
	/// </summary>
	public static readonly StaticString StarSystemNameBackgroundNeutralColorName = "StarSystemNameBackgroundNeutralColor";

	/// <summary>
	/// Scene references set in the Unity inspector, grouped by these headers. Awake reads child
	/// components from StarPole, MainLinesContainer, StarSystemNameLabel, PlanetCirclesTable and
	/// both deposit tables, so those must be assigned before the object wakes.
	/// </summary>
	[HeaderAttribute("Global Structure")]
	public AgeTransform StarPole;

	public AgeTooltip StarTooltip;

	public AgeTransform MainLinesContainer;

	public GuiHighlightBaseTarget HighlightTarget;

	[HeaderAttribute("Planets")]
	public AgeTransform PlanetsLine;

	public AgeTransform PlanetCirclesTable;

	[HeaderAttribute("Empire Color Bar")]
	public Transform EmpireColoredBarPrefab;

	public AgeTransform EmpireColoredBarsTable;

	[HeaderAttribute("System Name & Level")]
	public AgeTransform StarSystemNameLine;

	public AgeTransform StarSystemNameGroup;

	public AgePrimitiveLabel StarSystemNameLabel;

	public AgePrimitiveImage StarSystemNameBackground;

	public AgeTransform RequestManagementViewButton;

	public AgePrimitiveImage StarSystemNameLevelFrame;

	[HeaderAttribute("Left Contextual Icons")]
	public AgeTransform LeftContextualIconGroup;

	public AgeTransform ContextualIconBattle;

	public AgeTransform ContextualIconPortal;

	public AgeTransform ContextualIconBlockedFleetPortal;

	[HeaderAttribute("Right Contextual Icons")]
	public AgeTransform RightContextualIconGroup;

	public AgeTransform PirateMarkGroup;

	public AgeControlButton PirateMarkBuyoutButton;

	public AgeControlHoverArea PirateMarkBuyoutHoverArea;

	public AgePrimitiveImage PirateMarkIcon;

	public AgeModifierColor PirateMarkIconColorModifier;

	public AgeControlButton PacificConversionButton;

	public AgePrimitiveImage PacificConversionGauge;

	public AgeTransform ContextualIconInvasion;

	public AgeTransform ContextualIconSiege;

	[HeaderAttribute("Population And Queue")]
	public AgeTransform PopulationAndQueueLine;

	public AgeTransform PopulationAndQueueContainer;

	public AgeTransform PopulationCountGroup;

	public AgePrimitiveLabel PopulationCountLabel;

	public AgeTransform QueuedConstructionGroup;

	public AgeTransform SubConstructionGroup;

	public AgePrimitiveImage ConstructionImage;

	public AgePrimitiveLabel ConstructionTurnsLabel;

	public AgePrimitiveImage NoConstructionCross;

	[HeaderAttribute("Rebellion")]
	public RebellionGroup RebellionGroup;

	[HeaderAttribute("Resources")]
	public AgeTransform DepositsMainLine;

	public AgeTransform DepositsMainTable;

	public AgeTransform DepositsSecondaryLine;

	public AgeTransform DepositsSecondaryTable;

	[HeaderAttribute("Home System")]
	public AgeTransform HomeAndTradingLine;

	public AgeTransform HomeAndTradingTable;

	public AgeTransform HomeSystemIconGroup;

	public AgePrimitiveImage HomeSystemIcon;

	[HeaderAttribute("Minor Relation")]
	public AgeTransform MinorRelationPraiseGroup;

	public AgeTransform MinorRelationPraiseIcon;

	public AgeTransform MinorRelationQuestStartedGroup;

	[HeaderAttribute("Golden Age")]
	public AgeTransform GoldenAgeIconGroup;

	public AgePrimitiveImage GoldenAgeIcon;

	[HeaderAttribute("Academy")]
	public AgeTransform AcademyIconGroup;

	public AgePrimitiveImage AcademyIcon;

	[HeaderAttribute("Marketplace")]
	public AgeTransform MarketplaceIconGroup;

	public AgePrimitiveImage MarketplaceIcon;

	[HeaderAttribute("Trading Company")]
	public AgeTransform TradingCompanyIconGroup;

	public AgePrimitiveImage TradingCompanyIcon;

	[HeaderAttribute("Decaying System")]
	public AgeTransform DecayingSystemGroup;

	[HeaderAttribute("Garrisons")]
	public DualGarrisonsLabelButtons DualGarrisonsButtons;

	[HeaderAttribute("Diplomacy")]
	public AgeTransform DiplomacyButton;

	public AgeModifierSet DiplomacyArcModifierSet;

	public AgePrimitiveImage DiplomacyFactionIcon;

	public ProgressCircularDiffGauge MinorRelationGauge;

	public PirateGroup PirateGroup;

	[HeaderAttribute("Meta Plot")]
	public Transform ExplorationWinnerPrefab;

	public AgeTransform ExplorationWinnerGroup;

	/// <summary>
	/// Prefab for one King of the Hill row; RefreshKingOfTheHill reserves one per objective and
	/// team pair.
	/// </summary>
	public Transform KingOfTheHillScoreLinePrefab;

	public AgeTransform KingOfTheHillTable;

	/// <summary>
	/// Fleets this label is currently subscribed to for CompositionChanged and AssignedHeroChanged.
	/// CollectPresentFleets keeps it in step with the node's docked entities, and
	/// UnbindStarSystemNode drops every subscription.
	/// </summary>
	private readonly List<Fleet> dockedFleets = new List<Fleet>();

	/// <summary>
	/// Scratch lists used only inside CollectPresentFleets to compute which fleets arrived and
	/// which left; that method clears both before returning.
	/// </summary>
	private readonly List<Fleet> newlyDockedFleets = new List<Fleet>();

	private readonly List<Fleet> newlyUndockedFleets = new List<Fleet>();

	/// <summary>
	/// Garrisons handed to DualGarrisonsButtons: docked fleets without an attached mothership, plus
	/// the main hangar when the main colony belongs to the player's empire.
	/// </summary>
	private readonly List<Garrison> labeledGarrisons = new List<Garrison>();

	/// <summary>
	/// DisplayedEmpire of each docked fleet that is in an encounter, one entry per fleet, so an
	/// empire can appear more than once; only its count is read, to show the battle icon.
	/// </summary>
	private readonly List<Empire> fightingEmpires = new List<Empire>();

	/// <summary>
	/// Every colonized star system the repository reports at this node's position, outposts
	/// included, each subscribed for state and descriptor changes.
	/// </summary>
	private readonly List<ColonizedStarSystem> colonizedStarSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Reused failure list, cleared before each CanEmpireCancelMark or CanBuyout call that fills
	/// it.
	/// </summary>
	private readonly List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Child slots collected once in Awake; their count is fixed by the prefab. Planet slot j is
	/// bound to planet index j, and deposit slots are filled in order.
	/// </summary>
	private PlanetCircleItem[] planetCircleItems;

	private StarSystemLabelDepositItem[] mainDepositItems;

	private StarSystemLabelDepositItem[] secondaryDepositItems;

	/// <summary>
	/// Every LabelMetaModifier under this label. It is gathered again when the exploration winner
	/// child is first instantiated, so that the new child also follows layer changes.
	/// </summary>
	private LabelMetaModifier[] metaModifiers;

	private GameNode privateGameNode;

	private ColonizedStarSystem privateMainColonizedStarSystem;

	private ConstructionQueue privateMainConstructionQueue;

	private Hangar privateMainHangar;

	/// <summary>
	/// Alpha modifier on the name label; OnLayerDescriptorChanged sets its start delay for each
	/// layer switch.
	/// </summary>
	private AgeModifierAlpha privateNameLabelModifierAlpha;

	/// <summary>
	/// Unscaled per-layer values snapshotted in Awake. RefreshModifierTargets always recomputes the
	/// live targets from these copies, so repeated calls do not stack the upscale factor or the
	/// button offsets.
	/// </summary>
	private float[] privateMainContainerTargetPositionY;

	private float[] privatePoleTargetAnchorsTopOffset;

	/// <summary>
	/// Weak reference to the end turn service. The setter moves the GameClientStateChange
	/// subscription, and it only touches the service while Target is still alive.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	private IPiratesManagementService pirateService;

	private GroundBattle privateCurrentGroundBattle;

	/// <summary>
	/// Swapping the node first detaches every handler from the old node, including the four
	/// star-system events when the old node is a StarSystemNode, and then attaches the same set to
	/// the new one. Setting null only detaches. A non-null node also triggers
	/// RefreshModifierTargets, because the pole and container offsets depend on the node kind.
	/// </summary>
	public GameNode GameNode
	{
		get
		{
			return this.privateGameNode;
		}
		set
		{
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged -= this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged -= this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized -= this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged -= this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.FleetPortalsModified -= this.GameNode_FleetPortalsModified;
				StarSystemNode starSystemNode = this.privateGameNode as StarSystemNode;
				if (starSystemNode != null)
				{
					starSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
					starSystemNode.OnNameChanged -= this.StarSystemNode_OnNameChanged;
					starSystemNode.Refreshed -= this.StarSystemNode_Refreshed;
					starSystemNode.PlanetsChanged -= this.StarSystemNode_PlanetsChanged;
				}
			}
			this.privateGameNode = value;
			if (this.privateGameNode != null)
			{
				this.privateGameNode.Exploration.OnStateChanged += this.Exploration_OnStateChanged;
				this.privateGameNode.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
				this.privateGameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
				this.privateGameNode.EncounterFinalized += this.GameNode_EncounterFinalized;
				this.privateGameNode.SystemWhichInfluencesChanged += this.GameNode_SystemWhichInfluencesChanged;
				this.privateGameNode.FleetPortalsModified += this.GameNode_FleetPortalsModified;
				StarSystemNode starSystemNode = this.privateGameNode as StarSystemNode;
				if (starSystemNode != null)
				{
					starSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
					starSystemNode.OnNameChanged += this.StarSystemNode_OnNameChanged;
					starSystemNode.Refreshed += this.StarSystemNode_Refreshed;
					starSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
				}
				this.RefreshModifierTargets();
			}
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.GameNode as StarSystemNode;
		}
	}

	/// <summary>
	/// The single colony this label describes. The setter moves the queue, hangar, mothership,
	/// influence-conversion and siege subscriptions from the old system to the new one, and it only
	/// accepts systems in the Colony state.
	/// </summary>
	public ColonizedStarSystem MainColonizedStarSystem
	{
		get
		{
			return this.privateMainColonizedStarSystem;
		}
		private set
		{
			if (this.privateMainColonizedStarSystem != null)
			{
				// Nulling these through their setters drops the queue and hangar handlers. If the
				// new system has no industry department or no hangar entry, they stay null.
				this.MainConstructionQueue = null;
				this.MainHangar = null;
				if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
				{
					(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= this.ExploitedStarSystemNode_MothershipAttached;
				}
				// Population and collection events are watched only for minor empires. Other
				// owners get their population line refreshed at turn begin by
				// IEndTurnService_GameClientStateChange.
				if (this.privateMainColonizedStarSystem.Empire is MinorEmpire)
				{
					DepartmentOfTheInterior departmentOfTheInterior = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
					if (departmentOfTheInterior != null)
					{
						departmentOfTheInterior.OnPopulationCountChanged -= this.DepartmentOfTheInterior_OnPopulationCountChanged;
						departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
					}
				}
				this.privateMainColonizedStarSystem.OnInfluenceConversionChanged -= this.ColonizedStarSystem_OnInfluenceConversionChanged;
				this.privateMainColonizedStarSystem.OnSiegeStateChanged -= this.ColonizedStarSystem_OnSiegeStateChanged;
			}
			this.privateMainColonizedStarSystem = value;
			if (this.privateMainColonizedStarSystem != null)
			{
				Gui.Assert(this.privateMainColonizedStarSystem.State == StarSystemState.Colony);
				DepartmentOfIndustry departmentOfIndustry = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
				if (departmentOfIndustry != null)
				{
					this.MainConstructionQueue = departmentOfIndustry.GetConstructionQueue(this.privateMainColonizedStarSystem);
				}
				DepartmentOfDefense departmentOfDefense = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
				Hangar mainHangar;
				// The hangar is looked up by the colony's GUID. When no entry exists, MainHangar
				// keeps the null it was given above, or its earlier value if there was no previous
				// system.
				if (departmentOfDefense != null && departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.MainColonizedStarSystem.GUID, out mainHangar))
				{
					this.MainHangar = mainHangar;
				}
				if (this.privateMainColonizedStarSystem.Empire is MinorEmpire)
				{
					DepartmentOfTheInterior departmentOfTheInterior = this.privateMainColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
					departmentOfTheInterior.OnPopulationCountChanged += this.DepartmentOfTheInterior_OnPopulationCountChanged;
					departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
				}
				if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
				{
					(this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += this.ExploitedStarSystemNode_MothershipAttached;
				}
				this.privateMainColonizedStarSystem.OnInfluenceConversionChanged += this.ColonizedStarSystem_OnInfluenceConversionChanged;
				this.privateMainColonizedStarSystem.OnSiegeStateChanged += this.ColonizedStarSystem_OnSiegeStateChanged;
				// The diplomacy and pirate offsets in RefreshModifierTargets depend on the main
				// colony, so they are recomputed as soon as it changes.
				this.RefreshModifierTargets();
			}
		}
	}

	/// <summary>
	/// The ground battle whose events mark the label dirty. The setter acts only when the value
	/// changes, so repeated assignment of the same battle from RefreshContextualIcons does not add
	/// duplicate handlers.
	/// </summary>
	public GroundBattle CurrentGroundBattle
	{
		get
		{
			return this.privateCurrentGroundBattle;
		}
		set
		{
			if (value != this.privateCurrentGroundBattle)
			{
				if (this.privateCurrentGroundBattle != null)
				{
					this.privateCurrentGroundBattle.OnGroundBattleFinished -= this.CurrentInvasion_OnGroundBattleFinished;
					this.privateCurrentGroundBattle.OnGroundBattleSpawnReportReceived -= this.CurrentInvasion_OnGroundBattleSpawnReportReceived;
					this.privateCurrentGroundBattle.OnGroundBattleBattleReportReceived -= this.CurrentInvasion_OnGroundBattleBattleReportReceived;
				}
				this.privateCurrentGroundBattle = value;
				if (this.privateCurrentGroundBattle != null)
				{
					this.privateCurrentGroundBattle.OnGroundBattleFinished += this.CurrentInvasion_OnGroundBattleFinished;
					this.privateCurrentGroundBattle.OnGroundBattleSpawnReportReceived += this.CurrentInvasion_OnGroundBattleSpawnReportReceived;
					this.privateCurrentGroundBattle.OnGroundBattleBattleReportReceived += this.CurrentInvasion_OnGroundBattleBattleReportReceived;
				}
			}
		}
	}

	public Hangar MainHangar
	{
		get
		{
			return this.privateMainHangar;
		}
		private set
		{
			if (this.privateMainHangar != null)
			{
				this.privateMainHangar.CompositionChanged -= this.Hangar_CompositionChanged;
			}
			this.privateMainHangar = value;
			if (this.privateMainHangar != null)
			{
				this.privateMainHangar.CompositionChanged += this.Hangar_CompositionChanged;
			}
		}
	}

	public ConstructionQueue MainConstructionQueue
	{
		get
		{
			return this.privateMainConstructionQueue;
		}
		set
		{
			if (this.privateMainConstructionQueue != null)
			{
				this.privateMainConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
			}
			this.privateMainConstructionQueue = value;
			if (this.privateMainConstructionQueue != null)
			{
				this.privateMainConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
			}
		}
	}

	public bool CulledIn { get; set; }

	public StarSystemLabelsWindow Parent { get; set; }

	/// <summary>
	/// Replacing the reference unsubscribes the old service and subscribes the new one. A null
	/// reference, or one whose Target has been collected, is skipped on both sides.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}

	private EntityVisibility.Layer VisibilityLayer { get; set; }

	private EntityExploration.State ExplorationState { get; set; }

	/// <summary>
	/// Callers must ensure MainColonizedStarSystem is set. True only for the main system of a major
	/// empire other than the player's.
	/// </summary>
	private bool ShowMajorDiplomacyButton
	{
		get
		{
			return this.MainColonizedStarSystem.Empire is MajorEmpire && this.MainColonizedStarSystem.Empire != Gui.PlayerEmpire && this.MainColonizedStarSystem.IsMainSystemOfCurrentOwner;
		}
	}

	/// <summary>
	/// Callers must ensure MainColonizedStarSystem is set. True for any system owned by a minor
	/// empire.
	/// </summary>
	private bool ShowMinorDiplomacyButton
	{
		get
		{
			return this.MainColonizedStarSystem.Empire is MinorEmpire;
		}
	}

	private bool CanShowPirateLairGroup
	{
		get
		{
			return this.MainColonizedStarSystem != null && this.MainColonizedStarSystem is PirateLair;
		}
	}

	/// <summary>
	/// The portal icon has two sources. First, fleet portals on the node, and only while no
	/// encounter is running. Failing that, a portal on the main colony. Either one counts when it
	/// belongs to the player's empire, or to an empire that granted SharePortals while the player's
	/// empire CanUsePortals, or that granted SharePortalsEvenWithoutTrait. Example: the node lists
	/// empire 3's portal, empire 3 granted SharePortals, but the player cannot use portals, so the
	/// fleet check fails and only the colony's own portal can still show the icon.
	/// </summary>
	private bool CanShowPortal
	{
		get
		{
			Empire playerEmpire = Gui.PlayerEmpire;
			if (!this.GameNode.IsInEncounter && this.GameNode.FleetPortalEmpireIndexes.Count > 0)
			{
				for (int i = 0; i < this.GameNode.FleetPortalEmpireIndexes.Count; i++)
				{
					int otherEmpireIndex = this.GameNode.FleetPortalEmpireIndexes[i];
					if (otherEmpireIndex == playerEmpire.Index || (DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait))
					{
						return true;
					}
				}
			}
			return this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.HasPortal() && (playerEmpire == this.MainColonizedStarSystem.Empire || (DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait));
		}
	}

	/// <summary>
	/// Covers the case CanShowPortal rejects because an encounter is running. The same access rule
	/// is applied to the node's fleet portals, so this icon and the portal icon are never shown
	/// together.
	/// </summary>
	private bool CanShowBlockedFleetPortal
	{
		get
		{
			if (this.CanShowPortal)
			{
				return false;
			}
			if (!this.GameNode.IsInEncounter)
			{
				return false;
			}
			if (this.GameNode.FleetPortalEmpireIndexes.Count == 0)
			{
				return false;
			}
			Empire playerEmpire = Gui.PlayerEmpire;
			for (int i = 0; i < this.GameNode.FleetPortalEmpireIndexes.Count; i++)
			{
				int otherEmpireIndex = this.GameNode.FleetPortalEmpireIndexes[i];
				if (otherEmpireIndex == playerEmpire.Index || (DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortals) && playerEmpire.CanUsePortals) || DepartmentOfForeignAffairs.HasDiplomaticAbility(playerEmpire, otherEmpireIndex, DiplomaticAbilityDefinition.Names.SharePortalsEvenWithoutTrait))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Attaches the label to a node. The order matters: GameNode must be set before the colony list
	/// is rebuilt, and the modifiers reset before sizing. Awake must already have filled the child
	/// arrays, and Parent must be set, because RebuildLabelSize reads its width limits.
	/// </summary>
	public void BindStarSystemNode(GameNode gameNode)
	{
		this.GameNode = gameNode;
		Gui.AssertNotNull(this.GameNode);
		this.RebuildColonizedStarSystemsList();
		// Every modifier restarts from its first layer so a reused label does not keep the
		// previous node's animation state.
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
		if (this.StarSystemNode != null)
		{
			// Each slot receives the node and its own index. The table is then laid out and
			// centred once here; RefreshPlanetItems repeats this when the planets change.
			for (int j = 0; j < this.planetCircleItems.Length; j++)
			{
				this.planetCircleItems[j].Bind(this.StarSystemNode, j);
			}
			this.PlanetCirclesTable.StrictVisibility = true;
			this.PlanetCirclesTable.ArrangeChildren(false);
			this.PlanetCirclesTable.CenterOnParentHorizontally();
		}
		this.RebuildLabelSize();
		// Assigning through the EndTurnService setter subscribes to turn changes.
		this.EndTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		this.pirateService = Services.GetService<IPiratesManagementService>();
		this.PirateGroup.Bind(this.GameNode);
		// The pirate empire's colour becomes the end colour of the mark icon's colour animation,
		// which RefreshContextualIcons and the hover callback later stop, restart or hold.
		Color color = pirateService.PirateEmpire.Color;
		this.PirateMarkIconColorModifier.EndColor = color;
		this.PirateMarkIconColorModifier.StartAnimation();
		this.LeftContextualIconGroup.StrictVisibility = true;
		this.RightContextualIconGroup.StrictVisibility = true;
		// A minor empire's localized name is registered as the highlight target for this label.
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MinorEmpire)
		{
			this.HighlightTarget.Specify(this.MainColonizedStarSystem.Empire.LocalizedName);
		}
		// The rooting subscription exists only when the application accessibility is Protected or
		// lower. UnbindStarSystemNode checks the same condition so the two stay paired.
		if (this.StarSystemNode != null && this.StarSystemNode.Roots != null && Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Accessibility.Protected)
		{
			this.StarSystemNode.Roots.OnRootingChanged += this.OnIsDirty;
		}
	}

	/// <summary>
	/// Reverses BindStarSystemNode so the label can be pooled and rebound. Colonies and the rooting
	/// handler are detached before GameNode is nulled, because both are reached through the node.
	/// </summary>
	public void UnbindStarSystemNode()
	{
		this.EndTurnService = null;
		this.pirateService = null;
		this.PirateGroup.Unbind();
		for (int i = 0; i < this.planetCircleItems.Length; i++)
		{
			this.planetCircleItems[i].Unbind();
		}
		// These fleet subscriptions were added by CollectPresentFleets; they are removed here
		// before the list is cleared.
		for (int j = 0; j < this.dockedFleets.Count; j++)
		{
			this.dockedFleets[j].CompositionChanged -= this.Fleet_CompositionChanged;
			this.dockedFleets[j].AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
		}
		this.UnbindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip);
		this.UnbindLabelTooltip(this.PopulationCountGroup.AgeTooltip);
		this.UnbindLabelTooltip(this.StarTooltip);
		this.dockedFleets.Clear();
		this.labeledGarrisons.Clear();
		this.fightingEmpires.Clear();
		this.ClearColonizedStarSystems();
		if (this.StarSystemNode != null && this.StarSystemNode.Roots != null && Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Accessibility.Protected)
		{
			this.StarSystemNode.Roots.OnRootingChanged -= this.OnIsDirty;
		}
		this.GameNode = null;
		this.Hide();
		this.HighlightTarget.Unregister();
		// Dirty is reset last to discard any refresh requests raised during teardown. Refresh also
		// returns early while GameNode is null.
		this.Dirty = false;
	}

	/// <summary>
	/// Points a tooltip at the GUI wrapper of a star system, using the wrapper's tooltip class and
	/// name; the wrapper serves as both target and context.
	/// </summary>
	public void BindLabelTooltip(AgeTooltip tooltip, GuiStarSystem guiStarSystem)
	{
		tooltip.Class = guiStarSystem.TooltipClass;
		tooltip.Content = guiStarSystem.Name;
		tooltip.Target = guiStarSystem;
		tooltip.Context = guiStarSystem;
	}

	/// <summary>
	/// Same binding for a special node, with a fixed localized description as content instead of a
	/// name.
	/// </summary>
	public void BindLabelTooltip(AgeTooltip tooltip, GuiSpecialNode guiSpecialNode)
	{
		tooltip.Class = guiSpecialNode.TooltipClass;
		tooltip.Content = Gui.Localize("%SpecialNodeDescription");
		tooltip.Target = guiSpecialNode;
		tooltip.Context = guiSpecialNode;
	}

	/// <summary>
	/// Empties the content and drops target and context; the tooltip class is left as it was.
	/// </summary>
	public void UnbindLabelTooltip(AgeTooltip tooltip)
	{
		tooltip.Content = string.Empty;
		tooltip.Target = null;
		tooltip.Context = null;
	}

	/// <summary>
	/// The modifier's TargetAlphas must be parallel to its LayerDescriptorNames. The label counts
	/// as visible when the alpha for the parent's current layer is above zero. Example: names
	/// [GalaxyMapLayer, SystemsLayer] with alphas [0, 1] and current layer SystemsLayer gives true.
	/// A count mismatch logs a warning and returns false.
	/// </summary>
	public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
	{
		if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
		{
			Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
			return false;
		}
		List<StaticString> visibleLayerNames = new List<StaticString>();
		for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
		{
			if (metaModifier.TargetAlphas[i] > 0f)
			{
				visibleLayerNames.Add(metaModifier.LayerDescriptorNames[i]);
			}
		}
		return visibleLayerNames.Contains(this.Parent.CurrentLayerDescriptor);
	}

	/// <summary>
	/// On the galaxy map layer the name label fades with no delay; on every other layer it waits
	/// 0.15. Each modifier then animates toward the target layer.
	/// </summary>
	public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
	{
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			if (targetLayerDescriptor == StarSystemLabel.LayerDescriptorNames.GalaxyMapLayer)
			{
				this.privateNameLabelModifierAlpha.StartDelay = 0f;
			}
			else
			{
				this.privateNameLabelModifierAlpha.StartDelay = 0.15f;
			}
			this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
		}
	}

	/// <summary>
	/// Scales the label by its depth along the camera's forward axis. Pole offset and label height
	/// are factors divided by depth, with the pole offset kept at least RealMaximumPoleHeight.
	/// Screen coordinates start at the bottom while the label's start at the top, so y is flipped
	/// and raised by the label height to put the label's bottom on the star. Example: height factor
	/// 2000 at depth 100 gives 20; screen point (500, 300) on a 1080-high screen with a 120-wide
	/// label gives x 440 and y 760. All values are rounded to whole pixels.
	/// </summary>
	public void RefreshPositionAndSize(Camera camera)
	{
		Vector3 starPosition = (Vector3)this.GameNode.GalaxyPosition;
		float depth = Vector3.Dot(camera.transform.forward, starPosition - camera.transform.position);
		StarSystemLabelsWindow parent = this.Parent;
		this.StarPole.PixelOffsetBottom = Mathf.Max(parent.RealStarPoleBottomOffsetFactor / depth, parent.RealMaximumPoleHeight);
		Vector3 screenPoint = camera.WorldToScreenPoint(starPosition);
		float labelHeight = parent.RealLabelHeightFactor / depth;
		Rect position = base.AgeTransform.Position;
		position.x = screenPoint.x - position.width * 0.5f;
		position.y = Screen.height - screenPoint.y - labelHeight;
		position.height = labelHeight;
		Rect snappedPosition = position;
		snappedPosition.x = Mathf.Round(position.x);
		snappedPosition.y = Mathf.Round(position.y);
		snappedPosition.width = Mathf.Round(position.width);
		snappedPosition.height = Mathf.Round(position.height);
		base.AgeTransform.Position = snappedPosition;
	}

	/// <summary>
	/// The label shows only when the node is at least Discovered by the given empire and its
	/// visibility layer is Known, Visible or Exposed. Show and Hide run only on a real change, and
	/// a fresh show reapplies the parent's current layer so the modifiers start from the right
	/// state.
	/// </summary>
	public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
	{
		Gui.AssertNotNull(this.GameNode);
		this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
		this.ExplorationState = this.GameNode.Exploration[lookingEmpire];
		if (this.ExplorationState >= EntityExploration.State.Discovered)
		{
			if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer == EntityVisibility.Layer.Visible || this.VisibilityLayer == EntityVisibility.Layer.Exposed)
			{
				if (this.Hiding || !base.Visible)
				{
					this.Show();
					this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
				}
			}
			else if (this.Showing || this.Visible)
			{
				this.Hide();
			}
		}
		else if (this.Showing || this.Visible)
		{
			this.Hide();
		}
	}

	/// <summary>
	/// Many handlers set Dirty only while the label is shown, so changes made while hidden are
	/// picked up by marking it dirty as it appears.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	/// <summary>
	/// Modifiers are rewound to their first layer so the next show animates from the start.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		for (int i = 0; i < this.metaModifiers.Length; i++)
		{
			this.metaModifiers[i].ResetToFirstLayer();
		}
	}

	/// <summary>
	/// Collects child components once. The container and pole targets are copied before any
	/// upscaling so RefreshModifierTargets has authored values to scale from.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
		this.planetCircleItems = this.PlanetCirclesTable.GetComponentsInChildren<PlanetCircleItem>();
		this.mainDepositItems = this.DepositsMainTable.GetComponentsInChildren<StarSystemLabelDepositItem>();
		this.secondaryDepositItems = this.DepositsSecondaryTable.GetComponentsInChildren<StarSystemLabelDepositItem>();
		this.privateNameLabelModifierAlpha = this.StarSystemNameLabel.GetComponent<AgeModifierAlpha>();
		this.privateMainContainerTargetPositionY = this.MainLinesContainer.GetComponent<LabelMetaModifier>().TargetPositionsY.ToArray();
		this.privatePoleTargetAnchorsTopOffset = this.StarPole.GetComponent<LabelMetaModifier>().TargetAnchorsTopOffset.ToArray();
	}

	/// <summary>
	/// Waits for the base Start to finish before hooking the garrison buttons' click event.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();
		this.DualGarrisonsButtons.OnClick += new Action<List<Garrison>>(this.OnGarrisonClicked);
	}

	/// <summary>
	/// CollectPresentFleets runs first because the name line's contextual icons read
	/// fightingEmpires and the garrison buttons read labeledGarrisons. The container is switched to
	/// table mode only while arranging, so the stacked lines are laid out once. Garrison,
	/// diplomacy, pirate and icon-group updates follow that arrangement.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		if (this.GameNode == null)
		{
			return;
		}
		this.CollectPresentFleets();
		this.RefreshPlanetsLine();
		this.RefreshStarSystemNameLine();
		this.RefreshPopulationAndQueueLine();
		this.RefreshDepositsLine();
		this.RefreshHomeSystemLine();
		this.RefreshRebellion();
		this.RefreshExplorationMinigame();
		this.RefreshKingOfTheHill();
		this.MainLinesContainer.IsTable = true;
		this.MainLinesContainer.StrictVisibility = true;
		this.MainLinesContainer.ArrangeChildren(false);
		this.MainLinesContainer.IsTable = false;
		this.RefreshLozengeFleetItems();
		this.RefreshDiplomacyInformation();
		this.RefreshPirateInformations();
		this.LeftContextualIconGroup.ArrangeChildren(false);
		this.RightContextualIconGroup.ArrangeChildren(false);
	}

	private void ClearColonizedStarSystems()
	{
		// Setting null first unhooks the old main system's handlers before the list is cleared.
		this.MainColonizedStarSystem = null;
		for (int i = 0; i < this.colonizedStarSystems.Count; i++)
		{
			this.colonizedStarSystems[i].OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[i].DescriptorCollectionChanged -= this.ColonizedStarSystem_DescriptorCollectionChanged;
		}
		this.colonizedStarSystems.Clear();
	}

	/// <summary>
	/// Re-reads every colonized system at the node position and hooks each one. If several are
	/// colonies, the last one read becomes the main system, since each assignment replaces the
	/// previous one through the setter. Outposts stay in the list for the colour bar but never
	/// become main. The three shared tooltips are then bound to a star system wrapper, a special
	/// node wrapper, or cleared for any other node kind.
	/// </summary>
	private void RebuildColonizedStarSystemsList()
	{
		this.ClearColonizedStarSystems();
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(this.GameNode.NodePosition);
		if (values != null)
		{
			this.colonizedStarSystems.AddRange(values);
		}
		for (int j = 0; j < this.colonizedStarSystems.Count; j++)
		{
			this.colonizedStarSystems[j].OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
			this.colonizedStarSystems[j].DescriptorCollectionChanged += this.ColonizedStarSystem_DescriptorCollectionChanged;
			if (this.colonizedStarSystems[j].State == StarSystemState.Colony)
			{
				this.MainColonizedStarSystem = this.colonizedStarSystems[j];
			}
		}
		if (this.StarSystemNode != null)
		{
			GuiStarSystem guiStarSystem = new GuiStarSystem(this.StarSystemNode, this.MainColonizedStarSystem);
			this.BindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip, guiStarSystem);
			this.BindLabelTooltip(this.PopulationCountGroup.AgeTooltip, guiStarSystem);
			this.BindLabelTooltip(this.StarTooltip, guiStarSystem);
		}
		else if (this.GameNode is SpecialNode)
		{
			GuiSpecialNode guiSpecialNode = new GuiSpecialNode(this.GameNode as SpecialNode);
			this.BindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip, guiSpecialNode);
			this.BindLabelTooltip(this.PopulationCountGroup.AgeTooltip, guiSpecialNode);
			this.BindLabelTooltip(this.StarTooltip, guiSpecialNode);
		}
		else
		{
			this.UnbindLabelTooltip(this.StarSystemNameLabel.AgeTransform.AgeTooltip);
			this.UnbindLabelTooltip(this.PopulationCountGroup.AgeTooltip);
			this.UnbindLabelTooltip(this.StarTooltip);
		}
	}

	/// <summary>
	/// Width is the rendered name width plus the label's margins and offsets, clamped to the
	/// parent's limits. It is written for the informative galaxy and constellation layers, with a
	/// left anchor of minus half the width so the name centres on the star. Example: text 90 plus
	/// 20 of margins gives 110, inside limits 60 to 200, so the anchor is -55. Both layer names
	/// must be present in the modifier's list.
	/// </summary>
	private void RebuildLabelSize()
	{
		LabelMetaModifier component = this.StarSystemNameGroup.GetComponent<LabelMetaModifier>();
		float labelWidth = this.StarSystemNameLabel.Font.ComputeTextWidth(this.GameNode.LocalizedName, this.StarSystemNameLabel.UsedSize, this.StarSystemNameLabel.ForceCaps, false) + this.StarSystemNameLabel.AgeTransform.PixelMarginLeft + this.StarSystemNameLabel.AgeTransform.PixelMarginRight + this.StarSystemNameLabel.AgeTransform.PixelOffsetLeft + this.StarSystemNameLabel.AgeTransform.PixelOffsetRight;
		labelWidth = Mathf.Clamp(labelWidth, this.Parent.RealMinimumLabelWidth, this.Parent.RealMaximumLabelWidth);
		component.TargetPositionsWidth[component.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.InformativeGalaxyLayer)] = labelWidth;
		component.TargetPositionsWidth[component.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.ConstellationLayer)] = labelWidth;
		component.TargetAnchorsLeftOffset[component.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.InformativeGalaxyLayer)] = labelWidth * -0.5f;
		component.TargetAnchorsLeftOffset[component.LayerDescriptorNames.IndexOf(StarSystemLabel.LayerDescriptorNames.ConstellationLayer)] = labelWidth * -0.5f;
		this.StarSystemNameLabel.AgeTransform.Width = labelWidth;
	}

	/// <summary>
	/// Each planet index is refreshed through the slot with the same index, so a node needs no more
	/// planets than the prefab has slots.
	/// </summary>
	private void RefreshPlanetsLine()
	{
		if (this.StarSystemNode != null && this.ExplorationState >= EntityExploration.State.Discovered)
		{
			this.PlanetCirclesTable.Visible = true;
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				this.planetCircleItems[i].Refresh(this.ExplorationState);
			}
		}
		else
		{
			this.PlanetCirclesTable.Visible = false;
		}
	}

	private void RefreshStarSystemNameLine()
	{
		this.RefreshContextualIcons();
		this.RefreshEmpireColoredBar();
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
		// The management view button is enabled only when the main colony belongs to the empire
		// the parent window is looking through.
		this.RequestManagementViewButton.Enable = (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == this.Parent.LookingEmpire);
	}

	/// <summary>
	/// Hides every icon, then re-enables them by visibility layer. Known shows the pirate mark and
	/// the portal icons. Exposed adds battle, then the first of invasion, siege, conversion or
	/// Unfallen roots that applies, in that priority. An undiscovered node or one below Known falls
	/// through to the hide-all block at the end.
	/// </summary>
	private void RefreshContextualIcons()
	{
		if (this.ExplorationState >= EntityExploration.State.Discovered && this.VisibilityLayer >= EntityVisibility.Layer.Known)
		{
			this.ContextualIconBattle.Visible = false;
			this.ContextualIconPortal.Visible = false;
			this.ContextualIconBlockedFleetPortal.Visible = false;
			this.PacificConversionButton.Visible = false;
			this.PirateMarkGroup.Visible = false;
			this.ContextualIconInvasion.Visible = false;
			this.ContextualIconSiege.Visible = false;
			if (this.VisibilityLayer >= EntityVisibility.Layer.Known)
			{
				if (this.StarSystemNode != null && this.StarSystemNode.ActivePirateMark != null)
				{
					this.PirateMarkGroup.Visible = true;
					this.failureInfos.Clear();
					float influenceCost;
					// Checks whether the player can pay to cancel the mark, filling failureInfos.
					// The tooltip shows formatted failures when there are any, otherwise the plain
					// description.
					bool enable = this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out influenceCost, this.failureInfos);
					string pirateMarkDescription = Gui.Localize("%StarSystemLabelPirateMarkDescription");
					this.PirateMarkBuyoutButton.AgeTransform.AgeTooltip.Content = ((this.failureInfos.Count > 0) ? Gui.FormatFailureInfos(pirateMarkDescription, this.failureInfos) : Gui.Localize(pirateMarkDescription));
					this.PirateMarkBuyoutButton.Enable = enable;
					// The hover area appears only when the first failure is CannotAfford.
					// RefreshEmpireNameLabel and the hover callback also react to it, so the cost
					// preview still works while the button is disabled.
					this.PirateMarkBuyoutHoverArea.AgeTransform.Visible = (this.failureInfos.Count > 0 && this.failureInfos[0].Flag == FailureFlags.CannotAfford);
					// An already interrupted mark swaps to the inverted small icon.
					StaticString imageSizeTag = (this.failureInfos.Count > 0 && this.failureInfos[0].Flag == FailureFlags.MarkAlreadyInterrupted) ? Gui.ImageSize.SmallInverted : Gui.ImageSize.Small;
					this.PirateMarkIcon.Image = Gui.GetTexture("PirateMark", imageSizeTag, null);
					// An interrupted mark has its colour animation reset. Otherwise the pulse
					// restarts only if it stopped and the button is not hovered, because hovering
					// holds the icon at its end colour.
					if (this.StarSystemNode.ActivePirateMark.HasBeenInterrupted)
					{
						this.PirateMarkIconColorModifier.ResetAndUpdate();
					}
					else if (!this.PirateMarkIconColorModifier.IsRunning && !this.PirateMarkBuyoutButton.Hovered)
					{
						this.PirateMarkIconColorModifier.StartAnimation();
					}
				}
				this.ContextualIconPortal.Visible = this.CanShowPortal;
				this.ContextualIconBlockedFleetPortal.Visible = this.CanShowBlockedFleetPortal;
			}
			if (this.VisibilityLayer >= EntityVisibility.Layer.Exposed)
			{
				this.ContextualIconBattle.Visible = (this.fightingEmpires.Count > 0);
				if (this.MainColonizedStarSystem != null)
				{
					if (this.MainColonizedStarSystem.IsBeingInvaded)
					{
						this.ContextualIconInvasion.Visible = true;
						IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
						// The repository picks the ground battle shown in the tooltip. Assigning
						// it through the setter moves the battle event handlers; with no candidate
						// the tooltip class and target are cleared.
						this.CurrentGroundBattle = groundBattleRepositoryService.GetBestCandidateOnSystem(this.MainColonizedStarSystem);
						if (this.CurrentGroundBattle != null)
						{
							this.ContextualIconInvasion.AgeTooltip.Class = "GroundBattle";
							this.ContextualIconInvasion.AgeTooltip.Target = new GuiGroundBattle(this.CurrentGroundBattle);
						}
						else
						{
							this.ContextualIconInvasion.AgeTooltip.Class = string.Empty;
							this.ContextualIconInvasion.AgeTooltip.Target = null;
						}
					}
					else if (this.MainColonizedStarSystem.IsUnderSiege)
					{
						this.ContextualIconSiege.Visible = true;
						// Stock and maximum are rounded, and net is floored and then capped at the
						// stock. Example: stock 40.4 gives 40, net 55.9 gives 55 and is capped to
						// 40. Manpower of docked fleets owned by the colony's empire is summed,
						// and the with-fleets text is used only when the truncated sum is above
						// zero.
						int manpowerStock = (int)Math.Round((double)this.MainColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock));
						int maximumManpower = (int)Math.Round((double)this.MainColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower));
						int netManpower = (int)Math.Floor((double)this.MainColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower));
						netManpower = Math.Min(netManpower, manpowerStock);
						float dockedFleetManpower = 0f;
						for (int i = 0; i < this.MainColonizedStarSystem.Node.DockedEntities.Count; i++)
						{
							Fleet fleet = this.MainColonizedStarSystem.Node.DockedEntities[i];
							if (fleet != null && fleet.Empire == this.MainColonizedStarSystem.Empire)
							{
								dockedFleetManpower += fleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
							}
						}
						int wholeFleetManpower = (int)dockedFleetManpower;
						if (wholeFleetManpower > 0)
						{
							this.ContextualIconSiege.AgeTooltip.Content = Gui.Localize("%StarSystemLabelUnderSiegeWithFleetsDescription", new object[]
							{
								manpowerStock,
								maximumManpower,
								netManpower,
								wholeFleetManpower
							});
						}
						else
						{
							this.ContextualIconSiege.AgeTooltip.Content = Gui.Localize("%StarSystemLabelUnderSiegeDescription", new object[]
							{
								manpowerStock,
								maximumManpower,
								netManpower
							});
						}
					}
					else if (this.MainColonizedStarSystem.IsBeingConverted)
					{
						this.PacificConversionButton.Visible = true;
						IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
						Game.AssertNotNull(playerControllerRepositoryService);
						Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
						// Progress and gain are measured toward the empire whose system influences
						// this colony, and that empire's affinity picks the Unfallen wording.
						float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
						float influenceConversionGain = DepartmentOfTheInterior.GetInfluenceConversionGain(this.MainColonizedStarSystem, this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
						bool isUnfallen = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayUnfallen;
						DepartmentOfTheTreasury departmentOfTheTreasury = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.GetAgency<DepartmentOfTheTreasury>();
						this.failureInfos.Clear();
						float buyoutCost;
						// The buyout check uses the influencing empire's treasury, not the
						// player's.
						bool enable = departmentOfTheTreasury.CanBuyout(this.MainColonizedStarSystem, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out buyoutCost, this.failureInfos);
						this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.Localize(isUnfallen ? "%StarSystemLabelPacificConversionUnfallenDescription" : "%StarSystemLabelPacificConversionDescription", new object[]
						{
							influenceConversionProgress.ToString(0, true, false),
							influenceConversionGain.ToString(0, true, true)
						});
						// Only when the influencing empire is the active player's empire does the
						// button follow CanBuyout, and only then is the buyout cost line appended.
						// The cost is rounded up; when buying out is not allowed, the line becomes
						// the failure list or, with no failures, the same text in the warning
						// colour.
						if (this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Index != empire.Index)
						{
							this.PacificConversionButton.Enable = false;
						}
						else
						{
							this.PacificConversionButton.Enable = enable;
							this.PacificConversionButton.AgeTransform.AgeTooltip.Content += "\n";
							string buyoutDescription = Gui.Localize("%StarSystemLabelSystemBuyoutDescription", new object[]
							{
								Mathf.Ceil(buyoutCost)
							});
							if (!enable)
							{
								if (this.failureInfos.Count > 0)
								{
									buyoutDescription = Gui.FormatFailureInfos(string.Empty, this.failureInfos);
								}
								else
								{
									buyoutDescription = Gui.ColorizeText(buyoutDescription, "#E73C3C#");
								}
							}
							this.PacificConversionButton.AgeTransform.AgeTooltip.Content += buyoutDescription;
						}
						// Without the capture-by-influence ability toward the owner, the button is
						// disabled and the whole tooltip is wrapped in a CannotDoThisWhenAtWar
						// failure, overriding the state set above.
						if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(Gui.PlayerEmpire, this.MainColonizedStarSystem.Empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
						{
							this.PacificConversionButton.Enable = false;
							this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(this.PacificConversionButton.AgeTransform.AgeTooltip.Content, FailureFlags.CannotDoThisWhenAtWar, null, null, null);
						}
					}
					else if (this.MainColonizedStarSystem.Empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayUnfallen)
					{
						IInfluenceService influenceService = Services.GetService<IInfluenceService>();
						Game.AssertNotNull(influenceService);
						ColonizedStarSystem colonizedStarSystem;
						if (influenceService.TryGetInfluence(this.GameNode.GalaxyPosition, out colonizedStarSystem, true) && colonizedStarSystem.Empire.Index != this.MainColonizedStarSystem.Empire.Index)
						{
							this.PacificConversionButton.Visible = true;
							this.PacificConversionButton.Enable = false;
							bool isInfluencerUnfallen = colonizedStarSystem.Empire.Faction.Affinity.Name == FactionTrait.AffinityGameplayUnfallen;
							this.PacificConversionButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize(isInfluencerUnfallen ? "%StarSystemLabelPacificConversionUnfallenDescription" : "%StarSystemLabelPacificConversionDescription", new object[]
							{
								"-",
								"-"
							}), FailureFlags.CannotConvertRoots, null, null, null);
						}
					}
				}
			}
			return;
		}
		this.ContextualIconBattle.Visible = false;
		this.ContextualIconPortal.Visible = false;
		this.ContextualIconBlockedFleetPortal.Visible = false;
		this.PacificConversionButton.Visible = false;
		this.PirateMarkGroup.Visible = false;
		this.ContextualIconInvasion.Visible = false;
		this.ContextualIconSiege.Visible = false;
	}

	/// <summary>
	/// Remembers whether the pirate group was visible before. When it becomes visible on this
	/// refresh, the current layer is reapplied so its modifier takes the layer's values.
	/// </summary>
	private void RefreshPirateInformations()
	{
		bool visible = this.PirateGroup.AgeTransform.Visible;
		this.PirateGroup.AgeTransform.Visible = this.CanShowPirateLairGroup;
		if (this.PirateGroup.AgeTransform.Visible)
		{
			GuiStarSystem guiStarSystem = new GuiStarSystem(this.StarSystemNode, this.MainColonizedStarSystem);
			this.BindLabelTooltip(this.PirateGroup.AgeTransform.AgeTooltip, guiStarSystem);
		}
		this.PirateGroup.Refresh();
		if (!visible && this.CanShowPirateLairGroup)
		{
			this.OnLayerDescriptorChanged(this.Parent.CurrentLayerDescriptor);
		}
	}

	/// <summary>
	/// Called at turn begin to advance only the pirate timer, without a full refresh.
	/// </summary>
	private void RefreshPirateFleetTimerLabel()
	{
		if (this.CanShowPirateLairGroup)
		{
			this.PirateGroup.RefreshTimerLabel();
		}
	}

	/// <summary>
	/// Collects one colour per outpost or colony at the node, with the player's empire inserted
	/// first. A discovered node with at most one colour and no main colony gets a neutral bar
	/// added. Example: one enemy outpost only gives [enemy, neutral]; no systems gives [neutral].
	/// An undiscovered node shows only the unknown colour.
	/// </summary>
	private void RefreshEmpireColoredBar()
	{
		this.EmpireColoredBarsTable.Visible = true;
		List<Color> empireColors = new List<Color>();
		if (this.ExplorationState >= EntityExploration.State.Discovered)
		{
			for (int i = 0; i < this.colonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
				if (colonizedStarSystem.State == StarSystemState.Outpost || colonizedStarSystem.State == StarSystemState.Colony)
				{
					if (colonizedStarSystem.Empire == Gui.PlayerEmpire)
					{
						empireColors.Insert(0, colonizedStarSystem.Empire.Color);
					}
					else
					{
						empireColors.Add(colonizedStarSystem.Empire.Color);
					}
				}
			}
			if (empireColors.Count <= 1 && this.MainColonizedStarSystem == null)
			{
				empireColors.Add(Gui.GetColor("StarSystemEmpireNeutral", false));
			}
		}
		else
		{
			empireColors.Add(Gui.GetColor("StarSystemEmpireUnknown", false));
		}
		// ReserveChildren makes sure enough bars exist. The bars that are used get full alpha and
		// their colour, and any extra bars kept from an earlier refresh are faded to zero and the
		// table's position is marked dirty.
		this.EmpireColoredBarsTable.ReserveChildren(empireColors.Count, this.EmpireColoredBarPrefab, "EmpireColoredBar");
		for (int j = 0; j < empireColors.Count; j++)
		{
			this.EmpireColoredBarsTable.Children[j].Alpha = 1f;
			AgePrimitiveImage component = this.EmpireColoredBarsTable.Children[j].GetComponent<AgePrimitiveImage>();
			if (component != null)
			{
				component.TintColor = empireColors[j];
			}
		}
		for (int k = empireColors.Count; k < this.EmpireColoredBarsTable.Children.Count; k++)
		{
			this.EmpireColoredBarsTable.Children[k].Alpha = 0f;
			this.EmpireColoredBarsTable.DirtyPosition = true;
		}
	}

	/// <summary>
	/// The name line doubles as a preview. Hovering the conversion button shows the conversion
	/// progress. Hovering the pirate mark button or its area shows the rounded-up cancel cost,
	/// wrapped in colour markup when the player cannot cancel, followed by the [dustColored] tag.
	/// An undiscovered node shows "???".
	/// </summary>
	private void RefreshEmpireNameLabel()
	{
		if (this.ExplorationState >= EntityExploration.State.Discovered)
		{
			if (this.PacificConversionButton.Hovered && this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.IsBeingConverted)
			{
				float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
				this.StarSystemNameLabel.Text = influenceConversionProgress.ToString(0, true, false);
			}
			else if ((this.PirateMarkBuyoutButton.Hovered || this.PirateMarkBuyoutHoverArea.Hovered) && this.StarSystemNode.ActivePirateMark != null)
			{
				float value;
				bool canCancelMark = this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out value, null);
				string cancelCostText = Gui.FormatAmount(Mathf.Ceil(value), true, false, false);
				if (!canCancelMark)
				{
					cancelCostText = "#E73C3C#" + cancelCostText + "#REVERT#";
				}
				this.StarSystemNameLabel.Text = cancelCostText + "[dustColored]";
			}
			else
			{
				this.StarSystemNameLabel.Text = this.GameNode.LocalizedName;
			}
		}
		else
		{
			this.StarSystemNameLabel.Text = "???";
		}
		this.StarSystemNameLabel.AgeTransform.CenterOnParentHorizontally();
		this.StarSystemNameLabel.AgeTransform.CenterOnParentVertically();
	}

	/// <summary>
	/// Chooses the name background and level frame. A conversion hover shows the influencing
	/// empire's progress gauge on a neutral background. A pirate hover tints the background with
	/// the pirate colour and returns early. Otherwise the owner colour is used, with the frame
	/// looked up by level. A special node under influence takes the influencer's colour. Every
	/// other case falls back to the neutral look.
	/// </summary>
	private void RefreshSystemLevelFrame()
	{
		if (this.ExplorationState >= EntityExploration.State.Discovered)
		{
			if (this.MainColonizedStarSystem != null)
			{
				if (this.PacificConversionButton.Hovered && this.MainColonizedStarSystem.IsBeingConverted)
				{
					this.StarSystemNameLevelFrame.Visible = false;
					this.StarSystemNameBackground.TintColor = Gui.GetColor(StarSystemLabel.StarSystemNameBackgroundNeutralColorName, false);
					float influenceConversionProgress = this.MainColonizedStarSystem.GetInfluenceConversionProgress(this.MainColonizedStarSystem.SystemWhichInfluences.Empire);
					this.PacificConversionGauge.Visible = (influenceConversionProgress > 0f);
					this.PacificConversionGauge.TintColor = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Color;
					// Progress is read as a fraction, so 0.35 fills the gauge to 35 percent.
					this.PacificConversionGauge.AgeTransform.PercentRight = influenceConversionProgress * 100f;
				}
				else
				{
					if (this.PirateMarkBuyoutButton.Hovered || this.PirateMarkBuyoutHoverArea.Hovered)
					{
						if (this.StarSystemNode.ActivePirateMark != null)
						{
							this.StarSystemNameLevelFrame.Visible = false;
							this.StarSystemNameBackground.TintColor = this.pirateService.PirateEmpire.Color;
							return;
						}
					}
					this.PacificConversionGauge.Visible = false;
					this.StarSystemNameBackground.TintColor = this.MainColonizedStarSystem.Empire.Color;
					this.StarSystemNameLevelFrame.TintColor = this.MainColonizedStarSystem.Empire.Color;
					// The element name is the runtime type name followed by SystemLevel and the
					// level, for example SystemLevel2 appended to this label's type name. Its
					// alpha sets the background opacity, and its small icon, when present, becomes
					// the frame. A missing element only logs an error and leaves the frame as it
					// was.
					ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(base.GetType().ToString() + "SystemLevel" + this.MainColonizedStarSystem.Level);
					if (extendedGuiElement != null)
					{
						this.StarSystemNameBackground.AgeTransform.Alpha = extendedGuiElement.Color.a;
						if (!string.IsNullOrEmpty(extendedGuiElement.Icons[Gui.ImageSize.Small]))
						{
							this.StarSystemNameLevelFrame.Visible = true;
							this.StarSystemNameLevelFrame.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
						}
						else
						{
							this.StarSystemNameLevelFrame.Visible = false;
							this.StarSystemNameLevelFrame.Image = null;
						}
					}
					else
					{
						Gui.LogError("Missing Gui Element for : " + base.GetType().ToString() + "SystemLevel" + this.MainColonizedStarSystem.Level);
					}
				}
				return;
			}
			if (this.GameNode is SpecialNode && this.GameNode.SystemWhichInfluences != null)
			{
				this.StarSystemNameBackground.TintColor = this.GameNode.SystemWhichInfluences.Empire.Color;
				// Special nodes and the neutral fallback take background opacity from the level 0
				// colour entry.
				this.StarSystemNameBackground.AgeTransform.Alpha = Gui.GetColor(base.GetType().ToString() + "SystemLevel0", false).a;
				this.StarSystemNameLevelFrame.Visible = false;
				this.StarSystemNameLevelFrame.Image = null;
				this.PacificConversionGauge.Visible = false;
				return;
			}
		}
		this.StarSystemNameBackground.TintColor = Gui.GetColor(StarSystemLabel.StarSystemNameBackgroundNeutralColorName, false);
		this.StarSystemNameBackground.AgeTransform.Alpha = Gui.GetColor(base.GetType().ToString() + "SystemLevel0", false).a;
		this.StarSystemNameLevelFrame.Visible = false;
		this.StarSystemNameLevelFrame.Image = null;
		this.PacificConversionGauge.Visible = false;
	}

	private void RefreshPopulationAndQueueLine()
	{
		// Needs at least Visited exploration and a main colony that is not a pirate lair. An
		// exploited system shows its mothership's population instead of its own.
		if (this.ExplorationState >= EntityExploration.State.Visited && this.MainColonizedStarSystem != null && !(this.MainColonizedStarSystem is PirateLair))
		{
			this.PopulationAndQueueLine.Visible = true;
			this.PopulationCountGroup.Visible = true;
			if (this.MainColonizedStarSystem is ExploitedStarSystem)
			{
				this.PopulationCountLabel.Text = (this.MainColonizedStarSystem as ExploitedStarSystem).Mothership.PopulationCount.ToString();
			}
			else
			{
				this.PopulationCountLabel.Text = this.MainColonizedStarSystem.PopulationCount.ToString();
			}
			// The population text is centred in its group, shifted right by 6 pixels scaled with
			// the upscale factor.
			this.PopulationCountLabel.AgeTransform.X = 6f * AgeUtils.CurrentUpscaleFactor() + this.PopulationCountGroup.Width * 0.5f - this.PopulationCountLabel.AgeTransform.Width * 0.5f;
			this.PopulationCountLabel.AgeTransform.Y = this.PopulationCountGroup.Height * 0.5f - this.PopulationCountLabel.AgeTransform.Height * 0.5f;
			// The queue is shown only to the looking empire that owns the colony. The first queued
			// construction gives the icon, the tooltip and the remaining turns. A colonized planet
			// target is used as the tooltip context when the construction context carries one.
			if (this.MainColonizedStarSystem.Empire == this.Parent.LookingEmpire && this.MainConstructionQueue != null)
			{
				this.QueuedConstructionGroup.Visible = true;
				Construction construction = this.MainConstructionQueue.Peek();
				if (construction != null)
				{
					this.NoConstructionCross.Visible = false;
					this.SubConstructionGroup.Visible = true;
					IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(construction.ConstructibleElement);
					guiConstructible.Construction = construction;
					this.ConstructionImage.Image = guiConstructible.GetImage(Gui.ImageSize.Small);
					this.QueuedConstructionGroup.AgeTooltip.Class = guiConstructible.TooltipClass;
					this.QueuedConstructionGroup.AgeTooltip.Content = guiConstructible.Name;
					this.QueuedConstructionGroup.AgeTooltip.Target = guiConstructible;
					this.QueuedConstructionGroup.AgeTooltip.Anchor = null;
					this.QueuedConstructionGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.MouseCursor;
					CustomSerializableConstructionContext customSerializableConstructionContext = construction.ConstructionContext as CustomSerializableConstructionContext;
					if (customSerializableConstructionContext != null && customSerializableConstructionContext.Target is ColonizedPlanet)
					{
						this.QueuedConstructionGroup.AgeTooltip.Context = customSerializableConstructionContext.Target;
					}
					else
					{
						this.QueuedConstructionGroup.AgeTooltip.Context = construction.ConstructionContext;
					}
					int remainingTurns;
					float worstStock;
					float worstCost;
					bool checkPrerequisites;
					List<IStock> stocks = new List<IStock>();
					// Remaining turns come from the owner's stocks for this construction; the
					// other outputs are not used here.
					DepartmentOfTheTreasury.GetRemainingTurns(this.MainColonizedStarSystem.Empire, construction.ConstructionContext, construction.ConstructibleElement, construction.ConstructibleElement, construction, stocks, out remainingTurns, out worstStock, out worstCost, out checkPrerequisites, ConstructionFlags.PrerequisiteAsArray);
					this.ConstructionTurnsLabel.Text = ConstructionLine.FormatNumberOfTurns(remainingTurns);
					// The turns text is centred in the space to the right of the construction
					// image.
					this.ConstructionTurnsLabel.AgeTransform.X = this.ConstructionImage.AgeTransform.Width + (this.SubConstructionGroup.Width - this.ConstructionImage.AgeTransform.Width) * 0.5f - this.ConstructionTurnsLabel.AgeTransform.Width * 0.5f;
					this.ConstructionTurnsLabel.AgeTransform.Y = this.QueuedConstructionGroup.Height * 0.5f - this.ConstructionTurnsLabel.AgeTransform.Height * 0.5f;
				}
				else
				{
					this.NoConstructionCross.Visible = true;
					this.SubConstructionGroup.Visible = false;
					this.QueuedConstructionGroup.AgeTooltip.Content = "%StarSystemLabelNoConstructionDescription";
					this.QueuedConstructionGroup.AgeTooltip.Class = string.Empty;
					this.QueuedConstructionGroup.AgeTooltip.Anchor = this.QueuedConstructionGroup;
					this.QueuedConstructionGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.MaximumDisplayArea;
				}
			}
			else
			{
				this.QueuedConstructionGroup.Visible = false;
			}
			this.MinorRelationPraiseGroup.Visible = false;
			this.MinorRelationQuestStartedGroup.Visible = false;
			// For minor empires the praise icon appears while the praise effect is active and
			// starts pulsing in its last turn. The quest icon appears when any in-progress
			// minor-faction quest of the player has this empire as its context.
			if (this.MainColonizedStarSystem.Empire is MinorEmpire)
			{
				DepartmentOfDevelopment departmentOfDevelopment = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
				for (int i = 0; i < departmentOfDevelopment.ActiveTemporaryEffects.Count; i++)
				{
					TemporaryEffect temporaryEffect = departmentOfDevelopment.ActiveTemporaryEffects[i];
					if (temporaryEffect.Definition.Name == MinorFactionDiplomacyModalWindow.MinorRelationWithMajorPraise)
					{
						this.MinorRelationPraiseGroup.Visible = true;
						this.MinorRelationPraiseGroup.AgeTooltip.Content = Gui.Localize(Gui.GetDescription(temporaryEffect.Definition.Name), new object[]
						{
							temporaryEffect.RemainingTurns
						});
						if (temporaryEffect.RemainingTurns <= 1)
						{
							if (!this.MinorRelationPraiseIcon.ModifiersRunning)
							{
								this.MinorRelationPraiseIcon.StartAllModifiers(true, false);
							}
						}
						else
						{
							this.MinorRelationPraiseIcon.ResetAllModifiers(true, false, true);
						}
					}
				}
				if (this.Parent.PlayerDepartmentOfInternalAffairs != null)
				{
					ReadOnlyCollection<Quest> readOnlyCollection = this.Parent.PlayerDepartmentOfInternalAffairs.QuestJournal.Read(QuestState.InProgress);
					for (int j = 0; j < readOnlyCollection.Count; j++)
					{
						Quest quest = readOnlyCollection[j];
						GameEntityGUID contextGUID = quest.ContextGUID;
						if (quest.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction && contextGUID == this.MainColonizedStarSystem.Empire.GUID)
						{
							this.MinorRelationQuestStartedGroup.Visible = true;
							break;
						}
					}
				}
			}
			this.PopulationAndQueueContainer.StrictVisibility = true;
			this.PopulationAndQueueContainer.ArrangeChildren(false);
			this.PopulationAndQueueContainer.CenterOnParentHorizontally();
		}
		else
		{
			this.PopulationAndQueueLine.Visible = false;
		}
	}

	/// <summary>
	/// Rebellion status is shown only for colonies of the player's empire, compared by index.
	/// </summary>
	private void RefreshRebellion()
	{
		bool isPlayerSystem = this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire.Index == Gui.PlayerEmpire.Index;
		this.RebellionGroup.RebellionStatusGroup.Visible = isPlayerSystem;
		if (isPlayerSystem)
		{
			this.RebellionGroup.Refresh(this.MainColonizedStarSystem);
		}
	}

	/// <summary>
	/// Returns quietly when the winner group is not assigned. The first exploration objective on
	/// the node is used. The winner child is instantiated once, and the modifiers are gathered
	/// again so it follows layer changes.
	/// </summary>
	private void RefreshExplorationMinigame()
	{
		if (this.ExplorationWinnerGroup == null)
		{
			return;
		}
		if (!this.GameNode.ContainsMinigameObjectiveType<ExplorationMinigameObjective>())
		{
			this.ExplorationWinnerGroup.Visible = false;
			return;
		}
		ExplorationMinigameObjective explorationMinigameObjective = null;
		ReadOnlyCollection<MinigameObjective> relatedMinigameObjectives = this.GameNode.RelatedMinigameObjectives;
		for (int i = 0; i < relatedMinigameObjectives.Count; i++)
		{
			explorationMinigameObjective = (relatedMinigameObjectives[i] as ExplorationMinigameObjective);
			if (explorationMinigameObjective != null)
			{
				break;
			}
		}
		StarSystemLabelExplorationWinner starSystemLabelExplorationWinner;
		if (this.ExplorationWinnerGroup.Children.Count == 0)
		{
			starSystemLabelExplorationWinner = this.ExplorationWinnerGroup.InstantiateChild<StarSystemLabelExplorationWinner>(this.ExplorationWinnerPrefab, "Child");
			this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
		}
		else
		{
			starSystemLabelExplorationWinner = this.ExplorationWinnerGroup.Children[0].GetComponent<StarSystemLabelExplorationWinner>();
		}
		starSystemLabelExplorationWinner.Refresh(explorationMinigameObjective);
		this.ExplorationWinnerGroup.Visible = true;
	}

	/// <summary>
	/// Builds one row per objective and team pair. Example: two objectives with two teams each give
	/// four rows. RefreshChildrenIList then calls RefreshKingOfTheHillScoreLine for each reserved
	/// row.
	/// </summary>
	private void RefreshKingOfTheHill()
	{
		if (!this.GameNode.ContainsMinigameObjectiveType<KingOfTheHillMinigameObjective>())
		{
			this.KingOfTheHillTable.Visible = false;
			return;
		}
		this.KingOfTheHillTable.Visible = true;
		List<KeyValuePair<KingOfTheHillMinigameObjective, StaticString>> scoreLines = new List<KeyValuePair<KingOfTheHillMinigameObjective, StaticString>>();
		for (int i = 0; i < this.GameNode.RelatedMinigameObjectives.Count; i++)
		{
			KingOfTheHillMinigameObjective kingOfTheHillMinigameObjective = this.GameNode.RelatedMinigameObjectives[i] as KingOfTheHillMinigameObjective;
			if (kingOfTheHillMinigameObjective != null)
			{
				foreach (KeyValuePair<StaticString, float> teamScore in kingOfTheHillMinigameObjective.ScoreByTeam)
				{
					scoreLines.Add(new KeyValuePair<KingOfTheHillMinigameObjective, StaticString>(kingOfTheHillMinigameObjective, teamScore.Key));
				}
			}
		}
		this.KingOfTheHillTable.ReserveChildren(scoreLines.Count, this.KingOfTheHillScoreLinePrefab, "KingOfTheHillScoreLine");
		this.KingOfTheHillTable.RefreshChildrenIList<KeyValuePair<KingOfTheHillMinigameObjective, StaticString>>(scoreLines, new AgeTransform.RefreshTableItem<KeyValuePair<KingOfTheHillMinigameObjective, StaticString>>(this.RefreshKingOfTheHillScoreLine));
		this.KingOfTheHillTable.ArrangeChildren(false);
	}

	private void RefreshKingOfTheHillScoreLine(AgeTransform tableItem, KeyValuePair<KingOfTheHillMinigameObjective, StaticString> kvp, int index)
	{
		KingOfTheHillScoreLine component = tableItem.GetComponent<KingOfTheHillScoreLine>();
		if (component != null)
		{
			component.Refresh(kvp.Key, kvp.Value);
		}
	}

	private void RefreshDepositsLine()
	{
		if (this.StarSystemNode != null && this.ExplorationState >= EntityExploration.State.Visited)
		{
			// Deposits are made unique by definition name across all planets, keeping the first
			// seen. Every slot is unbound first so a shorter list leaves no stale items.
			List<ResourceDeposit> uniqueDeposits = new List<ResourceDeposit>();
			for (int i = 0; i < this.StarSystemNode.Planets.Count; i++)
			{
				Planet planet = this.StarSystemNode.Planets[i];
				int j = 0;
				while (j < planet.ResourceDeposits.Count)
				{
					if (!uniqueDeposits.Any((ResourceDeposit match) => match.Definition.Name == planet.ResourceDeposits[j].Definition.Name))
					{
						uniqueDeposits.Add(planet.ResourceDeposits[j]);
					}
					j++;
				}
			}
			for (int k = 0; k < this.mainDepositItems.Length; k++)
			{
				this.mainDepositItems[k].Unbind();
			}
			for (int l = 0; l < this.secondaryDepositItems.Length; l++)
			{
				this.secondaryDepositItems[l].Unbind();
			}
			this.DepositsMainLine.Visible = false;
			this.DepositsSecondaryLine.Visible = false;
			if (uniqueDeposits.Count > 0)
			{
				this.DepositsMainLine.Visible = true;
				// Main slots take the first deposits, and any overflow goes to the secondary slots
				// up to their count. Example: 3 main and 2 secondary slots with 6 unique deposits
				// show 3 and 2, and the sixth is not shown. The owner empire is passed only when
				// the node has a main colony.
				int mainCount = Mathf.Min(this.mainDepositItems.Length, uniqueDeposits.Count);
				for (int m = 0; m < mainCount; m++)
				{
					GuiResourceDepositGroup guiResourceDepositGroup;
					if (this.MainColonizedStarSystem != null)
					{
						guiResourceDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, uniqueDeposits[m].Definition, this.MainColonizedStarSystem.Empire);
					}
					else
					{
						guiResourceDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, uniqueDeposits[m].Definition, null);
					}
					this.mainDepositItems[m].Bind(this.StarSystemNode, guiResourceDepositGroup);
				}
				this.DepositsMainTable.StrictVisibility = true;
				this.DepositsMainTable.ArrangeChildren(false);
				this.DepositsMainTable.CenterOnParentHorizontally();
			}
			if (uniqueDeposits.Count > this.mainDepositItems.Length)
			{
				this.DepositsSecondaryLine.Visible = true;
				int secondaryCount = Mathf.Min(this.secondaryDepositItems.Length, uniqueDeposits.Count - this.mainDepositItems.Length);
				for (int n = 0; n < secondaryCount; n++)
				{
					GuiResourceDepositGroup guiResourceDepositGroup;
					if (this.MainColonizedStarSystem != null)
					{
						guiResourceDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, uniqueDeposits[this.mainDepositItems.Length + n].Definition, this.MainColonizedStarSystem.Empire);
					}
					else
					{
						guiResourceDepositGroup = new GuiResourceDepositGroup(this.StarSystemNode, uniqueDeposits[this.mainDepositItems.Length + n].Definition, null);
					}
					this.secondaryDepositItems[n].Bind(this.StarSystemNode, guiResourceDepositGroup);
				}
				this.DepositsSecondaryTable.StrictVisibility = true;
				this.DepositsSecondaryTable.ArrangeChildren(false);
				this.DepositsSecondaryTable.CenterOnParentHorizontally();
			}
		}
		else
		{
			this.DepositsMainLine.Visible = false;
			this.DepositsSecondaryLine.Visible = false;
		}
	}

	private void RefreshHomeSystemLine()
	{
		// Every icon starts hidden. The line becomes visible as soon as any one of them applies,
		// and the table is arranged and centred only in that case.
		this.HomeAndTradingLine.Visible = false;
		this.HomeSystemIconGroup.Visible = false;
		this.AcademyIconGroup.Visible = false;
		this.MarketplaceIconGroup.Visible = false;
		this.TradingCompanyIconGroup.Visible = false;
		this.DecayingSystemGroup.Visible = false;
		this.GoldenAgeIconGroup.Visible = false;
		if (this.ExplorationState >= EntityExploration.State.Visited)
		{
			if (this.StarSystemNode != null)
			{
				if (this.StarSystemNode.IsMajorHomeSystem)
				{
					this.HomeAndTradingLine.Visible = true;
					this.HomeSystemIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null)
					{
						this.HomeSystemIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.HomeSystemIcon.TintColor = Color.white;
					}
				}
				// The academy is recognised by the UniqueStarSystemAcademy tag on the node's
				// simulation object. Like the marketplace, it takes the owner's colour only for a
				// major empire and is white otherwise.
				if (this.StarSystemNode.SimulationObject.Tags.Contains("UniqueStarSystemAcademy"))
				{
					this.HomeAndTradingLine.Visible = true;
					this.AcademyIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MajorEmpire)
					{
						this.AcademyIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.AcademyIcon.TintColor = Color.white;
					}
				}
				IEternalImprovementManagementService eternalImprovementManagementService = Services.GetService<IEternalImprovementManagementService>();
				if (eternalImprovementManagementService.IsMarketplaceBuiltOnSystem(this.StarSystemNode))
				{
					this.HomeAndTradingLine.Visible = true;
					this.MarketplaceIconGroup.Visible = true;
					if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire is MajorEmpire)
					{
						this.MarketplaceIcon.TintColor = this.MainColonizedStarSystem.Empire.Color;
					}
					else
					{
						this.MarketplaceIcon.TintColor = Color.white;
					}
				}
				if (this.StarSystemNode.DecayingSystem != null)
				{
					this.HomeAndTradingLine.Visible = true;
					this.DecayingSystemGroup.Visible = true;
					ColonizedStarSystem decayingSystem = this.StarSystemNode.DecayingSystem;
					int turnsUntilDecayIsOver = decayingSystem.TurnsUntilDecayIsOver;
					int populationCount = decayingSystem.PopulationCount;
					int destructibleImprovementsCount = decayingSystem.GetDestructibleImprovementsCount();
					Empire empireWhoCausedDecay = decayingSystem.EmpireWhoCausedDecay;
					Empire displayedEmpireWhoCausedDecay = decayingSystem.DisplayedEmpireWhoCausedDecay;
					Empire empire = decayingSystem.Empire;
					// When the real cause of decay differs from the displayed one, the player sees
					// the camouflage text if the player's empire caused it, and the pirate text
					// otherwise. The remaining branches pick the text from the real causer:
					// mothership owners, then pirate empires, then empires that can root systems,
					// then the base text.
					if (empireWhoCausedDecay != null && displayedEmpireWhoCausedDecay != null && empireWhoCausedDecay != displayedEmpireWhoCausedDecay)
					{
						if (empireWhoCausedDecay == Gui.PlayerEmpire)
						{
							this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemCamouflageDescription", new object[]
							{
								turnsUntilDecayIsOver,
								populationCount,
								destructibleImprovementsCount
							});
						}
						else
						{
							this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemPiratesDescription", new object[]
							{
								turnsUntilDecayIsOver,
								populationCount,
								destructibleImprovementsCount
							});
						}
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay.HasMotherships)
					{
						string leaderName = Gui.GuiWrapperProviderService.GetGuiEmpire(empireWhoCausedDecay).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemVampirilisDescription", new object[]
						{
							leaderName,
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay is PirateEmpire)
					{
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemPiratesDescription", new object[]
						{
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else if (empireWhoCausedDecay != null && empireWhoCausedDecay.CanRootSystems)
					{
						string leaderName = Gui.GuiWrapperProviderService.GetGuiEmpire(empireWhoCausedDecay).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemUnfallenDescription", new object[]
						{
							leaderName,
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
					else
					{
						this.DecayingSystemGroup.AgeTooltip.Content = Gui.Localize("%StarSystemLabelDecayingSystemBaseDescription", new object[]
						{
							turnsUntilDecayIsOver,
							populationCount,
							destructibleImprovementsCount
						});
					}
				}
			}
			if (this.MainColonizedStarSystem != null)
			{
				DepartmentOfCommerce departmentOfCommerce = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfCommerce>();
				if (departmentOfCommerce != null)
				{
					TradingCompany tradingCompanyAtNodePosition = departmentOfCommerce.GetTradingCompanyAtNodePosition(this.GameNode.NodePosition);
					TradingCompanyStructure tradingCompanySubsidiaryAtNodePosition = departmentOfCommerce.GetTradingCompanySubsidiaryAtNodePosition(this.GameNode.NodePosition);
					// A headquarters at this position takes precedence over a subsidiary.
					if (tradingCompanyAtNodePosition != null)
					{
						GuiTradingCompany guiTradingCompany = new GuiTradingCompany(tradingCompanyAtNodePosition);
						this.HomeAndTradingLine.Visible = true;
						this.TradingCompanyIconGroup.Visible = true;
						this.TradingCompanyIcon.Image = Gui.GetTexture("TradingCompanyHeadquarter", Gui.ImageSize.Small, null);
						AgeTooltip ageTooltip = this.TradingCompanyIconGroup.AgeTooltip;
						if (ageTooltip != null)
						{
							ageTooltip.Class = guiTradingCompany.TooltipClass;
							ageTooltip.Content = guiTradingCompany.Name;
							ageTooltip.Target = guiTradingCompany;
							ageTooltip.Context = this.MainColonizedStarSystem;
						}
					}
					else if (tradingCompanySubsidiaryAtNodePosition != null)
					{
						this.HomeAndTradingLine.Visible = true;
						this.TradingCompanyIconGroup.Visible = true;
						this.TradingCompanyIcon.Image = Gui.GetTexture("TradingCompanySubsidiary", Gui.ImageSize.Small, null);
						AgeTooltip ageTooltip = this.TradingCompanyIconGroup.AgeTooltip;
						if (ageTooltip != null)
						{
							ageTooltip.Class = "Simple";
							ageTooltip.Content = Gui.GetLocalizedDescription("TradingCompanySubsidiary");
							ageTooltip.Target = null;
							ageTooltip.Context = null;
						}
					}
				}
				// The golden age icon is shown only on the player's own colonies. Its tooltip is
				// bound to the golden age effect, and the icon pulses in the effect's last turn.
				if (this.MainColonizedStarSystem.IsUnderGoldenAge && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
				{
					this.HomeAndTradingLine.Visible = true;
					this.GoldenAgeIconGroup.Visible = true;
					DepartmentOfDevelopment departmentOfDevelopment = this.MainColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
					Gui.AssertNotNull(departmentOfDevelopment);
					List<TemporaryEffect> visibleTemporaryEffectsOnSimulationObject = departmentOfDevelopment.GetVisibleTemporaryEffectsOnSimulationObject(this.MainColonizedStarSystem.SimulationObject);
					for (int i = 0; i < visibleTemporaryEffectsOnSimulationObject.Count; i++)
					{
						TemporaryEffect temporaryEffect = visibleTemporaryEffectsOnSimulationObject[i];
						if (temporaryEffect.Definition.Name == StarSystemLabel.GoldenAgeInProgressTag)
						{
							GuiElement guiElement = Gui.GetGuiElement("TemporaryEffect" + temporaryEffect.Definition.Name);
							GuiTemporaryEffect guiTemporaryEffect = new GuiTemporaryEffect(temporaryEffect.Definition, this.MainColonizedStarSystem.Empire, temporaryEffect, true);
							this.GoldenAgeIconGroup.AgeTooltip.Class = guiTemporaryEffect.TooltipClass;
							this.GoldenAgeIconGroup.AgeTooltip.Target = guiTemporaryEffect;
							this.GoldenAgeIconGroup.AgeTooltip.Anchor = null;
							this.GoldenAgeIconGroup.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.MouseCursor;
							if (temporaryEffect.RemainingTurns <= 1)
							{
								if (!this.GoldenAgeIcon.AgeTransform.ModifiersRunning)
								{
									this.GoldenAgeIcon.AgeTransform.StartAllModifiers(true, false);
								}
							}
							else
							{
								this.GoldenAgeIcon.AgeTransform.ResetAllModifiers(true, false, true);
							}
						}
					}
				}
				else
				{
					this.GoldenAgeIconGroup.Visible = false;
				}
			}
			if (this.HomeAndTradingLine.Visible)
			{
				this.HomeAndTradingTable.StrictVisibility = true;
				this.HomeAndTradingTable.ArrangeChildren(false);
				this.HomeAndTradingTable.CenterOnParentHorizontally();
			}
		}
	}

	/// <summary>
	/// Diffs docked fleets against the current set to move subscriptions. Every known fleet first
	/// counts as undocked; each present, non-destroyed fleet is removed from that list or, if it
	/// was not in it, added as newly docked. Example: known {A, B} and present {B, C} leave A
	/// undocked and C docked, so the result is {B, C}. A destroyed fleet counts as gone.
	/// </summary>
	private void CollectPresentFleets()
	{
		for (int i = 0; i < this.dockedFleets.Count; i++)
		{
			this.newlyUndockedFleets.Add(this.dockedFleets[i]);
		}
		this.labeledGarrisons.Clear();
		this.fightingEmpires.Clear();
		for (int j = 0; j < this.GameNode.DockedEntities.Count; j++)
		{
			Fleet fleet = this.GameNode.DockedEntities[j];
			if (!fleet.Destroyed)
			{
				if (!this.newlyUndockedFleets.Remove(fleet))
				{
					this.newlyDockedFleets.Add(fleet);
				}
				if (fleet.IsInEncounter)
				{
					this.fightingEmpires.Add(fleet.DisplayedEmpire);
				}
				// A fleet carrying an attached mothership is not offered as a garrison.
				Mothership mothershipInFleet = Mothership.GetMothershipInFleet(fleet);
				if (!(mothershipInFleet != null) || !mothershipInFleet.IsAttached)
				{
					this.labeledGarrisons.Add(fleet);
				}
			}
		}
		for (int k = 0; k < this.newlyDockedFleets.Count; k++)
		{
			this.dockedFleets.Add(this.newlyDockedFleets[k]);
			this.newlyDockedFleets[k].CompositionChanged += this.Fleet_CompositionChanged;
			this.newlyDockedFleets[k].AssignedHeroChanged += this.Fleet_AssignedHeroChanged;
		}
		for (int l = 0; l < this.newlyUndockedFleets.Count; l++)
		{
			this.dockedFleets.Remove(this.newlyUndockedFleets[l]);
			this.newlyUndockedFleets[l].CompositionChanged -= this.Fleet_CompositionChanged;
			this.newlyUndockedFleets[l].AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
		}
		this.newlyDockedFleets.Clear();
		this.newlyUndockedFleets.Clear();
		// The colony's hangar joins the garrisons only for the player's own colonies.
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.Empire == Gui.PlayerEmpire)
		{
			this.labeledGarrisons.Add(this.MainHangar);
		}
	}

	private void RefreshLozengeFleetItems()
	{
		this.DualGarrisonsButtons.AgeTransform.Visible = false;
		// Fleet buttons need Visited exploration and at least Exposed visibility for the player's
		// empire; Bind reports whether there is anything to show.
		if (this.ExplorationState >= EntityExploration.State.Visited && this.GameNode.Visibility[Gui.PlayerEmpire as MajorEmpire] >= EntityVisibility.Layer.Exposed)
		{
			this.DualGarrisonsButtons.AgeTransform.Visible = this.DualGarrisonsButtons.Bind(this.labeledGarrisons);
		}
	}

	private void RefreshDiplomacyInformation()
	{
		if (this.ExplorationState >= EntityExploration.State.Visited && this.MainColonizedStarSystem != null)
		{
			// For minor empires the gauge is hidden while the relation is Unknown. War (red) and
			// Brainwashed (green) fill the gauge to 75 with no trend. Otherwise points clamped to
			// 0..100 map to 25..75, and half the trend is clamped so the total stays within 0..75.
			// Example: 60 points give 55, and a trend of 50 gives 25, clamped to 20.
			if (this.ShowMinorDiplomacyButton)
			{
				MinorEmpire minorEmpire = this.MainColonizedStarSystem.Empire as MinorEmpire;
				GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(minorEmpire.Faction.Name, false);
				this.DiplomacyButton.Visible = true;
				this.DiplomacyFactionIcon.Image = guiFaction.GetImage(Gui.ImageSize.Medium);
				this.DiplomacyFactionIcon.TintColor = minorEmpire.Color;
				DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(departmentOfForeignAffairs);
				float relationPoints = departmentOfForeignAffairs.GetMinorRelationPoints(Gui.PlayerEmpire as MajorEmpire);
				float relationTrend = departmentOfForeignAffairs.GetMinorRelationTrend(Gui.PlayerEmpire as MajorEmpire);
				MinorDiplomaticRelation minorDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(Gui.PlayerEmpire as MajorEmpire) as MinorDiplomaticRelation;
				if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Unknown)
				{
					this.MinorRelationGauge.AgeTransform.Visible = false;
				}
				else
				{
					this.MinorRelationGauge.AgeTransform.Visible = true;
					float mainValue = 75f;
					float secondaryVariation = 0f;
					if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.War)
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorNegativeRed, false);
					}
					else if (minorDiplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Brainwashed)
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
					}
					else
					{
						this.MinorRelationGauge.MainGauge.TintColor = Gui.GetColor(MinorFactionDiplomacyModalWindow.ColorPositiveGreen, false);
						mainValue = Mathf.Clamp(relationPoints, 0f, 100f) / 2f + 25f;
						secondaryVariation = Mathf.Clamp(relationTrend / 2f, -mainValue, 75f - mainValue);
					}
					this.MinorRelationGauge.Refresh(0f, 100f, mainValue, secondaryVariation);
				}
				this.DiplomacyButton.AgeTooltip.Content = Gui.Localize("%StarSystemLabelMinorFactionDescription");
				this.DiplomacyButton.AgeTooltip.Class = "MinorFaction";
				this.DiplomacyButton.AgeTooltip.Target = minorEmpire;
				this.DiplomacyButton.AgeTooltip.Context = this.MainColonizedStarSystem;
				this.RefreshDiplomacyArcModifierSet(minorEmpire);
				// The button's visibility changes the pole and container offsets, so the modifier
				// targets are recomputed.
				this.RefreshModifierTargets();
				return;
			}
			// For another major empire's main system the button is enabled only when there is no
			// proposed contract or that contract has at most one option.
			if (this.ShowMajorDiplomacyButton)
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire);
				IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
				DiplomaticContract diplomaticContract;
				diplomaticContractRepositoryService.TryGetProposedDiplomaticContract(Gui.PlayerEmpire, this.MainColonizedStarSystem.Empire, out diplomaticContract);
				this.DiplomacyButton.Enable = (diplomaticContract == null || diplomaticContract.Options.Count <= 1);
				this.DiplomacyButton.Visible = true;
				this.MinorRelationGauge.AgeTransform.Visible = false;
				this.DiplomacyFactionIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
				this.DiplomacyFactionIcon.TintColor = guiEmpire.Color;
				GuiStarSystem guiStarSystem = new GuiStarSystem(this.StarSystemNode, this.MainColonizedStarSystem);
				this.BindLabelTooltip(this.DiplomacyButton.AgeTooltip, guiStarSystem);
				this.RefreshDiplomacyArcModifierSet(guiEmpire.Empire);
				this.RefreshModifierTargets();
				return;
			}
		}
		this.DiplomacyButton.Visible = false;
	}

	/// <summary>
	/// The arc takes the influencing empire's colour when one exists, else the given empire's. Both
	/// the modifier's stored value at index 2 and the current tint are set, so the colour shows at
	/// once and survives the next animation.
	/// </summary>
	private void RefreshDiplomacyArcModifierSet(Empire empire)
	{
		Color color;
		if (this.MainColonizedStarSystem.SystemWhichInfluences != null)
		{
			color = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.Color;
		}
		else
		{
			color = empire.Color;
		}
		AgeModifierItem ageModifierItem;
		if (this.DiplomacyArcModifierSet.TryGetModifierItem("AgePrimitiveArc", "TintColor", out ageModifierItem))
		{
			ageModifierItem.SetValue(2, color);
		}
		this.DiplomacyArcModifierSet.GetComponent<AgePrimitiveArc>().TintColor = color;
	}

	/// <summary>
	/// Recomputes each layer's container Y and pole top offset from the Awake snapshots times the
	/// upscale factor. One RealOffsetDueToMinorFactionButton is added in layers where a shown
	/// diplomacy button is visible, and another where the pirate group is visible. Special nodes
	/// lose the planets line height in layers where that line is visible. Example: base 40 at
	/// upscale 1.5 gives 60, plus an offset of 24 gives 84. The pole and snapshot lists must be at
	/// least as long as the container's list.
	/// </summary>
	private void RefreshModifierTargets()
	{
		LabelMetaModifier containerModifier = this.MainLinesContainer.GetComponent<LabelMetaModifier>();
		LabelMetaModifier poleModifier = this.StarPole.GetComponent<LabelMetaModifier>();
		LabelMetaModifier diplomacyButtonModifier = this.DiplomacyButton.GetComponent<LabelMetaModifier>();
		LabelMetaModifier planetsLineModifier = this.PlanetsLine.GetComponent<LabelMetaModifier>();
		LabelMetaModifier pirateGroupModifier = this.PirateGroup.GetComponent<LabelMetaModifier>();
		for (int i = 0; i < containerModifier.TargetPositionsY.Count; i++)
		{
			containerModifier.TargetPositionsY[i] = this.privateMainContainerTargetPositionY[i] * AgeUtils.CurrentUpscaleFactor();
			poleModifier.TargetAnchorsTopOffset[i] = this.privatePoleTargetAnchorsTopOffset[i] * AgeUtils.CurrentUpscaleFactor();
			if (this.MainColonizedStarSystem != null)
			{
				if ((this.ShowMajorDiplomacyButton || this.ShowMinorDiplomacyButton) && diplomacyButtonModifier.TargetAlphas[i] > 0f)
				{
					containerModifier.TargetPositionsY[i] += this.Parent.RealOffsetDueToMinorFactionButton;
					poleModifier.TargetAnchorsTopOffset[i] += this.Parent.RealOffsetDueToMinorFactionButton;
				}
			}
			if (this.MainColonizedStarSystem != null && this.CanShowPirateLairGroup && pirateGroupModifier.TargetAlphas[i] > 0f)
			{
				containerModifier.TargetPositionsY[i] += this.Parent.RealOffsetDueToMinorFactionButton;
				poleModifier.TargetAnchorsTopOffset[i] += this.Parent.RealOffsetDueToMinorFactionButton;
			}
			if (this.GameNode is SpecialNode && planetsLineModifier.TargetAlphas[i] > 0f)
			{
				poleModifier.TargetAnchorsTopOffset[i] -= this.PlanetsLine.Height;
			}
		}
	}

	/// <summary>
	/// Rebinds every planet slot from scratch and lays the table out again after the node's planets
	/// change.
	/// </summary>
	private void RefreshPlanetItems()
	{
		if (this.StarSystemNode != null)
		{
			for (int i = 0; i < this.planetCircleItems.Length; i++)
			{
				this.planetCircleItems[i].Unbind();
				this.planetCircleItems[i].Bind(this.StarSystemNode, i);
			}
			this.PlanetCirclesTable.StrictVisibility = true;
			this.PlanetCirclesTable.ArrangeChildren(false);
			this.PlanetCirclesTable.CenterOnParentHorizontally();
		}
	}

	/// <summary>
	/// A state change can add or remove the main colony, so the whole list is rebuilt before
	/// redrawing.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void ColonizedStarSystem_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void ConstructionQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// At each turn begin the population and queue line, rebellion and pirate timer are redrawn
	/// immediately rather than through Dirty.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.RefreshPopulationAndQueueLine();
			this.RefreshRebellion();
			this.RefreshPirateFleetTimerLabel();
		}
	}

	private void ExploitedStarSystemNode_MothershipAttached(object sender, EventArgs e)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// As in most handlers here, Dirty is set only while shown; OnBeginShow marks the label dirty
	/// when it appears, so nothing is lost while hidden.
	/// </summary>
	private void ColonizedStarSystem_OnInfluenceConversionChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Only the player's own exploration changes matter. Visibility is re-evaluated first, and a
	/// shown label is then repositioned with the GUI camera.
	/// </summary>
	private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
	{
		if (e.Empire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.Empire);
			if (base.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.Dirty = true;
			}
		}
	}

	/// <summary>
	/// Fleet changes rebuild the garrison list and buttons directly, and also refresh the King of
	/// the Hill rows.
	/// </summary>
	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
		this.RefreshKingOfTheHill();
	}

	private void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
	}

	private void GameNode_EncounterFinalized(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}

	private void Hangar_CompositionChanged(object sender, EventArgs e)
	{
		this.CollectPresentFleets();
		this.RefreshLozengeFleetItems();
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			this.RefreshPositionAndSize(Gui.GetCamera());
			this.Dirty = true;
		}
	}

	private void GameNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void GameNode_FleetPortalsModified(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Colonization changes can replace the main colony, so the list is rebuilt before redrawing.
	/// </summary>
	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		this.RebuildColonizedStarSystemsList();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// A renamed node changes the text width, so the label size is rebuilt first.
	/// </summary>
	private void StarSystemNode_OnNameChanged(object sender)
	{
		this.RebuildLabelSize();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void StarSystemNode_PlanetsChanged(object sender, EventArgs e)
	{
		this.RefreshPlanetItems();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Clearing the battle through the setter also detaches its three handlers.
	/// </summary>
	private void CurrentInvasion_OnGroundBattleFinished(GroundBattle groundBattle)
	{
		this.CurrentGroundBattle = null;
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void CurrentInvasion_OnGroundBattleSpawnReportReceived(GroundBattle groundBattle)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void CurrentInvasion_OnGroundBattleBattleReportReceived(GroundBattle groundBattle)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void DepartmentOfTheInterior_OnPopulationCountChanged(StaticString arg)
	{
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// The minor empire's colony set changed, which can change the diplomacy offsets, so modifier
	/// targets are recomputed first.
	/// </summary>
	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshModifierTargets();
		if (base.Shown)
		{
			this.Dirty = true;
		}
	}

	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		if (e.MajorEmpire == Gui.PlayerEmpire)
		{
			this.ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
			if (base.Shown)
			{
				this.RefreshPositionAndSize(Gui.GetCamera());
				this.Dirty = true;
			}
		}
	}

	private void OnIsDirty()
	{
		this.Dirty = true;
	}

	private void OnRequestManagementView(GameObject obj = null)
	{
		Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.GameNode.GUID);
	}

	/// <summary>
	/// Finds the player's battle setup notification whose encounter arena orbits this node, toggles
	/// the first match and stops.
	/// </summary>
	private void OnClickBattleIcon(GameObject obj = null)
	{
		List<GuiNotification> playerEmpireGuiNotifications = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications();
		foreach (GuiNotification guiNotification in playerEmpireGuiNotifications)
		{
			NotificationBattleSetup notificationBattleSetup = guiNotification as NotificationBattleSetup;
			if (notificationBattleSetup != null)
			{
				Encounter encounter = notificationBattleSetup.GetEncounter();
				if (encounter != null && encounter.Arena != null && encounter.Arena.Orbit != null && encounter.Arena.Orbit.GUID == this.GameNode.GUID)
				{
					Gui.GuiNotificationService.ToggleGuiNotification(notificationBattleSetup, false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same search for ground battle setup notifications whose defender node is this node.
	/// </summary>
	private void OnClickGroundBattleIcon(GameObject obj = null)
	{
		List<GuiNotification> playerEmpireGuiNotifications = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications();
		foreach (GuiNotification guiNotification in playerEmpireGuiNotifications)
		{
			NotificationGroundBattleSetup notificationGroundBattleSetup = guiNotification as NotificationGroundBattleSetup;
			if (notificationGroundBattleSetup != null)
			{
				GroundBattle groundBattle = notificationGroundBattleSetup.GroundBattle;
				if (groundBattle != null && groundBattle.DefenderNode != null && groundBattle.DefenderNode.GUID == this.GameNode.GUID)
				{
					Gui.GuiNotificationService.ToggleGuiNotification(notificationGroundBattleSetup, false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The buyout is checked again at click time with the influencing empire's treasury, and the
	/// confirmation shows the node name and the rounded-up cost.
	/// </summary>
	private void OnEmpirePointBuyoutCb(GameObject obj = null)
	{
		if (this.MainColonizedStarSystem != null && this.MainColonizedStarSystem.IsBeingConverted)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = this.MainColonizedStarSystem.SystemWhichInfluences.Empire.GetAgency<DepartmentOfTheTreasury>();
			float buyoutCost = 0f;
			if (departmentOfTheTreasury != null && departmentOfTheTreasury.CanBuyout(this.MainColonizedStarSystem, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, out buyoutCost, null))
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%StarSystemBuyoutConfirmation", new object[]
				{
					Gui.HighlightText(this.GameNode.LocalizedName),
					Gui.HighlightText(Mathf.Ceil(buyoutCost).ToString())
				}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmEmpirePointBuyoutCb), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				Gui.PlaySound(3796197771u);
			}
		}
	}

	/// <summary>
	/// On OK, posts a buyout order for the main colony and its owner, paid in empire points, from
	/// the active player.
	/// </summary>
	private void OnConfirmEmpirePointBuyoutCb(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			Order order = new OrderBuyoutSystem(activePlayerController.Empire.Index, this.MainColonizedStarSystem, this.MainColonizedStarSystem.Empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, false);
			activePlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Redraws the name and frame so the conversion preview appears or disappears as the hover
	/// changes.
	/// </summary>
	private void OnConversionButtonHoveredCb(GameObject obj = null)
	{
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
	}

	/// <summary>
	/// The cancel cost is checked again at click time before the confirmation is shown.
	/// </summary>
	private void OnPirateMarkBuyoutCb(GameObject obj = null)
	{
		if (this.StarSystemNode.ActivePirateMark != null)
		{
			float value;
			if (this.StarSystemNode.ActivePirateMark.CanEmpireCancelMark(Gui.PlayerEmpire, out value, null))
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%PirateMarkBuyoutConfirmation", new object[]
				{
					Gui.HighlightText(this.GameNode.LocalizedName),
					Gui.HighlightText(Mathf.Ceil(value).ToString())
				}), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmPirateMarkBuyoutCb), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
				Gui.PlaySound(3796197771u);
			}
		}
	}

	private void OnConfirmPirateMarkBuyoutCb(object sender, MessageBoxResultEventArgs e)
	{
		// The mark is checked again at confirmation time because it may have ended while the box
		// was open. The cancel order names the player, the mark's empire and the mark id, and its
		// callback marks the label dirty.
		if (e.Result == MessageBoxResult.Ok && this.StarSystemNode.ActivePirateMark != null)
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			var order = new OrderCancelAttackSystemPirateDiplomaticAction(activePlayerController.Empire.Index, this.StarSystemNode.ActivePirateMark.Empire.Index, this.StarSystemNode.ActivePirateMark.Id);
			Ticket ticket = new Ticket(order);
			activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnAttackSystemPirateDiplomaticActionCancelled));
		}
	}

	private void OnAttackSystemPirateDiplomaticActionCancelled(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Does nothing without an active, uninterrupted mark. When the hover area is hidden, hovering
	/// the button holds the icon at its end colour and leaving restarts the pulse. The name and
	/// frame then swap to or from the cost preview.
	/// </summary>
	private void OnPirateMarkButtonHoveredCb(GameObject obj = null)
	{
		if (this.StarSystemNode == null || this.StarSystemNode.ActivePirateMark == null || this.StarSystemNode.ActivePirateMark.HasBeenInterrupted)
		{
			return;
		}
		if (!this.PirateMarkBuyoutHoverArea.AgeTransform.Visible)
		{
			if (this.PirateMarkBuyoutButton.Hovered)
			{
				this.PirateMarkIconColorModifier.ResetToEndAndUpdate();
			}
			else
			{
				this.PirateMarkIconColorModifier.StartAnimation();
			}
		}
		this.RefreshEmpireNameLabel();
		this.RefreshSystemLevelFrame();
	}

	/// <summary>
	/// Opens the diplomacy window that matches the owner: minor faction, negotiation for a major
	/// empire, or pirate.
	/// </summary>
	private void OnClickDiplomacyButton(GameObject obj = null)
	{
		if (this.MainColonizedStarSystem != null)
		{
			if (this.MainColonizedStarSystem.Empire is MinorEmpire)
			{
				MinorFactionDiplomacyModalWindow window = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
				window.Bind((MinorEmpire)this.MainColonizedStarSystem.Empire, this.MainColonizedStarSystem.Node);
				Gui.GuiService.ShowWindow(window, false);
				return;
			}
			if (this.MainColonizedStarSystem.Empire is MajorEmpire)
			{
				NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>(true);
				window.Bind(Gui.PlayerGuiEmpire, Gui.GuiWrapperProviderService.GetGuiEmpire(this.MainColonizedStarSystem.Empire));
				Gui.GuiService.ShowWindow(window, false);
				return;
			}
			if (this.MainColonizedStarSystem.Empire is PirateEmpire)
			{
				PirateDiplomacyModalWindow window = Gui.GuiService.GetWindow<PirateDiplomacyModalWindow>(true);
				window.Bind((PirateEmpire)this.MainColonizedStarSystem.Empire);
				Gui.GuiService.ShowWindow(window, false);
			}
		}
	}

	/// <summary>
	/// The scale value is not used; any resolution change simply requests a redraw.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Expects at least one garrison and acts on the first. A fleet selects its docking slot, and a
	/// hangar selects the cursor target of its galaxy entity.
	/// </summary>
	private void OnGarrisonClicked(List<Garrison> garrisons)
	{
		ICursorService cursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		Garrison garrison = garrisons[0];
		Fleet fleet = garrison as Fleet;
		if (garrison is Fleet)
		{
			IVisibleDockingSlotRepositoryService dockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(dockingSlotRepositoryService);
			DockingSlotCursorTarget dockingSlotWithFleet = dockingSlotRepositoryService.GetDockingSlotWithFleet(fleet);
			cursorService.Select(dockingSlotWithFleet);
			return;
		}
		if (garrison is Hangar)
		{
			GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(garrison) as GalaxyHangar;
			cursorService.Select(galaxyHangar.CursorTarget);
		}
	}
}
