/// <summary>
/// Accepts report instructions and exposes the last instruction's start time as a double.
/// </summary>
public interface IEncounterReportInstructionsContainer
{
	double LastInstructionStartTime { get; }
	void AddInstruction(EncounterReportInstruction instruction);
}
