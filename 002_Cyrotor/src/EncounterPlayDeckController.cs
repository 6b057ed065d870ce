/*
 * Keeps the list of plays the player may use alongside the deck they are slotted into, and
 * forwards slot edits to that deck. Registering and unregistering raise AvailablePlaysChanged only
 * when the list actually changes, and unregistering also unbinds the play from any deck slot.
 * ResetDeck refills the deck from the front of the available list. Serialization stores plays by
 * name, rebuilds them from the EncounterPlayDefinition database, then serializes the deck.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class EncounterPlayDeckController : IDisposable, ISerializable
{
	/// <summary>
	/// Shared scratch list for serialization, cleared at the start of each SerializeElements call.
	/// </summary>
	private static List<Cyrotor.StaticString> availablePlaySerializationList = new List<Cyrotor.StaticString>();

	private bool disposed;

	private List<EncounterPlayDefinition> availablePlays = new List<EncounterPlayDefinition>();

	private ReadOnlyCollection<EncounterPlayDefinition> availablePlaysReadOnly;

	public EncounterPlayDeckController(int capacity)
	{
		this.Deck = new EncounterPlayDeck(capacity);
	}

	protected EncounterPlayDeckController()
	{
	}

	public event EventHandler<EventArgs> PlayDeckChanged;

	public event CollectionChangeEventHandler AvailablePlaysChanged;

	/// <summary>
	/// Created once as a wrapper around the private list. It reflects later adds and removes
	/// without letting callers make them.
	/// </summary>
	public ReadOnlyCollection<EncounterPlayDefinition> AvailablePlays
	{
		get
		{
			if (this.availablePlaysReadOnly == null)
			{
				this.availablePlaysReadOnly = this.availablePlays.AsReadOnly();
			}
			return this.availablePlaysReadOnly;
		}
	}

	public EncounterPlayDeck Deck { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	public int GetFirstAvailableDeckSlotIndex()
	{
		return this.Deck.GetFirstAvailableSlotIndex();
	}

	/// <summary>
	/// Ignores an index outside the slot array and a play whose name is already bound anywhere in
	/// the deck, so this path never binds the same name twice.
	/// </summary>
	public void BindPlayToDeckSlot(int slotIndex, EncounterPlayDefinition play)
	{
		if (!this.IsSlotIndexValid(slotIndex))
		{
			return;
		}
		if (this.Deck.IsPlayRegistered(play))
		{
			return;
		}
		this.Deck.Slots[slotIndex].BindPlay(play);
	}

	public void UnbindPlayFromDeckSlot(int slotIndex)
	{
		if (!this.IsSlotIndexValid(slotIndex))
		{
			return;
		}
		this.Deck.Slots[slotIndex].UnbindPlay();
	}

	/// <summary>
	/// With capacity 4, indices 0 through 3 are valid.
	/// </summary>
	public bool IsSlotIndexValid(int slotIndex)
	{
		return slotIndex >= 0 && slotIndex < this.Deck.Slots.Length;
	}

	/// <summary>
	/// Only the first unlockedSlotsCount available plays are tried, in list order. With five plays
	/// and 3 unlocked, plays 0 to 2 are offered, and each goes to the first Available slot.
	/// </summary>
	public void ResetDeck(int unlockedSlotsCount)
	{
		this.Deck.Clear();
		for (int i = 0; i < this.availablePlays.Count; i++)
		{
			if (i >= unlockedSlotsCount)
			{
				break;
			}
			this.Deck.AutoFillFirstEmptySlotWithPlay(this.availablePlays[i]);
		}
	}

	public void RefreshUnlockedSlotsCount(int unlockedSlotsCount)
	{
		this.Deck.UnlockedSlotsCount = unlockedSlotsCount;
	}

	/// <summary>
	/// Duplicates, as List.Contains judges them, are ignored and raise no event.
	/// </summary>
	public void RegisterPlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}
		if (!this.availablePlays.Contains(play))
		{
			this.availablePlays.Add(play);
			this.OnAvailablePlaysChanged(CollectionChangeAction.Add, play);
		}
	}

	/// <summary>
	/// The deck unbinds the play before listeners hear of the removal, so handlers see the updated
	/// deck.
	/// </summary>
	public void UnregisterPlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}
		if (this.availablePlays.Remove(play))
		{
			if (this.Deck != null)
			{
				this.Deck.OnRemoveAvailablePlay(play);
			}
			this.OnAvailablePlaysChanged(CollectionChangeAction.Remove, play);
		}
	}

	public void OnAvailablePlaysChanged(CollectionChangeAction action, EncounterPlayDefinition element)
	{
		if (this.AvailablePlaysChanged != null)
		{
			this.AvailablePlaysChanged(this, new CollectionChangeEventArgs(action, element));
		}
	}

	public void OnPlayDeckChanged()
	{
		if (this.PlayDeckChanged != null)
		{
			this.PlayDeckChanged(this, new EventArgs());
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// On write, the play names are collected first. On read, the serializer returns the loaded
	/// names and each is resolved through the database; names with no entry are skipped, as are all
	/// names when the database is missing. Reading refills availablePlays without raising
	/// AvailablePlaysChanged, and the deck is serialized after the plays.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		EncounterPlayDeckController.availablePlaySerializationList.Clear();
		if (serializer.Mode == Serializer.SerializationMode.Write)
		{
			for (int i = 0; i < this.availablePlays.Count; i++)
			{
				EncounterPlayDeckController.availablePlaySerializationList.Add(this.availablePlays[i].Name);
			}
		}
		EncounterPlayDeckController.availablePlaySerializationList = serializer.SerializeElement<Cyrotor.StaticString>("AvailablePlays", EncounterPlayDeckController.availablePlaySerializationList, "Play");
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			this.availablePlays.Clear();
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			EncounterPlayDefinition item = null;
			for (int j = 0; j < EncounterPlayDeckController.availablePlaySerializationList.Count; j++)
			{
				Cyrotor.StaticString name = EncounterPlayDeckController.availablePlaySerializationList[j];
				if (database != null && database.TryGetValue(name, out item))
				{
					this.availablePlays.Add(item);
				}
			}
		}
		this.Deck = serializer.SerializeElement<EncounterPlayDeck>("Deck", this.Deck);
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.availablePlays.Clear();
			if (this.Deck != null)
			{
				this.Deck.Dispose();
				this.Deck = null;
			}
			this.disposed = true;
		}
	}
}
