/*
 * Special-node ownership notice. Its description takes the node name, the special node's title and
 * the influencing system's name, or an empty string when no system influences it.
 */
using Cyrotor.Unity.Gui;

public class NotificationSpecialNodeOwned : NotificationOnSpecialNode
{
	public NotificationSpecialNodeOwned()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override string GetDescription()
	{
		Gui.AssertNotNull(this.GuiElement);
		return Gui.Localize(this.GuiElement.Description, new object[]
		{
			base.GameNode.LocalizedName,
			Gui.GetLocalizedTitle(base.SpecialNode.SpecialNodeDefinition.Name),
			(base.SpecialNode.SystemWhichInfluences == null) ? string.Empty : base.SpecialNode.SystemWhichInfluences.LocalizedName
		});
	}
}
