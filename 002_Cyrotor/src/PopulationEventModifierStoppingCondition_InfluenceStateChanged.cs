/// <summary>
/// Ends the modifier once the context star system reports an influence state other than the
/// configured State, which is read from XML. Bind subscribes to the system's
/// OnInfluenceStateChanged event when the context is a ColonizedStarSystem. Otherwise it logs and
/// unbinds immediately. Unbind guards against a null context for that case.
/// </summary>
public class PopulationEventModifierStoppingCondition_InfluenceStateChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return true;
		}
	}

	[global::System.Xml.Serialization.XmlAttribute("State")]
	public ColonizedStarSystem.ColonizedInfluenceState State { get; set; }

	public override void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		base.Bind(populationEventModifier, populationEventRaisingContext);
		ColonizedStarSystem colonizedStarSystem = this.context.Context as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogError("Context should be a ColonizedStarSystem.", new object[0]);
			this.Unbind();
			return;
		}
		colonizedStarSystem.OnInfluenceStateChanged += this.ColonizedStarSystem_OnInfluenceStateChanged;
	}

	public override void Unbind()
	{
		ColonizedStarSystem colonizedStarSystem = (this.context == null) ? null : (this.context.Context as ColonizedStarSystem);
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.OnInfluenceStateChanged -= this.ColonizedStarSystem_OnInfluenceStateChanged;
		}
		base.Unbind();
	}

	private void ColonizedStarSystem_OnInfluenceStateChanged(object sender, StarSystemInfluenceStateChangedEventArgs e)
	{
		// Example: if State is A, a change to B ends the modifier. A notification still reporting
		// A, or one about another system, does not.
		if (e.StarSystem == this.context.Context && e.InfluenceState != this.State)
		{
			base.RequestModifierEnd();
		}
	}
}
