/*
 * Empire event naming the battle-setup element that was selected. None is the zero value, so an
 * unset ElementName reads as None.
 */
using Cyrotor.Unity.Event;

public class EventTutorial_AdvancedBattleSetupElementSelected : EmpireEvent
{
	public enum ElementName
	{
		None,
		Reinforcements,
		EnemyFleets,
		BattlePlan,
		Sorting,
		Stats
	}

	public EventTutorial_AdvancedBattleSetupElementSelected(Empire empire, ElementName name) : base(empire)
	{
		Name = name;
	}

	public ElementName Name { get; private set; }
}
