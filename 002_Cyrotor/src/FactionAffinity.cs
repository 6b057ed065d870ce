/*
 * Defines a faction trait in the affinity category that names two ship designs, a default
 * colonizer and an automated ship, read from the XML elements DefaultColonizer and AutomatedShip.
 * The names are kept as StaticString properties, and plain string wrapper properties carry them
 * through XML serialization. After loading, PostDeserialization runs the base checks first and
 * then logs an error when the automated ship name is missing.
 */
using System.Xml.Serialization;

using Cyrotor.Unity.Xml;

using Cyrotor;

public class FactionAffinity : FactionTrait
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FactionAffinity"/> class.
	/// Default constructur.
	/// </summary>
	public FactionAffinity() : base()
	{
	}

	#region Static Fields

	public static readonly StaticString SubCategoryMajor = "MajorFactionAffinity";

	#endregion

	#region FactionTrait
	public override StaticString Category
	{
		get
		{
			return FactionTrait.CategoryAffinity;
		}
	}

	/// <summary>
	/// Returns true for every instance of this trait, whatever its data.
	/// </summary>
	public override bool IgnoreForTraitsCount
	{
		get
		{
			return true;
		}
	}
	#endregion

	#region Fields

	private Command[] commands;

	#endregion

	#region Properties

	[XmlIgnore]
	public StaticString DefaultColonizerShipDesignName { get; private set; }

	[XmlIgnore]
	public StaticString AutomatedShipShipDesignName { get; private set; }

	/// <summary>
	/// The XML serializer works on this string property, and the setter converts the string back
	/// into the StaticString property it wraps.
	/// </summary>
	[XmlElement("DefaultColonizer")]
	public string XmlSerializableDefaultColonizerShipDesignName
	{
		get { return DefaultColonizerShipDesignName; }
		set { DefaultColonizerShipDesignName = value; }
	}

	[XmlElement("AutomatedShip")]
	public string XmlSerializableAutomatedShipShipDesignName
	{
		get { return AutomatedShipShipDesignName; }
		set { AutomatedShipShipDesignName = value; }
	}
	public override DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
	{
		get { return DownloadableContentRestrictionCategory.FactionAffinity; }
	}

	#endregion

	#region Methods

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		
		// Both a missing and an empty AutomatedShip element take this branch; it only logs an
		// error and does not stop loading.
		if (string.IsNullOrEmpty(this.XmlSerializableAutomatedShipShipDesignName))
		{
			Data.LogError("{0} {1} has an invalid AutomatedShip", new object[] { this.GetType(), this.Name });
		}
	}
	#endregion
}
