/*
 * Quest event carrying only its empire and quest, with no extra data.
 */
using Cyrotor.Unity.Game;

public class EventTutorial_DisplayedTutorialChanged : EventOnQuest
{
	public EventTutorial_DisplayedTutorialChanged(Empire empire, Quest quest) : base(empire, quest)
	{
	}
}
