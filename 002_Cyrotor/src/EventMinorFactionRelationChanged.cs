/*
 * Notifies a major empire about its relation with a minor empire. GetDiplomaticRelation reads that
 * relation on demand from the minor empire's foreign affairs agency, and both as-casts give null
 * on a type mismatch.
 */
using Cyrotor.Unity.Event;

public class EventMinorFactionRelationChanged : EmpireEvent
{
	public EventMinorFactionRelationChanged(MajorEmpire majorEmpire, MinorEmpire minorEmpire) : base(majorEmpire)
	{
		this.OtherEmpire = minorEmpire;
	}

	public MinorEmpire OtherEmpire { get; private set; }

	public MinorDiplomaticRelation GetDiplomaticRelation()
	{
		var departmentOfForeignAffairs = OtherEmpire.GetAgency<DepartmentOfForeignAffairs>();
		return departmentOfForeignAffairs.GetDiplomaticRelation(base.Empire as Empire) as MinorDiplomaticRelation;
	}
}
