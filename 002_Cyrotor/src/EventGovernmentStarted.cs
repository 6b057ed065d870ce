/*
 * Empire event for a new active government that also takes part in population events. Unlike the
 * events with fixed names, its definitions come straight from the government's definition.
 * Whatever that list holds, including nothing, is what PopulationEventDefinitions returns. The
 * raising context repeats the empire in all three slots.
 */
#region

using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

#endregion

public class EventGovernmentStarted : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
    #region Constructors and Destructors

    public EventGovernmentStarted(Empire empire, ActiveGovernment newGovernment)
        : base(empire)
    {
        this.ActiveGovernment = newGovernment;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
    }

    #endregion

    #region Public Properties

    public ActiveGovernment ActiveGovernment { get; private set; }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            return this.ActiveGovernment.Definition.PopulationEventDefinitions;
        }
    }
    #endregion

	#region Public Methods
	public override string ToString()
	{
		// Reads ActiveGovernment.Definition, so a null government throws when the text is built.
		return string.Format("[TBD] Government successfully changed to {0}.", this.ActiveGovernment.Definition.Name);
	}
	#endregion
}
