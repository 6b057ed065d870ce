/*
 * Describes one aspiration condition read from XML as a list of path or interpreter prerequisites.
 * It checks them through PrerequisiteHelper, passing itself as the provider.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Text;
using System.Xml.Serialization;

public class PopulationAspirationConditionDefinition : IPrerequisiteProvider
{
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	public PopulationAspirationConditionDefinition()
	{
	}

	public virtual bool CheckCondition(PrerequisiteContext context)
	{
		return Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(context, this);
	}

	public override string ToString()
	{
		// Joins the prerequisite texts with newlines and adds none after the last; for example,
		// prerequisites A and B give "A\nB".
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < Prerequisites.Length; i++)
		{
			stringBuilder.Append(Prerequisites[i].ToString());
			if (i < Prerequisites.Length - 1)
			{
				stringBuilder.Append('\n');
			}
		}
		return stringBuilder.ToString();
	}
}
