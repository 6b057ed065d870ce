/*
 * On each garrison composition change, checks whether the configured ship belongs to the
 * configured garrison, and both inputs are required. Changes to other garrisons are ignored with
 * Running. A change to the configured garrison decides the node: Success if the ship is among its
 * ships including the hero, otherwise Failure. The node therefore resolves at the first change to
 * that garrison rather than waiting for the ship to arrive.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Quests
{
	public class QuestExecutionTreeDecorator_IsShipInGarrison : QuestExecutionTreeDecorator<EventGarrisonCompositionChanged>
	{
		[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Garrison")]
		public QuestInputArgument Garrison { get; set; }
		[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Ship")]
		public QuestInputArgument Ship { get; set; }
		public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			base.SerializeElements(serializer, versionProvider);
			// The garrison is stored under the key "Garrisons", not the property name, and reading
			// and writing both use that key.
			this.Garrison = serializer.SerializeElement<QuestInputArgument>("Garrisons", this.Garrison);
			this.Ship = serializer.SerializeElement<QuestInputArgument>("Ship", this.Ship);
		}
		public override bool Initialize(IQuestInitializationContext context)
		{
			if (!base.Initialize(context))
			{
				return false;
			}
			// Both arguments are bound unconditionally, and Initialize succeeds only when both
			// variables resolve validly.
			this.Garrison = new QuestInputArgument(this.Garrison.VarName, context.RetrieveQuestVariableByName(this.Garrison.VarName));
			this.Ship = new QuestInputArgument(this.Ship.VarName, context.RetrieveQuestVariableByName(this.Ship.VarName));
			return this.Garrison.IsValid && this.Ship.IsValid;
		}
		protected override QuestExecutionState Execute(IQuestExecutionContext context, EventGarrisonCompositionChanged e)
		{
			Garrison garrison;
			if (!this.Garrison.TryGetValue<Garrison>(out garrison))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid garrison !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			Ship ship;
			if (!this.Ship.TryGetValue<Ship>(out ship))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ship !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Events from other garrisons leave the node Running and unresolved.
			if (e.Garrison != garrison)
			{
				return QuestExecutionState.Running;
			}
			// A garrison or ship that could not be read at this point ends the node with Failure.
			if (garrison == null || ship == null)
			{
				return QuestExecutionState.Failure;
			}
			bool shipFound = false;
			// The search covers ShipsIncludingHero and uses reference equality, so a hero ship
			// also counts as present.
			foreach (Ship garrisonShip in garrison.ShipsIncludingHero)
			{
				if (garrisonShip == ship)
				{
					shipFound = true;
					break;
				}
			}
			if (!shipFound)
			{
				return QuestExecutionState.Failure;
			}
			return QuestExecutionState.Success;
		}
	}
}
