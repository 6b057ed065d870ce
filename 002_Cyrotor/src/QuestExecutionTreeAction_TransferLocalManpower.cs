/*
 * Quest tree action that sends a local manpower transfer for a group of game entities. Location
 * and amount come from quest variables that Initialize binds, and it must succeed before
 * ApplyAction reads them. ApplyAction reads the location as an enumeration of entities, collects
 * their GUIDs into an array and posts one OrderTransferLocalManpower carrying that array and a
 * float amount to the "server" player controller.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeAction_TransferLocalManpower : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_TransferLocalManpower() {
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.InputLocation = serializer.SerializeElement<QuestInputArgument>("InputLocation", this.InputLocation);
            this.InputAmount = serializer.SerializeElement<QuestInputArgument>("InputAmount", this.InputAmount);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
        public QuestInputArgument InputLocation { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Amount")]
        public QuestInputArgument InputAmount { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {
            if (!base.Initialize(context)) {
                return false;
            }
            // Each argument is replaced by one bound to the quest variable of the same name;
            // initialization succeeds only when both report IsValid.
            this.InputLocation = new QuestInputArgument(this.InputLocation.VarName, context.RetrieveQuestVariableByName(this.InputLocation.VarName));
            this.InputAmount = new QuestInputArgument(this.InputAmount.VarName, context.RetrieveQuestVariableByName(this.InputAmount.VarName));
            return this.InputLocation.IsValid && this.InputAmount.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            System.Collections.Generic.IEnumerable<IGameEntity> value = null;
            int bonus = 0;
            float finalAmount = 0;
            // The location must enumerate IGameEntity values; otherwise the quest name and node
            // type are logged and the node fails without posting anything.
            if (!this.InputLocation.TryGetEnumerableValue<IGameEntity>(out value)) {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Location !", context.QuestDefinition.Name, base.GetType().ToString());
                return QuestExecutionState.Failure;
            }
            // The amount accepts an int or a float. An int is tried first and widened, so 5
            // becomes 5.0f. A float such as 2.5 is read directly into finalAmount.
            if (!this.InputAmount.TryGetValue<int>(out bonus)) {
                if (!this.InputAmount.TryGetValue<float>(out finalAmount)) {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Amount !", context.QuestDefinition.Name, base.GetType().ToString());
                }
            } else {
                finalAmount = bonus;
            }
            // ToArray materializes the GUIDs at this moment, so the order carries a fixed array; a
            // location with no entities yields an empty array.
            GameEntityGUID[] guids = value.Select(entity => entity.GUID).ToArray();
            OrderTransferLocalManpower order = new OrderTransferLocalManpower(guids, finalAmount);
            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

            IPlayerControllerRepositoryControl playerControllerRepositoryControl =
                playerControllerRepositoryService as IPlayerControllerRepositoryControl;
            Game.AssertNotNull(playerControllerRepositoryControl);

            PlayerController playerController =
                playerControllerRepositoryControl.GetPlayerControllerById((StaticString)"server");
            Game.AssertNotNull((object) playerController);
            playerController.PostOrder(order);
            return QuestExecutionState.Success;
        }
    }
