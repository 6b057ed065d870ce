// Stand-in for the AI module's context data requests (namespace Cyrotor.AI.Common.IO.Messages.ContextDataSync):
// the AI names what it wants to know (by GUID, index or element type), the game fills the snapshots in.
// The lists are made empty with the message; the arrays by empire index are sized by the AI.
using System.Collections.Generic;
using Cyrotor.AI.Common.DataStructure;

namespace Cyrotor.AI.Common.IO.Messages.ContextDataSync
{
    /// <summary>
    /// The elements of ElementType ("law", "technology"...) seen from the entity ContextGuid: whether
    /// each can be built (prerequisites of FlagArray) and what it costs. With Filters, only the
    /// elements whose prerequisites of those flags hold are listed.
    /// </summary>
    public class SyncPrerequisite : GameStateSyncMessage
    {
        public SyncPrerequisite()
        {
            this.ConstructibleDataSnapshots = new List<ConstructibleDataSnapshot>();
        }

        public ulong ContextGuid { get; set; }

        public string ElementType { get; set; }

        public string[] FlagArray { get; set; }

        public string[] Filters { get; set; }

        public bool NeedPrerequisites { get; set; }

        public bool NeedCosts { get; set; }

        public List<ConstructibleDataSnapshot> ConstructibleDataSnapshots { get; private set; }
    }

    /// <summary>
    /// With the state of each technology, in the order of ConstructibleDataSnapshots.
    /// </summary>
    public class SyncTechnologies : SyncPrerequisite
    {
        public SyncTechnologies()
        {
            this.TechnologyStates = new List<int>();
        }

        public List<int> TechnologyStates { get; private set; }
    }

    public class SyncDiplomaticAction : GameStateSyncMessage
    {
        public SyncDiplomaticAction()
        {
            this.DiplomaticActionSnapshots = new List<DiplomaticActionSnapshot>();
        }

        public ulong MajorEmpireGuid { get; set; }

        public List<DiplomaticActionSnapshot> DiplomaticActionSnapshots { get; private set; }
    }

    /// <summary>
    /// Costs that only some factions have, by name: FactionSpecificValues[i] is FactionSpecificNames[i].
    /// </summary>
    public class SyncFactionSpecific : GameStateSyncMessage
    {
        public SyncFactionSpecific()
        {
            this.FactionSpecificNames = new List<string>();
            this.FactionSpecificValues = new List<CostsSnapshot>();
        }

        public ulong MajorEmpireGuid { get; set; }

        public List<string> FactionSpecificNames { get; private set; }

        public List<CostsSnapshot> FactionSpecificValues { get; private set; }
    }

    public class SyncDiplomaticTerm : GameStateSyncMessage
    {
        public SyncDiplomaticTerm()
        {
            this.DiplomaticTerms = new List<DiplomaticTermDataSnapshot>();
        }

        public ulong ReferenceGuid { get; set; }

        public List<DiplomaticTermDataSnapshot> DiplomaticTerms { get; private set; }
    }

    /// <summary>
    /// RecipeCosts holds the costs of the recipes found, in the order of RecipeGuids.
    /// </summary>
    public class SyncRecipeCost : GameStateSyncMessage
    {
        public SyncRecipeCost()
        {
            this.RecipeGuids = new List<ulong>();
            this.RecipeCosts = new List<CostsSnapshot>();
        }

        public ulong MajorEmpireGuid { get; set; }

        public List<ulong> RecipeGuids { get; set; }

        public List<CostsSnapshot> RecipeCosts { get; private set; }
    }

    /// <summary>
    /// The gains of the start actions of each objective set of a quest.
    /// </summary>
    public class SyncQuestActionGain : GameStateSyncMessage
    {
        public SyncQuestActionGain()
        {
            this.GainsPerObjectiveSet = new List<GainsSnapshot[]>();
        }

        public int EmpireIndex { get; set; }

        public ulong QuestInstanceID { get; set; }

        public List<GainsSnapshot[]> GainsPerObjectiveSet { get; private set; }
    }

    public class SyncTradable : GameStateSyncMessage
    {
        public enum TradablePriceType
        {
            Buyout,
            Sell,
        }

        public ulong TradableId { get; set; }

        public TradablePriceType PriceType { get; set; }

        public TradableUnitaryPriceSnapshot[] PricePerEmpireIndex { get; set; }
    }

    /// <summary>
    /// The gains of one element, by name, of ElementType; added to the gains already given.
    /// </summary>
    public class SyncElementGain : GameStateSyncMessage
    {
        public string ElementName { get; set; }

        public string ElementType { get; set; }

        public GainsSnapshot Gains { get; set; }
    }

    public class SyncShipCosts : GameStateSyncMessage
    {
        public ulong EmpireGuid { get; set; }

        public ulong ShipGuid { get; set; }

        public CostsSnapshot RepairCosts { get; set; }

        public CostsSnapshot RetrofitCosts { get; set; }
    }

    public class SyncWreckedMotherShipCosts : GameStateSyncMessage
    {
        public ulong ShipGuid { get; set; }

        public CostsSnapshot[] CostByEmpireIndex { get; set; }
    }

    public class SyncOutpostAction : GameStateSyncMessage
    {
        public SyncOutpostAction()
        {
            this.OutpostActionSnapshots = new List<OutpostActionSnapshot>();
        }

        public ulong OutpostGuid { get; set; }

        public List<OutpostActionSnapshot> OutpostActionSnapshots { get; private set; }
    }

    public class SyncElectionAction : GameStateSyncMessage
    {
        public SyncElectionAction()
        {
            this.ElectionActionData = new List<ElectionActionDataSnapshot>();
        }

        public ulong EmpireGuid { get; set; }

        public List<ElectionActionDataSnapshot> ElectionActionData { get; private set; }
    }
}
