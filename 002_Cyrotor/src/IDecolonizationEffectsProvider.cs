/*
 * For a colonized star system, reports whether a colonization ship is provided and which resource
 * name and amount pairs result.
 */
using Cyrotor;
using Cyrotor.Collections;

public interface IDecolonizationEffectsProvider
{
	bool ProvidesColonizationShip(ColonizedStarSystem colonizedStarSystem);
	Pair<StaticString, float>[] GetResources(ColonizedStarSystem colonizedStarSystem);
}
