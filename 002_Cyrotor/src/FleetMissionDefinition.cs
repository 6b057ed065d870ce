/*
 * Holds fleet mission settings read from XML attributes on a data-table element. XmlSerializer
 * omits RoamDistance, MinimumInvasionTurn and CanRoamOutsideConstellation whenever they equal
 * their DefaultValue.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;


public class FleetMissionDefinition : DatatableElement
{
	#region Properties

	[XmlAttribute]
	public string BehaviorTree { get; set; }

	[XmlAttribute]
	public string ActionLevel { get; set; }

	[XmlAttribute, DefaultValue(0f)]
	public float RoamDistance { get; set; }

	[XmlAttribute, DefaultValue(0)]
	public int MinimumInvasionTurn { get; set; }

	[XmlAttribute, DefaultValue(false)]
	public bool CanRoamOutsideConstellation { get; set; }

	#endregion
}
