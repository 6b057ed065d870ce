/*
 * Datatable entry for a bailiff, naming a resource and holding its passes of auctions. After
 * loading, it hands itself to each pass so that every auction can finish its setup.
 */
using System.Xml.Serialization;
using Cyrotor;

public class BailiffDefinition : DatatableElement
{
	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlElement(typeof(BailiffPass), ElementName = "Pass")]
	public BailiffPass[] Passes { get; set; }

	/// <summary>
	/// Exposes the StaticString name as a plain string so XmlSerializer can read and write it as
	/// the Resource attribute.
	/// </summary>
	[XmlAttribute(AttributeName = "Resource")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	public BailiffDefinition()
	{
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A definition without passes is logged and left without post-processing of any auction.
		if (this.Passes == null)
		{
			Data.LogError("{0} '{1}' has no passes.", new object[]
			{
				base.GetType(),
				this.Name
			});
			return;
		}

		for (int i = 0; i < this.Passes.Length; i++)
		{
			this.Passes[i].PostDeserialization(this);
		}
	}
}
