/*
 * Wraps a named ground battle strategy for the GUI. Its effects come from the descriptor database
 * entry with the same name as the strategy, and any failure flags passed at construction become
 * FailureInfo entries for tooltips.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

#endregion

public class GuiGroundBattleStrategy : GuiWrapper, IDescriptorEffectProviderExtended, IFailureInfosProvider,
    IDescriptorEffectProvider
{
    #region Constructors and Destructors

    public GuiGroundBattleStrategy(string strategyName, StaticString[] failureFlags = null) : base(strategyName)
    {
        this.StrategyName = strategyName;
        this.FailureInfos = new List<FailureInfo>();
        if (failureFlags != null)
        {
            // FailureInfo.AddFlags adds entries for the given flags to FailureInfos. With null
            // flags the list stays empty.
            FailureInfo.AddFlags(failureFlags, this.FailureInfos);
        }
    }

    #endregion

    #region Public Properties

    public string StrategyName { get; private set; }

    public StaticString DefaultClass
    {
        get { return (StaticString)"ClassColonizedStarSystem"; }
    }

    public override string TooltipClass
    {
        get { return "GroundBattleStrategy"; }
    }

    #endregion

    #region Explicit Interface Properties

    public Tags IgnoreContextTags
    {
        // Returns a new Tags instance on each read, holding only "ClassColonizedStarSystem".
        get { return new Tags("ClassColonizedStarSystem"); }
    }

    public List<FailureInfo> FailureInfos { get; private set; }

    #endregion

    #region Explicit Interface Methods

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        // Yields one descriptor, fetched by the strategy name each time the sequence is
        // enumerated.
        yield return descriptorDatabase.GetValue(this.StrategyName);
    }

    #endregion
}
