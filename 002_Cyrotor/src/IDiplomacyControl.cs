/// <summary>
/// Two turn-start hooks, one for the server and one for the client.
/// </summary>
public interface IDiplomacyControl
{
	void OnServerBeginTurn();
	void OnClientBeginTurn();
}
