/*
 * Notice for losing a special node, with two descriptions: one naming the empire that took it and
 * one without. Bind chooses between them by whether the event has an instigator. That flag is
 * serialized, so a reloaded notice keeps the same wording.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationSpecialNodeLost : NotificationOnSpecialNode
{
	private bool wasStolen;

	public NotificationSpecialNodeLost()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<SpecialNodeEventNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		// The event is taken to be an EmpireEvent; the assert only reports otherwise, before the
		// property read.
		EmpireEvent empireEvent = gameEvent as EmpireEvent;
		Gui.AssertNotNull(empireEvent);
		this.wasStolen = (empireEvent.Instigator != null);
		return true;
	}

	public override string GetTitle()
	{
		// Unlike the other texts, the title is filled with string.Format rather than Gui.Localize.
		return string.Format(base.GetTitle(), Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name));
	}

	public override string GetDescription()
	{
		if (this.wasStolen)
		{
			return Gui.Localize("%NotificationSpecialNodeLostToEmpireDescription", new object[]
			{
				base.InstigatorToString,
				base.GameNode.LocalizedName,
				Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name)
			});
		}
		return Gui.Localize("%NotificationSpecialNodeLostDescription", new object[]
		{
			base.GameNode.LocalizedName,
			Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name)
		});
	}

	public override Texture2D GetImage()
	{
		// The picture is keyed by the special node definition name at mood size.
		return Gui.GetTexture(this.SpecialNode.SpecialNodeDefinition.Name, Gui.ImageSize.Mood, null);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.wasStolen = serializer.SerializeElement<bool>("WasStolen", this.wasStolen);
	}
}
