/*
 * Succeeds when a given empire's interior department lists a colonized star system whose node is
 * the given star system node. Initialize binds both required arguments to quest variables. Execute
 * scans the empire's colonized systems in order and stops at the first match.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestExecutionTreeCondition_IsSystemOwnedBy : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_IsSystemOwnedBy()
	{ } // QuestExecutionTreeCondition_IsSystemOwnedBy()

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
	public QuestInputArgument System { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
	} // SerializeElements()

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));

		return this.Empire.IsValid && this.System.IsValid;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire targetEmpire;
		if (this.Empire.TryGetValue<Empire>(out targetEmpire) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
		}

		StarSystemNode node;
		if (this.System.TryGetValue<StarSystemNode>(out node) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an star system!", context.QuestDefinition.Name, this.GetType().ToString());
		}

		// Ownership is tested only when both the empire and the node were obtained; otherwise the
		// node fails.
		if (targetEmpire != null && node != null)
		{
			var powerDepartment = targetEmpire.GetAgency<DepartmentOfTheInterior>();
			// An empire without an interior department owns nothing for this test, so the result
			// is Failure.
			if (powerDepartment != null)
			{
				for (int i = 0; i < powerDepartment.ColonizedStarSystems.Count; i++)
				{
					ColonizedStarSystem css = powerDepartment.ColonizedStarSystems[i];
					// Nodes are compared with ==. The system's state is not checked, so any entry
					// in the list counts as owned.
					if (css.Node == node)
					{
						return QuestExecutionState.Success;
					}
				}
			}
		}
		return QuestExecutionState.Failure;
	} // Execute()
} // QuestExecutionTreeCondition_IsSystemOwnedBy
