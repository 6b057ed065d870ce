/*
 * Curiosity reward that, once dropped, discovers the other curiosities in the same star system for
 * the picking empire. CanBePicked checks whether at least one such curiosity exists.
 * AllocateRewardTo gathers their GUIDs and posts a single discover order through the empire's
 * server controller. GetCuriosityEffectInfo reports the reveal for the node. The reward holds no
 * data of its own, so every serialization method reads and writes nothing, and its GUI string is
 * empty.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class CuriosityDroppableCuriosityReveal : Droppable, ICuriosityDroppable, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
	public CuriosityDroppableCuriosityReveal()
	{
	}

	bool IDroppableWithConstraint.Constrained
	{
		get { return true; }
	}

	public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		return new CuriosityEffectInfo_CuriositiesRevealed(starSystemNode);
	}

	/// <summary>
	/// Expects the star system node at index 0 and, at index 1, the GUID of the curiosity that
	/// triggered the drop, which is left out of the reveal. Returns at once when the empire has no
	/// server controller, so only the server side posts the order.
	/// </summary>
	void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (parameters.Length < 2)
		{
			Game.LogError("Cannot allocate reward without 2 parameters");
			return;
		}
		StarSystemNode starSystemNode = parameters[0] as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		Game.Assert(parameters[1] is GameEntityGUID);
		GameEntityGUID gameEntityGUID = (GameEntityGUID)parameters[1];
		List<GameEntityGUID> list = new List<GameEntityGUID>();
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			for (int j = starSystemNode.Planets[i].Curiosities.Count - 1; j >= 0; j--)
			{
				Curiosity curiosity = starSystemNode.Planets[i].Curiosities[j];
				// A curiosity qualifies when it is not the source curiosity, is not already in
				// progress, is authorised for this empire and passes its quest prerequisites. The
				// order is posted even when no curiosity qualifies and the list is empty.
				if (curiosity.GUID != gameEntityGUID && !curiosity.IsInProgress && curiosity.IsEmpireAuthorized(empire) && curiosity.CheckQuestPrerequisites(empire, null, null))
				{
					list.Add(curiosity.GUID);
				}
			}
		}
		OrderDiscoverCuriosity order = new OrderDiscoverCuriosity(list.ToArray(), new Empire[]
		{
			empire
		});
		empire.PlayerControllers.Server.PostOrder(order);
	}

	/// <summary>
	/// Reads the node at index 1 and the excluded GUID at index 2. Returns true at the first
	/// curiosity that would qualify for the reveal, and false when the node is missing or none
	/// qualifies.
	/// </summary>
	bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
	{
		if (parameters == null || parameters.Length < 2)
		{
			return false;
		}
		StarSystemNode starSystemNode = parameters[1] as StarSystemNode;
		if (starSystemNode == null)
		{
			return false;
		}
		Game.Assert(parameters[2] is GameEntityGUID);
		GameEntityGUID gameEntityGUID = (GameEntityGUID)parameters[2];
		for (int i = 0; i < starSystemNode.Planets.Count; i++)
		{
			for (int j = starSystemNode.Planets[i].Curiosities.Count - 1; j >= 0; j--)
			{
				Curiosity curiosity = starSystemNode.Planets[i].Curiosities[j];
				if (!(curiosity.GUID == gameEntityGUID) && !curiosity.IsInProgress && curiosity.IsEmpireAuthorized(empire) && curiosity.CheckQuestPrerequisites(empire, null, null))
				{
					return true;
				}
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
