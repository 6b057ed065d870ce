/*
 * Describes a tutorial popup loaded by XmlSerializer: a title, an anchor mode and an array of
 * pages. Each page has prerequisites, a title, a description, element highlights and disablers.
 * Highlight and Disabler keep their XML attribute strings and matching StaticString values in step
 * through property setters, so the StaticStrings are set only when those setters or the Highlight
 * constructors run. PostDeserialization reports an element with no pages as an error.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class TutorialGuiElement : QuestGuiElement
{
	public enum TutorialPopupAnchorMode
	{
		BelowPinnedQuest,
		RightCentered,
		NextToEmpireBanner,
		AboveFleetsScreen,
		AboveEndTurn,
		TopRight,
		TopLeft,
		BottomLeft,
		BottomRight,
		LeftCentered
	}

	public class TutorialPage : IPrerequisiteProvider
	{
		/// <summary>
		/// DefaultValue only affects writing: a false value is left out of the XML.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		[System.ComponentModel.DefaultValue(false)]
		public bool HighlightLanes { get; set; }

		/// <summary>
		/// Each prerequisite type has its own element name, and all of them are collected into one
		/// array.
		/// </summary>
		[System.Xml.Serialization.XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		[System.Xml.Serialization.XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[System.Xml.Serialization.XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
		[System.Xml.Serialization.XmlElement(Type = typeof(QuestStatePrerequisite), ElementName = "QuestStatePrerequisite")]
		[System.Xml.Serialization.XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
		[System.Xml.Serialization.XmlElement(Type = typeof(TutorialLevelPrerequisite), ElementName = "TutorialLevelPrerequisite")]
		[System.ComponentModel.DefaultValue(null)]
		public Prerequisite[] Prerequisites { get; set; }

		[System.Xml.Serialization.XmlElement]
		[System.ComponentModel.DefaultValue(null)]
		public string Title { get; set; }

		[System.Xml.Serialization.XmlElement]
		public string Description { get; set; }

		[System.Xml.Serialization.XmlElement("Highlight")]
		public Highlight[] Highlights { get; set; }

		[System.Xml.Serialization.XmlElement("Disabler")]
		public Disabler[] Disablers { get; set; }
	}

	public class Highlight
	{
		private string name;

		private string type;

		/// <summary>
		/// XmlIgnore keeps the StaticString copies out of the XML; the string setters below fill
		/// them.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Cyrotor.StaticString HighlightedElementName { get; private set; }

		[System.Xml.Serialization.XmlIgnore]
		public Cyrotor.StaticString HighlightType { get; private set; }

		[System.Xml.Serialization.XmlAttribute("Name")]
		public string XmlSerializableHighlightedElementName
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
				this.HighlightedElementName = new Cyrotor.StaticString(value);
			}
		}

		[System.Xml.Serialization.XmlAttribute("Type")]
		public string XmlSerializableHighlightType
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
				this.HighlightType = new Cyrotor.StaticString(value);
			}
		}

		[System.Xml.Serialization.XmlAttribute("Persistent")]
		[System.ComponentModel.DefaultValue(null)]
		public string XmlSerializablePersistent { get; set; }

		public Highlight()
		{
			this.HighlightedElementName = null;
			this.HighlightType = null;
			this.XmlSerializablePersistent = null;
		}

		/// <summary>
		/// Only the StaticString properties are set, so the XmlSerializable name and type getters
		/// return null for an instance built here.
		/// </summary>
		public Highlight(string name, string type)
		{
			this.HighlightedElementName = new Cyrotor.StaticString(name);
			this.HighlightType = new Cyrotor.StaticString(type);
			this.XmlSerializablePersistent = null;
		}

		public static bool AreEqual(Highlight lhs, Highlight rhs)
		{
			if (lhs != null && rhs != null)
			{
				// Two nulls count as equal and one null never does; otherwise name, type and the
				// raw Persistent string must all match, so "true" and "True" differ.
				return lhs.HighlightedElementName == rhs.HighlightedElementName && lhs.HighlightType == rhs.HighlightType && lhs.XmlSerializablePersistent == rhs.XmlSerializablePersistent;
			}
			return lhs == null && rhs == null;
		}

		public bool ShouldBePersistent(bool definitionValue)
		{
			bool result = false;
			// An empty or unparsable value defers to definitionValue: "True" gives true, while
			// "yes" gives the caller's value.
			if (!string.IsNullOrEmpty(this.XmlSerializablePersistent) && bool.TryParse(this.XmlSerializablePersistent, out result))
			{
				return result;
			}
			return definitionValue;
		}
	}

	public class Disabler
	{
		[System.Xml.Serialization.XmlIgnore]
		public Cyrotor.StaticString DisabledKey { get; private set; }

		[System.Xml.Serialization.XmlAttribute("Name")]
		public string XmlSerializableDisabledKey
		{
			get
			{
				// Converts the StaticString back to a string for serialization.
				return (string)this.DisabledKey;
			}
			set
			{
				this.DisabledKey = new Cyrotor.StaticString(value);
			}
		}

		[System.Xml.Serialization.XmlAttribute("Disable")]
		public bool Disable { get; set; }
	}

	public TutorialGuiElement()
	{
		// Matches the DefaultValue on AnchorMode, so the default anchor is neither written out nor
		// needed in the XML.
		this.AnchorMode = TutorialGuiElement.TutorialPopupAnchorMode.BelowPinnedQuest;
	}

	[System.Xml.Serialization.XmlElement]
	public string PopupTitle { get; set; }

	[System.Xml.Serialization.XmlElement("PopupPage")]
	public TutorialGuiElement.TutorialPage[] PopupPages { get; set; }

	[System.Xml.Serialization.XmlAttribute]
	[System.ComponentModel.DefaultValue(TutorialGuiElement.TutorialPopupAnchorMode.BelowPinnedQuest)]
	public TutorialGuiElement.TutorialPopupAnchorMode AnchorMode { get; set; }

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A missing or empty page list is logged but still accepted.
		if (this.PopupPages == null || this.PopupPages.Length == 0)
		{
			Data.LogError("{0} '{1}' has no Pop-up pages!", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}
