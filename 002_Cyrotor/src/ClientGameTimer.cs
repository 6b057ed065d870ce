/// <summary>
/// Empty abstract base that the client-side timer classes derive from.
/// </summary>
public abstract class ClientGameTimer
{
}
