/*
 * Succeeds when a quest variable holds a value that is neither the quest "no value" marker nor
 * null and, if it is a collection, yields at least one item. Initialize must run before Execute,
 * because Initialize swaps the deserialized argument, which carries only a variable name, for one
 * bound to the live quest variable that Execute reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_IsVariableNotEmpty : QuestExecutionTreeCondition
{
    #region IXmlSerializable implementation
    
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // The custom serializer stores this argument under "Variable", while the XmlSerializer
        // attribute below names it "Input_Variable".
        Variable = serializer.SerializeElement<QuestInputArgument>("Variable", Variable);
    }
    #endregion

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Variable")]
    public QuestInputArgument Variable { get; set; }

    public QuestExecutionTreeCondition_IsVariableNotEmpty()
    { }

    #region QuestExecutionTreeCondition implementation

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // Initialization succeeds only if the rebound argument reports itself valid.
        this.Variable = new QuestInputArgument(this.Variable.VarName, context.RetrieveQuestVariableByName(this.Variable.VarName));
        return this.Variable.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        object result = this.Variable.GetValue();

        // Failure because no variable was given/found.
        if (result is QuestVariable.NullValue)
        {
            return QuestExecutionState.Failure;
        }

        // Failure because target is NULL.
        if (result == null)
        {
            return QuestExecutionState.Failure;
        }

        // Failure because target has no items.
        var resolvedEnumerable = result as System.Collections.IEnumerable;
        if (resolvedEnumerable != null)
        {
            System.Collections.IEnumerator enumerator = resolvedEnumerable.GetEnumerator();
            // Only the first MoveNext is needed to tell empty from non-empty, so the collection is
            // never walked in full. A null enumerator is treated as non-empty.
            if (enumerator != null && enumerator.MoveNext() == false)
            {
                return QuestExecutionState.Failure;
            }
        }
        
        return QuestExecutionState.Success;
    }
    #endregion
}
