/// <summary>
/// Raises a population state catch-up event for a colonized star system whose simulation object
/// carries the DescriptorName tag. The tag name is read from XML through a string property. The
/// event definition name comes from FormatEventName with no arguments and is looked up in the
/// population event database. A found definition is sent through the event service; a missing one
/// logs a warning.
/// </summary>
public class PopulationStateDefinition_SystemBesieged : PopulationStateDefinition
{
	[global::System.Xml.Serialization.XmlAttribute("DescriptorName")]
	public string XmlSerializableDescriptorName
	{
		get
		{
			return this.DescriptorName;
		}
		set
		{
			this.DescriptorName = value;
		}
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public global::Cyrotor.StaticString DescriptorName { get; set; }

	public override void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population)
	{
		global::Cyrotor.Unity.Framework.IDatabase<PopulationEventDefinition> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<PopulationEventDefinition>(false);
		global::Cyrotor.Unity.Event.IEventService eventService = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Event.IEventService>();
		Game.Assert(eventService != null);
		ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
		// Contexts that are not colonized systems, and systems lacking the tag, raise nothing.
		if (colonizedStarSystem == null)
		{
			return;
		}
		if (colonizedStarSystem.SimulationObject.Tags.Contains(this.DescriptorName))
		{
			PopulationEventDefinition populationEventDefinition = null;
			string text = this.FormatEventName(new object[0]);
			if (database.TryGetValue(text, out populationEventDefinition))
			{
				eventService.Notify(new EventPopulationStateCatchup(empire, colonizedStarSystem, population, populationEventDefinition));
				return;
			}
			global::Cyrotor.Diagnostics.LogWarning((global::Cyrotor.Diagnostics.Flags)8, "'{0}' not found in database.", new object[]
			{
				this.FormatEventName(new object[0])
			});
		}
	}
}
