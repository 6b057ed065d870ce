/*
 * One tutorial key: a name, a required count and an inverted flag, read from XML text and
 * attributes or through the game serializer. Contains tests a list of key names against it;
 * ToTutorialKeyArray turns a tag list into counted keys, and CompareKeys checks whether one key
 * set covers another.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class TutorialKey : ISerializable
{
	public TutorialKey(StaticString name, int count)
	{
		this.Name = name;
		this.Count = count;
	}

	public TutorialKey()
	{
		// Used when reading XML, so an absent Count attribute leaves 1, matching DefaultValue.
		this.Count = 1;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get
		{
			// Name is a view over XmlSerializableName, so the name is stored as the element's
			// text.
			return this.XmlSerializableName;
		}
		set
		{
			this.XmlSerializableName = value;
		}
	}

	[XmlText]
	public string XmlSerializableName { get; set; }

	[DefaultValue(1)]
	[XmlAttribute("Count")]
	public int Count { get; set; }

	[DefaultValue(false)]
	[XmlAttribute("Inverted")]
	public bool Inverted { get; set; }

	/// <summary>
	/// True when every key in smaller has a key in bigger with the same name and a Count at least
	/// as large; Inverted is ignored. For bigger {A×2}, smaller {A×1} passes and {A×3} fails, and
	/// an empty smaller always passes.
	/// </summary>
	public static bool CompareKeys(TutorialKey[] bigger, TutorialKey[] smaller)
	{
		for (int i = 0; i < smaller.Length; i++)
		{
			TutorialKey tutorialKey = smaller[i];
			bool found = false;
			for (int j = 0; j < bigger.Length; j++)
			{
				TutorialKey candidate = bigger[j];
				if (candidate.Name == tutorialKey.Name)
				{
					if (candidate.Count >= tutorialKey.Count)
					{
						found = true;
					}
				}
			}
			if (!found)
			{
				return false;
			}
		}
		return true;
	}

	public static TutorialKey[] ToTutorialKeyArray(StaticString[] tags)
	{
		if (tags == null || tags.Length == 0)
		{
			return new TutorialKey[0];
		}
		// Counts repeated tags: {A, B, A} gives A with Count 2 and B with Count 1.
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		for (int i = 0; i < tags.Length; i++)
		{
			if (dictionary.ContainsKey(tags[i]))
			{
				dictionary[tags[i]]++;
			}
			else
			{
				dictionary[tags[i]] = 1;
			}
		}
		TutorialKey[] tutorialKeys = new TutorialKey[dictionary.Count];
		int keyIndex = 0;
		foreach (KeyValuePair<StaticString, int> tagCount in dictionary)
		{
			tutorialKeys[keyIndex] = new TutorialKey(tagCount.Key, tagCount.Value);
			keyIndex++;
		}
		return tutorialKeys;
	}

	public bool Contains(StaticString[] keys)
	{
		int occurrences = 0;
		if (!this.Inverted)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				if (this.Name == keys[i])
				{
					occurrences++;
					// Counting stops once Count is reached. A Count of zero or less makes a normal
					// key always pass and an inverted key always fail.
					if (occurrences >= this.Count)
					{
						break;
					}
				}
			}
			if (occurrences < this.Count)
			{
				return false;
			}
		}
		else
		{
			for (int j = 0; j < keys.Length; j++)
			{
				if (this.Name == keys[j])
				{
					occurrences++;
					if (occurrences >= this.Count)
					{
						break;
					}
				}
			}
			// An inverted key fails once its name appears Count times, so with Count 1 the name
			// must be absent.
			if (occurrences >= this.Count)
			{
				return false;
			}
		}
		return true;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.Count = serializer.SerializeAttribute<int>("Count", this.Count);
		this.Inverted = serializer.SerializeAttribute<bool>("Inverted", this.Inverted);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
