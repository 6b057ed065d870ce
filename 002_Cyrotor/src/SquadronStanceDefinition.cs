/*
 * Data-table definition of a squadron stance loaded from XML: its type, main missions, global side
 * missions and simulation descriptors. After deserialization it picks the initial main mission by
 * index, hands the global side missions to each main mission, and sorts the main missions.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class SquadronStanceDefinition : DatatableElement, IDescriptorEffectProvider
{
	public enum StanceType
	{
		Undefined,
		Offensive,
		Defensive
	}

	private SimulationDescriptor[] descriptors;

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return "ClassModuleSquadron";
		}
	}

	[XmlAttribute("StanceType")]
	[DefaultValue(SquadronStanceDefinition.StanceType.Undefined)]
	public SquadronStanceDefinition.StanceType Type { get; set; }

	/// <summary>
	/// -1 means no initial main mission; any index outside the main mission list also leaves
	/// InitialMainMission null.
	/// </summary>
	[XmlAttribute("InitialMainMissionIndex")]
	[DefaultValue(-1)]
	public int InitialMainMissionIndex { get; set; }

	[XmlIgnore]
	public SquadronMissionAffectationDefinition InitialMainMission { get; private set; }

	[XmlAttribute("InitialMainMissionTaskIndex")]
	[DefaultValue(0)]
	public int InitialMainMissionTaskIndex { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			// References are resolved into the descriptors field passed by ref, so the helper can
			// fill that field.
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors);
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	/// <summary>
	/// Each MainMission element is read as the derived main-mission type but stored in a list of
	/// the base type.
	/// </summary>
	[XmlElement(Type = typeof(SquadronMainMissionAffectationDefinition), ElementName = "MainMission")]
	public List<SquadronMissionAffectationDefinition> MainMissions { get; set; }

	[XmlElement(Type = typeof(SquadronMissionAffectationDefinition), ElementName = "GlobalSideMission")]
	public SquadronMissionAffectationDefinition[] GlobalSideMissions { get; set; }

	/// <summary>
	/// XmlSerializer does not apply DefaultValue when reading, so these assignments give the values
	/// for missing attributes; DefaultValue only lets matching values be left out when writing.
	/// </summary>
	public SquadronStanceDefinition()
	{
		this.InitialMainMissionIndex = -1;
		this.InitialMainMissionTaskIndex = 0;
		this.Type = SquadronStanceDefinition.StanceType.Undefined;
	}

	public override void PostDeserialization()
	{
		if (this.MainMissions != null)
		{
			// The index is applied before the sort, so it refers to the order in the XML: index 1
			// picks the second MainMission as written, even if sorting moves it.
			if (this.InitialMainMissionIndex >= 0 && this.InitialMainMissionIndex < this.MainMissions.Count)
			{
				this.InitialMainMission = this.MainMissions[this.InitialMainMissionIndex];
			}
			for (int i = 0; i < this.MainMissions.Count; i++)
			{
				this.MainMissions[i].PostDeserialization(this.GlobalSideMissions);
			}
			// List.Sort with the default comparer, so the order after loading comes from the
			// mission type's own comparison.
			this.MainMissions.Sort();
		}
		else
		{
			// Without main missions only an error is logged, and InitialMainMission stays null.
			Data.LogError("The mission set does not define any mission", new object[0]);
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Descriptors;
	}
}
