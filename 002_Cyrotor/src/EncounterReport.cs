/*
 * Holds an ordered list of report instructions and writes it to, and reads it from, a binary
 * stream. Each instruction is written as its type's full name followed by its own packed data.
 * Unpack rebuilds each one by resolving that name, creating an uninitialized instance and letting
 * it read its fields. Display renders the header and then the imperative instructions, indented by
 * four spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

public class EncounterReport : IDisposable, IEncounterReportInstructionsContainer
{
	public EncounterReport()
	{
		this.Instructions = new List<EncounterReportInstruction>();
	}

	public List<EncounterReportInstruction> Instructions { get; private set; }

	public double LastInstructionStartTime { get; protected set; }

	public void Dispose()
	{
		Dispose(true);
	}

	/// <summary>
	/// Records the added instruction's start time as the last one, whatever order the list had
	/// before.
	/// </summary>
	public virtual void AddInstruction(EncounterReportInstruction instruction)
	{
		this.Instructions.Add(instruction);
		this.LastInstructionStartTime = instruction.StartTime;
	}

	public virtual void Pack(BinaryWriter writer)
	{
		// Layout: an Int32 count, then for each instruction its type full name and its Pack data;
		// Unpack reads in exactly this order.
		writer.Write(this.Instructions.Count);
		for (int index = 0; index < this.Instructions.Count; ++index)
		{
			writer.Write(this.Instructions[index].GetType().FullName);
			this.Instructions[index].Pack(writer);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		int instructionCount = reader.ReadInt32();
		// A negative count means the stream does not hold a packed report.
		if (instructionCount < 0)
		{
			throw new Cyrotor.Diagnostics.Exception("Invalid instruction count {0}", instructionCount);
		}

		if (this.Instructions == null)
		{
			this.Instructions = new List<EncounterReportInstruction>();
		}
		else
		{
			this.Instructions.Clear();
		}

		for (int instIndex = 0; instIndex < instructionCount; ++instIndex)
		{
			string instructionTypeName = reader.ReadString();
			// Type.GetType receives only the full name Pack wrote, so the type must be resolvable
			// from that name alone.
			Type instructionType = Type.GetType(instructionTypeName);
			if (instructionType == null)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't get instruction type {0}", instructionTypeName);
			}

			if (!typeof(EncounterReportInstruction).IsAssignableFrom(instructionType) || instructionType.IsAbstract)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't create instance of type {0}", instructionTypeName);
			}

			// GetUninitializedObject runs no constructor or field initializer, so the instance
			// gets its state only from its own Unpack.
			EncounterReportInstruction instruction = FormatterServices.GetUninitializedObject(instructionType) as EncounterReportInstruction;
			if (instruction == null)
			{
				throw new Cyrotor.Diagnostics.Exception("Can't create instance of type {0}", instructionTypeName);
			}

			instruction.Unpack(reader);
			this.Instructions.Add(instruction);
		}
	}

	/// <summary>
	/// Example: a report with one imperative instruction prints the header, a newline, then that
	/// instruction indented by four spaces.
	/// </summary>
	public string Display()
	{
		return string.Format("{0}{1}", this.DisplayInformation(string.Empty), this.DisplayInstructions(instructionOffset));
	}

	protected virtual string DisplayInformation(string offset)
	{
		return offset + this.GetType().Name;
	}

	protected string DisplayInstructions(string offset)
	{
		this.stringBuilder.Length = 0;
		for (int i = 0; i < this.Instructions.Count; ++i)
		{
			// Non-imperative instructions are left out here, and so are their sub-instructions.
			if (this.Instructions[i].IsImperative)
			{
				this.stringBuilder.Append("\n");
				this.stringBuilder.Append(this.Instructions[i].Display(offset));
			}
		}

		return this.stringBuilder.ToString();
	}

	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		// Each instruction is disposed before the list is cleared; disposed is set only on this
		// path.
		if (disposing)
		{
			if (this.Instructions != null)
			{
				for (int i = 0; i < this.Instructions.Count; ++i)
				{
					this.Instructions[i].Dispose();
				}

				this.Instructions.Clear();
			}
			this.disposed = true;
		}
	}

	protected bool disposed;
	private StringBuilder stringBuilder = new StringBuilder();
	private static string instructionOffset = "    ";
}
