/*
 * Models a ship design: a hull and a role select a layout of slots, modules are bound into those
 * slots, and a private Ship simulation object is rebuilt from the design so that costs,
 * prerequisites and stats can be read from it. A design is built from a ShipDesignDefinition,
 * copied from another design, or read by the serializer; after reading, Load must run to reattach
 * the layout definition, create the Ship, rebind the empire from its saved index and restore
 * unlock prerequisites. Costs, cost reductions and prerequisites are cached on first read and
 * built from hull, role and bound modules. Refresh rebuilds the Ship and drops the cost cache
 * after slots change. AutoDesign fills a design in three passes: it upgrades bound modules,
 * spreads the existing module mix over empty slots, then falls back to a hull-and-role template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Test;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;
using Exception = Cyrotor.Diagnostics.Exception;

/// <summary>
/// Version 3 is written with saves; SerializeAttributes and SerializeElements branch on the version
/// read so that saves from versions 0 to 2 still load.
/// </summary>
[SerializationVersion(3u)]
public class ShipDesign : IConstructible, ISerializable, IMedalHolder, IGameEntity, IDisposable, IBattleActionProvider, ICategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IDescriptorEffectInQueueProvider, ISupervisorGainProvider, IDescriptorEffectProvider
{

	#region Model

	public static uint NextModel = 1u;

	/// <summary>
	/// Zero is kept as the invalid model number, so model counting starts at NextModel's initial
	/// value of 1.
	/// </summary>
	public static uint ModelInvalid = 0u;

	#endregion


	#region Tag

	public static class Tag
	{
		public static readonly StaticString QuestReward = "QuestReward";
	}

	#endregion

    #region ReadOnlyCategory

	/// <summary>
	/// Category and sub-category share this one string, and both properties below return it.
	/// </summary>
	public static readonly string ReadOnlyCategory = "ShipDesignConstructible";

    #endregion

    #region ReadOnlySubCategory

	public static readonly string ReadOnlySubCategory = "ShipDesignConstructible";

    #endregion

    #region ReadOnlyDefaultClass

	public static readonly string ReadOnlyDefaultClass = "ClassShip";

    #endregion

    #region CostReductionCategory

    /// <summary>
    /// Mothership designs take their cost reductions from the mothership category rather than the
    /// shared ship design category.
    /// </summary>
    [XmlIgnore]
	public virtual StaticString CostReductionCategory
    {
        get
        {
            if (this.IsMothershipDesign)
            {
                return Mothership.CostReductionCategory;
            }

			return this.Category;
        }
    }

    #endregion

    #region CostReductions

    /// <summary>
    /// Built on first read and then kept: ResetCosts and Refresh clear only cachedCosts, so a
    /// change of hull or role after the first read is not reflected here.
    /// </summary>
    [XmlIgnore]
	public CostReduction[] CostReductions
    {
        get
        {
            // The category reduction comes first when the database has one, then every hull
            // reduction, then every role reduction; Hull and Role must be set before the first
            // read.
            if (this.costReductions == null)
            {
				IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>();

                var costReductions = new List<CostReduction>();
                CostReduction costReduction;
                if (!StaticString.IsNullOrEmpty(this.CostReductionCategory) && database.TryGetValue(this.CostReductionCategory, out costReduction))
                {
                    costReductions.Add(costReduction);
                }

                costReductions.AddRange(this.Hull.CostReductions);
                costReductions.AddRange(this.Role.CostReductions);

                this.costReductions = costReductions.ToArray();
            }

            return this.costReductions;
        }
    }

    #endregion

    #region BuyoutCostModifier

	public float BuyoutCostModifier
	{
		get;
		protected set;
	}

    #endregion

    #region MetaPrerequisites

	public MetaPrerequisite[] MetaPrerequisites
	{
		get
		{
			return null;
		}
	}

    #endregion

    #region SupervisorGain

	public SupervisorGain[] SupervisorGains
	{
		get
		{
			return null;
		}
	}

    #endregion

    /// <summary>
    /// A new design with no revision number starts at revision 0 and, through the next constructor,
    /// displayed revision 1.
    /// </summary>
    public ShipDesign(GameEntityGUID guid, uint model) : this(guid, model, 0u)
    {
    }

    /// <summary>
    /// The displayed revision is one above the internal revision, for example revision 4 shows as
    /// 5; SerializeAttributes rebuilds it the same way for saves older than version 3.
    /// </summary>
    public ShipDesign(GameEntityGUID guid, uint model, uint revision) : this(guid, model, revision, revision + 1u)
    {
    }

	/// <summary>
	/// Only this chain creates the Medals list; the parameterless constructor leaves it for the
	/// serializer to fill.
	/// </summary>
	public ShipDesign(GameEntityGUID guid, uint model, uint revision, uint displayedRevision) : this()
	{
		this.GUID = guid;
		this.Model = model;
		this.Revision = revision;
		this.DisplayedRevision = displayedRevision;
		this.Medals = new List<Medal>();
	}

	/// <summary>
	/// Leaves Layout null, so IsValid is false until a layout is built, set or read.
	/// </summary>
	protected ShipDesign()
	{
		this.Layout = null;
		this.Editable = true;
	}

	#region Auto design

	/// <summary>
	/// Returns the total number of slots changed by all three passes. The order matters: upgrades
	/// run on bound modules first, the pattern pass then copies the upgraded mix into empty slots,
	/// and the template pass only sees slots that are still empty. Each pass calls Refresh itself
	/// when it changes something, so later passes check prerequisites against an up-to-date Ship.
	/// </summary>
	public int AutoDesign()
	{
		// The passes check module prerequisites against Ship.PrerequisiteContext, so without a
		// Ship nothing is done and 0 is returned.
		if (this.Ship == null)
		{
			Game.LogError("Ship design #{0} '{1}' cannot be filled from template, because it has no ship attached.", this.GUID, this.Name);
			return 0;
		}

		int changedSlotsCount = 0;
		changedSlotsCount += this.UpgradeModulesAlreadyInShipDesign();
		changedSlotsCount += this.FillShipDesignFromPattern();
		changedSlotsCount += this.FillShipDesignFromTemplate();
		return changedSlotsCount;
	}

	/// <summary>
	/// Replaces each bound module with the highest-level module of the same family that fits the
	/// slot and passes the Edition prerequisite check. A slot already holding that best module is
	/// not counted.
	/// </summary>
	private int UpgradeModulesAlreadyInShipDesign()
	{
		int upgradedModulesCount = 0;
		for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
		{
			Slot slot = this.Layout.Slots[slotIndex];
			if (slot.ModuleDefinition == null)
			{
				continue;
			}

			ModuleDefinition bestModule = null;
			if (this.TryGetBestAvailableModuleOfFamily(slot.Definition, slot.ModuleDefinition.Family, out bestModule) && bestModule != slot.ModuleDefinition)
			{
				slot.BindModule(bestModule, false, true);
				upgradedModulesCount++;
			}
		}

		if (upgradedModulesCount > 0)
		{
			this.Refresh();
		}

		return upgradedModulesCount;
	}

	/// <summary>
	/// Counts each bound module once, then fills every empty slot from that count so that new slots
	/// follow the mix already in the design. With no bound modules the pattern is empty,
	/// GetNextModule returns null for every slot, and the template pass does all the work.
	/// </summary>
	private int FillShipDesignFromPattern()
	{
		var modulePattern = new ModulePattern();
		for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
		{
			Slot slot = this.Layout.Slots[slotIndex];
			if (slot.ModuleDefinition != null)
			{
				modulePattern.AddModule(slot.ModuleDefinition, 1);
			}
		}

		int filledSlotsCount = 0;
		for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
		{
			Slot slot = this.Layout.Slots[slotIndex];
			if (slot.ModuleDefinition != null)
			{
				continue;
			}

			// GetNextModule shifts weight away from the module it returns, so consecutive empty
			// slots do not all receive the most common module.
			ModuleDefinition moduleDefinition = modulePattern.GetNextModule(this, slot.Definition);
			if (moduleDefinition == null)
			{
				continue;
			}

			slot.BindModule(moduleDefinition, false, true);
			filledSlotsCount++;
		}

		modulePattern.Clear();
		if (filledSlotsCount > 0)
		{
			this.Refresh();
		}

		return filledSlotsCount;
	}

	/// <summary>
	/// Uses the first template in database order whose IsApplicableToShipDesign accepts this
	/// design. For each empty slot that passes the slot prerequisites, every module family in the
	/// matching template binding gives one candidate: its best available module.
	/// </summary>
	private int FillShipDesignFromTemplate()
	{
		IDatabase<ShipDesignTemplateDefinition> templateDatabase = Databases.GetDatabase<ShipDesignTemplateDefinition>(false);
		Game.AssertNotNull(templateDatabase);

		ShipDesignTemplateDefinition template = null;
		foreach (ShipDesignTemplateDefinition templateDefinition in templateDatabase)
		{
			if (templateDefinition.IsApplicableToShipDesign(this))
			{
				template = templateDefinition;
				break;
			}
		}

		if (template == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Gameplay | Diagnostics.Flags.AI, "There is no ship design template matching hull={0} and role={1}.", this.Hull != null ? (string)this.Hull.Name : "null", this.Role != null ? (string)this.Role.Name : "null");
			return 0;
		}

		int filledSlotsCount = 0;
		for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
		{
			Slot slot = this.Layout.Slots[slotIndex];
			if (slot.ModuleDefinition != null)
			{
				continue;
			}

			// Slots whose own prerequisites fail for this ship stay empty here and are not
			// counted.
			if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.Ship.PrerequisiteContext, slot.Definition, null, SlotPrerequisiteFlags))
			{
				continue;
			}

			ShipDesignTemplateDefinition.TemplateSlotBinding slotBinding = template.FindSlotBinding(slot.SectionDefinition.Name, slot.Definition.Name);
			if (slotBinding == null)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Gameplay | Diagnostics.Flags.AI, "No template slot binding that matches '{0}.{1}'.", slot.SectionDefinition.Name, slot.Definition.Name);
				continue;
			}

			var candidates = new List<WeightedModuleDefinition>();
			for (int moduleIndex = 0; moduleIndex < slotBinding.TemplateModules.Length; moduleIndex++)
			{
				ShipDesignTemplateDefinition.TemplateModule templateModule = slotBinding.TemplateModules[moduleIndex];
				ModuleDefinition bestModule = null;
				if (this.TryGetBestAvailableModuleOfFamily(slot.Definition, templateModule.Family, out bestModule))
				{
					// Weight is the template weight multiplied by the module level, so a
					// higher-level module can outrank a family with a larger template weight.
					candidates.Add(new WeightedModuleDefinition(bestModule, templateModule.Weight, templateModule.Weight * bestModule.Level));
				}
			}

			if (candidates.Count == 0)
			{
				continue;
			}

			// Picks the largest Weight; on a tie within float.Epsilon the larger template weight
			// wins. For example, family X with weight 2 and best level 3 gives 6, family Y with
			// weight 3 and best level 2 also gives 6, and Y is chosen because 3 is greater than 2.
			var bestCandidate = new WeightedModuleDefinition(null, 0f, 0f);
			for (int candidateIndex = 0; candidateIndex < candidates.Count; candidateIndex++)
			{
				WeightedModuleDefinition candidate = candidates[candidateIndex];
				if (candidate.Weight > bestCandidate.Weight)
				{
					bestCandidate = candidate;
				}
				else if (Math.Abs(candidate.Weight - bestCandidate.Weight) < float.Epsilon && candidate.BaseWeight > bestCandidate.BaseWeight)
				{
					bestCandidate = candidate;
				}
			}

			Game.AssertNotNull(bestCandidate.ModuleDefinition);
			slot.BindModule(bestCandidate.ModuleDefinition, false, true);
			filledSlotsCount++;
		}

		if (filledSlotsCount > 0)
		{
			this.Refresh();
		}

		return filledSlotsCount;
	}

	/// <summary>
	/// Scans the whole module database and keeps the highest-level module of the family. For equal
	/// levels the first one found is kept. Modules must pass the Edition prerequisite check against
	/// the Ship and, when a slot definition is given, must be bindable into that slot. Returns
	/// false when no module of the family qualifies.
	/// </summary>
	private bool TryGetBestAvailableModuleOfFamily(SlotDefinition slotDefinition, StaticString moduleFamily, out ModuleDefinition bestModule)
	{
		IDatabase<ModuleDefinition> moduleDatabase = Databases.GetDatabase<ModuleDefinition>(false);
		Game.AssertNotNull(moduleDatabase);

		bestModule = null;
		foreach (ModuleDefinition moduleDefinition in moduleDatabase)
		{
			if (moduleDefinition.Family != moduleFamily)
			{
				continue;
			}

			// The level test runs before the prerequisite and slot checks, so lower or equal
			// levels are skipped without evaluating them.
			if (bestModule != null && moduleDefinition.Level <= bestModule.Level)
			{
				continue;
			}

			if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.Ship.PrerequisiteContext, moduleDefinition, null, ModulePrerequisiteFlags))
			{
				continue;
			}

			if (slotDefinition != null && !slotDefinition.CanModuleBeBound(moduleDefinition, this.SlotPrerequisitesContext))
			{
				continue;
			}

			bestModule = moduleDefinition;
		}

		return bestModule != null;
	}

	#endregion

	private Tags tags;

	#region Category

	public StaticString Category
	{
		get
		{
			return ReadOnlyCategory;
		}
	}

    #endregion

    #region DefaultClass

    public StaticString DefaultClass
    {
        get
        {
            return ReadOnlyDefaultClass;
        }
    }

    #endregion

    #region DefaultClassInQueue

	public StaticString DefaultClassInQueue
	{
		get
		{
			return this.DefaultClass;
		}
	}

    #endregion

	/// <summary>
	/// Cleared by ResetCosts, which Refresh and BuildShipDesignFromModel rely on after slots
	/// change.
	/// </summary>
	private ICost[] cachedCosts;

	private Prerequisite[] cachedPrerequisites;

	private CostReduction[] costReductions;

	/// <summary>
	/// Mirrors Empire.Index, with -1 meaning no empire. It is the value saved under "Empire", and
	/// Load uses it to find the empire again after reading.
	/// </summary>
	private int empireIndex = -1;

    #region SubCategory

	public StaticString SubCategory
	{
		get
		{
			return ReadOnlySubCategory;
		}
	}

    #endregion

	/// <summary>
	/// Context used when checking whether a module can be bound into a slot; BindEmpire and
	/// BindHero register the "Empire" and "Hero" objects in it.
	/// </summary>
	private PrerequisiteContext slotPrerequisitesContext = new PrerequisiteContext();

	/// <summary>
	/// Context bound to this design's Ship by ResetShip when the Ship is first created.
	/// </summary>
	private PrerequisiteContext modulePrerequisitesContext = new PrerequisiteContext();

    #region Name

    private StaticString name;

    /// <summary>
    /// When no name is set, a name is built from the GUID, for example "ShipDesign#42", and kept
    /// for later reads.
    /// </summary>
    public StaticString Name
    {
        get
        {
            if (StaticString.IsNullOrEmpty(this.name))
            {
                this.name = string.Format("ShipDesign#{0}", this.GUID);
            }

            return this.name;
        }
    }

    #endregion

	#region AdditionalGUIDsCount

	/// <summary>
	/// Mothership designs report 2, all other designs report 1.
	/// </summary>
	public int AdditionalGUIDsCount
	{
		get
		{
			if (this.IsMothershipDesign)
			{
				return 2;
			}

			return 1;
		}
	}

	#endregion

	#region Tags

	public Tags Tags
	{
		get
		{
			if (this.tags == null)
			{
				this.tags = new Tags();
			}

			return this.tags;
		}
		set
		{
			this.tags = value;
		}
	}

	#endregion

	#region Disposed

    /// <summary>
    /// Gets a value indicating whether this <see cref="ShipDesign" /> is disposed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if disposed; otherwise, <c>false</c>.
    /// </value>
	public bool Disposed
	{
		get
		{
			return this.disposed;
		}
	}

	#endregion

	#region InProgressDescriptors

	public SimulationDescriptor[] InProgressDescriptors
	{
		get;
		protected set;
	}

	#endregion

	#region IgnoreContextTags

	public Tags IgnoreContextTags
	{
		get
		{
			return null;
		}
	}

	#endregion

	private bool disposed;

    #region Empire

	private Empire empire;

	/// <summary>
	/// Setting the empire also updates empireIndex, so the saved index always matches the empire
	/// held here. It does not update the prerequisite context; BindEmpire does that.
	/// </summary>
	public virtual Empire Empire
	{
		get
		{
			return this.empire;
		}
		set
		{
			this.empire = value;
			this.empireIndex = this.empire != null ? this.empire.Index : -1;
		}
	}

    #endregion

    #region QueuedDescriptors

    public SimulationDescriptor[] QueuedDescriptors
    {
        get;
        protected set;
    }

    #endregion

	#region ConstructionQueueEntityActionDefinition

    public EntityActionDefinition ConstructionQueueEntityActionDefinition
    {
        get
        {
            return null;
        }
    }

    #endregion

    #region Costs

    /// <summary>
    /// Adds hull costs and role costs, then for each slot adds the slot's own costs once, but only
    /// when a module is bound, and adds the module costs once per unit of the combined multiplier.
    /// For example, a hull ModuleCostMultiplier of 2 and a slot multiplier of 3 add that module's
    /// costs 6 times. The result is cached until ResetCosts.
    /// </summary>
    public ICost[] Costs
	{
		get
		{
            if (this.cachedCosts == null)
            {
                List<ICost> totalCost = new List<ICost>();
                if (this.Hull.Costs != null)
                {
                    CostHelper.AddCosts(this.Hull.Costs, ref totalCost);
                }

                if (this.Role.Costs != null)
                {
                    CostHelper.AddCosts(this.Role.Costs, ref totalCost);
                }

                if (this.Layout != null)
                {
                    int hullMultiplier = this.Hull.ModuleCostMultiplier;
                    for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
                    {
                        Slot slot = this.Layout.Slots[slotIndex];
                        if (slot.Definition != null && slot.ModuleDefinition != null && slot.Definition.Costs != null)
                        {
                            CostHelper.AddCosts(slot.Definition.Costs, ref totalCost);
                        }

                        // The multiplier is an integer repeat count, so a multiplier of 0 adds no
                        // module cost for that slot.
                        int slotMultiplier = hullMultiplier;
                        if (slot.Definition != null)
                        {
                            slotMultiplier *= slot.Definition.ModuleCostMultiplier;
                        }

                        ModuleDefinition moduleDefinition = slot.ModuleDefinition;
                        if (moduleDefinition != null && moduleDefinition.Costs != null)
                        {
                            for (int i = 0; i < slotMultiplier; i++)
                            {
                                CostHelper.AddCosts(moduleDefinition.Costs, ref totalCost);
                            }
                        }
                    }
                }

                this.cachedCosts = totalCost.ToArray();
            }

            return this.cachedCosts;
		}
	}

    #endregion

	#region CurrentStocks

    [DefaultValue(null)]
    public IStock[] CurrentStocks
    {
        get
        {
            return null;
        }
    }

    #endregion

	#region IsValid

	/// <summary>
	/// A design counts as valid once it has a layout; BuildShipDesignFromModel ignores models that
	/// are not valid.
	/// </summary>
	public bool IsValid
	{
		get
		{
			return this.Layout != null;
		}
	}

    #endregion

	#region IsUnique

	public bool IsUnique
	{
		get
		{
			return false;
		}
	}

    #endregion

	#region Stackable

	public bool Stackable
	{
		get
		{
			return true;
		}
	}

	#endregion

	#region Hidden

	public bool Hidden
	{
		get;
		set;
	}

    #endregion

    #region IsMothershipDesign

    /// <summary>
    /// False while no hull is set.
    /// </summary>
    public bool IsMothershipDesign
    {
        get
        {
            return this.Hull != null && this.Hull.IsMothershipHull;
        }
    }

    #endregion

	#region Editable

	public bool Editable
	{
		get;
		set;
	}

    #endregion

    #region HasUnlockPrerequisites

	/// <summary>
	/// Saved on its own, while the prerequisites themselves are not, so Load can tell whether it
	/// must look them up again by DefaultName.
	/// </summary>
	public bool HasUnlockPrerequisites
    {
        get;
        private set;
    }

    #endregion

	#region PopulationEventDefinitions

	/// <summary>
	/// Role must be set, which the assertion checks before the role's events are returned.
	/// </summary>
	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			Game.AssertNotNull(this.Role);

			return this.Role.PopulationEventDefinitions;
		}
	}

	#endregion

    private Prerequisite[] privateUnlockPrerequisites;

    #region UnlockPrerequisites

    public Prerequisite[] UnlockPrerequisites
	{
		get
		{
			return this.privateUnlockPrerequisites;
		}
	}

    #endregion

    #region Hull

    public HullDefinition Hull
    {
        get;
        private set;
    }

    #endregion

    #region Role

    public ShipRoleDefinition Role
    {
        get;
        private set;
    }

    #endregion

    #region Layout

    public ShipDesignLayout Layout
    {
        get;
        private set;
    }

    #endregion

    #region UserName

    public string UserName
    {
        get;
        set;
    }

    #endregion

    #region DefaultName

    public StaticString DefaultName
    {
        get;
        set;
    }

    #endregion

    #region LocalizedName

    /// <summary>
    /// Returns the first name that exists, in this order: UserName, the localized title of the GUI
    /// element named by DefaultName, DefaultName as it stands, then Name. Name is never empty
    /// because it builds a GUID-based fallback.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            if (string.IsNullOrEmpty(this.UserName) == false)
            {
                return this.UserName;
            }

            if (this.DefaultName != null)
            {
                GuiElement guiElement = Gui.GetGuiElement(this.DefaultName);
                if (guiElement != null)
                {
                    return Gui.Localize(guiElement.Title);
                }

                // Backward support because I don't make an exhaustive research on DefauldName translation code.
                return (string)this.DefaultName;
            }

            return (string)this.Name;
        }
    }

    #endregion

    #region SlotPrerequisitesContext

    public PrerequisiteContext SlotPrerequisitesContext
    {
        get
        {
            return this.slotPrerequisitesContext;
        }
    }

    #endregion

    #region ModulePrerequisitesContext

    public PrerequisiteContext ModulePrerequisitesContext
	{
		get
		{
			return this.modulePrerequisitesContext;
		}
    }

	#endregion

	/// <summary>
	/// Passed as the flag filter when module prerequisites are checked in the auto-design code.
	/// </summary>
	private static readonly string[] ModulePrerequisiteFlags = new[]
	{
		"Edition",
	};

	/// <summary>
	/// Passed as the flag filter when slot prerequisites are checked in the template pass.
	/// </summary>
	private static readonly string[] SlotPrerequisiteFlags = new[]
	{
		"Prerequisite",
	};

	/// <summary>
	/// Set by InitCustomSkin; when it is empty, HullGuiElementName falls back to the hull's default
	/// GUI element name.
	/// </summary>
	private string hullGuiElementCustomName = string.Empty;

    #region HullGuiElementName

    /// <summary>
    /// Returns the skin-specific hull GUI element when one was resolved, otherwise the hull's own
    /// element; Hull must be set in the second case.
    /// </summary>
    public string HullGuiElementName
    {
        get
        {
            if (this.hullGuiElementCustomName == null)
            {
                Game.LogWarning("Not cool");
            }

            if (!string.IsNullOrEmpty(this.hullGuiElementCustomName))
            {
                return this.hullGuiElementCustomName;
            }

            return this.Hull.GetGuiElementName(string.Empty);
        }
    }

    #endregion

	/// <summary>
	/// Empty string until InitCustomSkin resolves a skin for the bound empire, and empty again if
	/// no GUI element exists for that skinned hull.
	/// </summary>
	private string customSkinName = string.Empty;

	#region CustomSkinName

    public string CustomSkinName
    {
        get
        {
            return this.customSkinName;
        }
    }

    #endregion

	#region Medals

	public List<Medal> Medals
	{
		get;
		private set;
	}

	#endregion

	#region Ship

	public Ship Ship
	{
		get;
		private set;
	}

	#endregion

	#region UsageCount

    /// <summary>
    /// Only a decrease or an unchanged value notifies the ship design repository service, and only
    /// while the design is not disposed. For example, going from 2 to 1 notifies, while going from
    /// 1 to 2 does not. The new value is stored before the notification is sent.
    /// </summary>
    public int UsageCount
    {
        get
        {
            return this.usageCount;
        }
        set 
        {
            bool usageCountIncreased = value > this.usageCount;
            this.usageCount = value;
            if (!usageCountIncreased && this.Disposed == false)
            {
				var shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
                Game.AssertNotNull(shipDesignRepositoryService);
                shipDesignRepositoryService.NotifyShipDesignUsageCountDecreased(this);
            }
        }
    }

    int usageCount;

	#endregion

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Falls back to the design's own empire when none is given. Returns an empty string without an
    /// empire or a Ship. A design whose ship faction descriptor is one of the two hero factions
    /// gets the empire's hero ship skin; every other design gets the empire's faction ship skin.
    /// </summary>
    public string GetMappingSpecialType(Empire empire = null)
    {
        if (empire == null)
        {
            empire = this.Empire;
        }

        if (empire == null)
        {
            return string.Empty;
        }

		if (this.Ship == null)
		{
			return string.Empty;
		}

        var downloadableContent = Services.GetService<IDownloadableContentService>();

        var descriptorName = this.Ship.GetDescriptorNameFromType("ShipFaction");
        if (descriptorName == "ShipFactionHeroes" || descriptorName == "ShipFactionHeroesPirate")
        {
            return empire.HeroShipsCustomSkin;
        }

        return empire.FactionShipsCustomSkin;
    }

	#region Binding methods

	/// <summary>
	/// The old empire is unregistered before the new one is registered, so the slot context never
	/// holds two "Empire" entries. Passing null unbinds the empire. The skin is resolved at most
	/// once per design because InitCustomSkin sets a flag.
	/// </summary>
	public void BindEmpire(Empire empire)
	{
		if (this.empire != null)
		{
			this.slotPrerequisitesContext.SimulationObject = null;
			this.slotPrerequisitesContext.InterpreterContext.Unregister("Empire");
		}

		this.Empire = empire;
		if (this.empire != null)
		{
			this.slotPrerequisitesContext.SimulationObject = this.empire.SimulationObject;
			this.slotPrerequisitesContext.InterpreterContext.Register("Empire", this.empire.SimulationObject);
            this.InitCustomSkin();
	    }
    }

    /// <summary>
    /// Always unregisters first, so passing null simply removes the hero from the slot prerequisite
    /// context.
    /// </summary>
    public void BindHero(Hero hero)
    {
        this.slotPrerequisitesContext.InterpreterContext.Unregister("Hero");
        if (hero != null)
        {
            this.slotPrerequisitesContext.InterpreterContext.Register("Hero", hero.SimulationObject);
        }
    }

	#endregion

	#region Ship design layout methods

	/// <summary>
	/// Needs both Hull and Role, and the hull must define a layout for the role, otherwise an
	/// exception is thrown. The previous layout is disposed before it is replaced. The new layout
	/// is constructed from the definition and then loaded with the same definition.
	/// </summary>
	public void BuildShipDesignLayout(bool fillDefaultModule = true)
	{
		if (this.Hull == null)
		{
			throw new ArgumentNullException("Hull");
		}

		if (this.Role == null)
		{
			throw new ArgumentNullException("Role");
		}

        ShipDesignLayoutDefinition shipDesignLayoutDefinition = this.Hull.GetShipDesignLayoutDefinitionByShipRole(this.Role.Name);
		if (shipDesignLayoutDefinition == null)
		{
			throw new Exception("The Hull {0} does not define a layout based on the Role {1}", this.Hull.Name, this.Role.Name);
		}

        this.ReleaseLayout();
		this.Layout = new ShipDesignLayout(shipDesignLayoutDefinition, fillDefaultModule);
		this.Layout.Load(shipDesignLayoutDefinition);
	}

    /// <summary>
    /// Order matters: the layout can only be built after hull and role are set, slot bindings from
    /// the definition override the defaults, and the Ship is then rebuilt from the finished layout.
    /// </summary>
    public void BuildShipDesignFromDefinition(ShipDesignDefinition shipDesignDefinition)
    {
        this.Hull = shipDesignDefinition.GetHullDefinition();
        this.Role = shipDesignDefinition.GetShipRoleDefinition();
        this.BuildShipDesignLayout();

        this.Layout.OverrideSlotsBindingsFromShipDesignDefinition(shipDesignDefinition);
        this.ResetShip();
        this.DefaultName = shipDesignDefinition.Name;
        this.Hidden = shipDesignDefinition.Hidden;
        this.Editable = shipDesignDefinition.Editable;
        this.Tags = shipDesignDefinition.Tags;

		// Both the flag and the array are copied; only the flag survives saving, and Load uses it
		// to restore the array.
		this.HasUnlockPrerequisites = shipDesignDefinition.UnlockPrerequisites != null;
		this.privateUnlockPrerequisites = shipDesignDefinition.UnlockPrerequisites;
    }

    /// <summary>
    /// One entry per bound module in slot order; the same definition appears again for each slot
    /// that holds it.
    /// </summary>
    public List<ModuleDefinition> BuildModuleList()
    {
        List<ModuleDefinition> moduleDefinitions = new List<ModuleDefinition>();

        foreach (Slot slot in this.Layout.Slots)
        {
            if (slot.ModuleDefinition != null)
            {
                moduleDefinitions.Add(slot.ModuleDefinition);
            }
        }

        return moduleDefinitions;
    }

    /// <summary>
    /// Changing the hull clears the role and disposes the layout, so SetRole must follow before the
    /// design can be used. Passing the current hull does nothing.
    /// </summary>
    public void SetHull(HullDefinition hull = null)
    {
        if (this.Hull == hull)
        {
            return;
        }

        this.ReleaseLayout();
        this.Role = null;
        this.Hull = hull;
    }

    /// <summary>
    /// A null role or the current role is ignored. With a hull set, the layout and the Ship are
    /// rebuilt; without one, any layout is released.
    /// </summary>
    public void SetRole(ShipRoleDefinition role, bool fillDefaultModule = true)
    {
        if (role == null)
        {
            return;
        }

        if (this.Role == role)
        {
            return;
        }

        this.Role = role;
        if (this.Hull != null)
        {
            this.BuildShipDesignLayout(fillDefaultModule);
            this.ResetShip();
        }
        else
        {
            this.ReleaseLayout();
        }
    }

    /// <summary>
    /// Adopts the given layout object as it is. If the layout has no definition yet, it is loaded
    /// from the hull's layout for the role, then the Ship is rebuilt. Any null argument leaves the
    /// design unchanged.
    /// </summary>
    public void SetLayout(HullDefinition hull, ShipRoleDefinition role, ShipDesignLayout layout)
    {
        if (hull == null || role == null || layout == null)
        {
            return;
        }

        Hull = hull;
        Role = role;

        Layout = layout;

        if (Layout.Definition == null)
        {
            Layout.Load(Hull.GetShipDesignLayoutDefinitionByShipRole(Role.Name));
        }

        this.ResetShip();
    }

    /// <summary>
    /// Rebuilds this design as a copy of a valid model. Slots are matched by section name and slot
    /// name; model slots with no match in the new layout are skipped, and a null module in the
    /// model is bound as is. GUID and Medals are kept from this design, while names, model,
    /// revisions, tags, flags, slot prerequisite context content and skin state are copied.
    /// </summary>
    public void BuildShipDesignFromModel(ShipDesign model)
    {
        if (model == null)
        {
            return;
        }

		if (model.IsValid == false)
		{
			return;
		}

        this.Hull = model.Hull;
        this.Role = model.Role;
        this.BuildShipDesignLayout();

        for (int slotIndex = 0; slotIndex < model.Layout.Slots.Count; slotIndex++)
        {
            Slot slot = this.Layout.GetSlotByName(model.Layout.Slots[slotIndex].SectionDefinition.Name, model.Layout.Slots[slotIndex].Definition.Name);
            if (slot != null)
            {
                slot.BindModule(model.Layout.Slots[slotIndex].ModuleDefinition, false, true);
            }
        }

        this.UserName = model.UserName;
        this.DefaultName = model.DefaultName;
        this.Model = model.Model;
        this.Revision = model.Revision;
        this.DisplayedRevision = model.DisplayedRevision;

        this.ResetShip();

        this.cachedCosts = null;
        this.Hidden = model.Hidden;
        this.Editable = model.Editable;
        this.Tags = model.Tags;

		model.slotPrerequisitesContext.CopyContentTo(this.slotPrerequisitesContext);

		this.customSkinName = model.customSkinName;
		this.hullGuiElementCustomName = model.hullGuiElementCustomName;
		// Copying the initialization flag keeps the model's skin; InitCustomSkin will not
		// recompute it for this design.
		this.hasCustomSkinBeenInitialized = model.hasCustomSkinBeenInitialized;
    }

    #region GetSlots

    /// <summary>
    /// Returns nothing unless an empire index is set and a layout exists. Otherwise it returns one
    /// entry per slot: the module name, or an empty string for an empty slot, so positions match
    /// Layout.Slots.
    /// </summary>
    public List<string> GetSlots()
    {
        var slots = new List<string>();
        if (this.empireIndex != -1 && this.Layout != null)
        {
            foreach (Slot slot in this.Layout.Slots)
            {
                if (slot.ModuleDefinition != null)
                {
                    slots.Add((string)slot.ModuleDefinition.Name);
                }
                else
                {
                    slots.Add(string.Empty);
                }
            }
        }

        return slots;
    }

    #endregion

    /// <summary>
    /// Throws when hull, role, layout or layout definition is missing. Descriptors are returned in
    /// the order hull, role, layout definition.
    /// </summary>
    public SimulationDescriptor[] GetDescriptorsToApplyOnShip()
    {
        if (this.Hull == null)
        {
            throw new System.Exception(string.Format("{0} has an invalid hull definition.", this.LocalizedName));
        }

        if (this.Role == null)
        {
            throw new System.Exception(string.Format("{0} has an invalid role.", this.LocalizedName));
        }

        if (this.Layout == null)
        {
            throw new System.Exception(string.Format("{0} has an invalid layout.", this.LocalizedName));
        }

        ShipDesignLayoutDefinition layoutDefinition = Layout.Definition;
        if (layoutDefinition == null)
        {
            throw new System.Exception(string.Format("{0} has an invalid layout definition.", this.LocalizedName));
        }

		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		descriptors.AddRange(this.Hull.GetDescriptors());
		descriptors.AddRange(this.Role.GetDescriptors());
		descriptors.AddRange(layoutDefinition.GetDescriptors());
        
		return descriptors.ToArray();
    }

    /// <summary>
    /// With a model the design becomes a copy of it; without one, the layout is rebuilt from the
    /// current hull and role, which refills the default modules.
    /// </summary>
    public void ResetShipDesign(ShipDesign model = null)
    {
        if (model != null)
        {
            this.BuildShipDesignFromModel(model);
        }
        else if (this.Hull != null && this.Role != null)
        {
            this.BuildShipDesignLayout();
        }
    }

    /// <summary>
    /// Resolves the hull's XML reference to a level-up rule; returns null without a hull or when
    /// the reference resolves to nothing.
    /// </summary>
    public LevelUpRuleDefinition GetLevelUpRule()
    {
        if (this.Hull != null)
        {
			LevelUpRuleDefinition result = null;
			if (XmlNamedReference.GetInstanceFromXmlReference(this.Hull.LevelUpRuleReference, ref result) != null)
			{
				return result;
			}
        }

        return null;
    }

    /// <summary>
    /// Requires the design to be editable, every unlock prerequisite to pass for the given empire,
    /// and the empire's department of defense to report the design as up to date. The empire must
    /// not be null.
    /// </summary>
    public bool CanBeEditedBy(Empire empire)
    {
        if (this.Editable == false)
        {
            return false;
        }

        if (this.HasUnlockPrerequisites)
        {
			for (int i = 0; i < this.UnlockPrerequisites.Length; i++)
			{
				if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(empire.SimulationObject, this.UnlockPrerequisites[i]) == false)
				{
					return false;
				}
			}
        }

		var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return false;
		}

		return departmentOfDefense.IsShipDesignUpToDate(this);
    }

    /// <summary>
    /// A design without unlock prerequisites is unlocked even when it has no empire; one with
    /// prerequisites needs an empire that meets all of them.
    /// </summary>
    public bool IsUnlocked()
    {
        if (this.HasUnlockPrerequisites)
        {
			if (this.Empire == null)
			{
				return false;
			}

			for (int i = 0; i < this.UnlockPrerequisites.Length; i++)
			{
				if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(this.Empire.SimulationObject, this.UnlockPrerequisites[i]) == false)
				{
					return false;
				}
			}
        }

        return true;
    }

	/// <summary>
	/// Must run after the design has been read by the serializer. It reattaches the layout
	/// definition, resets the constructible descriptor arrays, builds or refreshes the Ship,
	/// rebinds the empire from the saved index when needed, and reloads unlock prerequisites from
	/// the ship design definition database using DefaultName.
	/// </summary>
	public void Load()
	{
		if (this.Layout != null)
		{
			if (this.Hull == null)
			{
				throw new System.Exception(string.Format("{0} has an invalid hull definition.", this.LocalizedName));
			}

			if (this.Role == null)
			{
				throw new System.Exception(string.Format("{0} has an invalid role.", this.LocalizedName));
			}

			this.Layout.Load(this.Hull.GetShipDesignLayoutDefinitionByShipRole(this.Role.Name));
		}

		this.InitializeConstructible();

		this.ResetShip();

		// Rebinds only when the saved index differs from the bound empire, or no empire is bound.
		// A saved index of -1 leaves the design without an empire.
		if (this.Empire == null || this.Empire.Index != this.empireIndex)
		{
			if (this.empireIndex >= 0)
			{
				var gameService = Services.GetService<IGameService>();
				var game = gameService.Game as Game;

				// Indexes the game's empire list directly with the saved index, so that list must
				// already exist and match the saved game.
				this.BindEmpire(game.Empires[this.empireIndex]);
			}
		}

		if (this.HasUnlockPrerequisites && this.UnlockPrerequisites == null)
		{
			var shipDesignDefinitionDatabase = Databases.GetDatabase<ShipDesignDefinition>();
			Game.AssertNotNull(shipDesignDefinitionDatabase);

			ShipDesignDefinition shipDesignDefinition;
			if (shipDesignDefinitionDatabase.TryGetValue(this.DefaultName, out shipDesignDefinition) == false)
			{
				Game.LogWarning("Could not retrieve ShipDesignDefinition '{0}'", this.DefaultName);
			}
			else
			{
				this.privateUnlockPrerequisites = shipDesignDefinition.UnlockPrerequisites;
			}
		}
	}

	#endregion

	#region InitializeConstructible

	/// <summary>
	/// Both descriptor arrays start empty rather than null.
	/// </summary>
	protected void InitializeConstructible()
	{
		this.InProgressDescriptors = new SimulationDescriptor[0];
		this.QueuedDescriptors = new SimulationDescriptor[0];
	}

	#endregion

	#region Serializable

	/// <summary>
	/// The same method reads and writes: each call returns the value read, or the current value
	/// when writing, and that value is assigned back.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.Model = serializer.SerializeAttribute<uint>("Model", this.Model);
		this.Revision = serializer.SerializeAttribute<uint>("Revision", this.Revision);
		this.Hidden = serializer.SerializeAttribute<bool>("Hidden", this.Hidden);

		this.empireIndex = serializer.SerializeAttribute<int>("Empire", this.empireIndex);
		this.Editable = serializer.SerializeAttribute<bool>("Editable", this.Editable);

		var versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 3u)
		{
			this.DisplayedRevision = serializer.SerializeAttribute<uint>("DisplayedRevision", this.DisplayedRevision);
		}
		else
		{
			// Saves before version 3 carry no displayed revision, so it is rebuilt with the same
			// rule the constructors use.
			this.DisplayedRevision = this.Revision + 1u;
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Hull and role are stored as references into their databases and resolved back to the
		// shared definitions on read.
		this.Hull = (HullDefinition)serializer.SerializeElement<DatabaseElementSerializer<HullDefinition>>("HullReference", new DatabaseElementSerializer<HullDefinition>(this.Hull, Databases.GetDatabase<HullDefinition>()));
		this.Role = (ShipRoleDefinition)serializer.SerializeElement<DatabaseElementSerializer<ShipRoleDefinition>>("RoleReference", new DatabaseElementSerializer<ShipRoleDefinition>(this.Role, Databases.GetDatabase<ShipRoleDefinition>()));
		this.DefaultName = serializer.SerializeElement<StaticString>("DefaultName", this.DefaultName);
		this.UserName = serializer.SerializeElement<string>("UserName", this.UserName);
		this.Layout = serializer.SerializeElement<ShipDesignLayout>("Layout", this.Layout);
		this.Medals = serializer.SerializeElement<Medal>("Medals", this.Medals, "Medal");
		this.HasUnlockPrerequisites = serializer.SerializeElement<bool>("HasUnlockPrerequisites", this.HasUnlockPrerequisites);
		
		// Version 1 added tags and version 2 added the skin fields; elements missing from an older
		// save keep their current values.
		var versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.Tags = serializer.SerializeElement<Tags>("Tags", this.Tags);
		}

		if (versionNumber >= 2u)
		{
			this.customSkinName = serializer.SerializeElement<string>("CustomSkinName", this.customSkinName);
			this.hullGuiElementCustomName = serializer.SerializeElement<string>("HullGuiElementCustomName", this.hullGuiElementCustomName);
			this.hasCustomSkinBeenInitialized = serializer.SerializeElement<bool>("CustomSkinInitialized", this.hasCustomSkinBeenInitialized);
		}
		else if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			// Older saves have no skin data, so clearing the flag makes InitCustomSkin compute the
			// skin again for the bound empire.
			this.hasCustomSkinBeenInitialized = false;
		}
	}

	#endregion

	#region Medals

	/// <summary>
	/// Medals are matched by definition name. A repeated medal replaces the entry with a new Medal
	/// whose count is one higher, so each definition has a single entry. Returns false only for a
	/// null definition.
	/// </summary>
	public bool AddMedal(MedalDefinition medalDefinition)
	{
		if (medalDefinition == null)
		{
			return false;
		}

		for (int i = 0; i < this.Medals.Count; i++)
		{
			if (this.Medals[i].Definition.Name == medalDefinition.Name)
			{
				this.Medals[i] = new Medal(this.Medals[i].Definition, this.Medals[i].Count + 1);
				return true;
			}
		}

		var medal = new Medal(medalDefinition);
		this.Medals.Add(medal);
		return true;
	}

    private void ResetMedals()
    {
		this.Medals.Clear();
    }

	#endregion

	#region Ship methods

    /// <summary>
    /// Searches the Ship's sections in order and returns the first module bound to the slot; Ship
    /// must not be null.
    /// </summary>
    public Module FindFirstModuleBySlot(Slot slot)
    {
        foreach (ShipSection section in this.Ship.Sections)
        {
            Module firstModuleBySlot = section.GetFirstModuleBySlot(slot);
            if (firstModuleBySlot != null)
            {
                return firstModuleBySlot;
            }
        }

        return null;
    }

	/// <summary>
	/// Creates the Ship only once and binds the module prerequisite context to it. Every call then
	/// adds the mothership descriptor if the ship lacks its tag, reapplies the design to the ship,
	/// and tries to resolve the custom skin.
	/// </summary>
	private void ResetShip()
	{
		if (this.Ship == null)
		{
			this.Ship = new Ship(this.GUID, ModifierForwardType.Multiplicative);
			this.Ship.Load();

			this.modulePrerequisitesContext.SimulationObject = this.Ship.SimulationObject;

			if (this.modulePrerequisitesContext.InterpreterContext == null)
			{
				this.modulePrerequisitesContext.InterpreterContext = new InterpreterContext();
			}

			this.modulePrerequisitesContext.InterpreterContext.Register(InterpreterContext.ContextName, this.Ship.SimulationObject);
		}

		// The tag check keeps the mothership descriptor from being added twice across repeated
		// calls.
		if (this.IsMothershipDesign && this.Ship.GetTags().Contains(Mothership.SimulationClass) == false)
		{
			var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
			Game.AssertNotNull(simulationDescriptorDatabase);

			SimulationDescriptor simulationDescriptor;
			if (simulationDescriptorDatabase.TryGetValue(Mothership.SimulationClass, out simulationDescriptor))
			{
				this.Ship.AddDescriptor(simulationDescriptor, false);
				this.Ship.Refresh(false);
			}
			else
			{
				Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The descriptor '{0}' cannot be found in the database", Mothership.SimulationClass);
			}
		}

		DepartmentOfDefense.ApplyShipDesignToShip(this.Ship, this);

        this.InitCustomSkin();
	}

	#endregion

	/// <summary>
	/// Round-trips every ship design definition through XML and checks that identity, names, hull,
	/// role, layout definition, slot count, link count and slot bindings survive.
	/// </summary>
	[UnitTestMethod("Game/Serialization", TestMethodAttribute.Scope.Application)]
	public static void UnitTest_ShipDesign()
	{
		var database = Databases.GetDatabase<ShipDesignDefinition>();
		var shipDesignDefinitions = database.GetValues();
		var sourceShipDesigns = new List<ShipDesign>();
		for(int i = 0; i < shipDesignDefinitions.Length; i++)
		{
			var shipDesignDefinition = shipDesignDefinitions[i];
			if (shipDesignDefinition == null)
			{
				continue;
			}
			// The loop index doubles as GUID and model number, so each design is distinct.
			var shipDesign = new ShipDesign((GameEntityGUID)(ulong)i, (uint)i);
			// Load runs first so the Ship and constructible arrays exist before the definition is
			// applied.
			shipDesign.Load();
			shipDesign.BuildShipDesignFromDefinition(shipDesignDefinition);
			sourceShipDesigns.Add(shipDesign);
		}

		var targetShipDesigns = new List<ShipDesign>();
		using (var memoryStream = new MemoryStream())
		{
			using (var serializer = new Cyrotor.Serialization.XmlSerializer(memoryStream, Serializer.SerializationMode.Write, new Cyrotor.Serialization.XmlSerializer.Settings("Root", false, false)))
			{
				serializer.SerializeElement("GameSaveDescriptor", sourceShipDesigns);
			}

			// The stream is rewound so that reading starts from the XML just written.
			memoryStream.Seek(0L, SeekOrigin.Begin);

			using (var readSerializer = new Cyrotor.Serialization.XmlSerializer(memoryStream, Serializer.SerializationMode.Read, new Cyrotor.Serialization.XmlSerializer.Settings("Root", false, false)))
			{
				readSerializer.SerializeElement("GameSaveDescriptor", targetShipDesigns);
			}

			for (int j = 0; j < targetShipDesigns.Count; j++)
			{
				targetShipDesigns[j].Load();
			}
		}

		Assert.AreEqual(sourceShipDesigns.Count, targetShipDesigns.Count, float.Epsilon);
		for (int k = 0; k < sourceShipDesigns.Count; k++)
		{
			var sourceShipDesign = sourceShipDesigns[k];
			var targetShipDesign = targetShipDesigns[k];

			Assert.AreEqual(sourceShipDesign.Model, targetShipDesign.Model);
			Assert.AreEqual(sourceShipDesign.Revision, targetShipDesign.Revision);
			Assert.AreEqual(sourceShipDesign.LocalizedName, targetShipDesign.LocalizedName);
			Assert.AreEqual(sourceShipDesign.GUID, targetShipDesign.GUID);

			Assert.AreEqual(sourceShipDesign.Hull, targetShipDesign.Hull);
			Assert.AreEqual(sourceShipDesign.Role, targetShipDesign.Role);

			var sourceLayout = sourceShipDesign.Layout;
			var targetLayout = targetShipDesign.Layout;

			Assert.AreEqual(sourceLayout.Definition, targetLayout.Definition);
			Assert.AreEqual(sourceLayout.Slots.Count, targetLayout.Slots.Count);
			Assert.IsTrue(sourceLayout.Links == null && targetLayout.Links == null || sourceLayout.Links.Length == targetLayout.Links.Length, "Wrong layout links count.");

			for (int l = 0; l < sourceLayout.Slots.Count; l++)
			{
				var sourceSlot = sourceLayout.Slots[l];
				var targetSlot = targetLayout.Slots[l];

				Assert.IsTrue(sourceSlot.Definition == null && targetSlot.Definition == null || sourceSlot.Definition.Name == targetSlot.Definition.Name, "Wrong layout slot definition.");
				Assert.AreEqual(sourceSlot.SectionDefinition.Name, targetSlot.SectionDefinition.Name);
				Assert.AreEqual(sourceSlot.ModuleDefinition, targetSlot.ModuleDefinition);
			}
		}
	}

	#region IGameEntity

	public GameEntityGUID GUID
	{
		get;
		private set;
	}

	public uint Model
	{
		get;
		private set;
	}

	public uint Revision
	{
		get;
		private set;
	}

	public uint DisplayedRevision
	{
		get;
		set;
	}

	#endregion

	#region IGameEntityProvider

	/// <summary>
	/// Yields a single null entry rather than an empty sequence.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		yield return null;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
	{
		return null;
	}

	#endregion

	#region IProductionProvider

	/// <summary>
	/// The design is available only to the empire it belongs to, and only while that empire's
	/// department of defense, if any, still considers it up to date.
	/// </summary>
	public bool IsAvailableOnContext(Empire empire, IGameEntity context)
	{
		Game.AssertNotNull(empire);

		var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();

		if (this.Empire != empire)
		{
			return false;
		}
		else if (departmentOfDefense != null && departmentOfDefense.IsShipDesignUpToDate(this) == false)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Each construction using the design adds one and each release removes one; the decrease goes
	/// through the UsageCount setter, which notifies the repository.
	/// </summary>
	public void NotifyConstructionUsage(Construction construction, bool usage)
	{
		if (usage)
		{
			this.UsageCount++;
		}
		else
		{
			this.UsageCount--;
		}
	}

	public void ResetCosts()
	{
		this.cachedCosts = null;
	}

	#endregion

	#region IPrerequisiteProvider

	/// <summary>
	/// Built on first read in this order: hull, role, each bound module (repeated per slot), then
	/// unlock prerequisites. The array is kept afterwards. Role must be set.
	/// </summary>
	public Prerequisite[] Prerequisites
	{
		get
		{
			if (this.cachedPrerequisites == null)
			{
				var constructionPrerequisits = new List<Prerequisite>();

				if (Hull == null)
				{
					Diagnostics.LogError("The ship has no hull. It probably has a wrong hull reference.");
				}
				else
				{
					if (this.Hull.Prerequisites != null)
					{
						Cyrotor.Unity.Framework.PrerequisiteHelper.AddPrerequisites(this.Hull.Prerequisites, ref constructionPrerequisits);
					}
				}

				if (this.Role.Prerequisites != null)
				{
					Cyrotor.Unity.Framework.PrerequisiteHelper.AddPrerequisites(this.Role.Prerequisites, ref constructionPrerequisits);
				}

				if (this.Layout != null)
				{
					for (int slotIndex = 0; slotIndex < this.Layout.Slots.Count; slotIndex++)
					{
						Slot slot = this.Layout.Slots[slotIndex];
						ModuleDefinition moduleDefinition = slot.ModuleDefinition;
						if (moduleDefinition != null)
						{
							if (moduleDefinition.Prerequisites != null)
							{
								Cyrotor.Unity.Framework.PrerequisiteHelper.AddPrerequisites(moduleDefinition.Prerequisites, ref constructionPrerequisits);
							}
						}
					}
				}

				if (this.UnlockPrerequisites != null)
				{
					Cyrotor.Unity.Framework.PrerequisiteHelper.AddPrerequisites(this.UnlockPrerequisites, ref constructionPrerequisits);
				}

				this.cachedPrerequisites = constructionPrerequisits.ToArray();
			}

			return this.cachedPrerequisites;
		}
	}

	#endregion

	#region IScoreProvider

	public StaticString ScoreProviderReference
	{
		get
		{
			return this.XmlSerializableScoreProviderReference;
		}
		set
		{
			this.XmlSerializableScoreProviderReference = (string)value;
		}
	}

	/// <summary>
	/// Always reads the hull's score provider reference; the setter stores nothing, so assigning
	/// ScoreProviderReference has no effect.
	/// </summary>
	public string XmlSerializableScoreProviderReference
	{
		get
		{
			return (string)this.Hull.ScoreProviderReference;
		}
		set
		{
		}
	}

	#endregion

	#region IBattleActionProvider

	/// <summary>
	/// Yields the hull's battle actions lazily; yields nothing without a hull.
	/// </summary>
	public IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		if (this.Hull != null)
		{
			for (int i = 0; i < this.Hull.BattleActions.Length; i++)
			{
				yield return this.Hull.BattleActions[i];
			}
		}
	}

	#endregion

	#region IRefreshable

	/// <summary>
	/// Call after binding or changing modules: the Ship is rebuilt first, then the cost cache is
	/// dropped so the next read of Costs reflects the new modules.
	/// </summary>
	public void Refresh()
	{
		this.ResetShip();
		this.ResetCosts();
	}

	#endregion

	#region Externals

	public override string ToString()
	{
		return this.LocalizedName;
	}

	#endregion

	/// <summary>
	/// Once set, it stops InitCustomSkin from recomputing the skin. It is saved from version 2 on
	/// and copied by BuildShipDesignFromModel.
	/// </summary>
	private bool hasCustomSkinBeenInitialized;

	#region CustomSkinName

	/// <summary>
	/// Runs only once, and only when a layout and an empire exist. It asks the empire for a skin
	/// and derives the skinned hull GUI element name from it. If no GUI element has that name, the
	/// hull name is used and the skin is cleared, so the design falls back to the plain hull.
	/// </summary>
	private void InitCustomSkin()
    {
		if (this.hasCustomSkinBeenInitialized == false && this.Layout != null && this.Empire != null)
		{
			this.customSkinName = this.GetMappingSpecialType(this.Empire);

			if (this.Hull != null)
			{
				this.hullGuiElementCustomName = Hull.GetGuiElementName(this.customSkinName);

				var guiElement = Gui.GetGuiElement(hullGuiElementCustomName);

				if (guiElement == null)
				{
					this.hullGuiElementCustomName = (string)Hull.Name;
					this.customSkinName = string.Empty;
				}
			}

			this.hasCustomSkinBeenInitialized = true;
		}
	}

	/// <summary>
	/// Disposes and clears the layout; it is safe to call when no layout is set.
	/// </summary>
	private void ReleaseLayout()
	{
		if (this.Layout != null)
		{
			this.Layout.Dispose();
			this.Layout = null;
		}
	}

	#endregion

	#region IDisposable

	/// <summary>
	/// A second call returns at once because of the disposed flag. The ship is unbound from the
	/// phantom garrison before it is disposed, and the empire is cleared only afterwards because it
	/// is needed to reach the department of defense. A design still counted as used is disposed
	/// anyway, with a warning.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		this.disposed = true;
		if (disposing)
		{
			this.Hull = null;
			this.Role = null;

			this.ReleaseLayout();

			if (this.Empire != null)
			{
				var departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.UnbindShipFromPhantomGarrison(this.Ship, true);
				}

				this.Empire = null;
			}

			if (this.Ship != null)
			{
				this.Ship.Dispose();
				this.Ship = null;
			}

            if (this.UsageCount > 0)
            {
                Game.LogWarning("[Optim] {0} #{1} ({2}) has been disposed but it is used {3} times.", this.LocalizedName, this.Revision, this.GUID, this.UsageCount);
            }

			this.modulePrerequisitesContext.SimulationObject = null;
            this.modulePrerequisitesContext = null;
		}
	}

	#endregion

	#region Auto design helpers

	/// <summary>
	/// Candidate used by the template pass: BaseWeight is the template weight, and Weight is that
	/// weight multiplied by the module level.
	/// </summary>
	private struct WeightedModuleDefinition
	{
		public readonly ModuleDefinition ModuleDefinition;
		public readonly float BaseWeight;
		public readonly float Weight;

		public WeightedModuleDefinition(ModuleDefinition moduleDefinition, float baseWeight, float weight)
		{
			this.ModuleDefinition = moduleDefinition;
			this.BaseWeight = baseWeight;
			this.Weight = weight;
		}
	}

	/// <summary>
	/// Keeps a floating weight per module, starting from how many slots hold it, and totalCount as
	/// the sum added. GetNextModule moves weight from the chosen module to the others, and that
	/// keeps the sum of weights equal to totalCount.
	/// </summary>
	private class ModulePattern
	{
		private int totalCount;

		private readonly Dictionary<ModuleDefinition, float> countPerModule = new Dictionary<ModuleDefinition, float>();

		public void AddModule(ModuleDefinition moduleDefinition, int count = 1)
		{
			if (!this.countPerModule.ContainsKey(moduleDefinition))
			{
				this.countPerModule.Add(moduleDefinition, count);
			}
			else
			{
				this.countPerModule[moduleDefinition] += count;
			}

			this.totalCount += count;
		}

		public void Clear()
		{
			this.countPerModule.Clear();
			this.totalCount = 0;
		}

		/// <summary>
		/// Chooses the module with the highest weight that fits the slot and passes the Edition
		/// prerequisite check; on equal weight the one met first in enumeration is kept. It then
		/// moves up to one unit of weight from the chosen module to the others, in proportion to
		/// their share of the rest. For example, with A at 3, B at 1 and a total of 4, A is chosen,
		/// B gains 1 × 1/(4−3) = 1 to reach 2, and A drops to 2.
		/// </summary>
		public ModuleDefinition GetNextModule(ShipDesign shipDesign, SlotDefinition slotDefinition)
		{
			ModuleDefinition selectedModule = null;
			float highestCount = float.MinValue;
			foreach (KeyValuePair<ModuleDefinition, float> pair in this.countPerModule)
			{
				if (pair.Value > highestCount && slotDefinition.CanModuleBeBound(pair.Key, shipDesign.SlotPrerequisitesContext) && PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(shipDesign.Ship.PrerequisiteContext, pair.Key, null, ShipDesign.ModulePrerequisiteFlags))
				{
					highestCount = pair.Value;
					selectedModule = pair.Key;
				}
			}

			if (selectedModule == null)
			{
				return null;
			}

			// A chosen module whose weight has reached 0 is still returned, but no weight is
			// moved.
			if (this.countPerModule[selectedModule] > 0f)
			{
				float amountToSpread = Mathf.Clamp01(this.countPerModule[selectedModule]);
				Dictionary<ModuleDefinition, float>.KeyCollection modules = this.countPerModule.Keys;
				for (int index = 0; index < modules.Count; index++)
				{
					ModuleDefinition module = modules.ElementAt(index);
					if (module != selectedModule)
					{
						this.countPerModule[module] += amountToSpread * (this.countPerModule[module] / (this.totalCount - this.countPerModule[selectedModule]));
					}
				}

				this.countPerModule[selectedModule] -= amountToSpread;
			}

			return selectedModule;
		}

		/// <summary>
		/// Lists each module name with its current weight, one per line, after the type name.
		/// </summary>
		public override string ToString()
		{
			var builder = new StringBuilder(this.GetType() + "\n");
			foreach (KeyValuePair<ModuleDefinition, float> pair in this.countPerModule)
			{
				builder.AppendFormat("{0}: {1}\n", pair.Key.Name, pair.Value);
			}

			return builder.ToString();
		}
	}

	#endregion
}
