/*
 * A quest definition for tutorial popups, read from XML. Every start key must hold for the
 * tutorial to start, while any one visibility key is enough for it to show. PostDeserialization
 * asserts a solo triggering context, no step choices and exactly one objective set per step, then
 * gathers both key arrays into RequiredTutorialKeys.
 */
using Cyrotor;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class TutorialDefinition : QuestDefinition
{
	public TutorialDefinition()
	{
		// DefaultValue only tells XmlSerializer which value to omit when writing; setting it here
		// makes an absent attribute read as true.
		this.IsClosable = true;
	}

	[XmlAttribute]
	public TutorialDefinition.TutorialPopupLayer Layer { get; set; }

	[DefaultValue(true)]
	[XmlAttribute]
	public bool IsClosable { get; set; }

	[XmlAttribute]
	public TutorialLevel MinimumTutorialLevel { get; set; }

	public bool CheckStartKeys(StaticString[] keys)
	{
		if (this.StartKeys == null)
		{
			// With no start keys, the tutorial can always start.
			return true;
		}
		// Early exit compares the keys' length with the number of start keys that are not
		// inverted, not with their counts: an inverted key asks for a key that is absent.
		int requiredKeyCount = 0;
		for (int i = 0; i < this.StartKeys.Length; i++)
		{
			if (!this.StartKeys[i].Inverted)
			{
				requiredKeyCount++;
			}
		}
		if (keys.Length < requiredKeyCount)
		{
			return false;
		}
		// Every start key must hold: a normal key needs its name at least Count times in keys, an
		// inverted key fewer than Count times.
		for (int i = 0; i < this.StartKeys.Length; i++)
		{
			TutorialKey tutorialKey = this.StartKeys[i];
			if (!tutorialKey.Contains(keys))
			{
				return false;
			}
		}
		return true;
	}

	public bool CheckVisibilityKeys(StaticString[] keys)
	{
		// Null or empty visibility keys mean always visible; otherwise a single matching key is
		// enough.
		if (this.VisibilityKeys == null || this.VisibilityKeys.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.VisibilityKeys.Length; i++)
		{
			TutorialKey tutorialKey = this.VisibilityKeys[i];
			if (tutorialKey.Contains(keys))
			{
				return true;
			}
		}
		return false;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		Data.Assert(this.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo, "{0} must be Solo", new object[]
		{
			this.Name
		});
		for (int i = 0; i < this.Steps.Length; i++)
		{
			Data.Assert(this.Steps[i].Choice == null, "{0} must not contain choices", new object[]
			{
				this.Name
			});
			Data.Assert(this.Steps[i].ObjectiveSets != null && this.Steps[i].ObjectiveSets.Length == 1);
		}
		if (this.StartKeys != null)
		{
			// AddRange appends, so start keys come before visibility keys in the combined list.
			this.RequiredTutorialKeys.AddRange(this.StartKeys);
		}
		if (this.VisibilityKeys != null)
		{
			this.RequiredTutorialKeys.AddRange(this.VisibilityKeys);
		}
	}

	[XmlAttribute("Priority")]
	public int Priority;

	[XmlElement("StartKey")]
	public TutorialKey[] StartKeys;

	[XmlElement("VisibilityKey")]
	public TutorialKey[] VisibilityKeys;

	public List<TutorialKey> RequiredTutorialKeys = new List<TutorialKey>();

	public enum TutorialPopupLayer
	{
		UnderScreens,
		FleetsScreen,
		AboveScreens,
		AboveNotifications,
		AboveModalWindows
	}
}
