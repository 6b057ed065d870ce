/*
 * Root of the quest execution tree node hierarchy, supplying do-nothing defaults that subclasses
 * override for serialization, initialization, execution, release and reset. Execute defaults to
 * Running, so a node that does not override it keeps reporting Running. PostDeserialization hands
 * the node to its quest definition so its variables can be checked.
 */
using System;
using Cyrotor.Serialization;

/// <summary>
/// Base class for the quest tree execution nodes.
/// </summary>
public class QuestExecutionTreeNode : ISerializable, ICloneable
{
	public QuestExecutionTreeNode()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so reference members in subclasses, such as bound
	/// arguments, are shared between the clone and the original.
	/// </summary>
	public virtual object Clone()
	{
		return MemberwiseClone();
	}

	public virtual bool Initialize(IQuestInitializationContext context)
	{
		return true;
	}

	public virtual QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
	{
		return QuestExecutionState.Running;
	}

	public virtual void Release()
	{
	}

	public virtual void Reset()
	{
	}

	/// <summary>
	/// Passes this node, its step and the optional objective set to the quest definition for
	/// variable checks.
	/// </summary>
	public virtual void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
	{
		questDefinition.CheckVariables(this, stepDefinition, objectiveSetDefinition);
	}
}
