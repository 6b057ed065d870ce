/*
 * Defines a star system improvement that refers to a time bubble definition through an XML named
 * reference. The reference is resolved on first read into a cached field, and fast forwarding is
 * always disallowed.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class StarSystemTimeBubbleImprovementDefinition : StarSystemImprovementDefinition
{
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "TimeBubbleDefinition")]
	public XmlNamedReference XmlSerializableTimeBubbleDefinitionReference { get; set; }
	[XmlIgnore]
	public TimeBubbleDefinition TimeBubbleDefinition
	{
		get
		{
			// The null check skips the resolver once a value is cached. The resolver also assigns
			// the field through the ref argument.
			if (this.timeBubbleDefinition == null)
			{
				this.timeBubbleDefinition = XmlNamedReference.GetInstanceFromXmlReference<TimeBubbleDefinition>(this.XmlSerializableTimeBubbleDefinitionReference, ref this.timeBubbleDefinition);
			}
			return this.timeBubbleDefinition;
		}
	}
	/// <summary>
	/// No constructor here applies these values, so instances keep the category and default class
	/// set by the StarSystemImprovementDefinition constructor.
	/// </summary>
	public static readonly string ReadOnlyCategory = "CategoryStarSystemTimeBubbleImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
	private TimeBubbleDefinition timeBubbleDefinition;
}
