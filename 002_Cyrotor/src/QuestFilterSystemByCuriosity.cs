using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Query filter on star systems by the curiosities on their planets: counts the curiosities that pass FilteringOperation for the empire of
/// EmpireVarName and, with DisplayedTypeVarName, are of that displayed type; CountOperation then
/// compares the count with the value of CountVarName (1 without it): Min asks at least, Max at most.
/// </summary>
public class QuestFilterSystemByCuriosity
{
	public enum CuriosityFilteringOperation
	{
		None,
		CanBeSearched,
		CanBeSeen
	}

	public enum CuriosityCountOperation
	{
		Min,
		Max
	}

	public QuestFilterSystemByCuriosity()
	{
		this.CountVarName = string.Empty;
		this.EmpireVarName = string.Empty;
		this.DisplayedTypeVarName = string.Empty;
		this.FilteringOperation = CuriosityFilteringOperation.None;
		this.CountOperation = CuriosityCountOperation.Min;
	}

	[XmlAttribute("CountVarName", DataType = "string", Namespace = "")]
	public string CountVarName { get; set; }

	[XmlAttribute("EmpireVarName", DataType = "string", Namespace = "")]
	public string EmpireVarName { get; set; }

	[XmlAttribute("DisplayedTypeVarName", DataType = "string", Namespace = "")]
	public string DisplayedTypeVarName { get; set; }

	[DefaultValue(CuriosityFilteringOperation.None)]
	[XmlAttribute("FilteringOperation", Namespace = "")]
	public CuriosityFilteringOperation FilteringOperation { get; set; }

	[DefaultValue(CuriosityCountOperation.Min)]
	[XmlAttribute("CountOperation", Namespace = "")]
	public CuriosityCountOperation CountOperation { get; set; }
}
