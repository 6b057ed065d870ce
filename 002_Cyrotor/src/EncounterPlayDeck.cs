/*
 * Holds a fixed-capacity row of play slots together with the cost data used to price them. Slots
 * start locked. Setting UnlockedSlotsCount unlocks the leading slots, locks the rest and raises
 * UnlockedSlotsCountChanged. Plays are bound into Available slots, and IsValid requires at least
 * one Filled slot. Costs and cost reductions are read once from the runtime registry and the
 * CostReduction database and then cached. The slot array and the unlocked count round-trip through
 * the serializer.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class EncounterPlayDeck : IDisposable, ISerializable, ICostProvider
{
	private static readonly Cyrotor.StaticString CostReductionName = new Cyrotor.StaticString("EncounterPlayDeck");

	private static readonly string CostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/PlayDeckCostFormula";

	private static readonly string CostResourceKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/PlayDeckCostResourceName";

	private bool disposed;

	private ICost[] costs;

	private CostReduction[] costReductions;

	private int unlockedSlotsCount;

	/// <summary>
	/// A capacity of zero or less throws. No slot is unlocked until UnlockedSlotsCount is set.
	/// </summary>
	public EncounterPlayDeck(int capacity)
	{
		if (capacity <= 0)
		{
			throw new Diagnostics.Exception("The deck capacity must be positive (current value {0})", new object[]
			{
				capacity
			});
		}
		this.Slots = new EncounterPlayDeckSlot[capacity];
		for (int i = 0; i < capacity; i++)
		{
			this.Slots[i] = new EncounterPlayDeckSlot(EncounterPlayDeckSlot.SlotState.Locked);
		}
	}

	/// <summary>
	/// Leaves Slots null, so SerializeElements has to run before any member that walks the slots.
	/// </summary>
	protected EncounterPlayDeck()
	{
	}

    public event EventHandler<EncounterPlayDeckUnlockedSlotsCountChangedEventArgs> UnlockedSlotsCountChanged;

    /// <summary>
    /// Values above capacity are clamped: with 4 slots, setting 6 stores 4 and unlocks all of them.
    /// Slots below the count are unlocked only when CanBeUsed is false, and slots from the count
    /// onward are locked on every change. The event reports the previous count and the clamped
    /// count.
    /// </summary>
    public int UnlockedSlotsCount
	{
		get
		{
			return this.unlockedSlotsCount;
		}
		set
		{
			if (value == this.unlockedSlotsCount)
			{
				return;
			}
			int oldCount = this.unlockedSlotsCount;
			this.unlockedSlotsCount = Mathf.Min(value, this.Slots.Length);
			for (int i = 0; i < this.unlockedSlotsCount; i++)
			{
				if (!this.Slots[i].CanBeUsed)
				{
					this.Slots[i].Unlock();
				}
			}
			for (int j = this.unlockedSlotsCount; j < this.Slots.Length; j++)
			{
				this.Slots[j].Lock();
			}
			this.OnUnlockedSlotsCountChanged(oldCount, this.unlockedSlotsCount);
		}
	}

	public EncounterPlayDeckSlot[] Slots { get; private set; }

	/// <summary>
	/// Built on first read from two registry values, the resource name and the formula, into a
	/// single EncounterPlayDeckCost. Later registry changes are not seen.
	/// </summary>
	public ICost[] Costs
	{
		get
		{
			if (this.costs == null)
			{
				Cyrotor.StaticString costResourceName = new Cyrotor.StaticString(Runtime.Registry.GetValue(EncounterPlayDeck.CostResourceKey));
				string costFormula = Runtime.Registry.GetValue(EncounterPlayDeck.CostFormulaKey);
				this.costs = new ICost[1];
				this.costs[0] = new EncounterPlayDeckCost(costResourceName, costFormula);
			}
			return this.costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Looked up once in the CostReduction database under the name EncounterPlayDeck. The array is
	/// cached even when empty, so a missing entry is not retried.
	/// </summary>
	public CostReduction[] CostReductions
	{
		get
		{
			if (this.costReductions == null)
			{
				IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
				List<CostReduction> list = new List<CostReduction>();
				CostReduction item;
				if (!Cyrotor.StaticString.IsNullOrEmpty(EncounterPlayDeck.CostReductionName) && database.TryGetValue(EncounterPlayDeck.CostReductionName, out item))
				{
					list.Add(item);
				}
				this.costReductions = list.ToArray();
			}
			return this.costReductions;
		}
	}

	public float BuyoutCostModifier { get; private set; }

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Reads the registry on every call instead of using the cached cost.
	/// </summary>
	public string GetCostRessourceName()
	{
        return Runtime.Registry.GetValue(EncounterPlayDeck.CostResourceKey);
    }

	public void Clear()
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			this.Slots[i].UnbindPlay();
		}
	}

	/// <summary>
	/// Returns -1 when no slot is in the Available state.
	/// </summary>
	public int GetFirstAvailableSlotIndex()
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Available)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Matches by Name, so a different instance with the same name counts as registered. Empty
	/// slots are skipped.
	/// </summary>
	public bool IsPlayRegistered(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return false;
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].Play != null)
			{
				if (this.Slots[i].Play.Name == play.Name)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsValid()
	{
		int filledSlotCount = 0;
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Filled)
			{
				filledSlotCount++;
			}
		}
		return filledSlotCount > 0;
	}

	/// <summary>
	/// Unlike IsPlayRegistered, this compares instances and unbinds every slot that holds this
	/// exact play.
	/// </summary>
	public void OnRemoveAvailablePlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].Play == play)
			{
				this.Slots[i].UnbindPlay();
			}
		}
	}

	/// <summary>
	/// Does nothing when the play is null, is already in the deck by name, or no slot is Available.
	/// Otherwise it fills only the lowest-index Available slot.
	/// </summary>
	public void AutoFillFirstEmptySlotWithPlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}
		if (this.IsPlayRegistered(play))
		{
			return;
		}
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Available)
			{
				this.Slots[i].BindPlay(play);
				break;
			}
		}
	}

	public void OnUnlockedSlotsCountChanged(int oldCount, int newCount)
	{
		if (this.UnlockedSlotsCountChanged != null)
		{
			this.UnlockedSlotsCountChanged(this, new EncounterPlayDeckUnlockedSlotsCountChangedEventArgs(oldCount, newCount));
		}
	}

	/// <summary>
	/// Writes the field directly and bypasses the setter, so loading restores the count without
	/// locking, unlocking or raising the event.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.unlockedSlotsCount = serializer.SerializeAttribute<int>("UnlockedSlotsCount", this.unlockedSlotsCount);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Slots = serializer.SerializeElement<EncounterPlayDeckSlot>("Slots", this.Slots, "Slot");
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			for (int i = 0; i < this.Slots.Length; i++)
			{
				this.Slots[i].Dispose();
				this.Slots[i] = null;
			}
			this.Slots = null;
			this.disposed = true;
		}
	}
}
