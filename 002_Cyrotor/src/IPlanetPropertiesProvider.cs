/*
 * Gives the planet's type, size and gameplay type names, and a colonization status string for each
 * empire.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IPlanetPropertiesProvider
{
	StaticString PlanetType { get; }

	StaticString PlanetSize { get; }

	List<StaticString> PlanetGameplayTypes { get; }

	string GetColonizationStatus(Empire empire);
}
