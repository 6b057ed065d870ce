/*
 * Quest event carrying the index of the tutorial page that was opened.
 */
using Cyrotor.Unity.Game;

public class EventTutorialPageOpened : EventOnQuest
{
	public EventTutorialPageOpened(Cyrotor.Unity.Game.Empire empire, Quest quest, int pageIndex) : base(empire, quest)
	{
		PageIndex = pageIndex;
	}

	public int PageIndex { get; private set; }
}
