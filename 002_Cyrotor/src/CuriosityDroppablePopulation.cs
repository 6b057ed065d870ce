/*
 * Curiosity reward that adds Amount population of a given Affinity to one of the picking empire's
 * colonies. Allocation first tries the colony at the curiosity's own node. When that colony is
 * missing, exploited, not in Colony state or full, the server sends an automated ship carrying the
 * population from the node to the nearest suitable colony, and logs an error when there is none.
 * CanBePicked applies the same two tests without posting anything. Affinity and Amount are the
 * only data, used in XML attributes, binary form, equality and the post-load checks.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using System;
using Cyrotor.Serialization;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using Base.Simulation.Game.Orders.DepartmentOfLabour;


public class CuriosityDroppablePopulation : Droppable, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	public CuriosityDroppablePopulation()
	{
	}

	/// <summary>
	/// XML bridge for Affinity: the string is converted to and from the StaticString property,
	/// which XML serialization skips.
	/// </summary>
	[XmlAttribute("Affinity")]
	public string XmlSerializableAffinity
	{
		get { return this.Affinity; }
		set { this.Affinity = value; }
	}
	[XmlIgnore]
	public StaticString Affinity { get; private set; }
	[XmlAttribute]
	public int Amount { get; set; }
	public override string Category
	{
		get { return "CategoryPopulation"; }
	}
	public override Texture2D CategoryIcon
	{
		get { return Gui.GetTexture(this.Category, Gui.ImageSize.Small, null); }
	}
	public override Color SubCategoryColor
	{
		get { return Gui.GetColor(this.Category, false); }
	}
	public bool Constrained
	{
		get { return true; }
	}

	/// <summary>
	/// Two drops are equal only if both are population drops with the same affinity and amount.
	/// Base data is not compared.
	/// </summary>
	public override bool Equals(IDroppable other)
	{
		CuriosityDroppablePopulation curiosityDroppablePopulation = other as CuriosityDroppablePopulation;
		if (curiosityDroppablePopulation == null)
		{
			return false;
		}
		if (curiosityDroppablePopulation.Affinity != this.Affinity)
		{
			return false;
		}
		if (curiosityDroppablePopulation.Amount != this.Amount)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reads the affinity and then the amount, the same order in which Serialize writes them.
	/// Changing only one side misaligns every field read after it.
	/// </summary>
	public override void Deserialize(BinaryReader reader)
	{
		this.Affinity = reader.ReadString();
		this.Amount = reader.ReadInt32();
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Affinity);
		writer.Write(this.Amount);
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// Logs one data error naming the parent for each bad field. The values are kept as they are,
	/// so an empty affinity or an amount of zero or less still loads.
	/// </summary>
	public override void PostDeserialization(StaticString parent)
	{
		base.PostDeserialization(parent);
		if (StaticString.IsNullOrEmpty(this.Affinity))
		{
			Data.LogError("'{0}' has a DroppablePopulation with an invalid PopulationName", new object[]
			{
				parent
			});
		}
		if (this.Amount <= 0)
		{
			Data.LogError("'{0}' has a DroppablePopulation with an invalid Amount", new object[]
			{
				parent
			});
		}
	}

	/// <summary>
	/// Looks up the GUI definition for the affinity. If none exists, every tooltip field is
	/// cleared.
	/// </summary>
	public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
	{
		GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(this.Affinity);
		if (guiPopulationDefinition != null)
		{
			tooltip.Class = guiPopulationDefinition.TooltipClass;
			tooltip.Content = string.Empty;
			tooltip.Context = empire;
			tooltip.Target = guiPopulationDefinition;
			return;
		}
		tooltip.Class = string.Empty;
		tooltip.Content = string.Empty;
		tooltip.Context = null;
		tooltip.Target = null;
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_Population(this.Affinity);
	}

	/// <summary>
	/// A direct transfer needs the empire's system at the node to be a non-exploited Colony below
	/// its maximum population. That branch runs even without a server controller, while the
	/// automated ship is posted only on the server.
	/// </summary>
	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate a Population without a GameNode parameter");
			return;
		}
		GameNode gameNode = parameters[0] as GameNode;
		if (gameNode == null)
		{
			Game.LogError("Parameter #0 must be GameNode");
			return;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		ColonizedStarSystem colonizedStarSystem;
		if (colonizedStarSystemRepositoryService.TryGetValue(empire, gameNode.NodePosition, out colonizedStarSystem) && !(colonizedStarSystem is ExploitedStarSystem) && colonizedStarSystem.State == global::StarSystemState.Colony && colonizedStarSystem.PopulationCount < colonizedStarSystem.MaximumPopulationCount)
		{
			departmentOfTheInterior.TransferPopulationOnStarSystem(colonizedStarSystem, this.Affinity, this.Amount, null, false);
			return;
		}
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}
		// Keeps the system with the smallest distance reported by CanImmigrateFromNode. With
		// distances 7, 4 and 4, the second system wins, because a later tie does not replace it.
		float nearestDistance = float.MaxValue;
		ColonizedStarSystem nearestSystem = null;
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			float distance;
			if (!this.IsSystemSuitableForAutomatedShip(gameNode, colonizedStarSystem, out distance))
			{
				continue;
			}
			if (distance < nearestDistance)
			{
				nearestSystem = colonizedStarSystem;
				nearestDistance = distance;
			}
		}
		if (nearestSystem != null)
		{
			// The ship starts at the curiosity's node and carries a TransitingPopulation of this
			// affinity and amount to the chosen system.
			OrderSendAutomatedShip order = new OrderSendAutomatedShip(empire.Index, gameNode.NodePosition, nearestSystem.GUID, new TransitingPopulation(this.Affinity, this.Amount, false));
			empire.PlayerControllers.Server.PostOrder(order);
			return;
		}
		Game.LogError("Failed to send population from {0} for {1}", new object[]
		{
			gameNode,
			empire
		});
	}

	/// <summary>
	/// Uses the same checks as allocation: true for a suitable colony at the node at index 1,
	/// otherwise true for any of the empire's colonies that could receive population from that
	/// node.
	/// </summary>
	bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
	{
		if (parameters == null || parameters.Length < 2)
		{
			return false;
		}
		GameNode gameNode = parameters[1] as GameNode;
		if (gameNode == null)
		{
			return false;
		}
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		ColonizedStarSystem colonizedStarSystem;
		if (colonizedStarSystemRepositoryService.TryGetValue(empire, gameNode.NodePosition, out colonizedStarSystem) && !(colonizedStarSystem is ExploitedStarSystem) && colonizedStarSystem.State == global::StarSystemState.Colony && colonizedStarSystem.PopulationCount < colonizedStarSystem.MaximumPopulationCount)
		{
			return true;
		}
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			if (this.IsSystemSuitableForAutomatedShip(gameNode, colonizedStarSystem))
			{
				return true;
			}
		}
		return false;
	}

	public override string ToGuiString()
	{
		return Gui.GetTitle(this.Affinity);
	}

	/// <summary>
	/// A colony is suitable when it is in Colony state, is below its maximum population and accepts
	/// immigrants from the node. The distance is set by CanImmigrateFromNode and stays 0 when an
	/// earlier test fails.
	/// </summary>
	private bool IsSystemSuitableForAutomatedShip(GameNode gameNode, ColonizedStarSystem system, out float distance)
	{
		distance = 0f;
		if (system.State != global::StarSystemState.Colony)
		{
			return false;
		}
		if (system.PopulationCount >= system.MaximumPopulationCount)
		{
			return false;
		}
		if (!system.CanImmigrateFromNode(gameNode, out distance))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Runs the same tests without the distance, for CanBePicked, which only needs to know that
	/// some target exists.
	/// </summary>
	private bool IsSystemSuitableForAutomatedShip(GameNode gameNode, ColonizedStarSystem system)
	{
		if (system.State != global::StarSystemState.Colony)
		{
			return false;
		}
		if (system.PopulationCount >= system.MaximumPopulationCount)
		{
			return false;
		}
		if (!system.CanImmigrateFromNode(gameNode))
		{
			return false;
		}
		return true;
	}
}
