/// <summary>
/// Tells the player that a population boost has ended for one affinity. Bind stores the affinity
/// from the event. If the notification window is a
/// PopulationCollectionThresholdReachedNotificationWindow, Bind also passes the affinity to it. For
/// any other event type, Bind logs an error and returns false. Only the affinity is saved, as an
/// attribute. Title and description insert the population title into their base localized text.
/// GuiPopulation looks up the population definition on first use and caches it, so that lookup
/// needs Affinity to be set first, either by Bind or by loading.
/// </summary>
public class NotificationPopulationBoostEnded : GuiNotification
{
	public Cyrotor.StaticString Affinity
	{
		get;
		private set;
	}

	public GuiPopulationDefinition GuiPopulation
	{
		get
		{
			if (this.populationDefinition == null)
			{
				this.populationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.Affinity);
			}
			return this.populationDefinition;
		}
	}

	private GuiPopulationDefinition populationDefinition;

	#region Serialization

	public NotificationPopulationBoostEnded()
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
		EventPopulationBoostEnded eventPopulationBoostEnded = gameEvent as EventPopulationBoostEnded;
		if (eventPopulationBoostEnded == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString()
                , gameEvent.GetType().ToString()
            });
			return false;
		}
		this.Affinity = eventPopulationBoostEnded.Affinity;
		PopulationCollectionThresholdReachedNotificationWindow populationCollectionThresholdReachedNotificationWindow = this.NotificationWindow as PopulationCollectionThresholdReachedNotificationWindow;
		if (populationCollectionThresholdReachedNotificationWindow != null)
		{
			populationCollectionThresholdReachedNotificationWindow.PopulationAffinity = this.Affinity;
		}
		return true;
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), this.GuiPopulation.Title);
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), this.GuiPopulation.Title);
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Affinity = serializer.SerializeAttribute<Cyrotor.StaticString>("Affinity", this.Affinity);
	}
	#endregion
}
