/*
 * Service with a client end-turn step and a refresh of system values.
 */
using Cyrotor.Unity.Framework;

public interface IDiplomaticPressureService : IService
{
	void ClientEndTurn();
	void RefreshSystemsValues();
}
