/*
 * Filter that holds the name of a quest variable and whose Check asserts both strings are non-null
 * and then tests them for ordinal string equality.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class QuestFilterByStringValue
{
	public QuestFilterByStringValue()
	{
	}

	[XmlAttribute("StringValueVarName")]
	public string StringValueVarName { get; set; }

	public bool Check(string string1, string string2)
	{
		global::Game.AssertNotNull(string1);
		global::Game.AssertNotNull(string2);
		return (string1 == string2);
	}
}
