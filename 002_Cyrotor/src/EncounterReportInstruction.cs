/*
 * Base for report instructions: each has a start time, an optional action id and a tree of
 * sub-instructions that packs, unpacks, displays and disposes recursively. Subclasses override
 * Name, IsActive, IsImperative, DisplayInformation and Pack/Unpack. They call the base methods
 * first so the shared fields come before their own in the stream. Unpack creates instances without
 * running a constructor, which is why the sub-instruction list and the string builder are checked
 * for null before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public abstract class EncounterReportInstruction : IDisposable, IEncounterReportInstructionsContainer
{
	private static StaticString defaultName = "Instruction";
	private static string subInstructionOffset = "    ";
	protected bool disposed;
	private StringBuilder stringBuilder = new StringBuilder();

	/// <summary>
	/// Leaves SubInstructions null; Unpack creates the list when it is missing.
	/// </summary>
	public EncounterReportInstruction()
	{
	}

	/// <summary>
	/// Display prints the action id only when it differs from BattleSimulation.ActionIdInvalid.
	/// </summary>
	public EncounterReportInstruction(double startTime, uint associatedActionId = 0)
	{
		this.StartTime = startTime;
		this.AssociatedActionId = associatedActionId;
		this.SubInstructions = new List<EncounterReportInstruction>();
		this.LastInstructionStartTime = this.StartTime;
	}

	/// <summary>
	/// EncounterReport prints only imperative instructions at its top level.
	/// </summary>
	public virtual bool IsImperative
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// EncounterPhaseReport.GetFirstActiveInstruction looks for instructions that return true here;
	/// the base always returns false.
	/// </summary>
	public virtual bool IsActive
	{
		get
		{
			return false;
		}
	}

	public virtual StaticString Name
	{
		get
		{
			return defaultName;
		}
	}

	public double StartTime { get; private set; }
	public List<EncounterReportInstruction> SubInstructions { get; private set; }
	public double LastInstructionStartTime { get; private set; }

	public uint AssociatedActionId { get; private set; }

	public void Dispose()
	{
		Dispose(true);
	}

	/// <summary>
	/// Overwrites LastInstructionStartTime with the added instruction's start time, so it tracks
	/// the most recently added instruction, not the latest in time.
	/// </summary>
	public void AddInstruction(EncounterReportInstruction instruction)
	{
		this.SubInstructions.Add(instruction);
		this.LastInstructionStartTime = instruction.StartTime;
	}

	/// <summary>
	/// The base version only supplies an empty list, creating one when it is null and clearing a
	/// reused one.
	/// </summary>
	public virtual void GetRealizationEvents(Director_Encounter director, IGalaxyEncounterEntityRepository entityRepository, ref List<EncounterRealizationEvent> eventsListToFill)
	{
		if (eventsListToFill == null)
		{
			eventsListToFill = new List<EncounterRealizationEvent>();
		}
		else
		{
			eventsListToFill.Clear();
		}
	}

	/// <summary>
	/// Layout: a Double start time, a UInt32 action id, an Int32 sub-instruction count, then for
	/// each sub-instruction its type full name and its Pack data; Unpack mirrors this order.
	/// </summary>
	public virtual void Pack(BinaryWriter writer)
	{
		writer.Write(this.StartTime);
		writer.Write(this.AssociatedActionId);
		writer.Write(this.SubInstructions.Count);
		for (int index = 0; index < this.SubInstructions.Count; ++index)
		{
			writer.Write(this.SubInstructions[index].GetType().FullName);
			this.SubInstructions[index].Pack(writer);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		this.StartTime = reader.ReadDouble();
		this.AssociatedActionId = reader.ReadUInt32();
		int subInstructionCount = reader.ReadInt32();
		// A negative count means the stream does not hold a packed instruction.
		if (subInstructionCount < 0)
		{
			throw new Cyrotor.Diagnostics.Exception("Invalid sub instruction count {0}", subInstructionCount);
		}

		if (this.SubInstructions == null)
		{
			this.SubInstructions = new List<EncounterReportInstruction>();
		}
		else
		{
			this.SubInstructions.Clear();
		}

		for (int instIndex = 0; instIndex < subInstructionCount; ++instIndex)
		{
			string instructionTypeName = reader.ReadString();
			System.Type instructionType = Type.GetType(instructionTypeName);
			if (instructionType == null)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't get instruction type {0}", instructionTypeName);
			}

			if (!typeof(EncounterReportInstruction).IsAssignableFrom(instructionType) || instructionType.IsAbstract)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't create instance of type {0}", instructionTypeName);
			}

			// No constructor or field initializer runs here, so SubInstructions and stringBuilder
			// stay null until Unpack or the display code creates them.
			EncounterReportInstruction instruction = FormatterServices.GetUninitializedObject(instructionType) as EncounterReportInstruction;
			if (instruction == null)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't create instance of type {0}", instructionTypeName);
			}

			instruction.Unpack(reader);
			this.SubInstructions.Add(instruction);
		}
	}

	/// <summary>
	/// Each nesting level adds four spaces, and every sub-instruction is shown, imperative or not.
	/// </summary>
	public string Display(string offset)
	{
		return string.Format("{0}{1}", this.DisplayInformation(offset), this.DisplaySubInstructions(offset + subInstructionOffset));
	}

	protected virtual string DisplayInformation(string offset)
	{
		if (this.AssociatedActionId == BattleSimulation.ActionIdInvalid)
		{
			// Example: start time 3.5, offset "    " and name Instruction give "(003.50)
			// Instruction".
			return string.Format("({2:000.00}) {0}{1}", offset, this.Name, this.StartTime);
		}

		return string.Format("({2:000.00}) {0}{1} actionId={3}", offset, this.Name, this.StartTime, this.AssociatedActionId);
	}

	protected string DisplaySubInstructions(string offset)
	{
		// Needed for instances built by Unpack, whose field initializer never ran.
		if (this.stringBuilder == null)
		{
			this.stringBuilder = new StringBuilder();
		}

		this.stringBuilder.Length = 0;
		for (int i = 0; i < this.SubInstructions.Count; ++i)
		{
			this.stringBuilder.Append("\n");
			this.stringBuilder.Append(this.SubInstructions[i].Display(offset));
		}

		return this.stringBuilder.ToString();
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		// Disposes the whole sub-instruction tree depth first, then clears the list.
		if (disposing)
		{
			if (this.SubInstructions != null)
			{
				for (int i = 0; i < this.SubInstructions.Count; ++i)
				{
					this.SubInstructions[i].Dispose();
				}

				this.SubInstructions.Clear();
			}

			this.disposed = true;
		}
	}
}
