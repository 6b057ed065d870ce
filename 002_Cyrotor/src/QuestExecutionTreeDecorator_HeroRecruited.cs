/*
 * Reacts to hero-recruited events through the empire-event base. It succeeds for any recruited
 * hero, or only for one whose definition name equals the optional TargetHeroName variable; other
 * heroes keep the node Running. On success it writes the hero and its GUID into any bound outputs.
 * Initialize must rebind the arguments first, and fails on the first invalid one.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_HeroRecruited : QuestExecutionTreeDecorator_EmpireEvent<EventHeroRecruited>
{
	public QuestExecutionTreeDecorator_HeroRecruited()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetHeroName = serializer.SerializeElement<QuestInputArgument>("TargetHeroName", this.TargetHeroName);
		// The stored element names are spelled "OuputHero" and "OuputHeroGUID" although the
		// properties are spelled OutputHero and OutputHeroGUID. Changing them changes which stored
		// elements are read.
		this.OutputHero = serializer.SerializeElement<QuestOutputArgument>("OuputHero", this.OutputHero);
		this.OutputHeroGUID = serializer.SerializeElement<QuestOutputArgument>("OuputHeroGUID", this.OutputHeroGUID);
	}
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HeroName", IsNullable = false)]
	[DefaultValue(null)]
	public QuestInputArgument TargetHeroName { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Hero", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OutputHero { get; set; }
    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_HeroGUID", IsNullable = false)]
	[DefaultValue(null)]
	public QuestOutputArgument OutputHeroGUID { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.TargetHeroName != null)
		{
			this.TargetHeroName = new QuestInputArgument(this.TargetHeroName.VarName, context.RetrieveQuestVariableByName(this.TargetHeroName.VarName));
			if (!this.TargetHeroName.IsValid)
			{
				return false;
			}
		}
		if (this.OutputHero != null)
		{
			this.OutputHero = new QuestOutputArgument(this.OutputHero.VarName, context.RetrieveQuestVariableByName(this.OutputHero.VarName));
			if (!this.OutputHero.IsValid)
			{
				return false;
			}
		}
		if (this.OutputHeroGUID != null)
		{
			this.OutputHeroGUID = new QuestOutputArgument(this.OutputHeroGUID.VarName, context.RetrieveQuestVariableByName(this.OutputHeroGUID.VarName));
			if (!this.OutputHeroGUID.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventHeroRecruited e)
	{
		Hero hero = e.Hero;
		Game.AssertNotNull(hero);
		if (this.TargetHeroName != null)
		{
			string a = null;
			// A failed read only logs, and the name comparison then runs against null.
			if (!this.TargetHeroName.TryGetValue<string>(out a))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target hero name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			if (hero.Definition.Name != a)
			{
				return QuestExecutionState.Running;
			}
		}
		// Outputs are written only after the filter passes, so a non-matching recruit never
		// overwrites them.
		if (this.OutputHero != null && this.OutputHero.IsValid)
		{
			this.OutputHero.OutputVariable.Object = hero;
		}
		if (this.OutputHeroGUID != null && this.OutputHeroGUID.IsValid)
		{
			this.OutputHeroGUID.OutputVariable.Object = (ulong)hero.GUID;
		}
		return QuestExecutionState.Success;
	}
}
