/*
 * Curiosity reward that gives experience to the picking empire's fleets docked at the curiosity's
 * node. CanBePicked requires at least one of the empire's fleets to be docked there, and
 * allocation adds Value to the ships of each such fleet. Only Value is configured, through an XML
 * attribute; the binary and element serializers store nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Serialization;
using System.IO;
using System.Xml.Serialization;

public class CuriosityDroppableShipExperience : Droppable, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	public CuriosityDroppableShipExperience()
	{
	}

	bool IDroppableWithConstraint.Constrained
	{
		get { return true; }
	}

	/// <summary>
	/// Experience given to each qualifying fleet, and also the amount reported in the effect info.
	/// </summary>
	[XmlAttribute]
	public float Value { get; set; }

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_ShipExperience(this.Value);
	}

	/// <summary>
	/// Takes the node at index 0 and runs on every side, with no server check. Fleets of other
	/// empires docked at the node are skipped.
	/// </summary>
	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate reward without 2 parameters");
			return;
		}
		GameNode gameNode = parameters[0] as GameNode;
		Game.AssertNotNull(gameNode);
		for (int i = gameNode.DockedEntities.Count - 1; i >= 0; i--)
		{
			Fleet fleet = gameNode.DockedEntities[i];
			if (fleet.Empire == empire)
			{
				fleet.AddExperienceToShips(this.Value, true);
			}
		}
	}

	/// <summary>
	/// Reads the node at index 1 and returns true at the first docked fleet owned by the empire.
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
		for (int i = gameNode.DockedEntities.Count - 1; i >= 0; i--)
		{
			Fleet fleet = gameNode.DockedEntities[i];
			if (fleet.Empire == empire)
			{
				return true;
			}
		}
		return false;
	}

	public override void Deserialize(BinaryReader reader)
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public override string ToGuiString()
	{
		return string.Empty;
	}
}
