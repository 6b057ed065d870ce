/*
 * Quest tree action that starts a tutorial by name. Initialize binds the tutorial name argument to
 * its quest variable. ApplyAction reads that name, looks up the TutorialDefinition in the tutorial
 * database, and asks the quest management service to trigger it for the first quest participant.
 * It returns Success only when the service reports that the tutorial was triggered.
 */
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeAction_TriggerTutorial : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_TriggerTutorial() {
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.TutorialName = serializer.SerializeElement<QuestInputArgument>("QuestName", this.TutorialName);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TutorialName")]
        public QuestInputArgument TutorialName { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {
            if (!base.Initialize(context)) {
                return false;
            }
            // The argument must already exist from deserialization, since its VarName is read to
            // bind it.
            Game.AssertNotNull(this.TutorialName);
            this.TutorialName = new QuestInputArgument(this.TutorialName.VarName, context.RetrieveQuestVariableByName(this.TutorialName.VarName));
            return this.TutorialName.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            Game.AssertNotNull(this.TutorialName);
            string tutorialName;
            // A name that cannot be read as a string logs the variable name and fails before any
            // service or database is touched.
            if (!this.TutorialName.TryGetValue<string>(out tutorialName))
            {
                Quest.LogError("[Quests] in quest {0} a {1} node has an QuestName variable {2}!", new object[] {
            context.QuestDefinition.Name,
            base.GetType(),
            this.TutorialName.VarName
        });
                return QuestExecutionState.Failure;
            }
            IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
            Game.AssertNotNull(questManagementService);
            // The database is requested with false, and the assert requires one to be returned.
            IDatabase<TutorialDefinition> tutorialDatabase = Databases.GetDatabase<TutorialDefinition>(false);
            Game.AssertNotNull(tutorialDatabase);
            TutorialDefinition tutorial;
            if (!tutorialDatabase.TryGetValue((StaticString)tutorialName, out tutorial))
            {
                Game.LogError("Could not retrieve the tutorial '{0}'", tutorialName);
            }
            // Requires at least one participant, since index 0 of context.Participants is read;
            // the service's boolean result maps directly to Success or Failure.
            if (questManagementService.TryTriggerTutorial(tutorial, null, null, context.Participants[0], true))
            {
                return QuestExecutionState.Success;
            }
            return QuestExecutionState.Failure;
        }
    }
