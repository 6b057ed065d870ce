/*
 * Quest tree action that toggles a highlight on the tutorial window. When Highlighted is true, it
 * adds a highlight built from the key and type. When it is false, it removes whatever highlight is
 * registered under the key. If the GUI service or the tutorial window is unavailable, nothing
 * happens, and the node reports Success either way.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class QuestExecutionTreeAction_HighlightGui : QuestExecutionTreeAction
{
	[XmlAttribute(AttributeName = "Key")]
	public string HighlightKey { get; set; }

	/// <summary>
	/// May be left null; it is used only when adding a highlight, while removal uses the key alone.
	/// </summary>
	[DefaultValue(null)]
	[XmlAttribute(AttributeName = "Type")]
	public string HighlightType { get; set; }

	[DefaultValue(false)]
	[XmlAttribute(AttributeName = "Highlighted")]
	public bool Highlighted { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.HighlightKey = serializer.SerializeAttribute<string>("Key", this.HighlightKey);
		this.HighlightType = serializer.SerializeAttribute<string>("HighlightType", this.HighlightType);
		this.Highlighted = serializer.SerializeAttribute<bool>("Highlighted", this.Highlighted);
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		IGuiService guiService = Services.GetService<IGuiService>();
		if (guiService != null)
		{
			TutorialWindow window = guiService.GetWindow<TutorialWindow>(true);
			if (window != null)
			{
				if (this.Highlighted)
				{
					TutorialGuiElement.Highlight element = new TutorialGuiElement.Highlight(this.HighlightKey, this.HighlightType);
					window.HighlightManager.AddHighlight(element);
				}
				else
				{
					window.HighlightManager.RemoveHighlight(this.HighlightKey);
				}
			}
		}
		return QuestExecutionState.Success;
	}
}
