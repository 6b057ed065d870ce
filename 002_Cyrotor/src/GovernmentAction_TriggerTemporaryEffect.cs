/*
 * Starts the temporary effect named Name on the senate's empire through its
 * DepartmentOfDevelopment, with an empty argument array.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;

public class GovernmentAction_TriggerTemporaryEffect : GovernmentAction
{
	[XmlAttribute("Name")]
	public string Name { get; set; }

	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new ArgumentNullException("senate");
		}
		DepartmentOfDevelopment departmentOfDevelopment = senate.Empire.GetAgency<DepartmentOfDevelopment>();
		departmentOfDevelopment.StartTemporaryEffect(this.Name, senate.Empire, new object[0]);
	}
}
