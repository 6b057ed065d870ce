/*
 * Resource auction configured from XML by a resource type and a maximum percentage of stock. It
 * uses the base gathering, which only clears the list, and its SellOne returns no order and adds
 * no instruction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;

public class BailiffAuction_Resource : BailiffAuction<AuctionItem_Resource>
{
	[XmlAttribute]
	public ResourceDefinition.Type Type { get; set; }

	[XmlAttribute("MaxPercentage")]
	public float MaximumPercentageOfStock { get; set; }

	public BailiffAuction_Resource()
	{
	}

    protected override Order SellOne(Empire empire, AuctionItem_Resource auctionItem, ref List<AuctionInstruction> instructions)
		{
			return null;
		}
	}
