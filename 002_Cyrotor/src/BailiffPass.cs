/*
 * One pass of a bailiff definition, holding the auctions loaded from XML and a Loop flag. After
 * loading, it forwards post-deserialization to each auction with the owning definition.
 */
using System.Linq;
using System.Xml.Serialization;

public class BailiffPass
{
	[XmlIgnore]
	public IBailiffAuction[] Auctions { get; set; }

	/// <summary>
	/// The element name picks the concrete auction type, for example "Auction_Ship" creates a
	/// BailiffAuction_Ship. The setter casts every element to IBailiffAuction, which each listed
	/// type implements, and keeps null as null.
	/// </summary>
	[XmlElement(typeof(BailiffAuction_Hero), ElementName = "Auction_Hero"), XmlElement(typeof(BailiffAuction_Improvement), ElementName = "Auction_Improvement"), XmlElement(typeof(BailiffAuction_Law), ElementName = "Auction_Law"), XmlElement(typeof(BailiffAuction_Resource), ElementName = "Auction_Resource"), XmlElement(typeof(BailiffAuction_Ship), ElementName = "Auction_Ship"), XmlElement(typeof(BailiffAuction_TimeBubble), ElementName = "Auction_TimeBubble"), XmlElement(typeof(BailiffAuction_FactionPact), ElementName = "Auction_FactionPact")]
	public object[] XmlSerializableAuctionElements { get { return this.Auctions; } set { this.Auctions = value?.Cast<IBailiffAuction>().ToArray(); } }
	[XmlAttribute()]
	public bool Loop { get; set; }

	public BailiffPass()
	{
	}

	public void PostDeserialization(BailiffDefinition bailiffDefinition)
	{
		// A pass without auctions is logged and skipped.
		if (this.Auctions == null)
		{
			Data.LogError("{0} in BailiffDefinition '{1}' has no auctions.", new object[]
			{
				base.GetType(),
				bailiffDefinition.Name
			});
			return;
		}

		for (int j = 0; j < this.Auctions.Length; j++)
		{
			this.Auctions[j].PostDeserialization(bailiffDefinition);
		}
	}
}
