/*
 * Quest action that recruits a hero of a named definition for an empire and can write the hero's
 * GUID to an output variable. Initialize binds the arguments to quest variables, and it must run
 * before ApplyAction or GenerateActionDescription read them. ApplyAction logs each input it cannot
 * read but still returns Success. It posts an OrderRecruitHero through the empire's server
 * controller only when the empire, the definition and the generated GUID are all valid.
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
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeAction_SpawnHero : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroDefinition")]
	public QuestInputArgument HeroDefinition { get; set; }

	/// <summary>
	/// This argument is optional. When it is absent or cannot be read as an int, ApplyAction passes
	/// -1 as the order's HeroLevel.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroLevel")]
	[DefaultValue(null)]
	public QuestInputArgument HeroLevel { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_HeroGUID")]
	public QuestOutputArgument HeroGUID { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.HeroDefinition = serializer.SerializeElement<QuestInputArgument>("HeroDefinition", this.HeroDefinition);
		this.HeroLevel = serializer.SerializeElement<QuestInputArgument>("HeroLevel", this.HeroLevel);
		this.HeroGUID = serializer.SerializeElement<QuestOutputArgument>("HeroGUID", this.HeroGUID);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// The empire and the hero definition have no null check. Their validity decides the return
		// value only after the optional arguments have bound.
		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		this.HeroDefinition = new QuestInputArgument(this.HeroDefinition.VarName, context.RetrieveQuestVariableByName(this.HeroDefinition.VarName));
		if (this.HeroLevel != null)
		{
			this.HeroLevel = new QuestInputArgument(this.HeroLevel.VarName, context.RetrieveQuestVariableByName(this.HeroLevel.VarName));
			if (!this.HeroLevel.IsValid)
			{
				return false;
			}
		}
		if (this.HeroGUID != null)
		{
			this.HeroGUID = new QuestOutputArgument(this.HeroGUID.VarName, context.RetrieveQuestVariableByName(this.HeroGUID.VarName));
			if (!this.HeroGUID.IsValid)
			{
				return false;
			}
		}
		return this.Empire.IsValid && this.HeroDefinition.IsValid;
	}

	/// <summary>
	/// Each failed read is logged and the method carries on. The order is skipped later if a
	/// required value is missing.
	/// </summary>
	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		if (!this.Empire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		string heroDefinitionName;
		if (!this.HeroDefinition.TryGetValue<string>(out heroDefinitionName))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero definition !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// The value -1 is what reaches the order when no level argument is given. It is also
		// restored after a failed read.
		int level = -1;
		if (this.HeroLevel != null && !this.HeroLevel.TryGetValue<int>(out level))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid HeroLevel !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			level = -1;
		}
		GameEntityGUID gameEntityGUID;
		// The definition is looked up by name in the hero definition database. A missing entry is
		// logged and leaves heroDefinition null, which skips the order below.
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
		Diagnostics.Assert(database != null);
		HeroDefinition heroDefinition = null;
		if (!database.TryGetValue(heroDefinitionName, out heroDefinition))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an hero definition {2} which was not found in the database!", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString(),
				heroDefinitionName
			});
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(gameEntityRepositoryService != null);
		// A GUID is generated whether or not the order is posted.
		gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		if (empire != null && heroDefinition != null && gameEntityGUID.IsValid)
		{
            OrderRecruitHero order = new OrderRecruitHero(empire.Index, heroDefinition, gameEntityGUID);
            order.HeroLevel = level;
			empire.PlayerControllers.Server.PostOrder(order);
		}
		if (this.HeroGUID != null)
		{
			// The GUID is written to the output even when no order was posted.
			this.HeroGUID.OutputVariable.Object = (ulong)gameEntityGUID;
		}
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// The base description is used when there is one. Otherwise the method logs and returns null
	/// if the empire or definition cannot be read, and on success builds a description carrying the
	/// empire index and the definition name.
	/// </summary>
	public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview)
	{
		QuestActionDescription questActionDescription = base.GenerateActionDescription(context, isPreview);
		if (questActionDescription == null)
		{
			Empire empire;
			if (!this.Empire.TryGetValue<Empire>(out empire))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			string value;
			if (!this.HeroDefinition.TryGetValue<string>(out value))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hero definition !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
				return null;
			}
			questActionDescription = new QuestActionDescription_SpawnHero(isPreview, this.LocalizationKey, this.ContextLocalizationKey, empire.Index, value);
		}
		return questActionDescription;
	}
}
