/*
 * Reacts to hero level-up events through the empire-event base. It filters by a specific hero, a
 * hero class string and a minimum level, returning Running at the first filter the event fails.
 * When all filters pass, it writes the hero and its GUID into any bound outputs and succeeds.
 * Initialize must first rebind each non-null argument to its quest variable and fails on the first
 * invalid binding; null arguments simply disable their filter or output.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Xml.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_HeroLevelUp : QuestExecutionTreeDecorator_EmpireEvent<EventHeroLevelup>
{
	public QuestExecutionTreeDecorator_HeroLevelUp()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetHero = serializer.SerializeElement<QuestInputArgument>("TargetHero", this.TargetHero);
		this.TargetHeroClass = serializer.SerializeElement<QuestInputArgument>("TargetHeroClass", this.TargetHeroClass);
		this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
		this.OuputHero = serializer.SerializeElement<QuestOutputArgument>("OuputHero", this.OuputHero);
		this.OuputHeroGUID = serializer.SerializeElement<QuestOutputArgument>("OuputHeroGUID", this.OuputHeroGUID);
	}

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Hero", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetHero { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroClass", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetHeroClass { get; set; }
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument MinimumLevel { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Hero", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHero { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_HeroGUID", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OuputHeroGUID { get; set; }

	/// <summary>
	/// Binds the arguments in declaration order. A failure leaves the later arguments unbound, and
	/// the false result stops the node before Execute.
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
		if (this.TargetHeroClass != null)
		{
			this.TargetHeroClass = new QuestInputArgument(this.TargetHeroClass.VarName, context.RetrieveQuestVariableByName(this.TargetHeroClass.VarName));
			if (!this.TargetHeroClass.IsValid)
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
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHeroLevelup e)
	{
		Hero hero = e.Hero;
		Game.AssertNotNull(hero);
		if (this.TargetHero != null)
		{
			Hero targetHero = null;
			// A failed read leaves targetHero null, which never equals the asserted non-null hero, so
			// this filter keeps the node Running.
			if (!this.TargetHero.TryGetValue<Hero>(out targetHero))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			if (targetHero != hero)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.TargetHeroClass != null)
		{
			string targetClass = null;
			// A failed read only logs, and the class comparison still runs with targetClass left null.
			if (!this.TargetHeroClass.TryGetValue<string>(out targetClass))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero class !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			// Equality is decided by the Class value's Equals against the configured string, so a
			// non-matching class keeps waiting for another level-up.
			if (!hero.Definition.Class.Equals(targetClass))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.MinimumLevel != null)
		{
			int requiredLevel = 0;
			// A failed read logs and leaves requiredLevel at 0, so the level check passes for any
			// level of 0 or more.
			if (!this.MinimumLevel.TryGetValue<int>(out requiredLevel))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			// Example: with a minimum of 5, a level-up to 4 returns Running, and the later
			// level-up to 5 succeeds. Each event is judged on its own.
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
			// The GUID is written as a ulong so other nodes can read it as a number.
			this.OuputHeroGUID.OutputVariable.Object = (ulong)hero.GUID;
		}
		return QuestExecutionState.Success;
	}
}
