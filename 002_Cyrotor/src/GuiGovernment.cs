/*
 * Wraps a GovernmentDefinition for the GUI. It passes the definition's descriptors, default class
 * and formatted costs to tooltip and effect providers, and adds helpers for the leader display
 * format and for whether an empire may redirect votes.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

#endregion

public class GuiGovernment : GuiWrapper, IDescriptorEffectProvider, IFinalCostsProvider
{
    #region Constructors and Destructors

    public GuiGovernment(GovernmentDefinition definition)
        : base(definition.Name)
    {
        this.Definition = definition;
    }

    #endregion

    #region Public Properties

    public GovernmentDefinition Definition { get; private set; }

    public StaticString DefaultClass
    {
        get { return this.Definition.DefaultClass; }
    }

    public override string TooltipClass
    {
        get { return "Government"; }
    }

    public override string Category
    {
        get { return "CategoryGovernment"; }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Looks up the GUI element by the given active government's definition name, not by this
    /// wrapper's Definition.
    /// </summary>
    public string LeaderFormat(ActiveGovernment activeGovernment)
    {
        var guiElement = Gui.GetGuiElement(activeGovernment.Definition.Name) as GovernmentGuiElement;
        return guiElement.LeaderFormat;
    }

    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return Gui.FormatCosts(Definition, costResolutionContext);
    }

    #endregion

    #region Explicit Interface Methods

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Definition.GetDescriptors();
    }

    #endregion
    /// <summary>
    /// Returns true only when the empire has a senate and that senate lacks the
    /// ReadOnlyGovernmentDictatorshipCommon tag. An empire without a senate gets false.
    /// </summary>
    public bool CanRedirectVotes(Empire empire)
    {
        var senate = empire.GetSenat();
        if (senate != null)
        {
            if (senate.GetTags().Contains(Senate.ReadOnlyGovernmentDictatorshipCommon))
                return false;

            return true;
        }
        else
            return false;
    }
}
