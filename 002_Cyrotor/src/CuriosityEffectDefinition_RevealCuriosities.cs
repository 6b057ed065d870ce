/*
 * Curiosity effect that discovers the other curiosities in the same star system for the empire. On
 * the server, it collects every other curiosity there that is not in progress, is authorised for
 * the empire and passes its quest prerequisites, then posts one discover order. The effect info is
 * returned on every side.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Xml;
using System.Collections.Generic;


public class CuriosityEffectDefinition_RevealCuriosities : CuriosityEffectDefinition
{
	public CuriosityEffectDefinition_RevealCuriosities()
	{
	}

	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		if (empire.PlayerControllers.Server != null)
		{
			StarSystemNode node = curiosity.GetNode();
			List<GameEntityGUID> list = new List<GameEntityGUID>();
			for (int i = 0; i < node.Planets.Count; i++)
			{
				for (int j = node.Planets[i].Curiosities.Count - 1; j >= 0; j--)
				{
					Curiosity otherCuriosity = node.Planets[i].Curiosities[j];
					// The triggering curiosity is excluded by reference rather than by GUID.
					if (!(otherCuriosity == curiosity) && !otherCuriosity.IsInProgress && otherCuriosity.IsEmpireAuthorized(empire) && otherCuriosity.CheckQuestPrerequisites(empire, null, null))
					{
						list.Add(otherCuriosity.GUID);
					}
				}
			}
			OrderDiscoverCuriosity order = new OrderDiscoverCuriosity(list.ToArray(), new Empire[]
			{
				empire
			});
			empire.PlayerControllers.Server.PostOrder(order);
		}
		return new CuriosityEffectInfo_CuriositiesRevealed(curiosity.GetNode());
	}
}
