/*
 * Builds a single-construction queue order for a colonized star system, passing the empire index,
 * the system's GUID cast to ulong, and the element name to the base order.
 */
using Cyrotor;

public class OrderQueueSingleConstruction : OrderQueueConstruction
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfIndustry/OrderQueueSingleConstruction";

	public OrderQueueSingleConstruction(int empireIndex, ColonizedStarSystem colonizedStarSystem, string constructibleElementName)
		: base(empireIndex, (ulong)colonizedStarSystem.GUID, constructibleElementName)
	{
	}

	public override StaticString Path => AuthenticationPath;
}
