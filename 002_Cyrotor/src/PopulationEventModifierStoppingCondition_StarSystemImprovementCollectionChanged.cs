/// <summary>
/// Ends the modifier when a named improvement is added to or removed from the context star system,
/// as chosen by Action. ImprovementName arrives from XML through a string property. Bind subscribes
/// to StarSystemImprovementCollectionChange when the context is a ColonizedStarSystem and otherwise
/// logs an error and unbinds immediately. Unbind guards against a null context, so a second call
/// does not dereference null.
/// </summary>
public class PopulationEventModifierStoppingCondition_StarSystemImprovementCollectionChanged : PopulationEventModifierStoppingCondition
{
	public override bool IsContextBased
	{
		get
		{
			return true;
		}
	}

	[global::System.Xml.Serialization.XmlAttribute("Action")]
	public global::System.ComponentModel.CollectionChangeAction Action { get; set; }

	[global::System.Xml.Serialization.XmlAttribute("ImprovementName")]
	public string XmlSerializableImprovementName
	{
		get
		{
			return this.ImprovementName;
		}
		set
		{
			this.ImprovementName = value;
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString ImprovementName { get; private set; }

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
		colonizedStarSystem.StarSystemImprovementCollectionChange += this.ColonizedStarSystem_StarSystemImprovementCollectionChange;
	}

	public override void Unbind()
	{
		ColonizedStarSystem colonizedStarSystem = (this.context != null) ? (this.context.Context as ColonizedStarSystem) : null;
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.StarSystemImprovementCollectionChange -= this.ColonizedStarSystem_StarSystemImprovementCollectionChange;
		}
		base.Unbind();
	}

	private void ColonizedStarSystem_StarSystemImprovementCollectionChange(object sender, global::System.ComponentModel.CollectionChangeEventArgs e)
	{
		// Soft cast, so null elements and elements of other types are both skipped rather than
		// throwing.
		StarSystemImprovement starSystemImprovement = e.Element as StarSystemImprovement;
		if (starSystemImprovement == null)
		{
			return;
		}
		// Matching uses the improvement definition's name. For example, Remove with a name ends
		// the modifier when any improvement of that definition is removed.
		if (e.Action == this.Action && starSystemImprovement.StarSystemImprovementDefinition.Name == this.ImprovementName)
		{
			base.RequestModifierEnd();
		}
	}
}
