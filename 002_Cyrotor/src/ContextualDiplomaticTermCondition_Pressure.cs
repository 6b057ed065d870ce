using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Holds while the diplomatic pressure of the first empire on the second reaches Minimum. There is no specific context, so Zero is reported as the only available one.
/// </summary>
public class ContextualDiplomaticTermCondition_Pressure : ContextualDiplomaticTermCondition
{
	[XmlAttribute]
	public float Minimum { get; set; }

	public override bool Check(Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> availableContexts)
	{
		if (!this.Holds(firstEmpire, secondEmpire))
		{
			return false;
		}
		availableContexts.Add(GameEntityGUID.Zero);
		return true;
	}

	public override bool CheckContext(Empire firstEmpire, Empire secondEmpire, IGameEntity context)
	{
		return this.Holds(firstEmpire, secondEmpire);
	}

	private bool Holds(Empire firstEmpire, Empire secondEmpire)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = firstEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		return departmentOfForeignAffairs.GetDiplomaticPressureValueTowardEmpire(secondEmpire) >= this.Minimum;
	}
}
