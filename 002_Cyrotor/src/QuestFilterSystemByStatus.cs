using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Query filter on star systems by who holds them and how: the owner (or non-owner) variable names
/// an empire, StarSystemState the state of a colonized star system on the node, and
/// SystemColonizationState whether any empire holds the node at all. None leaves a condition out.
/// </summary>
public class QuestFilterSystemByStatus
{
	public enum ColonizationState
	{
		None,
		Colonized,
		NotColonized
	}

	public QuestFilterSystemByStatus()
	{
		this.OwnerVarName = string.Empty;
		this.NonOwnerVarName = string.Empty;
		this.StarSystemState = StarSystemState.None;
		this.SystemColonizationState = ColonizationState.None;
	}

	[XmlAttribute("OwnerVarName", DataType = "string", Namespace = "")]
	public string OwnerVarName { get; set; }

	[XmlAttribute("NonOwnerVarName", DataType = "string", Namespace = "")]
	public string NonOwnerVarName { get; set; }

	[DefaultValue(StarSystemState.None)]
	[XmlAttribute("StarSystemState", Namespace = "")]
	public StarSystemState StarSystemState { get; set; }

	[DefaultValue(ColonizationState.None)]
	[XmlAttribute("ColonizationState", Namespace = "")]
	public ColonizationState SystemColonizationState { get; set; }

	/// <summary>
	/// True when the empire holds the system (a colony or an outpost not lost).
	/// </summary>
	public bool CheckOwnerEmpire(StarSystemNode system, Empire owner)
	{
		ColonizedStarSystem colonizedStarSystem;
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		return colonizedStarSystemRepositoryService.TryGetValue(owner, system.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State != StarSystemState.Lost;
	}

	/// <summary>
	/// True when a colonized star system on the node is in that state.
	/// </summary>
	public bool CheckStarSystemState(StarSystemNode system, StarSystemState state)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(system.NodePosition))
		{
			if (colonizedStarSystem.State == state)
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckColonizationState(StarSystemNode system, ColonizationState state)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		bool colonized = false;
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(system.NodePosition))
		{
			if (colonizedStarSystem.State != StarSystemState.Lost)
			{
				colonized = true;
				break;
			}
		}
		return state == ColonizationState.Colonized ? colonized : !colonized;
	}
}
