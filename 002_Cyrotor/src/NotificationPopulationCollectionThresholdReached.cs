/// <summary>
/// Tells the player that a population's collection threshold was reached. Bind stores the
/// population affinity from the event. If the notification window is a
/// PopulationCollectionThresholdReachedNotificationWindow, Bind also hands the affinity to that
/// window. Any other event type logs an error and fails the bind. The affinity is saved as an
/// element so it can be restored on load. GuiPopulation fetches the population definition for the
/// affinity on first access and caches it. GetDescription inserts that definition's full title,
/// requested with both flags true, into the GUI element's description text.
/// </summary>
public class NotificationPopulationCollectionThresholdReached : GuiNotification
{
	private Cyrotor.StaticString populationAffinity;
	private GuiPopulationDefinition guiPopulation;

	public GuiPopulationDefinition GuiPopulation
	{
		get
		{
			if (this.guiPopulation == null)
			{
				this.guiPopulation = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.populationAffinity);
			}
			return this.guiPopulation;
		}
	}

	#region Serialization

	public NotificationPopulationCollectionThresholdReached()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PopulationCollectionThresholdReachedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventPopulationCollectionThresholdReached eventPopulationCollectionThresholdReached = gameEvent as EventPopulationCollectionThresholdReached;
		if (eventPopulationCollectionThresholdReached == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		this.populationAffinity = eventPopulationCollectionThresholdReached.PopulationAffinity;

		PopulationCollectionThresholdReachedNotificationWindow populationCollectionThresholdReachedNotificationWindow = this.NotificationWindow as PopulationCollectionThresholdReachedNotificationWindow;

		if (populationCollectionThresholdReachedNotificationWindow != null)
		{
			populationCollectionThresholdReachedNotificationWindow.PopulationAffinity = this.populationAffinity;
		}

		return true;
	}

	public override string GetDescription()
	{
		return Gui.Localize(this.guiElement.Description, this.GuiPopulation.GetFullTitle(true, true));
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.populationAffinity = serializer.SerializeElement<Cyrotor.StaticString>("PopulationAffinity", this.populationAffinity);
	}

	#endregion
}
