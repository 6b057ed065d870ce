/*
 * Reads a timer string of the form "start:duration" from a quest variable and works out how many
 * turns remain from the current turn. It pushes that number to the UI as a localization variable
 * for the current team, or for every participant, and succeeds once no turns remain. Initialize
 * must bind the timer input before Execute reads it.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using System.Xml;
using Cyrotor.Unity.Session;

    public class QuestExecutionTreeCondition_TimerEnded : QuestExecutionTreeCondition
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="QuestExecutionTreeCondition_TimerEnded"/> class.
        /// </summary>
        public QuestExecutionTreeCondition_TimerEnded()
        {
        }

        #endregion

        #region Serialization
        
        /// <summary>
        /// Only the timer input is serialized by this override.
        /// </summary>
        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            this.Timer = serializer.SerializeElement<QuestInputArgument>("Timer", this.Timer);
        }
        #endregion

        #region Properties

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Timer")]
        public QuestInputArgument Timer { get; set; }

        #endregion

        #region Public Methods

        public override bool Initialize(IQuestInitializationContext context)
        {
            if (!base.Initialize(context))
            {
                return false;
            }

            // Timer is dereferenced without a null check, so the input must be configured.
            this.Timer = new QuestInputArgument(this.Timer.VarName, context.RetrieveQuestVariableByName(this.Timer.VarName));

            return this.Timer.IsValid;
        }

        /// <summary>
        /// Each call recomputes the remaining turns from the current turn and refreshes the UI
        /// value before returning.
        /// </summary>
        public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
        {
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();

            string param;
            if (!this.Timer.TryGetValue<string>(out param))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Timer !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
                return QuestExecutionState.Failure;
            }

            String[] splittedParam = param.Split(':');
            int startTurnParam;
            int countParam;
            // The value must have exactly two colon-separated integer parts. For example, "10:5"
            // gives a start of 10 and a duration of 5, while "10", "10:5:1" or "a:5" fail.
            if (splittedParam == null || splittedParam.Length != 2 || !int.TryParse(splittedParam[0], out startTurnParam) || !int.TryParse(splittedParam[1], out countParam))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an Input_Timer with an incorrect value \"{2}\"! It should be formatted this way : \"{{startTurn}}:{{duration}}\"", new object[] { context.QuestDefinition.Name, this.GetType().ToString(), param });
                return QuestExecutionState.Failure;
            }

            // Remaining turns equal the duration minus the turns elapsed since the start. For
            // example, start 10, duration 5 and turn 13 give 5 - 3 = 2, and turn 16 gives -1,
            // which is clamped to 0 below.
            int numberOfTurnToGo = countParam - (endTurnService.Turn - startTurnParam);
            if (numberOfTurnToGo < 0)
            {
                numberOfTurnToGo = 0;
            }

            // Update text variable on UI
            int[] targets = null;
            // A current team receives the update through its member indexes. Otherwise every
            // participant's index is collected.
            if (context.CurrentTeam != null)
            {
                targets = context.CurrentTeam.MemberIndexes;
            }
            else
            {
                targets = new int[context.Participants.Length];
                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i] = context.Participants[i].Index;
                }
            }
            // The localization variable shares the timer's quest variable name, so UI text
            // referring to that name shows the remaining turns, including the final 0.
            context.PushInstruction(new QuestInstruction_UpdateLocalizationVariable(
                targets,
                this.Timer.VarName,
                numberOfTurnToGo.ToString()));

            // While turns remain, the node reports Failure rather than Running.
            if (numberOfTurnToGo <= 0)
            {
                return QuestExecutionState.Success;
            }
            else
            {
                return QuestExecutionState.Failure;
            }
        }
        #endregion
    }
