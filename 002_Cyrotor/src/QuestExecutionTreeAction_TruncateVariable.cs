/*
 * Quest tree action that copies at most a given number of leading elements from one quest variable
 * into another. Initialize binds the source, the count and the output to quest variables.
 * ApplyAction reads the source as any non-generic IEnumerable, takes items in enumeration order
 * until the count is used up, and stores a new List<object> in the output variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor;

public class QuestExecutionTreeAction_TruncateVariable : QuestExecutionTreeAction
    {
        public QuestExecutionTreeAction_TruncateVariable() {
        }

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeAttributes(serializer, versionProvider);
        }

        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider) {
            base.SerializeElements(serializer, versionProvider);
            this.Input = serializer.SerializeElement<QuestInputArgument>("Input", this.Input);
            this.InputCount = serializer.SerializeElement<QuestInputArgument>("InputCount", this.InputCount);
            this.Output = serializer.SerializeElement<QuestOutputArgument>("Output", this.Output);
        }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable")]
        public QuestInputArgument Input { get; set; }

        [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Count")]
        public QuestInputArgument InputCount { get; set; }

        [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Variable")]
        public QuestOutputArgument Output { get; set; }

        public override bool Initialize(IQuestInitializationContext context) {

            if (!base.Initialize(context)) {
                return false;
            }

            this.Input = new QuestInputArgument(Input.VarName, context.RetrieveQuestVariableByName(Input.VarName));
            this.InputCount = new QuestInputArgument(InputCount.VarName, context.RetrieveQuestVariableByName(InputCount.VarName));
            // The output is bound the same way as the inputs so that ApplyAction can write through
            // Output.OutputVariable.
            this.Output = new QuestOutputArgument(Output.VarName, context.RetrieveQuestVariableByName(Output.VarName));
            return Input.IsValid && InputCount.IsValid && Output.IsValid;
        }

        public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e) {
            // A value that is not IEnumerable, including null, fails without a log entry.
            IEnumerable list = this.Input.GetValue() as IEnumerable;
            if (list == null) {
                return QuestExecutionState.Failure;
            }
            int count;
            if(!this.InputCount.TryGetValue(out count)) {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid count !", context.QuestDefinition.Name, base.GetType());
                return QuestExecutionState.Failure;
            }
            // The count serves as both the list capacity and a countdown; a negative count makes
            // the List constructor throw ArgumentOutOfRangeException.
            var truncatedList = new List<object>(count);
            // Example: with a source of [a, b, c, d, e], a count of 3 gives [a, b, c], a count of
            // 7 gives all five, and a count of 0 gives an empty list.
            foreach(var o in list) {
                if(count <= 0) {
                    break;
                }
                truncatedList.Add(o);
                count--;
            }
            // The output always receives a freshly built list, even when it is empty.
            Output.OutputVariable.Object = truncatedList;
            return QuestExecutionState.Success;
        }
    }
