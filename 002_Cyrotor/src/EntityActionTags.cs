/*
 * Defines twelve shared StaticString tags for fleet actions, each created during static
 * initialization from a literal identical to its field name.
 */
using Cyrotor;

public static class EntityActionTags
{
	/// <summary>
	/// Each assignment relies on StaticString converting implicitly from string, and keeping every
	/// value equal to its field name keeps tag text and field matched.
	/// </summary>
	public static StaticString FleetActionGoTo = "FleetActionGoTo";

	public static StaticString FleetActionMoveTo = "FleetActionMoveTo";

	public static StaticString FleetActionBusy = "FleetActionBusy";

	public static StaticString FleetActionColonize = "FleetActionColonize";

	public static StaticString FleetActionGuarding = "FleetActionGuarding";

	public static StaticString FleetActionHeroLocked = "FleetActionHeroLocked";

	public static StaticString FleetActionGroundBattle = "FleetActionGroundBattle";

	public static StaticString FleetActionPrivateer = "FleetActionPrivateer";

	public static StaticString FleetActionPrivateerCamouflage = "FleetActionPrivateerCamouflage";

	public static StaticString FleetActionMothershipAttached = "FleetActionMothershipAttached";

	public static StaticString FleetActionLogistics = "FleetActionLogistics";

	public static StaticString FleetActionRooting = "FleetActionRooting";
}
