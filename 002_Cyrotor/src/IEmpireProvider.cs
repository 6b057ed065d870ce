/// <summary>
/// Exposes a single Empire.
/// </summary>
public interface IEmpireProvider
{
	Empire Empire { get; }
}
