/*
 * Node notification for a foreign outpost placed on a rooted node. It rejects the event when the
 * outpost's instigator is the same empire that receives it.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationNewForeignOutpostOnRootedNode : NotificationOnGameNode
{
	public NotificationNewForeignOutpostOnRootedNode()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventNewForeignOutpostOnRootedNode eventNewForeignOutpostOnRootedNode = gameEvent as EventNewForeignOutpostOnRootedNode;
		if (eventNewForeignOutpostOnRootedNode == null)
		{
			Gui.LogWarning("NotificationNewForeignOutpostOnRootedNode is expected to be bound to EventNewForeignOutpostOnRootedNode, not {0}", new object[]
			{
				gameEvent.GetType()
			});
			return false;
		}
		// Matching indexes mean the receiving empire placed the outpost itself, so no notification
		// is produced.
		if (eventNewForeignOutpostOnRootedNode.Empire.Index == eventNewForeignOutpostOnRootedNode.Instigator.Index)
		{
			return false;
		}
		return true;
	}
}
