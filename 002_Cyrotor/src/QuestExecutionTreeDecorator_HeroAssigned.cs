/*
 * Reacts to hero-assigned events through the empire-event base and applies a chain of optional
 * filters: a specific hero, a hero definition name, a location from an entity list or from GUIDs
 * resolved through the entity repository, and a minimum level. It returns Running at the first
 * filter the event fails. When every filter passes, it writes the hero, its GUID, and the
 * assignation as a fleet or colonized star system into any bound outputs, then succeeds.
 * Initialize rebinds each non-null argument and fails on the first invalid one. The serialization
 * version gates later elements: the GUID list from 1, the fleet output from 2, and the star system
 * output from 3.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

[SerializationVersion(3u)]
public class QuestExecutionTreeDecorator_HeroAssigned : QuestExecutionTreeDecorator_EmpireEvent<EventHeroAssigned>
{
	public QuestExecutionTreeDecorator_HeroAssigned()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetHero = serializer.SerializeElement<QuestInputArgument>("TargetHero", this.TargetHero);
		this.TargetHeroName = serializer.SerializeElement<QuestInputArgument>("TargetHeroName", this.TargetHeroName);
		// The stored element name "TargetLocation" differs from both the property name and the XML
		// name "Input_Locations". Changing it changes which stored element is read.
		this.TargetLocations = serializer.SerializeElement<QuestInputArgument>("TargetLocation", this.TargetLocations);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.OuputHero = serializer.SerializeElement<QuestOutputArgument>("OuputHero", this.OuputHero);
		this.OuputHeroGUID = serializer.SerializeElement<QuestOutputArgument>("OuputHeroGUID", this.OuputHeroGUID);
		// Data with a lower version skips the newer elements, so those properties keep their
		// current value (null unless already set).
		uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
		{
			this.TargetLocationGUIDs = serializer.SerializeElement<QuestInputArgument>("TargetLocationGUIDs", this.TargetLocationGUIDs);
		}
		if (versionNumber >= 2u)
		{
			this.OutputFleet = serializer.SerializeElement<QuestOutputArgument>("OutputFleet", this.OutputFleet);
		}
		if (versionNumber >= 3u)
		{
			this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
		}
	}

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hero", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetHero { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroName", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetHeroName { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Locations", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetLocations { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_LocationGUIDs", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetLocationGUIDs { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Hero", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHero { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_HeroGUID", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHeroGUID { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Fleet", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OutputFleet { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OutputColonizedStarSystem { get; set; }

	/// <summary>
	/// Each optional argument is rebuilt against the quest variable of the same name. Arguments
	/// left null stay null, and Execute treats them as absent filters or outputs.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetHero != null)
		{
			this.TargetHero = new QuestInputArgument(this.TargetHero.VarName, context.RetrieveQuestVariableByName(this.TargetHero.VarName));
			if (!this.TargetHero.IsValid)
			{
				return false;
			}
		}
		if (this.TargetHeroName != null)
		{
			this.TargetHeroName = new QuestInputArgument(this.TargetHeroName.VarName, context.RetrieveQuestVariableByName(this.TargetHeroName.VarName));
			if (!this.TargetHeroName.IsValid)
			{
				return false;
			}
		}
		if (this.TargetLocations != null)
		{
			this.TargetLocations = new QuestInputArgument(this.TargetLocations.VarName, context.RetrieveQuestVariableByName(this.TargetLocations.VarName));
			if (!this.TargetLocations.IsValid)
			{
				return false;
			}
		}
		if (this.TargetLocationGUIDs != null)
		{
			this.TargetLocationGUIDs = new QuestInputArgument(this.TargetLocationGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetLocationGUIDs.VarName));
			if (!this.TargetLocationGUIDs.IsValid)
			{
				return false;
			}
		}
		if (this.MinimumLevel != null)
		{
			this.MinimumLevel = new QuestInputArgument(this.MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
			if (!this.MinimumLevel.IsValid)
			{
				return false;
			}
		}
		if (this.OuputHero != null)
		{
			this.OuputHero = new QuestOutputArgument(this.OuputHero.VarName, context.RetrieveQuestVariableByName(this.OuputHero.VarName));
			if (!this.OuputHero.IsValid)
			{
				return false;
			}
		}
		if (this.OuputHeroGUID != null)
		{
			this.OuputHeroGUID = new QuestOutputArgument(this.OuputHeroGUID.VarName, context.RetrieveQuestVariableByName(this.OuputHeroGUID.VarName));
			if (!this.OuputHeroGUID.IsValid)
			{
				return false;
			}
		}
        if (this.OutputFleet != null)
        {
            this.OutputFleet = new QuestOutputArgument(this.OutputFleet.VarName, context.RetrieveQuestVariableByName(this.OutputFleet.VarName));
            if (!this.OutputFleet.IsValid)
            {
                return false;
            }
        }
        if (this.OutputColonizedStarSystem != null)
        {
            this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
            if (!this.OutputColonizedStarSystem.IsValid)
            {
                return false;
            }
        }
        return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHeroAssigned e)
	{
		Hero hero = e.Hero;
		Game.AssertNotNull(hero);
		if (this.TargetHero != null)
		{
			Hero expectedHero = null;
			// A failed read leaves expectedHero null, which never equals the asserted non-null hero,
			// so the node stays Running.
			if (!this.TargetHero.TryGetValue<Hero>(out expectedHero))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			if (expectedHero != hero)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetHeroName != null)
		{
			string b = null;
			// A failed read only logs, and the name comparison then runs against null.
			if (!this.TargetHeroName.TryGetValue<string>(out b))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			if (hero.Definition.Name != b)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetLocations != null)
		{
			IEnumerable<IGameEntity> enumerable = null;
			// Unlike the hero and name filters, an unreadable location list stops here and keeps
			// the node Running.
			if (!this.TargetLocations.TryGetEnumerableValue<IGameEntity>(out enumerable))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Locations !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
				return QuestExecutionState.Running;
			}
			bool locationMatched = false;
            // Matching is by reference against the entity the hero was assigned to.
            foreach (IGameEntity gameEntity in enumerable)
			{
				if (gameEntity == e.HeroAssignation)
				{
					locationMatched = true;
					break;
				}
			}
			if (!locationMatched)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetLocationGUIDs != null)
		{
			IEnumerable<ulong> locationGUIDs = null;
			if (!this.TargetLocationGUIDs.TryGetEnumerableValue<ulong>(out locationGUIDs))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_LocationGUIDs !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
				return QuestExecutionState.Running;
			}
			bool guidMatched = false;
			// GUIDs that the repository cannot resolve are skipped. If the service is unavailable,
			// no GUID can match and the node stays Running.
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService != null)
			{
				IGameEntity gameEntity;
                foreach (ulong guid in locationGUIDs)
				{ 
                    if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)guid, out gameEntity) && gameEntity == e.HeroAssignation)
					{
						guidMatched = true;
						break;
					}
				}
			}
			if (!guidMatched)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.MinimumLevel != null)
		{
			int requiredLevel = 0;
			// A failed read logs and leaves requiredLevel at 0, so any hero level of 0 or more
			// passes.
			if (!this.MinimumLevel.TryGetValue<int>(out requiredLevel))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			// Example: a minimum of 5 with a hero at level 3 keeps the node Running until a later
			// assignment event for that hero at level 5 or more.
			if (hero.Level < requiredLevel)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.OuputHero != null && this.OuputHero.IsValid)
		{
			this.OuputHero.OutputVariable.Object = hero;
		}
		if (this.OuputHeroGUID != null && this.OuputHeroGUID.IsValid)
		{
			// The GUID is stored as a ulong, the same form TargetLocationGUIDs reads.
			this.OuputHeroGUID.OutputVariable.Object = (ulong)hero.GUID;
		}
        if (this.OutputFleet != null && this.OutputFleet.IsValid)
        {
            // Writes QuestVariable.Null when the assignation is not a fleet, so a value left from
            // an earlier run is cleared rather than kept.
            if (e.HeroAssignation is Fleet)
            {
                this.OutputFleet.OutputVariable.Object = e.HeroAssignation;
            }
            else
            {
                this.OutputFleet.OutputVariable.Object = QuestVariable.Null;
            }
        }
        if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
        {
            // The same pattern as the fleet output: the colonized star system, or
            // QuestVariable.Null for any other kind of assignation.
            if (e.HeroAssignation is ColonizedStarSystem)
            {
                this.OutputColonizedStarSystem.OutputVariable.Object = e.HeroAssignation;
            }
            else
            {
                this.OutputColonizedStarSystem.OutputVariable.Object = QuestVariable.Null;
            }
        }
        return QuestExecutionState.Success;
	}
}
