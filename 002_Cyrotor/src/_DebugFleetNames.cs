/*
 * Debug helpers for fleet naming: one prints the fleet-name database as an indented tree, and the
 * other returns a localized name from a generator built on first use.
 */
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public static class _DebugFleetNames
{
	private static FleetNameGenerator generator;


	public static string DumpDatabase()
	{
		// The builder starts with the definition type's name. Mapping names, titles and adjectives
		// follow at zero, four and eight spaces of indent.
		var sb = new StringBuilder(typeof(FleetNameMappingDefinition).Name);
		IDatabase<FleetNameMappingDefinition> fleetNames = Databases.GetDatabase<FleetNameMappingDefinition>(false);
		foreach (FleetNameMappingDefinition fleetNameMapping in fleetNames)
		{
			sb.AppendFormat("{0}\n", fleetNameMapping.Name);
			foreach (FleetNameMappingDefinition.FleetNameTitle fleetNameTitle in fleetNameMapping.FleetNameTitles)
			{
				sb.AppendFormat("    {0}\n", fleetNameTitle.LocalizationKey);
				foreach (FleetNameMappingDefinition.FleetNameAdjective fleetNameAdjective in fleetNameTitle.FleetNameAdjectives)
				{
					sb.AppendFormat("        {0}\n", fleetNameAdjective.LocalizationKey);
				}
			}
		}
		return sb.ToString();
	}

	public static string GenerateFleetName(Empire empire)
	{
		// The generator is cached in a static field, so the faction of the first empire passed
		// decides the mapping for every later call, whichever empire that call names.
		if (generator == null)
		{
			FleetNameMappingDefinition definition = FleetNameGenerator.FindFleetNameMappingDefinition(empire.Faction);
			generator = new FleetNameGenerator(definition);
		}

		return generator.GenerateLocalizedFleetName();
	}
}
