/*
 * Builds a random name from weighted format strings. One format is drawn in proportion to its
 * Weight. Each list placeholder in it is replaced by a random fragment from the named
 * NameListDefinition, and each variable placeholder by a computed value. The chosen format's
 * comma-separated tags are then added to the context object. Cumulative weights are worked out
 * lazily on the first call and cached in the instances.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;
using Cyrotor.Unity.Session;

public class NameGeneratorDefinition : DatatableElement, IPrerequisiteProvider
{
	private const string ListPattern = "\\$\\(\\w+\\)";

	private const string VariablePattern = "%\\(\\w+\\)";

	/// <summary>
	/// Sum of all format weights, filled on the first call. While it is still near zero, the next
	/// call sums the weights again.
	/// </summary>
	private float totalWeight;

	public NameGeneratorDefinition()
	{
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; set; }

	[XmlElement(Type = typeof(NameGeneratorDefinition.FormatDefinition), ElementName = "Format")]
	public NameGeneratorDefinition.FormatDefinition[] FormatDefinitions { get; set; }

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	public string GenerateName(Empire empire, SimulationObject context, Cyrotor.Utilities.Random random)
	{
		IDatabase<NameListDefinition> database = Databases.GetDatabase<NameListDefinition>(false);
		// Each format stores the running total up to and including itself. For example, weights 1,
		// 3 and 1 give cumulative values 1, 4 and 5, with a total of 5.
		if (Math.Abs(this.totalWeight) < float.Epsilon)
		{
			for (int i = 0; i < this.FormatDefinitions.Length; i++)
			{
				this.totalWeight += this.FormatDefinitions[i].Weight;
				this.FormatDefinitions[i].CumulatedWeight = this.totalWeight;
			}
		}
		NameGeneratorDefinition.FormatDefinition formatDefinition = null;
		// The draw lies in the range from 0 up to the total. With the example above, a draw of 2.7
		// is not below 1 but is below 4, so the second format is chosen; the chance of each format
		// is its weight over the total.
		float draw = (float)random.NextDouble() * this.totalWeight;
		for (int j = 0; j < this.FormatDefinitions.Length; j++)
		{
			if (draw < this.FormatDefinitions[j].CumulatedWeight)
			{
				formatDefinition = this.FormatDefinitions[j];
				break;
			}
		}
		string generatedName = formatDefinition.Format;
		Regex regex = new Regex("\\$\\(\\w+\\)");
		MatchCollection matchCollection = regex.Matches(formatDefinition.Format);
		foreach (Match match in matchCollection)
		{
			// Strips the two-character prefix and the closing parenthesis. For example, "$(First)"
			// has length 8, and Substring(2, 5) gives "First".
			string value = match.Value.Substring(2, match.Value.Length - 3);
			NameListDefinition nameList = database.GetValue(value);
			string fragment = nameList.NameFragments[random.Next(nameList.NameFragments.Length)];
			Regex occurrenceRegex = new Regex(Regex.Escape(match.Value));
			// Only the first remaining occurrence is replaced on each match. A placeholder that
			// appears twice is matched twice, and each occurrence gets its own random fragment.
			generatedName = occurrenceRegex.Replace(generatedName, fragment, 1);
		}
		regex = new Regex("%\\(\\w+\\)");
		matchCollection = regex.Matches(formatDefinition.Format);
		foreach (Match match in matchCollection)
		{
			string variableName = match.Value.Substring(2, match.Value.Length - 3);
			string replacement = string.Empty;
			// HomeStarSystem becomes the literal "UNKNOWN". The other two known names, and any
			// unknown name, throw.
			switch (variableName)
			{
			case "HomeStarSystem":
				replacement = "UNKNOWN";
				break;
			case "EmpireStarSystem":
				throw new NotSupportedException();
			case "StarSystem":
				throw new NotSupportedException();
			default:
				throw new ArgumentOutOfRangeException();
			}
			Regex occurrenceRegex = new Regex(Regex.Escape(match.Value));
			generatedName = occurrenceRegex.Replace(generatedName, replacement, 1);
		}
		// The tags are added to the context object, so generating a name also changes the object
		// being named.
		if (!string.IsNullOrEmpty(formatDefinition.Tags))
		{
			string[] tagNames = formatDefinition.Tags.Split(new char[]
			{
				','
			});
			for (int k = 0; k < tagNames.Length; k++)
			{
				string tag = tagNames[k];
				context.Tags.AddTag(tag);
			}
		}
		return generatedName;
	}

	/// <summary>
	/// One weighted format. The element text may contain list placeholders in the form $(ListName)
	/// and variable placeholders in the form %(VariableName).
	/// </summary>
	public class FormatDefinition
	{
		public FormatDefinition()
		{
		}

		[XmlText(Type = typeof(string))]
		public string Format { get; set; }

		[XmlAttribute(AttributeName = "Weight")]
		public float Weight { get; set; }

		[XmlAttribute(AttributeName = "Tags")]
		public string Tags { get; set; }

		/// <summary>
		/// Not read from XML; it is set by GenerateName when the weights are first summed.
		/// </summary>
		[XmlIgnore]
		public float CumulatedWeight { get; set; }
	}
}
