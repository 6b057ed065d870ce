/*
 * Holds one XML-loaded rule that names a GUI cursor with a priority, gated by an access level and
 * an optional tree of key conditions. Load must run after deserialization: it turns the string
 * attributes into the cached StaticString and Accessibility values that Valid then reads.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MouseCursorRule : DatatableElement
{
	/// <summary>
	/// Shared by all rules and filled once, on the first Load that has a non-empty AccessLevel, as
	/// parallel arrays from Enum.GetNames and Enum.GetValues so a name's index gives its value.
	/// </summary>
	private static string[] accessibilityNames;

	private static Accessibility[] accessibilityValues;

	private StaticString guiCursorNameStaticString;

	private Accessibility accessibility;

	public StaticString GuiCursorNameStaticString => guiCursorNameStaticString;

	[XmlAttribute("GuiCursorName")]
	public string GuiCursorName
	{
		get;
		set;
	}

	[XmlAttribute("Priority")]
	public int Priority
	{
		get;
		set;
	}

	[XmlAttribute("AccessLevel")]
	public string AccessLevel
	{
		get;
		set;
	}

	[XmlElement("Condition")]
	public MouseCursorRuleCondition Condition
	{
		get;
		set;
	}

	public bool Valid(List<StaticString> keys)
	{
		// A rule fails whenever its loaded accessibility is below the application's, before any
		// condition is checked; without a Condition it passes on accessibility alone.
		if (accessibility < Application.Version.Accessibility)
		{
			return false;
		}
		if (Condition == null)
		{
			return true;
		}
		return Condition.Valid(keys);
	}

	public void Load()
	{
		guiCursorNameStaticString = new StaticString(GuiCursorName);
		// Completed is kept when AccessLevel is null, empty or matches no enum name, and the last
		// case also logs an error.
		accessibility = Accessibility.Completed;
		if (AccessLevel != null && AccessLevel != string.Empty)
		{
			if (accessibilityNames == null)
			{
				accessibilityNames = Enum.GetNames(typeof(Accessibility));
				accessibilityValues = (Accessibility[])Enum.GetValues(typeof(Accessibility));
			}
			bool found = false;
			for (int i = 0; i < accessibilityNames.Length; i++)
			{
				if (AccessLevel == accessibilityNames[i])
				{
					accessibility = accessibilityValues[i];
					found = true;
					break;
				}
			}
			if (!found)
			{
				Diagnostics.LogError("Unable to find accessibility [{0}] of MouseCursorRule [{1}]", AccessLevel, Name);
			}
		}
		if (Condition != null)
		{
			Condition.Load();
		}
	}
}
