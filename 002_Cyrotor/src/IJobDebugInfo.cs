/// <summary>
/// Exposes a single DebugInfoString for debugging output.
/// </summary>
public interface IJobDebugInfo
{
    string DebugInfoString { get; }
}
