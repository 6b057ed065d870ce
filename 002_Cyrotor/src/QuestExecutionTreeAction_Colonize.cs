/*
 * Makes an empire take a planet from within a quest. It either colonizes the planet or, when
 * another empire already holds a colonized star system there, swaps that system's owner. The
 * planet comes from Input_Planet, or from Input_PlanetGUID resolved through the entity repository.
 * Initialize must bind the arguments first, since ApplyAction reads their values. The empire's
 * DepartmentOfTheInterior supplies the GUIDs for the new entities, the order is posted through the
 * empire's server controller, and the star system and planet GUIDs can be written to optional
 * output variables.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class QuestExecutionTreeAction_Colonize : QuestExecutionTreeAction
{
	public QuestExecutionTreeAction_Colonize()
	{
	}

	/// <summary>
	/// Asks for an outpost instead of a colony; ApplyAction ignores this when the empire can use
	/// roots.
	/// </summary>
	[XmlAttribute(AttributeName = "Outpost")]
	[DefaultValue(false)]
	public bool Outpost { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	/// <summary>
	/// Planet and PlanetGUID are alternatives; when both are set, Planet wins and PlanetGUID is
	/// never read.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
	[DefaultValue(null)]
	public QuestInputArgument Planet { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetGUID")]
	[DefaultValue(null)]
	public QuestInputArgument PlanetGUID { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystemGUID")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystemGUID { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedPlanetGUID")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedPlanetGUID { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Outpost = serializer.SerializeAttribute<bool>("Outpost", this.Outpost);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Planet = serializer.SerializeElement<QuestInputArgument>("Planet", this.Planet);
		this.PlanetGUID = serializer.SerializeElement<QuestInputArgument>("PlanetGUID", this.PlanetGUID);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.OutputColonizedStarSystemGUID = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystemGUID", this.OutputColonizedStarSystemGUID);
		this.OutputColonizedPlanetGUID = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedPlanetGUID", this.OutputColonizedPlanetGUID);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		// Optional arguments are bound only when the definition has them; Empire has no such check
		// and is always bound.
		if (PlanetGUID != null)
		{
			PlanetGUID = new QuestInputArgument(PlanetGUID.VarName, context.RetrieveQuestVariableByName(PlanetGUID.VarName));
			if (PlanetGUID.IsValid == false)
			{
				return false;
			}
		}
		if (Planet != null)
		{
			Planet = new QuestInputArgument(Planet.VarName, context.RetrieveQuestVariableByName(Planet.VarName));
			if (Planet.IsValid == false)
			{
				return false;
			}
		}
		Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
		if (Empire.IsValid == false)
		{
			return false;
		}
		if (OutputColonizedStarSystemGUID != null)
		{
			OutputColonizedStarSystemGUID = new QuestOutputArgument(OutputColonizedStarSystemGUID.VarName, context.RetrieveQuestVariableByName(OutputColonizedStarSystemGUID.VarName));
			if (OutputColonizedStarSystemGUID.IsValid == false)
			{
				return false;
			}
		}
		if (OutputColonizedPlanetGUID != null)
		{
			OutputColonizedPlanetGUID = new QuestOutputArgument(OutputColonizedPlanetGUID.VarName, context.RetrieveQuestVariableByName(OutputColonizedPlanetGUID.VarName));
			if (OutputColonizedPlanetGUID.IsValid == false)
			{
				return false;
			}
		}
		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		Planet planet = null;
		// Stays Zero unless a planet input yields a GUID; together with planet it decides the
		// failure check after the branches.
		GameEntityGUID questTargetedGUID = GameEntityGUID.Zero;
        if (Planet != null)
		{
			if (Planet.TryGetValue<Planet>(out planet))
			{
				questTargetedGUID = planet.GUID;
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Planet !", context.QuestDefinition.Name, GetType().ToString());
			}
		}
		else if (PlanetGUID != null)
		{
			ulong planetGUID;
			// questTargetedGUID is set from the raw value before the repository lookup, so a GUID
			// with no matching planet still leaves planet null and fails at the check below.
			if (PlanetGUID.TryGetValue<ulong>(out planetGUID))
			{
				questTargetedGUID = (GameEntityGUID)planetGUID;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				if (gameEntityRepositoryService.TryGetValue<Planet>((GameEntityGUID)planetGUID, out planet) == false)
				{
					Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_PlanetGUID of #{2}, but no planet has been found in the repository !", context.QuestDefinition.Name, GetType().ToString(), questTargetedGUID);
				}
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_PlanetGUID !", context.QuestDefinition.Name, GetType().ToString());
			}
		}
		else
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node does not provide Input_Planet nor Input_PlanetGUID !", context.QuestDefinition.Name, GetType().ToString());
		}
		// Every branch that did not find a planet ends here, including the case with no planet
		// input at all; each branch has already logged its own error.
		if (questTargetedGUID == GameEntityGUID.Zero || planet == null)
		{
			return QuestExecutionState.Failure;
		}
		if (Empire.TryGetValue<Empire>(out empire) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target empire !", context.QuestDefinition.Name, GetType().ToString());
			return QuestExecutionState.Failure;
		}
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
        GameEntityGUID starSystemGuid,
            colonizedPlanetGUID,
            supportingOutpostGUID,
            armyGUID;
        // An outpost is chosen only when it is requested and the empire cannot use roots.
        // Outpost=true with CanUseRoots() true gives a Colony, and Outpost=false always gives a
        // Colony.
        var starSystemState = Outpost && !departmentOfTheInterior.CanUseRoots() ? StarSystemState.Outpost : StarSystemState.Colony;
        // All four GUIDs are obtained before any order is posted, so they can go both into the
        // order and into the outputs. If the department cannot provide them, the node fails and
        // nothing is posted.
        if (departmentOfTheInterior.GetOrGenerateGUIDsForColonization(planet, out starSystemGuid, out colonizedPlanetGUID, out supportingOutpostGUID, out armyGUID))
		{
			// If the planet is already colonized by a different empire and has a star system, that
			// system's ownership moves to this empire under the generated star system GUID. No
			// colonization happens then, and starSystemState is not used on this path.
			if (planet.ColonizedPlanet != null && planet.ColonizedPlanet.Empire != empire && planet.ColonizedPlanet.ColonizedStarSystem != null)
			{
				OrderSwapColonizedStarSystemOwner orderSwapColonizedStarSystemOwner = new OrderSwapColonizedStarSystemOwner(planet.ColonizedPlanet.Empire.Index, planet.ColonizedPlanet.ColonizedStarSystem, empire, empire, false, false, false, false);
				orderSwapColonizedStarSystemOwner.NewColonizedStarSystemGUID = starSystemGuid;
				empire.PlayerControllers.Server.PostOrder(orderSwapColonizedStarSystemOwner);
			}
			else
			{
				OrderColonize orderColonize = new OrderColonize(empire.Index, questTargetedGUID, starSystemState, starSystemGuid, colonizedPlanetGUID, supportingOutpostGUID, armyGUID);
				// Marks the colonization as coming from a quest.
				orderColonize.Context = ColonizationContext.Quest;
				empire.PlayerControllers.Server.PostOrder(orderColonize);
			}
			// On either path, the outputs receive the GUIDs chosen before posting, without waiting
			// for the order to be carried out.
			if (OutputColonizedStarSystemGUID != null)
			{
				OutputColonizedStarSystemGUID.OutputVariable.Object = starSystemGuid;
			}
			if (OutputColonizedPlanetGUID != null)
			{
				OutputColonizedPlanetGUID.OutputVariable.Object = colonizedPlanetGUID;
			}
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	}
}
