/*
 * Quest tree action that fires a named population event for an empire on a target entity, and
 * builds the matching quest action description. It uses three quest variables: the empire, the
 * target game entity and the event definition name. Initialize binds all three and succeeds only
 * if every one is valid. ApplyAction and GenerateActionDescription read the same three values in
 * the same order and stop at the first that fails, logging its variable name. ApplyAction then
 * reports Failure and GenerateActionDescription returns null. On success, ApplyAction posts an
 * OrderTriggerPopulationEvent to the "server" player controller.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeAction_TriggerPopulationEvent : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_TriggerPopulationEvent() {
        }

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
            // Adds no attributes of its own; every input of this node is serialized as an element.
            base.SerializeAttributes(serializer, versionProvider);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            // Elements are serialized under names without the "Input_" prefix that the XmlElement
            // attributes use.
            this.Target = serializer.SerializeElement<QuestInputArgument>("Target", Target);
            this.PopulationEventDefinition = serializer.SerializeElement<QuestInputArgument>("PopulationEventDefinition", this.PopulationEventDefinition);
            this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
        public QuestInputArgument Empire { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Target")]
        public QuestInputArgument Target { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PopulationEventDefinition")]
        public QuestInputArgument PopulationEventDefinition { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {
            if(!base.Initialize(context)) {
                return false;
            }

            // Each argument is rebuilt from its VarName and the quest variable of that name,
            // replacing the deserialized argument.
            this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
            this.Target = new QuestInputArgument(this.Target.VarName, context.RetrieveQuestVariableByName(this.Target.VarName));
            this.PopulationEventDefinition = new QuestInputArgument(this.PopulationEventDefinition.VarName,
                context.RetrieveQuestVariableByName(this.PopulationEventDefinition.VarName));
            return this.Empire.IsValid && this.Target.IsValid && this.PopulationEventDefinition.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            Empire empire = null;
            IGameEntity gameEntity = null;
            string eventName = null;
            // Checks run in the order empire, target, definition. The first unreadable one is
            // logged with its variable name and ends the action with Failure, so no order is
            // built.
            if(!this.Empire.TryGetValue(out empire)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid empire variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.Empire.VarName);
                return QuestExecutionState.Failure;
            }

            if(!this.Target.TryGetValue(out gameEntity)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid target variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.Target.VarName);
                return QuestExecutionState.Failure;
            }

            if(!this.PopulationEventDefinition.TryGetValue(out eventName)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid population event definition variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.PopulationEventDefinition.VarName);
                return QuestExecutionState.Failure;
            }

            // The single event name is passed as a one-element StaticString array, together with
            // the empire object and the target entity.
            var populationEventOrder = new OrderTriggerPopulationEvent(empire, new[] {(StaticString)eventName}, gameEntity);

            IPlayerControllerRepositoryService playerControllerRepositoryService =
                Services.GetService<IPlayerControllerRepositoryService>();

            IPlayerControllerRepositoryControl playerControllerRepositoryControl =
                playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            Game.AssertNotNull(playerControllerRepositoryControl);

            // The asserts fire if the repository service lacks the control interface or no
            // controller has the id "server".
            PlayerController playerController =
                playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
            Game.AssertNotNull((object) playerController);

            playerController.PostOrder(populationEventOrder);

            return QuestExecutionState.Success;
        }

        public override QuestActionDescription GenerateActionDescription(IQuestContext context, bool isPreview) {
            Empire empire = null;
            IGameEntity gameEntity = null;
            string eventName = null;
            // The validation is the same as in ApplyAction, but a failure returns null instead of
            // a Failure state.
            if(!this.Empire.TryGetValue(out empire)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid empire variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.Empire.VarName);
                return null;
            }

            if(!this.Target.TryGetValue(out gameEntity)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid target variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.Target.VarName);
                return null;
            }

            if(!this.PopulationEventDefinition.TryGetValue(out eventName)) {
                Quest.LogError("[Quests] in quest {0} a {1} node has an invalid population event definition variable {2}!", context.QuestDefinition.Name,
                    base.GetType(), this.PopulationEventDefinition.VarName);
                return null;
            }

            // The description stores the empire index and the entity GUID rather than the objects,
            // together with the raw event name and the node's localization keys.
            QuestActionDescription description = new QuestActionDescription_TriggerPopulationEvent(isPreview, LocalizationKey, ContextLocalizationKey,
                empire.Index, gameEntity.GUID, eventName);
            return description;
        }
    }
