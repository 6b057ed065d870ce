/*
 * Service that registers and unregisters minor empires, handles the server's turn start, picks
 * fleet missions, is told of finished battles by node, and accepts pending fleet transfers.
 */
using Cyrotor.Unity.Framework;

public interface IMinorManagementService : IService
{
	void OnServerBeginTurn();

	void RegisterMinorEmpire(MinorEmpire minorEmpire);

	void UnregisterMinorEmpire(MinorEmpire minorEmpire);

	MinorFleetMissionData PickMission(MinorEmpire minorEmpire);

	void NotifyBattleFinished(GameNode node);

	void AddFleetPendingTransfer(MinorEmpire.FleetPendingTransfer fleet);
}
