/*
 * Prism service with a game ID, and a Notify call that takes a data type with an optional data
 * string and entity context. It also has hooks for the game lifecycle and technology unlocks.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Prism;

public interface IPrismGameService : IPrismService, IService
{
	string GameID { get; }

	void Notify(PrismDataType prismDataType, string data = null, IGameEntity context = null);

	void OnGameEnded(string victoryType);

	void OnGameLoaded();

	void OnNewGameStarted();

	void OnNewGameCreated();

	void OnTechnologyUnlock(string technologyName, string stageName, bool isStage);
}
