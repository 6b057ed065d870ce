/*
 * Curiosity reward that spawns a hostile fleet at the curiosity's node, optionally with a mission.
 * AllocateRewardTo turns the inherited ship list into a count per design name and creates the
 * fleet for the first pirate empire through a create-fleet order. When a mission reference is set,
 * it then posts a mission order for the same fleet GUID. GetCuriosityEffectInfo describes the
 * ships by their design name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;


public class CuriosityDroppableEnemyFleet : DroppableFleet
{
	private FleetMissionDefinition mission;

	public CuriosityDroppableEnemyFleet()
	{
	}

	[DefaultValue(null), XmlElement("Mission")]
	public XmlNamedReference XmlSerializableMission { get; set; }
	/// <summary>
	/// Resolves the XML mission reference on first use and keeps it in the mission field for later
	/// reads.
	/// </summary>
	public FleetMissionDefinition Mission
	{
		get { return this.mission ?? XmlNamedReference.GetInstanceFromXmlReference<FleetMissionDefinition>(this.XmlSerializableMission, ref this.mission); }
	}

	public override void AllocateRewardTo(Empire empire, params object[] parameters)
	{
		if (empire.PlayerControllers.Server == null)
		{
			return;
		}
		if (parameters.Length < 1)
		{
			Game.LogError("Cannot allocate a Fleet without a GameNode parameter");
			return;
		}
		GameNode gameNode = parameters[0] as GameNode;
		Game.AssertNotNull(gameNode);
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		this.BuildShipAmountsByName(dictionary);
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		global::Game game = gameService.Game as global::Game;
		Game.AssertNotNull(game);
		// The picking empire is replaced by the first pirate empire enumerated, so the fleet
		// belongs to it and both orders go through its server controller. If no pirate empire
		// exists, the picking empire is kept.
		foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
		{
			empire = pirateEmpire;
			break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		// The GUID is generated here so that the mission order below can name the same fleet that
		// the creation order builds.
		GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		OrderCreateFleetFromShipDesignName order = new OrderCreateFleetFromShipDesignName(empire.Index, gameNode.NodePosition, dictionary, this.HeroDefinitionName, gameEntityGUID);
		empire.PlayerControllers.Server.PostOrder(order);
		// Posted after the creation order so that it follows it in the order stream. The mission
		// receives empty GUID lists for its other two arguments.
		if (this.XmlSerializableMission != null)
		{
			Game.AssertNotNull(this.Mission);
			OrderCreateFleetMission missionOrder = new OrderCreateFleetMission(this.XmlSerializableMission.Name, gameEntityGUID, new GameEntityGUID[0], new GameEntityGUID[0]);
			empire.PlayerControllers.Server.PostOrder(missionOrder);
		}
	}

	public override CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
	{
		StaticString value = this.GetShipDesignName();
		Game.AssertNotNull(value);
		return new CuriosityEffectInfo_Ships(value, true);
	}
}
