/// <summary>
/// Single callback on the alliance repository for the start of a server turn.
/// </summary>
public interface IAllianceRepositoryServiceControl
{
	void OnServerBeginTurn();
}
