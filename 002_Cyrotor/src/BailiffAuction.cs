/*
 * Base for one kind of bailiff auction. GatherAuctionItems refills the item list from an empire,
 * and SortAuctionItems puts the highest-ranked item first. Each SellNext call then sells and
 * removes that first item and appends its instruction. Subclasses call the base gather, which
 * clears the list, before adding items, and turn one item into an order in SellOne.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;

public abstract class BailiffAuction<T> : IBailiffAuction where T : IAuctionItem
{
	private List<T> items = new List<T>();

	[XmlIgnore]
	public List<T> AuctionItems
	{
		get
		{
			return this.items;
		}
	}

	/// <summary>
	/// The constructor sets the same value because XmlSerializer never applies DefaultValue when
	/// reading. An absent attribute therefore still leaves int.MaxValue.
	/// </summary>
	[DefaultValue(int.MaxValue), XmlAttribute]
	public int MaximumNumberOfSales { get; set; }

	public BailiffAuction()
	{
		this.MaximumNumberOfSales = int.MaxValue;
	}

	public virtual void GatherAuctionItems(Empire empire)
	{
		this.items.Clear();
	}

	public virtual void SortAuctionItems()
	{
		// Negating CompareTo sorts in descending order, so the best-scored item sits at index 0.
		this.items.Sort((T left, T right) => -1 * left.CompareTo(right));
	}

	public Order SellNext(Empire empire, ref List<AuctionInstruction> instructions)
	{
		Order result = null;
		if (this.items.Count > 0)
		{
			T t = this.items[0];
			result = this.SellOne(empire, t, ref instructions);
			// The item is removed even when SellOne returns null, so repeated calls always move
			// through the list.
			this.items.RemoveAt(0);
		}
		return result;
	}

	protected abstract Order SellOne(Empire empire, T auctionItem, ref List<AuctionInstruction> instructions);

	public virtual void PostDeserialization(BailiffDefinition bailiffDefinition)
	{
	}
}
