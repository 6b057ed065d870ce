using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Query filter on planets by their curiosities: counts the curiosities that pass FilteringOperation for the empire of
/// EmpireVarName and, with DisplayedTypeVarName, are of that displayed type; CountOperation then
/// compares the count with the value of CountVarName (1 without it): Min asks at least, Max at most.
/// </summary>
public class QuestFilterPlanetByCuriosity
{
	public enum PlanetCuriosityFilteringOperation
	{
		None,
		CanBeSearched,
		CanBeSeen
	}

	public enum PlanetCuriosityCountOperation
	{
		Min,
		Max
	}

	public QuestFilterPlanetByCuriosity()
	{
		this.CountVarName = string.Empty;
		this.EmpireVarName = string.Empty;
		this.DisplayedTypeVarName = string.Empty;
		this.FilteringOperation = PlanetCuriosityFilteringOperation.None;
		this.CountOperation = PlanetCuriosityCountOperation.Min;
	}

	[XmlAttribute("CountVarName", DataType = "string", Namespace = "")]
	public string CountVarName { get; set; }

	[XmlAttribute("EmpireVarName", DataType = "string", Namespace = "")]
	public string EmpireVarName { get; set; }

	[XmlAttribute("DisplayedTypeVarName", DataType = "string", Namespace = "")]
	public string DisplayedTypeVarName { get; set; }

	[DefaultValue(PlanetCuriosityFilteringOperation.None)]
	[XmlAttribute("FilteringOperation", Namespace = "")]
	public PlanetCuriosityFilteringOperation FilteringOperation { get; set; }

	[DefaultValue(PlanetCuriosityCountOperation.Min)]
	[XmlAttribute("CountOperation", Namespace = "")]
	public PlanetCuriosityCountOperation CountOperation { get; set; }
}
