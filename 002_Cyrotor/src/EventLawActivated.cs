/// <summary>
/// Law event for an activation; ToString prints the raw law Name rather than a GUI title.
/// </summary>
public class EventLawActivated : EventOnPolitics
{
	public EventLawActivated(Cyrotor.Unity.Game.Empire empire, LawDefinition lawDefinition) : base(empire, lawDefinition.Politics)
	{
		this.LawDefinition = lawDefinition;
	}

	public LawDefinition LawDefinition { get; private set; }

	public override string ToString()
	{
		return string.Format("Law '{0}' activated.", this.LawDefinition.Name);
	}
}
