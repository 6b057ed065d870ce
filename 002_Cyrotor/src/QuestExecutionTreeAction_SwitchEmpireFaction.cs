/*
 * Quest tree action that moves an empire to another faction. The faction name comes from an XML
 * attribute and the empire from a quest variable. Initialize must run before ApplyAction, because
 * it replaces the deserialized argument, which carries only a variable name, with one bound to the
 * quest's variable. ApplyAction then builds an OrderSwitchFaction and posts it through the player
 * controller registered as "server", so the switch itself is carried out by that order rather than
 * here.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeAction_SwitchEmpireFaction : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_SwitchEmpireFaction() {
        }

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeAttributes(serializer, versionProvider);
            // The result is assigned back so that, when loading, the property takes the value the
            // serializer returns under the "FactionName" attribute.
            this.FactionName = serializer.SerializeAttribute<string>("FactionName", this.FactionName);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
        public QuestInputArgument Empire { get; set; }

        [XmlAttribute(AttributeName = "FactionName")]
        public string FactionName { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {
            if (!base.Initialize(context)) {
                return false;
            }
            // The argument is rebuilt from its VarName and the quest variable of that name;
            // initialization succeeds only when the rebound argument reports IsValid.
            this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
            return this.Empire.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            Empire empire;
            // When the variable does not hold an Empire, no order is posted and the node reports
            // Failure.
            if(this.Empire.TryGetValue<Empire>(out empire)) {
                OrderSwitchFaction order = new OrderSwitchFaction(empire.Index, (StaticString)FactionName);
                IPlayerControllerRepositoryService playerControllerRepositoryService =
                    Services.GetService<IPlayerControllerRepositoryService>();

                IPlayerControllerRepositoryControl playerControllerRepositoryControl =
                    playerControllerRepositoryService as IPlayerControllerRepositoryControl;
                Game.AssertNotNull(playerControllerRepositoryControl);

                PlayerController playerController =
                    playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
                Game.AssertNotNull((object) playerController);
                playerController.PostOrder(order);
                return QuestExecutionState.Success;
            }

            return QuestExecutionState.Failure;
        }
    }
