/// <summary>
/// Single entry point for raising a battle simulation event of a given type from an initiator to a
/// target; the container defaults to null, generating an event instruction defaults to false, and
/// the associated action id defaults to 0.
/// </summary>
public interface IBattleSimulationEventController
{
	void RaiseBattleSimulationEvent(EncounterEventType eventType, IBattleSimulationEntity initiator, IBattleSimulationEntity target, IEncounterReportInstructionsContainer instructionsContainer = null, bool generateEventInstruction = false, uint associatedActionId = 0u);
}
