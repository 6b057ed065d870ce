/*
 * Container that owns the 3D ship cards and a pool of ship items shared among them. Cards are
 * instantiated from a prefab and start hidden. Enabling a card sets its Container to this, so its
 * layout can read the scale-dependent sizes and spacing forwarded from ShipCardSetting. Ship items
 * are kept in a dictionary keyed by requested ship data; a miss reuses the last pooled item or
 * instantiates a new one, binding it against the opposing group's leader empire. OnHide returns
 * every mapped item to the pool, and Update refreshes every card each frame.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public abstract class EncounterPlayShipCardContainer : EncounterPlayContainer
{
	public Transform ShipCard3DPrefab;
	public Transform ShipItemPrefab;
	public ShipCardSettings ShipCardSetting;

	/// <summary>
	/// These properties forward to ShipCardSetting, so reads and writes go to the serialized
	/// settings object.
	/// </summary>
	[AgeScaleDependant]
	public Vector2 MothershipShipQuadSize
	{
		get { return this.ShipCardSetting.MothershipShipQuadSize; }
		set { this.ShipCardSetting.MothershipShipQuadSize = value; }
	}

	[AgeScaleDependant]
	public Vector2 LargeShipQuadSize
	{
		get { return this.ShipCardSetting.LargeShipQuadSize; }
		set { this.ShipCardSetting.LargeShipQuadSize = value; }
	}

	[AgeScaleDependant]
	public Vector2 MediumShipQuadSize
	{
		get { return this.ShipCardSetting.MediumShipQuadSize; }
		set { this.ShipCardSetting.MediumShipQuadSize = value; }
	}

	[AgeScaleDependant]
	public Vector2 SmallShipQuadSize
	{
		get { return this.ShipCardSetting.SmallShipQuadSize; }
		set { this.ShipCardSetting.SmallShipQuadSize = value; }
	}

	[AgeScaleDependant]
	public float HorizontalMargin
	{
		get { return this.ShipCardSetting.HorizontalMargin; }
		set { this.ShipCardSetting.HorizontalMargin = value; }
	}

	[AgeScaleDependant]
	public float HorizontalSpace
	{
		get { return this.ShipCardSetting.HorizontalSpace; }
		set { this.ShipCardSetting.HorizontalSpace = value; }
	}

	[AgeScaleDependant]
	public float VerticalSpace
	{
		get { return this.ShipCardSetting.VerticalSpace; }
		set { this.ShipCardSetting.VerticalSpace = value; }
	}

	[AgeScaleDependant]
	public float MinCardHeight
	{
		get { return this.ShipCardSetting.MinCardHeight; }
		set { this.ShipCardSetting.MinCardHeight = value; }
	}

	[Serializable]
	public class ShipCardSettings
	{
		public Vector2 MothershipShipQuadSize;
		public Vector2 LargeShipQuadSize;
		public Vector2 MediumShipQuadSize;
		public Vector2 SmallShipQuadSize;
		/// <summary>
		/// Default caps on ships per column: 4 motherships, 4 large, 5 medium and 6 small.
		/// </summary>
		public int MaxMothershipShipPerColumn = 4;
		public int MaxLargeShipPerColumn = 4;
		public int MaxMediumShipPerColumn = 5;
		public int MaxSmallShipPerColumn = 6;
		public float HorizontalMargin = 8.0f;
		public float HorizontalSpace = 4.0f;
		public float VerticalSpace = 2.0f;
		public float MinCardHeight = 50.0f;
		public Vector4 ExpandCardDashSettings;
	}

	public int MaxMothershipShipPerColumn
	{
		get { return this.ShipCardSetting.MaxMothershipShipPerColumn; }
	}

	public int MaxLargeShipPerColumn
	{
		get { return this.ShipCardSetting.MaxLargeShipPerColumn; }
	}

	public int MaxMediumShipPerColumn
	{
		get { return this.ShipCardSetting.MaxMediumShipPerColumn; }
	}

	public int MaxSmallShipPerColumn
	{
		get { return this.ShipCardSetting.MaxSmallShipPerColumn; }
	}

	protected List<EncounterPlayShipCard3D> shipCards;

	protected Dictionary<IEncounterShipRequestedData, EncounterPlayShipItem> shipRepository;
	protected List<EncounterPlayShipItem> unusedShipItems = new List<EncounterPlayShipItem>();

	public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);

		// Binding again keeps existing cards; the list is only created on first use.
		if (this.shipCards == null)
		{
			this.shipCards = new List<EncounterPlayShipCard3D>();
		}
	}

	public override void OnHide()
	{
		// Hiding only recycles ship items; cards stay in place.
		this.RecycleShipItems();
	}

	public void AddShipCard()
	{
		if (this.shipCards == null)
		{
			this.shipCards = new List<EncounterPlayShipCard3D>();
		}

		// Cards are named by their index at creation, so the first is ShipCard3D0.
		AgeTransform shipCardTransform = this.AgeTransform.InstantiateChild(this.ShipCard3DPrefab, "ShipCard3D" + this.shipCards.Count);
		shipCardTransform.Init();
		shipCardTransform.Visible = true;
		EncounterPlayShipCard3D shipCard = shipCardTransform.GetComponent<EncounterPlayShipCard3D>();
		this.shipCards.Add(shipCard);
		// New cards are hidden at once; EnableShipCardAt with true is needed to give them a
		// Container and show them.
		this.EnableShipCardAt(this.shipCards.Count - 1, false);
	}

	public void RemoveShipCardAtIndex(int index)
	{
		// A container with no card list ignores removal, but an out-of-range index on an existing
		// list throws.
		if (this.shipCards == null)
			return;

		if (index < 0 || index >= this.shipCards.Count)
			throw new IndexOutOfRangeException();

		EncounterPlayShipCard3D shipCard = this.shipCards[index];
		this.shipCards.RemoveAt(index);
		// Unity defers destroying the card's game object to the end of the frame; the card has
		// already left the list.
		Destroy(shipCard.gameObject);
	}

	public EncounterPlayShipCard3D GetShipCardAtIndex(int index)
	{
		if (this.shipCards == null)
			return null;

		if (index < 0 || index >= this.shipCards.Count)
			throw new IndexOutOfRangeException();

		return this.shipCards[index];
	}

	/// <summary>
	/// A repository hit returns the mapped item unchanged; a miss takes a pooled or new item and
	/// records it, so each data entry maps to one item until the next recycle.
	/// </summary>
	public EncounterPlayShipItem GetOrAddShipItem(IEncounterShipRequestedData shipData)
	{
		if (this.shipRepository == null)
		{
			this.shipRepository = new Dictionary<IEncounterShipRequestedData, EncounterPlayShipItem>();
		}

		EncounterPlayShipItem item = null;
		if (!this.shipRepository.TryGetValue(shipData, out item))
		{
			item = this.GetUnusedShipItem(shipData);
			if (item == null)
			{
				item = this.CreateNewShipItem(shipData);
			}
			this.shipRepository.Add(shipData, item);
		}

		return item;

	}

	protected virtual void Update()
	{
		this.RefreshShipCards3D();
	}

	protected virtual EncounterPlayShipItem CreateNewShipItem(IEncounterShipRequestedData shipData)
	{
		AgeTransform shipItemTransform = this.AgeTransform.InstantiateChild(this.ShipItemPrefab, "ShipItem");
		shipItemTransform.Init();
		shipItemTransform.Visible = false;

		EncounterPlayShipItem item = shipItemTransform.GetComponent<EncounterPlayShipItem>();
		// Requires OpposingEncounterGroup with a Leader; the new item stays invisible until a card
		// shows it.
		item.Bind(shipData, this.OpposingEncounterGroup.Leader.Empire);

		return item;
	}

	protected void EnableShipCardAt(int index, bool enable)
	{
		if (enable)
		{
			this.shipCards[index].Container = this;
			this.shipCards[index].Show();
		}
		else
		{
			this.shipCards[index].Hide();
		}
	}

	protected virtual EncounterPlayShipItem GetUnusedShipItem(IEncounterShipRequestedData shipData)
	{
		int count = this.unusedShipItems.Count;

		if (count == 0)
		{
			return null;
		}
		else
		{
			// Takes the last pooled item, so reuse is last in, first out, and rebinds it to the
			// new data.
			EncounterPlayShipItem item = this.unusedShipItems[count - 1];
			this.unusedShipItems.RemoveAt(count - 1);
			item.Bind(shipData, this.OpposingEncounterGroup.Leader.Empire);
			return item;
		}
	}

	protected void RecycleShipItems()
	{
		if (this.shipRepository == null)
			return;

		// All mapped items join the pool, and every pooled item is unbound, including ones pooled
		// earlier, which hides them and clears their data and card.
		this.unusedShipItems.AddRange(this.shipRepository.Values);
		this.shipRepository.Clear();

		for (int i = 0; i < this.unusedShipItems.Count; ++i)
		{
			this.unusedShipItems[i].Unbind();
		}
	}

	protected void ClearUnusedShipItems()
	{
		for (int i = 0; i < this.unusedShipItems.Count; ++i)
		{
			// Destroys the pooled game objects outright; unlike RecycleShipItems, nothing is kept
			// for reuse.
			Destroy(this.unusedShipItems[i].gameObject);
		}

		this.unusedShipItems.Clear();
	}

	protected virtual bool RefreshShipCards3D()
	{
		if (this.shipCards == null)
		{
			return false;
		}

		bool anyLaidOut = false;

		for (int i = 0; i < this.shipCards.Count; ++i)
		{
			// The |= keeps refreshing every card rather than stopping at the first one that relaid
			// out; the result is true if any did.
			anyLaidOut |= this.shipCards[i].Refresh(false);
		}

		return anyLaidOut;
	}
}
