/// <summary>
/// Collects empire rewards and applies them for an encounter, on either the client or the server.
/// </summary>
public interface IEncounterEmpireRewardHolder
{
	void AddReward(EncounterEmpireReward reward);
	void ClientApplyRewards(Encounter encounter);
	void ServerApplyRewards(Encounter encounter);
}
