/*
 * Holds a fixed amount of a named resource that is always instant and never instant-on-completion.
 * It has no XML mapping and is built only through its constructor. Clone and the binary form carry
 * only the resource name and the value.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class InstantCost : ICost
{
	public bool Instant
	{
		get
		{
			return true;
		}
	}

	public bool InstantOnCompletion
	{
		get
		{
			return false;
		}
	}

	public StaticString ResourceName { get; private set; }

	public float Value { get; set; }

	public InstantCost(StaticString resourceName, float value)
	{
		this.ResourceName = resourceName;
		this.Value = value;
	}

	public float GetValue(InterpreterContext context)
	{
		return this.Value;
	}

	public ICost Clone()
	{
		return new InstantCost(this.ResourceName, this.Value);
	}

	public void Deserialize(BinaryReader reader)
	{
		this.ResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.ResourceName);
		writer.Write(this.Value);
	}
}
