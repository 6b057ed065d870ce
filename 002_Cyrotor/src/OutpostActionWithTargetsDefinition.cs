/*
 * Extends the outpost action with a target mode, descriptor sets for targets and for the
 * initiator, and a flag for applying self descriptors per target, all read from XML.
 * CheckInitiator also requires the node to hold at least one other outpost. BuildEntityAction
 * creates an OutpostActionWithTargets. Both descriptor arrays are resolved lazily from their XML
 * references.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Xna.Simulation;

#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
[System.Xml.Serialization.XmlRootAttribute("OutpostActionWithTargetsDefinition")]
[System.Xml.Serialization.XmlTypeAttribute("OutpostActionWithTargetsDefinition")]
public partial class OutpostActionWithTargetsDefinition : OutpostActionDefinition
{
	#region Enumerations
	public enum TargetType
	{
		MostAdvancedOutpost, 
		AllOutposts
	}
	#endregion
	#region Constructors
	public OutpostActionWithTargetsDefinition() : base()
	{
	}
	#endregion
	#region Attributes
	/// <summary>
	/// Caches of resolved descriptors, filled through ref by the lazy getters below.
	/// </summary>
	Cyrotor.Unity.Simulation.SimulationDescriptor[] targetDescriptors;
	Cyrotor.Unity.Simulation.SimulationDescriptor[] selfDescriptors;
	#endregion
	#region Properties
	[System.Xml.Serialization.XmlArray("TargetDescriptors")]
	[System.Xml.Serialization.XmlArrayItem("SimulationDescriptorReference", typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference))]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableTargetDescriptorReferences { get; set; }
	[System.Xml.Serialization.XmlArray("SelfDescriptors")]
	[System.Xml.Serialization.XmlArrayItem("SimulationDescriptorReference", typeof(Cyrotor.Unity.Simulation.SimulationDescriptorReference))]
	public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSelfDescriptorReferences { get; set; }
	/// <summary>
	/// False when the attribute is absent.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute(AttributeName="ApplySelfDescriptorsOncePerTarget")]
	public bool ApplySelfDescriptorsOncePerTarget { get; set; }
	/// <summary>
	/// Parsed from the member name in the Target attribute. When the attribute is absent it is
	/// MostAdvancedOutpost, the first member.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute(AttributeName = "Target")]
	public OutpostActionWithTargetsDefinition.TargetType Target { get; set; }
	[System.Xml.Serialization.XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] TargetDescriptors
	{
		get
		{
			// Resolves only while the cache is null, so references that resolve to null are tried
			// again on each read.
			if (this.targetDescriptors == null)
			{
				return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableTargetDescriptorReferences, ref this.targetDescriptors);
			}
			return this.targetDescriptors;
		}
	}
	[System.Xml.Serialization.XmlIgnore]
	public Cyrotor.Unity.Simulation.SimulationDescriptor[] SelfDescriptors
	{
		get
		{
			if (this.selfDescriptors == null)
			{
				// Same lazy resolution as TargetDescriptors, applied to the SelfDescriptors
				// references.
				return Cyrotor.Unity.Simulation.SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSelfDescriptorReferences, ref this.selfDescriptors);
			}
			return this.selfDescriptors;
		}
	}
	#endregion
	#region Methods
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[0]);
			return null;
		}
		EntityAction entityAction = new OutpostActionWithTargets(entityActionID, this, (ColonizedStarSystem)initiator, null);
		return entityAction;
	}
	/// <summary>
	/// After the outpost checks, the node needs at least 2 outposts: this one plus an opponent. A
	/// count of 1 fails with NoOpponentOutposts. If the repository service is unavailable, the
	/// check is skipped and passes.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
		if (colonizedStarSystemRepositoryService != null)
		{
			ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
			Game.AssertNotNull(colonizedStarSystem);
			if (colonizedStarSystemRepositoryService.GetNumberOfOutpostOnNode(colonizedStarSystem.NodePosition) < 2)
			{
				FailureInfo.Add(FailureFlags.NoOpponentOutposts, failureInfos);
				return false;
			}
		}
		return true;
	}
	#endregion
}
