/*
 * Quest tree action that posts a resource transfer for the empire behind a location. It is marked
 * SerializationVersion 1. Version 1 data stores the resource name and amount as quest input
 * arguments, while older data stores a plain string and int under the same element names in the
 * Legacy properties. ApplyAction starts from the legacy values and overrides each with its
 * argument when that argument exists, so both data layouts feed one order. Initialize binds the
 * location and whichever optional arguments are present, and it must run before ApplyAction.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml.Serialization;
using Cyrotor;

[SerializationVersion(1u)]
    public class QuestExecutionTreeAction_TransferResource : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_TransferResource() {
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.InputLocation = serializer.SerializeElement<QuestInputArgument>("InputLocation", this.InputLocation);
            // The version decides the layout of the two elements that follow; the location element
            // is read the same way in every version.
            uint versionNumber = versionProvider.GetVersionNumber();
            if (versionNumber >= 1U) {
                this.InputResourceName = serializer.SerializeElement<QuestInputArgument>("InputResourceName", this.InputResourceName);
                this.InputAmount = serializer.SerializeElement<QuestInputArgument>("InputAmount", this.InputAmount);
                return;
            }
            // Pre-version-1 layout: the same element names hold raw values. They go into
            // properties marked XmlIgnore, so they never appear in the XML layout.
            this.LegacyResourceName = serializer.SerializeElement<string>("InputResourceName", this.LegacyResourceName);
            this.LegacyAmount = serializer.SerializeElement<int>("InputAmount", this.LegacyAmount);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
        public QuestInputArgument InputLocation { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
        [DefaultValue(null)]
        public QuestInputArgument InputResourceName { get; set; }

        [DefaultValue(null)]
        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Amount")]
        public QuestInputArgument InputAmount { get; set; }

        [XmlIgnore]
        public string LegacyResourceName { get; set; }

        [XmlIgnore]
        public int LegacyAmount { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {
            if (!base.Initialize(context)) {
                return false;
            }
            // The location is always bound. The resource name and amount are bound only when
            // present, and a present but invalid one fails initialization at once.
            this.InputLocation = new QuestInputArgument(this.InputLocation.VarName, context.RetrieveQuestVariableByName(this.InputLocation.VarName));
            if (this.InputResourceName != null) {
                this.InputResourceName = new QuestInputArgument(this.InputResourceName.VarName, context.RetrieveQuestVariableByName(this.InputResourceName.VarName));
                if (!this.InputResourceName.IsValid) {
                    return false;
                }
            }
            if (this.InputAmount != null) {
                this.InputAmount = new QuestInputArgument(this.InputAmount.VarName, context.RetrieveQuestVariableByName(this.InputAmount.VarName));
                if (!this.InputAmount.IsValid) {
                    return false;
                }
            }
            return this.InputLocation.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            ICostResolutionContext resolutionContext = null;
            // The location must resolve to an ICostResolutionContext; its Empire supplies both the
            // index sent in the order and the server controller that posts it.
            if (!this.InputLocation.TryGetValue<ICostResolutionContext>(out resolutionContext)) {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location !", context.QuestDefinition.Name, base.GetType().ToString());
                return QuestExecutionState.Failure;
            }
            // Legacy values are the defaults; each argument that is present replaces its default,
            // and one that is present but unreadable fails the node.
            string resourceName = this.LegacyResourceName;
            float amount = this.LegacyAmount;
            if (this.InputResourceName != null) {
                string testString;
                if (!this.InputResourceName.TryGetValue<string>(out testString)) {
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ResourceName !", context.QuestDefinition.Name, base.GetType().ToString());
                    return QuestExecutionState.Failure;
                }
                resourceName = testString;
            }
            if (this.InputAmount != null) {
                int testInt;
                // An int is tried before a float, so 10 becomes 10.0f and 2.5 is used as is; any
                // other type logs and fails.
                if (this.InputAmount.TryGetValue<int>(out testInt)) {
                    amount = testInt;
                } else {
                    float testFloat;
                    if (this.InputAmount.TryGetValue<float>(out testFloat)) {
                        amount = testFloat;
                    } else {
                        Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Amount !", context.QuestDefinition.Name, base.GetType().ToString());
                        return QuestExecutionState.Failure;
                    }
                }
            }
            OrderTransferResource order = new OrderTransferResource(resolutionContext.Empire.Index, resourceName, amount);
            // Posted through the server controller of the location's empire, not through the
            // repository lookup.
            resolutionContext.Empire.PlayerControllers.Server.PostOrder(order);
            return QuestExecutionState.Success;
        }
    }
