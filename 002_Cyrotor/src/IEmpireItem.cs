/// <summary>
/// UI item that is bound to a GuiEmpire through one call.
/// </summary>
public interface IEmpireItem
{
	void BindEmpire(GuiEmpire empire);
}
