/*
 * Tracks, for each empire slot, how far an entity has been explored. States only rise: SetState
 * ignores any value that is not above the current one. When the state does rise, it raises
 * OnStateChanged with the old and new state. Load attaches the entity that goes into the event
 * args, and Release detaches it. Serialization saves the states array and skips an Undiscoverables
 * element.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

public class EntityExploration : ISerializable
{
	/// <summary>
	/// Values go from least to most explored. SetState compares states by this byte order, so
	/// inserting a value between two others changes which updates count as a rise.
	/// </summary>
	public enum State : byte
	{
		Unrevealed,
		Localized,
		Identified,
		PartiallyRevealed,
		Revealed,
		Owned,
		// The names other parts of the game give to the same states.
		None = Unrevealed,
		Unknown = Unrevealed,
		Unexplored = Unrevealed,
		Known = Localized,
		KnownPath = Localized,
		BaseLocationDiscovered = Localized,
		Discovered = Localized,
		Seen = Localized,
		Uncharted = Localized,
		Surveyed = Identified,
		Observed = Identified,
		Scanned = PartiallyRevealed,
		Mapped = PartiallyRevealed,
		Explored = Revealed,
		ExploredByMe = Revealed,
		Visited = Revealed,
		Visible = Revealed,
		All = Owned
	}

	private IExplorableEntity gameEntity;
	private EntityExploration.State[] states;

	public EntityExploration(int empireCount)
	{
		this.states = new EntityExploration.State[empireCount];
	}

	/// <summary>
	/// With more than three slots, the last two start at lesserAndPirateState and the rest at
	/// Unrevealed, the zero value. For example, with 6 slots, indices 4 and 5 get the given state;
	/// with 3 or fewer slots, all start Unrevealed.
	/// </summary>
	public EntityExploration(int empireCount, EntityExploration.State lesserAndPirateState) : this(empireCount)
	{
		if (this.states.Length > 3)
		{
			this.states[this.states.Length - 1] = lesserAndPirateState;
			this.states[this.states.Length - 2] = lesserAndPirateState;
		}
	}

	protected EntityExploration()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.states = serializer.SerializeElement<EntityExploration.State>("States", this.states, "State");
		serializer.Skip("Undiscoverables");
	}

	public event EventHandler<EntityExplorationStateChangedEventArgs> OnStateChanged;

	public EntityExploration.State this[int empireIndex]
	{
		get
		{
			Game.Assert(empireIndex < this.states.Length);
			return this.states[empireIndex];
		}
	}

	public EntityExploration.State this[Empire empire]
	{
		get
		{
			return this.GetState(empire);
		}
	}

	public void Load(IExplorableEntity gameEntity)
	{
		this.gameEntity = gameEntity;
	}

	public void Release()
	{
		this.gameEntity = null;
	}

	public EntityExploration.State GetState(Cyrotor.Unity.Game.Empire empire)
	{
		Game.AssertNotNull(empire);
		return this.GetState(empire.Index);
	}

	public EntityExploration.State GetState(int empireIndex)
	{
		Game.AssertNotNull(this.states);
		Game.Assert(empireIndex < this.states.Length);
		return this.states[empireIndex];
	}

	public void SetState(Empire empire, EntityExploration.State state)
	{
		Game.AssertNotNull(this.states);
		Game.AssertNotNull(empire);
		Game.Assert(empire.Index < this.states.Length);
		EntityExploration.State previousState = this.states[empire.Index];
		// Equal or lower states are dropped. A Revealed entity cannot go back to Localized, and
		// repeating the current state fires no event.
		if (state <= previousState)
		{
			return;
		}
		this.states[empire.Index] = state;
		if (this.OnStateChanged != null)
		{
			this.OnStateChanged(this, new EntityExplorationStateChangedEventArgs(this.gameEntity, empire, state, previousState));
		}
	}

	public EntityExploration.State[] GetCurrentStates()
	{
		// Returns the live array rather than a copy; writes through it bypass the rise check and
		// the event.
		return this.states;
	}

	public override string ToString()
	{
		// Builds one character per empire slot from the first letter of each state's ToString
		// text; since several names share each value, that letter depends on which name the enum
		// formatting picks.
		return this.states.Aggregate(string.Empty, (string current, EntityExploration.State t) => current + t.ToString()[0]);
	}
}
