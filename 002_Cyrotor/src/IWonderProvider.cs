/// <summary>
/// Exposes the GUI constructible element that this provider reports as its wonder.
/// </summary>
public interface IWonderProvider
{
	GuiConstructibleElement Wonder { get; }
}
