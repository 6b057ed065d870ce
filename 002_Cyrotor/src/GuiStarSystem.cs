/*
 * Wraps a star system node for the GUI, together with the colonized system on it if there is one.
 * The constructor builds a GuiColonizedStarSystem for any colonized system, and a GuiSystemGrowth
 * only when that system belongs to the player empire. Most members forward to one of these two and
 * return a sentinel when it is absent. Ownerships and GuiColonizedStarSystems instead query the
 * colonized-system repository by node position, so they can list several colonized systems.
 * Descriptors come from node effects and failure infos from diplomatic state, each gathered into a
 * list field that is cleared and refilled on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

using UnityEngine;

public class GuiStarSystem : GuiWrapper, ISimulationObjectProvider, ISystemGrowthProvider, IPopulationCountProvider, IOwnershipsProvider, ITimeBubblesProvider, ISystemDefenseProvider, INodeRootsProvider, IDescriptorEffectProvider, IFailureInfosProvider
{
    /// <summary>
    /// colonizedStarSystem may be null for an uncolonized node.
    /// </summary>
    public GuiStarSystem(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
        : base(starSystemNode.Name)
    {
        this.StarSystemNode = starSystemNode;
        this.ColonizedStarSystem = colonizedStarSystem;
        if (this.ColonizedStarSystem != null)
        {
            this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
        }
        // Growth is visible only to the owner, so systems of other empires leave
        // VisibleGuiSystemGrowth null.
        if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
        {
            this.VisibleGuiSystemGrowth = new GuiSystemGrowth(this.ColonizedStarSystem);
        }
    }

    public SimulationObject SimulationObject
    {
        get
        {
            return this.StarSystemNode.SimulationObject;
        }
    }

    public StarSystemNode StarSystemNode { get; private set; }
    public ColonizedStarSystem ColonizedStarSystem { get; set; }
    public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }

    public virtual GameEntityGUID GUID
    {
        get
        {
            if (this.StarSystemNode != null)
                return this.StarSystemNode.GUID;
            return GameEntityGUID.Zero;
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return "ClassStarSystem";
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "StarSystem";
        }
    }

    public override string Title
    {
        get
        {
            // A colonized system is titled "<localized node name> - <leader name>" for the owning
            // empire as the player sees it. Otherwise LocalizedName is returned without going
            // through Gui.Localize.
            if (this.ColonizedStarSystem != null)
                return string.Format("{0} - {1}", Gui.Localize(this.StarSystemNode.LocalizedName), Gui.GuiWrapperProviderService.GetGuiEmpire(this.ColonizedStarSystem.Empire).GetLeaderName(this.ColonizedStarSystem.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle"));
            return this.StarSystemNode.LocalizedName;
        }
    }

    public override string Description
    {
        get
        {
            return Gui.GetDescription(this.StarSystemNode.Type);
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryStarSystem";
        }
    }

    public override string SubCategory
    {
        get
        {
            string title = Gui.GetTitle(this.StarSystemNode.Type);
            // A null or empty title yields an empty string instead of being localized.
            return string.IsNullOrEmpty(title) ? string.Empty : Gui.Localize(title);
        }
    }

    public override bool UseSubCategoryGuiElement
    {
        get
        {
            return false;
        }
    }

    public string PopulationCountContext
    {
        get
        {
            return "StarSystem";
        }
    }

    public override Color Color
    {
        get
        {
            if (this.ColonizedStarSystem != null)
                return this.ColonizedStarSystem.Empire.Color;
            return Color.white;
        }
    }

    /// <summary>
    /// -1 marks growth as not visible, which covers uncolonized systems and systems owned by
    /// another empire; the growth members below follow the same convention.
    /// </summary>
    public float RelativeSystemGrowthStock
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.RelativeSystemGrowthStock;
            return -1.0f;
        }
    }

    public float RelativeSystemGrowthMax
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.RelativeSystemGrowthMax;
            return -1.0f;
        }
    }

    public float NetSystemGrowth
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.NetSystemGrowth;
            return -1.0f;
        }
    }

    /// <summary>
    /// Unlike the growth members, population is read for any owner and reads 0 when the node is
    /// uncolonized.
    /// </summary>
    public int PopulationCount
    {
        get
        {
            if (this.ColonizedStarSystem != null)
                return this.ColonizedStarSystem.PopulationCount;
            return 0;
        }
    }

    public int TurnsBeforeChange
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.TurnsBeforeChange;
            return -1;
        }
    }

    public Population NextChangingPopulation
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.NextChangingPopulation;
            return null;
        }
    }

    public PopulationChange NextChange
    {
        get
        {
            if (this.VisibleGuiSystemGrowth != null)
                return this.VisibleGuiSystemGrowth.NextChange;
            return PopulationChange.None;
        }
    }

    /// <summary>
    /// Each enumeration queries the repository for every colonized system at this node position and
    /// wraps each one anew. The GuiColonizedStarSystem property, by contrast, covers only the
    /// system given to the constructor.
    /// </summary>
    public IEnumerable<GuiColonizedStarSystem> GuiColonizedStarSystems
    {
        get
        {
            IColonizedStarSystemRepositoryService starSystemsService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(starSystemsService);
            IEnumerable<ColonizedStarSystem> colonizedStarSystems = starSystemsService.GetValues(this.StarSystemNode.NodePosition);
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                yield return new GuiColonizedStarSystem(colonizedStarSystem);
            }
        }
    }

    public IEnumerable<IOwnershipProvider> Ownerships
    {
        get
        {
            IColonizedStarSystemRepositoryService starSystemsService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(starSystemsService);
            IEnumerable<ColonizedStarSystem> colonizedStarSystems = starSystemsService.GetValues(this.StarSystemNode.NodePosition);
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                IOwnershipProvider newOwnershipProvider = new GuiColonizedStarSystem(colonizedStarSystem);
                yield return newOwnershipProvider;
            }
        }
    }

    /// <summary>
    /// The defense values below read 0 when the node has no colonized system.
    /// </summary>
    public float DefenseStock
    {
        get
        {
            if (this.GuiColonizedStarSystem != null)
                return this.GuiColonizedStarSystem.DefenseStock;
            return 0f;
        }
    }

    public float DefenseMax
    {
        get
        {
            if (this.GuiColonizedStarSystem != null)
                return this.GuiColonizedStarSystem.DefenseMax;
            return 0f;
        }
    }

    public float DefenseNet
    {
        get
        {
            if (this.GuiColonizedStarSystem != null)
                return this.GuiColonizedStarSystem.DefenseNet;
            return 0f;
        }
    }

    public float DefenseRatio
    {
        get
        {
            if (this.GuiColonizedStarSystem != null)
                return this.GuiColonizedStarSystem.DefenseRatio;
            return 0f;
        }
    }

    public SpaceRoots Roots
    {
        get
        {
            return StarSystemNode.Roots;
        }
    }

    public bool IsBeingUnrooted
    {
        get
        {
            return StarSystemNode.IsBeingUnrooted;
        }
    }

    /// <summary>
    /// Returns the shared failureInfosCache, which is cleared at the start of every read, so a list
    /// returned earlier changes on the next read. A failure is added only while the cursor is a
    /// TimeBubbleCursor and the owning empire has a diplomatic simulation object whose
    /// TurnsBeforeTimeBubblesAreAllowed is above zero. That turn count is stored with the failure.
    /// </summary>
    public List<FailureInfo> FailureInfos
    {
        get
        {
            failureInfosCache.Clear();

            if (ColonizedStarSystem != null && Gui.GetCursor() is TimeBubbleCursor)
            {
                Empire empire = ColonizedStarSystem.Empire;
                DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
                SimulationObjectWrapper empireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empire.Index);

                if (empireSimulationObject != null)
                {
                    float turnsBeforeTimeBubblesAreAllowed = empireSimulationObject.GetPropertyValue(GuiStarSystem.TurnsBeforeTimeBubblesAreAllowedPropertyName);
                    if (turnsBeforeTimeBubblesAreAllowed > 0)
                    {
                        failureInfosCache.Add(new FailureInfo(FailureFlags.TimeBubbleCannotBePlacedBecauseContextualDiplomacy, turnsBeforeTimeBubblesAreAllowed));
                    }
                }
            }

            return failureInfosCache;
        }
    }

    /// <summary>
    /// Set by the constructor only for player-owned systems and null otherwise.
    /// </summary>
    GuiSystemGrowth VisibleGuiSystemGrowth { get; set; }

    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        return Title;
    }

    public override Texture2D GetImage(StaticString size)
    {
        return Gui.GetTexture(this.StarSystemNode.Type, size);
    }

    /// <summary>
    /// Returns -1 unless the system belongs to the player empire. For an ExploitedStarSystem the
    /// count comes from its mothership instead of the system.
    /// </summary>
    public int GetVisiblePopulationCount(Empire empire)
    {
        if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire)
        {
            if (this.ColonizedStarSystem is ExploitedStarSystem)
                return (this.ColonizedStarSystem as ExploitedStarSystem).Mothership.PopulationCount;
            return this.ColonizedStarSystem.PopulationCount;
        }
        return -1;
    }

    public int GetTroopCount(GroundBattleTroopType troopType)
    {
        if (this.GuiColonizedStarSystem != null)
        {
            return this.GuiColonizedStarSystem.GetTroopCount(troopType);
        }
        return 0;
    }

    public string FormatTroops()
    {
        if (this.GuiColonizedStarSystem != null)
        {
            return this.GuiColonizedStarSystem.FormatTroops();
        }
        return string.Empty;
    }

    IEnumerable<GuiTimeBubble> ITimeBubblesProvider.GetTimeBubbles()
    {
        ITimeBubbleRepositoryService timeBubbleRepo = Services.GetService<ITimeBubbleRepositoryService>();
        foreach (TimeBubble timeBubble in timeBubbleRepo.GetTimeBubbles(StarSystemNode.NodePosition))
        {
            yield return new GuiTimeBubble(timeBubble);
        }
    }

    /// <summary>
    /// The body runs lazily once enumeration starts. It clears nodeEffectsCache, lets the
    /// repository fill it with the effects on this node's GUID, then yields every descriptor of
    /// each effect's definition in order. Because the cache is a field, two enumerations running at
    /// once share it.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        INodeEffectRepositoryService nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();

        nodeEffectsCache.Clear();
        nodeEffectRepositoryService.GetEffectsOnNode(StarSystemNode.GUID, nodeEffectsCache);

        for (int i = 0; i < nodeEffectsCache.Count; i++)
            foreach (SimulationDescriptor descriptor in nodeEffectsCache[i].Definition.GetDescriptors())
                yield return descriptor;
    }

    /// <summary>
    /// Name of the property read from the diplomatic empire object in FailureInfos.
    /// </summary>
    public static readonly StaticString TurnsBeforeTimeBubblesAreAllowedPropertyName = "TurnsBeforeTimeBubblesAreAllowed";

    /// <summary>
    /// Filled by the node effect repository during GetDescriptors and reused on each call.
    /// </summary>
    List<NodeEffect> nodeEffectsCache = new List<NodeEffect>();

    List<FailureInfo> failureInfosCache = new List<FailureInfo>();

}
