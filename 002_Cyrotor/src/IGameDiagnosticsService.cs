using Cyrotor.Unity.Framework;

/// <summary>
/// Dumps of the game's state, by which the clients and the server of a game find a desynchronisation.
/// </summary>
public interface IGameDiagnosticsService : IService
{
	void ClearDumpFiles();

	string ComputeChecksum();

	string Dump(string tag);

	string RetrieveDumpPath(string name);
}
