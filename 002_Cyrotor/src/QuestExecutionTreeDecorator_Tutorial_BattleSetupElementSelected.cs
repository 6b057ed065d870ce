/*
 * Quest decorator that succeeds when a major empire selects an element in the advanced battle
 * setup tutorial, optionally only a specific element. ElementName is a plain enum setting rather
 * than a quest variable, so Execute reads it directly without a binding step.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;


public class QuestExecutionTreeDecorator_Tutorial_BattleSetupElementSelected : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_AdvancedBattleSetupElementSelected>
{
	public QuestExecutionTreeDecorator_Tutorial_BattleSetupElementSelected()
    {
		this.ElementName = EventTutorial_AdvancedBattleSetupElementSelected.ElementName.None;
    }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		ElementName = serializer.SerializeElement<EventTutorial_AdvancedBattleSetupElementSelected.ElementName>("ElementName", ElementName);
	}

	[XmlAttribute(AttributeName = "ElementName")]
	[DefaultValue(EventTutorial_AdvancedBattleSetupElementSelected.ElementName.None)]
	public EventTutorial_AdvancedBattleSetupElementSelected.ElementName ElementName { get; set; }

	#region Protected Methods

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_AdvancedBattleSetupElementSelected e)
    {
		MajorEmpire majorEmpire = e.Empire as MajorEmpire;
		// Events from empires that are not MajorEmpire instances are ignored and leave the node
		// running.
		if (majorEmpire == null)
		{
			return QuestExecutionState.Running;
		}

		// None works as a wildcard: any selected element matches. Any other value must equal the
		// event's Name exactly.
		if (ElementName != EventTutorial_AdvancedBattleSetupElementSelected.ElementName.None)
		{
			if (e.Name != ElementName)
			{
				return QuestExecutionState.Running;
			}
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
