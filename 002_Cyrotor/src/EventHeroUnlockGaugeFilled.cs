/*
 * Carries a hero choice and the empire's DepartmentOfEducation agency, which the constructor
 * fetches from the empire.
 */
using Cyrotor.Unity.Event;

public class EventHeroUnlockGaugeFilled : EmpireEvent
{
	public EventHeroUnlockGaugeFilled(Empire empire, DepartmentOfEducation.HeroChoice choice) : base(empire)
	{
		this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		this.Choice = choice;
	}

	public DepartmentOfEducation DepartmentOfEducation { get; private set; }

	public DepartmentOfEducation.HeroChoice Choice { get; private set; }
}
