/*
 * Models a tribute in which one empire pays another an even per-turn share of a resource for a set
 * number of turns, by shifting a per-resource simulation property on both empires. Start lowers
 * the provider's property by the per-turn amount and raises the receiver's, and Stop reverses both
 * and marks the tribute Terminated. Update is called on an Active tribute and calls Stop when
 * either empire has been eliminated, when a ForceTruce tribute's provider holds the
 * BreakDiplomaticTributes ability toward the receiver, or when the turns run out. After a load,
 * the empires exist only as indices until LoadGame resolves them against game.Empires.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Newtonsoft.Json;

using UnityEngine;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class DiplomaticTribute : ISerializable
{
	/// <summary>
	/// The lifecycle runs Inactive to Active through Start, then to Terminated through Stop; each
	/// method checks the current state and logs an error instead of acting when it is wrong.
	/// </summary>
	public enum State
	{
		Inactive = 0,
		Active = 1,
		Terminated = 2,
	}

	/// <summary>
	/// Only ForceTruce tributes can be ended early by the BreakDiplomaticTributes ability; Demand
	/// tributes end early only when an empire is eliminated.
	/// </summary>
	public enum Source
	{
		ForceTruce = 0,
		Demand = 1,
	}

	/// <summary>
	/// Holds the provider's index read by Unpack or SerializeAttributes until LoadGame turns it
	/// into an Empire; -1 means no index has been read.
	/// </summary>
	private int empireIndexWhichProvides = -1;

	private int empireIndexWhichReceives = -1;

	/// <summary>
	/// Formatted with ResourceName to build the name of the simulation property both empires must
	/// carry; for example, a resource named "Dust" gives "DiplomaticTributeNetDust".
	/// </summary>
	private static readonly StaticString ReadOnlyResourceUpkeepPropertyNameFormat = new StaticString("DiplomaticTributeNet{0}");

	public State TributeState { get; private set; }

	public Source TributeSource { get; private set; }

	[JsonIgnore]
	public Empire EmpireWhichProvides { get; private set; }

	[JsonIgnore]
	public Empire EmpireWhichReceives { get; private set; }

	/// <summary>
	/// Reads the resolved Empire, so EmpireWhichProvides must already have been set by the full
	/// constructor or by LoadGame.
	/// </summary>
	public int EmpireWhichProvidesIndex { get { return EmpireWhichProvides.Index; } }

	public int EmpireWhichReceivesIndex { get { return EmpireWhichReceives.Index; } }

	public StaticString ResourceName { get; private set; }

	public float ResourceAmountTotal { get; private set; }

	public float ResourceAmountPerTurn { get; private set; }

	public int TotalDuration { get; private set; }

	public int RemainingDuration { get; private set; }

	/// <summary>
	/// Used for deserialization, and chained by the full constructor, so every tribute starts
	/// Inactive with Demand as the default source.
	/// </summary>
	public DiplomaticTribute()
	{
		this.TributeState = State.Inactive;
		this.TributeSource = Source.Demand;
	}

	public DiplomaticTribute(Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float resourceAmountTotal, int totalDuration, Source source) : this()
	{
		// totalDuration must be positive because it divides the total below and is the turn count
		// that Update counts down.
		Game.Assert(totalDuration > 0);

		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
		this.ResourceName = resourceName;
		this.ResourceAmountTotal = resourceAmountTotal;
		this.TotalDuration = totalDuration;
		this.RemainingDuration = this.TotalDuration;
		// The per-turn amount is an even split: 100 over 4 turns gives 25 per turn. Start adds
		// exactly this value and Stop takes it back, so the two stay symmetric.
		this.ResourceAmountPerTurn = this.ResourceAmountTotal / this.TotalDuration;
		this.TributeSource = source;
	}

	/// <summary>
	/// Fills in only the empire references that are still null, so a tribute built with the full
	/// constructor keeps its empires; an exception during the lookup is logged, not rethrown.
	/// </summary>
	public void LoadGame(Game game)
	{
		try
		{
			if (this.EmpireWhichProvides == null)
			{
				this.EmpireWhichProvides = game.Empires[this.empireIndexWhichProvides];
			}

			if (this.EmpireWhichReceives == null)
			{
				this.EmpireWhichReceives = game.Empires[this.empireIndexWhichReceives];
			}
		}
		catch (Exception exception)
		{
			Game.LogException(exception);
		}
	}

	public void Update()
	{
		// Update acts only on an Active tribute; in any other state it logs and returns.
		if (this.TributeState != State.Active)
		{
			Game.LogError("TributeState is {0}. It should have been Active.", this.TributeState);
			return;
		}

		// Eliminated empires?
		if (this.EmpireWhichProvides.HasBeenEliminated || this.EmpireWhichReceives.HasBeenEliminated)
		{
			this.Stop();
			return;
		}

		// You could break diplomatic stuff if you could run the risk for the penalties.
		if (this.TributeSource == Source.ForceTruce &&
		    DepartmentOfForeignAffairs.HasDiplomaticAbility(this.EmpireWhichProvides, this.EmpireWhichReceives, DiplomaticAbilityDefinition.Names.BreakDiplomaticTributes))
		{
			this.Stop();
			return;
		}

		// The counter is decremented before the test, so a 3-turn tribute stops on its third
		// Update call (3 to 2, 2 to 1, 1 to 0).
		if (--this.RemainingDuration == 0)
		{
			this.Stop();
			return;
		}
	}

	/// <summary>
	/// Returns false without touching either empire when the tribute is not Inactive, when a
	/// ForceTruce tribute could already be broken, or when either empire lacks the property; the
	/// state becomes Active only on success.
	/// </summary>
	public bool Start()
	{
		if (this.TributeState != State.Inactive)
		{
			Game.LogError("TributeState is {0}. It should have been Inactive.", this.TributeState);
			return false;
		}

		// Applies the same ability test that Update uses, so a ForceTruce tribute that would be
		// broken on its first turn never starts.
		if (this.TributeSource == Source.ForceTruce && DepartmentOfForeignAffairs.HasDiplomaticAbility(this.EmpireWhichProvides, this.EmpireWhichReceives, DiplomaticAbilityDefinition.Names.BreakDiplomaticTributes))
		{
			Game.LogWarning("Trying to start a diplomatic tribute on empires that have the BreakDiplomaticTributes ability.");
			return false;
		}

		string resourceUpkeepPropertyName = string.Format(ReadOnlyResourceUpkeepPropertyNameFormat, this.ResourceName);

		if (!this.EmpireWhichProvides.HasProperty(resourceUpkeepPropertyName) || !this.EmpireWhichReceives.HasProperty(resourceUpkeepPropertyName))
		{
			Game.LogError("Empire does not have a simulation property named '{0}'.", resourceUpkeepPropertyName);
			return false;
		}

		// Sets the base value from the property's current value: with 25 per turn, a provider
		// value of 10 becomes a base of -15. Refresh follows each change so the simulation
		// recomputes.
		this.EmpireWhichProvides.SetPropertyBaseValue(resourceUpkeepPropertyName, this.EmpireWhichProvides.GetPropertyValue(resourceUpkeepPropertyName) - this.ResourceAmountPerTurn);
		this.EmpireWhichProvides.Refresh();
		
		this.EmpireWhichReceives.SetPropertyBaseValue(resourceUpkeepPropertyName, this.EmpireWhichReceives.GetPropertyValue(resourceUpkeepPropertyName) + this.ResourceAmountPerTurn);
		this.EmpireWhichReceives.Refresh();

		this.TributeState = State.Active;

		return true;
	}

	/// <summary>
	/// Undoes the adjustment made in Start and marks the tribute Terminated; it acts only on an
	/// Active tribute.
	/// </summary>
	public void Stop()
	{
		if (this.TributeState != State.Active)
		{
			Game.LogError("TributeState is {0}. It should have been Active.", this.TributeState);
			return;
		}

		string resourceUpkeepPropertyName = string.Format(ReadOnlyResourceUpkeepPropertyNameFormat, this.ResourceName);

		if (!this.EmpireWhichProvides.HasProperty(resourceUpkeepPropertyName) || !this.EmpireWhichReceives.HasProperty(resourceUpkeepPropertyName))
		{
			Game.LogError("Empire does not have a simulation property named '{0}'.", resourceUpkeepPropertyName);
			return;
		}

		// An empire without a SimulationObject is skipped, but the other empire is still restored
		// and the state still becomes Terminated.
		if (this.EmpireWhichProvides.SimulationObject != null)
		{
			this.EmpireWhichProvides.SetPropertyBaseValue(resourceUpkeepPropertyName, this.EmpireWhichProvides.GetPropertyValue(resourceUpkeepPropertyName) + this.ResourceAmountPerTurn);
			this.EmpireWhichProvides.Refresh();
		}

		if (this.EmpireWhichReceives.SimulationObject != null)
		{
			this.EmpireWhichReceives.SetPropertyBaseValue(resourceUpkeepPropertyName, this.EmpireWhichReceives.GetPropertyValue(resourceUpkeepPropertyName) - this.ResourceAmountPerTurn);
			this.EmpireWhichReceives.Refresh();
		}

		this.TributeState = State.Terminated;
	}

	/// <summary>
	/// Writes nine fields in the fixed order that Unpack reads back. The empires are written as
	/// indices, so after Unpack, LoadGame must run before the Empire properties can be used.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		writer.Write((int)this.TributeState);
		writer.Write(this.EmpireWhichProvides.Index);
		writer.Write(this.EmpireWhichReceives.Index);
		writer.Write((string)this.ResourceName);
		writer.Write(this.ResourceAmountTotal);
		writer.Write(this.ResourceAmountPerTurn);
		writer.Write(this.TotalDuration);
		writer.Write(this.RemainingDuration);
		writer.Write((int)this.TributeSource);
	}

	/// <summary>
	/// Only the empire indices are restored here, not the Empire references.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.TributeState = (State)reader.ReadInt32();
		this.empireIndexWhichProvides = reader.ReadInt32();
		this.empireIndexWhichReceives = reader.ReadInt32();
		this.ResourceName = reader.ReadString();
		this.ResourceAmountTotal = reader.ReadSingle();
		this.ResourceAmountPerTurn = reader.ReadSingle();
		this.TotalDuration = reader.ReadInt32();
		this.RemainingDuration = reader.ReadInt32();
		this.TributeSource = (Source)reader.ReadInt32();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.TributeState = serializer.SerializeAttribute<State>("State", this.TributeState);
		// Writes the live empire's index when it has been resolved and the stored index otherwise,
		// so a loaded tribute that has not yet been resolved still keeps its indices.
		this.empireIndexWhichProvides = serializer.SerializeAttribute<int>("EmpireWhichProvides", this.EmpireWhichProvides != null ? this.EmpireWhichProvides.Index : this.empireIndexWhichProvides);
		this.empireIndexWhichReceives = serializer.SerializeAttribute<int>("EmpireWhichReceives", this.EmpireWhichReceives != null ? this.EmpireWhichReceives.Index : this.empireIndexWhichReceives);
		this.ResourceName = serializer.SerializeAttribute<StaticString>("ResourceName", this.ResourceName);
		this.ResourceAmountTotal = serializer.SerializeAttribute<float>("ResourceAmountTotal", this.ResourceAmountTotal);
		this.ResourceAmountPerTurn = serializer.SerializeAttribute<float>("ResourceAmountPerTurn", this.ResourceAmountPerTurn);
		this.TotalDuration = serializer.SerializeAttribute<int>("TotalDuration", this.TotalDuration);
		this.RemainingDuration = serializer.SerializeAttribute<int>("RemainingDuration", this.RemainingDuration);
		this.TributeSource = serializer.SerializeAttribute<Source>("Source", this.TributeSource);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// Shows the remaining turns, not TotalDuration, and needs both empires to be resolved.
	/// </summary>
	public override string ToString()
	{
		return string.Format("DiplomaticTribute: {0:0.##} {1} from Empire#{2} to Empire#{3} for {4} turns.", this.ResourceAmountPerTurn, this.ResourceName, this.EmpireWhichProvides.Index, this.EmpireWhichReceives.Index, this.RemainingDuration);
	}
}
