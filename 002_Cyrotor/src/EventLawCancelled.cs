/// <summary>
/// Law event for a cancellation; the law's Politics goes to the base, and ToString shows the GUI
/// title.
/// </summary>
public class EventLawCancelled : EventOnPolitics
{
	public EventLawCancelled(Empire empire, LawDefinition lawDefinition) : base(empire, lawDefinition.Politics)
	{
		this.LawDefinition = lawDefinition;
	}

	public LawDefinition LawDefinition { get; private set; }

	public override string ToString()
	{
		return string.Format("Law '{0}' cancelled.", Gui.GetTitle(this.LawDefinition.Name));
	}
}
