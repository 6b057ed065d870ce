/*
 * Phase report: an EncounterReport that also carries a phase index, a duration and a last-phase
 * flag. In binary form it is the base instruction list followed by these three fields. Reset lets
 * one instance be reused for another phase by clearing its instructions.
 */
using System.IO;


public class EncounterPhaseReport : EncounterReport
{
	/// <summary>
	/// The default phase index of -1 marks a report that is not yet tied to a phase.
	/// </summary>
	public EncounterPhaseReport() : this(-1, 0.0, false)
	{
	}

	public EncounterPhaseReport(int phaseIndex) : this(phaseIndex, 0.0, false)
	{
	}

	public EncounterPhaseReport(int phaseIndex, double phaseDuration, bool isLastReport)
	{
		this.PhaseIndex = phaseIndex;
		this.PhaseDuration = phaseDuration;
		this.IsLastPhase = isLastReport;
	}

	public int PhaseIndex { get; private set; }
	public double PhaseDuration { get; private set; }
	public bool IsLastPhase { get; set; }

	/// <summary>
	/// Scans in list order and returns the first instruction whose IsActive is true, or null if
	/// there is none; the base instruction class reports false, so only types that override
	/// IsActive can match.
	/// </summary>
	public EncounterReportInstruction GetFirstActiveInstruction()
	{
		for (int i = 0; i < this.Instructions.Count; ++i)
		{
			EncounterReportInstruction instruction = this.Instructions[i];
			if (instruction.IsActive)
			{
				return instruction;
			}
		}

		return null;
	}

	public void SetPhaseDuration(double newPhaseDuration)
	{
		this.PhaseDuration = newPhaseDuration;
	}

	/// <summary>
	/// IsLastPhase keeps whatever value it had.
	/// </summary>
	public void Reset(int phaseIndex, double phaseDuration)
	{
		this.PhaseIndex = phaseIndex;
		this.PhaseDuration = phaseDuration;

		this.Instructions.Clear();
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Must stay in the order Unpack reads: Int32, Double, Boolean, after the base instruction
		// data.
		writer.Write(this.PhaseIndex);
		writer.Write(this.PhaseDuration);
		writer.Write(this.IsLastPhase);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.PhaseIndex = reader.ReadInt32();
		this.PhaseDuration = reader.ReadDouble();
		this.IsLastPhase= reader.ReadBoolean();
	}

	protected override string DisplayInformation(string offset)
	{
		return string.Format("{0}Phase report #{1} - duration = {2}", offset, this.PhaseIndex, this.PhaseDuration);
	}
}
