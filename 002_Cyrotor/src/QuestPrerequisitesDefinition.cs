using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A group of prerequisites checked against the simulation objects of one quest target (for
/// example "$(Empire)" or "$(Fleet)"). Every object of the target must pass every prerequisite.
/// </summary>
public class QuestPrerequisitesDefinition
{
	[XmlIgnore]
	public StaticString Target { get; set; }

	[XmlAttribute("Target")]
	public string XmlSerializableTarget
	{
		get { return (string)this.Target; }
		set { this.Target = (StaticString)value; }
	}

	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	/// <summary>
	/// The context's interpreter context holds the quest variables already; only its simulation
	/// object changes, once per object of the target. A target missing from targets fails.
	/// </summary>
	public bool Check(PrerequisiteContext context, Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> targets, StaticString questName)
	{
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		IEnumerable<SimulationObjectWrapper> wrappers;
		if (targets == null || StaticString.IsNullOrEmpty(this.Target) || !targets.TryGetValue(this.Target, out wrappers) || wrappers == null)
		{
			Quest.LogError("[Quests] {0} has prerequisites on target {1}, which is not defined !", new object[]
			{
				questName,
				this.Target
			});
			return false;
		}
		foreach (SimulationObjectWrapper wrapper in wrappers)
		{
			if (wrapper == null)
			{
				return false;
			}
			context.SimulationObject = wrapper.SimulationObject;
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				if (!this.Prerequisites[i].Check(context))
				{
					return false;
				}
			}
		}
		return true;
	}
}
