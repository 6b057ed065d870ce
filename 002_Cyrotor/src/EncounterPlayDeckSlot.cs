/*
 * A deck slot moves between Locked, Available and Filled, and Filled means a play is bound. Lock,
 * Unlock, BindPlay and UnbindPlay drive these moves. Serialization writes the state as an
 * attribute and the play as a database reference.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;

public class EncounterPlayDeckSlot : IDisposable, ISerializable
{
	public enum SlotState : int
	{
		Locked = 0,
		Available,
		Filled
	}

	public EncounterPlayDeckSlot(SlotState defaultState = SlotState.Locked)
	{
		State = defaultState;
		Play = null;
	}

	/// <summary>
	/// Leaves State at its zero value, Locked, and Play null.
	/// </summary>
	protected EncounterPlayDeckSlot()
	{
	}

	public SlotState State { get; private set; }
	public EncounterPlayDefinition Play { get; private set; }

	public bool CanBeUsed
	{
		get
		{
			return State != SlotState.Locked;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public void Unlock()
	{
		if (State == SlotState.Locked)
		{
			this.State = SlotState.Available;
		}
	}

	/// <summary>
	/// A Filled slot is emptied first, so a Locked slot never keeps a play.
	/// </summary>
	public void Lock()
	{
		if (this.CanBeUsed)
		{
			UnbindPlay();

			this.State = SlotState.Locked;
		}
	}

	public void BindPlay(EncounterPlayDefinition play)
	{
		// If the play is NULL, we quickly end with an unbinding
		if (play == null)
		{
			UnbindPlay();
			return;
		}

		this.Play = play;
		this.State = SlotState.Filled;
	}

	/// <summary>
	/// Only a Filled slot changes; Locked and Available slots are left as they are.
	/// </summary>
	public void UnbindPlay()
	{
		if (this.State != SlotState.Filled)
			return;

		this.Play = null;
		this.State = SlotState.Available;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		State = serializer.SerializeAttribute<SlotState>("State", this.State);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		Play = (EncounterPlayDefinition)serializer.SerializeElement("PlayReference", new DatabaseElementSerializer<EncounterPlayDefinition>(this.Play, Cyrotor.Unity.Framework.Databases.GetDatabase<EncounterPlayDefinition>(false)));
		// If the reference resolves to no play, Filled would have no play behind it, so the slot
		// falls back to Available.
		if (this.Play == null)
		{
			if (this.State == SlotState.Filled)
			{
				State = SlotState.Available;
			}
		}
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		if (disposing)
		{
			this.Play = null;

			this.disposed = true;
		}
	}

	private bool disposed;
}
