using System;

/// <summary>
/// Ends the modifier when the mothership detaches from the context star system. Bind subscribes
/// only if the context is an ExploitedStarSystem and skips silently otherwise. Unbind repeats the
/// cast and detaches. The handler ends the modifier on every firing without checking its arguments.
/// </summary>
public class PopulationEventModifierStoppingCondition_MothershipDetached : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return false;
		}
	}

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		// Reads the parameter rather than the stored field; after base.Bind both refer to the same
		// context.
		ExploitedStarSystem exploitedStarSystem = populationEventRaisingContext.Context as ExploitedStarSystem;
		if (exploitedStarSystem != null)
		{
			exploitedStarSystem.MothershipDetached += this.ExploitedStarSystem_MothershipDetached;
		}
	}

	public override void Unbind()
	{
		ExploitedStarSystem exploitedStarSystem = this.context.Context as ExploitedStarSystem;
		if (exploitedStarSystem != null)
		{
			exploitedStarSystem.MothershipDetached -= this.ExploitedStarSystem_MothershipDetached;
		}
		base.Unbind();
	}

	private void ExploitedStarSystem_MothershipDetached(object sender, EventArgs e)
	{
		base.RequestModifierEnd();
	}
}
