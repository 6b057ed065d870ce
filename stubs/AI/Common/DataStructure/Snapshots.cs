// Stand-in for the AI module's snapshots of game data (namespace Cyrotor.AI.Common.DataStructure): costs,
// prerequisites, actions and layouts, as the game fills them for the AI.
namespace Cyrotor.AI.Common.DataStructure
{
    public class CostSnapshot
    {
        public CostSnapshot(string resourceName, float value, bool instant, bool instantOnCompletion)
        {
            this.ResourceName = resourceName;
            this.Value = value;
            this.Instant = instant;
            this.InstantOnCompletion = instantOnCompletion;
        }

        public string ResourceName { get; private set; }

        public float Value { get; private set; }

        public bool Instant { get; private set; }

        public bool InstantOnCompletion { get; private set; }
    }

    /// <summary>
    /// A buyout cost of -1 means the element cannot be bought out.
    /// </summary>
    public class CostsSnapshot
    {
        public float BuyoutCost { get; set; }

        public float BuyoutByEmpirePointCost { get; set; }

        public CostSnapshot[] Costs { get; set; }
    }

    /// <summary>
    /// Failures lists the prerequisite flags that failed; none means the prerequisites hold.
    /// </summary>
    public class PrerequisitesSnapshot
    {
        public string[] Failures { get; set; }
    }

    public class ConstructibleDataSnapshot
    {
        public string Name { get; set; }

        public bool IsBuildable { get; set; }

        public CostsSnapshot CostsSnapshot { get; set; }
    }

    public class DiplomaticActionSnapshot
    {
        public string ActionName { get; set; }

        public string ActionType { get; set; }

        public int EmpireIndex { get; set; }

        public CostsSnapshot CostsSnapshot { get; set; }
    }

    public class DiplomaticTermDataSnapshot
    {
        public string DiplomaticTermName { get; set; }

        public int ReferenceEmpireIndex { get; set; }

        public int OtherEmpireIndex { get; set; }

        public CostsSnapshot ReferenceProposesAndProvides { get; set; }

        public CostsSnapshot ReferenceProposesAndReceives { get; set; }

        public PrerequisitesSnapshot GlobalPrerequisites { get; set; }
    }

    public class OutpostActionSnapshot
    {
        public string ActionName { get; set; }

        public string ActionType { get; set; }

        public CostsSnapshot CostsSnapshot { get; set; }
    }

    public class ElectionActionDataSnapshot
    {
        public string ElectionActionName { get; set; }

        public CostsSnapshot CostsSnapshot { get; set; }
    }

    public class TradableUnitaryPriceSnapshot
    {
        public UnitaryPrice[] PricePerResource { get; set; }

        public struct UnitaryPrice
        {
            public string ResourceName { get; set; }

            public float Amount { get; set; }
        }
    }

    /// <summary>
    /// One slot of a layout: LinkedSlots are the indexes of the slots that change with it.
    /// </summary>
    public class ShipLayoutSlotSnapshot
    {
        public enum ModuleCategory
        {
            None,
            Weapon,
            Defense,
            Support,
            Destruction,
            Squadron,
        }

        public string SlotName { get; set; }

        public bool IsHidden { get; set; }

        public bool ArePrerequisitesValid { get; set; }

        public int[] LinkedSlots { get; set; }

        public float ModuleCostMultiplier { get; set; }

        public CostsSnapshot Costs { get; set; }

        public ModuleCategory[] Categories { get; set; }
    }

    /// <summary>
    /// A module and the indexes of the slots it fits.
    /// </summary>
    public class ShipLayoutModuleSnapshot
    {
        public string ModuleName { get; set; }

        public int[] SlotIndexes { get; set; }
    }
}
