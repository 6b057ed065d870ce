/*
 * Makes a path-validity prerequisite that always checks the fixed empire research path, with an
 * XML flag named UnlockHidden that defaults to false.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class TechnologyPrerequisite : PathValidityPrerequisite
{
	/// <summary>
	/// This path is returned as DescriptorPath for every instance.
	/// </summary>
	private static readonly string TechnologyPath = ".../ClassEmpire/ClassResearch";

	public TechnologyPrerequisite()
	{
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool UnlockHidden
	{
		get;
		set;
	}

	[XmlIgnore]
	protected override string DescriptorPath
	{
		get
		{
			return TechnologyPrerequisite.TechnologyPath;
		}
	}
}
