/*
 * Quest tree action that locks or unlocks a set of game entities as quest targets through the
 * quest management service. Initialize binds Targets to its quest variable. ApplyAction wraps each
 * entity's GUID in a QuestTargetEntity and calls LockQuestTarget or UnlockQuestTarget according to
 * LockOption.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_LockTargets : QuestExecutionTreeAction
{
	/// <summary>
	/// Lock is the first member of the enum, so it is also the enum's default value (0).
	/// </summary>
	[XmlAttribute(AttributeName = "LockOption")]
	public QuestExecutionTreeAction_LockTargets.QuestTargetLockOption LockOption { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Targets")]
	public QuestInputArgument Targets { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Targets = serializer.SerializeElement<QuestInputArgument>("Targets", this.Targets);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		this.Targets = new QuestInputArgument(this.Targets.VarName, context.RetrieveQuestVariableByName(this.Targets.VarName));
		return this.Targets.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		System.Collections.Generic.IEnumerable<IGameEntity> enumerable = null;
		if (!this.Targets.TryGetEnumerableValue<IGameEntity>(out enumerable))
		{
			global::Quest.LogError("[Quests] in quest {0} objective {1}, a {2} node has an invalid input targets.", new object[]
			{
				context.QuestDefinition.Name,
				context.CurrentObjective.Name,
				base.GetType().ToString()
			});
			return QuestExecutionState.Failure;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		// Without the service, the loop is skipped and the node still succeeds. With the service,
		// an empty target set also succeeds without making any calls.
		if (questManagementService != null)
		{
			foreach (IGameEntity gameEntity in enumerable)
			{
				QuestTargetEntity inTarget;
				// QuestTargetEntity is a value type filled in for each entity; only its GUID is
				// set.
				inTarget.GUID = gameEntity.GUID;
				if (this.LockOption == QuestExecutionTreeAction_LockTargets.QuestTargetLockOption.Lock)
				{
					questManagementService.LockQuestTarget(inTarget);
				}
				else
				{
					questManagementService.UnlockQuestTarget(inTarget);
				}
			}
		}
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// Any value other than Lock, not just Unlock, takes the unlock path in ApplyAction.
	/// </summary>
	public enum QuestTargetLockOption
	{
		Lock,
		Unlock
	}
}
