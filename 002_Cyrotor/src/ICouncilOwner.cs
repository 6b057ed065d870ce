/*
 * Population owner and game entity that exposes its empire, a council, and a debug toggle for
 * representatives.
 */
using Cyrotor.Unity.Framework;

public interface ICouncilOwner : IPopulationOwner<Population>, IGameEntity, ISimulationObjectProvider
{
	Empire Empire { get; }
	bool DebugDisplayRepresentatives { get; set; }
	Council GetCouncil();
}
