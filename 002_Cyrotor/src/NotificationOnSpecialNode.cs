/*
 * Node notification for special nodes. The GUI element's title and description templates are
 * filled with the node name and the localized title of the special node's definition, and the
 * image is the definition's mood texture.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationOnSpecialNode : NotificationOnGameNode
{
	public NotificationOnSpecialNode()
	{
	}

	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}

	public SpecialNode SpecialNode
	{
		get
		{
			// Null when the bound node is not a SpecialNode.
			return this.GameNode as SpecialNode;
		}
	}

	public override string GetTitle()
	{
		Gui.AssertNotNull(this.GuiElement);
		return Gui.Localize(this.GuiElement.Title,new object[]
		{
			this.GameNode.LocalizedName,
			Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name)
		});
	}

	public override string GetDescription()
	{
		Gui.AssertNotNull(this.GuiElement);
		return Gui.Localize(this.GuiElement.Description,new object[]
		{
			this.GameNode.LocalizedName,
			Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name)
		});
	}

	public override Texture2D GetImage()
	{
		// The texture is chosen by the definition name at mood size.
		return Gui.GetTexture(this.SpecialNode.SpecialNodeDefinition.Name, Gui.ImageSize.Mood, null);
	}
}
