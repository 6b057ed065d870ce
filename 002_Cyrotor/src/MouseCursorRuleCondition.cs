/*
 * Evaluates a tree of key conditions against a list of active keys. A node with no children tests
 * whether its own key is present; otherwise it combines its children with AND or OR, and Not
 * inverts the result at any level. Load must run first, since it builds the key StaticString on
 * every node that Valid compares.
 */
using Cyrotor;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class MouseCursorRuleCondition
{
	private StaticString keyStaticString;

	[XmlAttribute("Key")]
	public string Key
	{
		get;
		set;
	}

	[XmlAttribute("Not")]
	[DefaultValue(false)]
	public bool Not
	{
		get;
		set;
	}

	[XmlAttribute("And")]
	[DefaultValue(false)]
	public bool And
	{
		get;
		set;
	}

	[XmlElement("Conditions")]
	public MouseCursorRuleCondition[] Conditions
	{
		get;
		set;
	}

	public bool Valid(List<StaticString> keys)
	{
		if (Conditions == null || Conditions.Length == 0)
		{
			bool hasKey = keys.Contains(keyStaticString);
			return Not ? (!hasKey) : hasKey;
		}
		// Example: with And and Not set and children giving true then false, the loop stops at the
		// second child with false, which Not turns into true.
		if (And)
		{
			bool allValid = true;
			for (int i = 0; i < Conditions.Length; i++)
			{
				allValid = (allValid && Conditions[i].Valid(keys));
				if (!allValid)
				{
					break;
				}
			}
			return Not ? (!allValid) : allValid;
		}
		bool anyValid = false;
		for (int j = 0; j < Conditions.Length; j++)
		{
			anyValid = (anyValid || Conditions[j].Valid(keys));
			if (anyValid)
			{
				break;
			}
		}
		return Not ? (!anyValid) : anyValid;
	}

	public void Load()
	{
		keyStaticString = new StaticString(Key);
		if (Conditions != null)
		{
			for (int i = 0; i < Conditions.Length; i++)
			{
				Conditions[i].Load();
			}
		}
	}
}
