/*
 * Picks an empire-specific name from the data-driven name generators. GenerateName tries each
 * NameGeneratorDefinition in the order the database returns them and uses the first one whose
 * prerequisites pass for the context. The shared Random is passed on to that generator, which
 * draws from it on every call, so it must be assigned first.
 */
using Cyrotor;
using Cyrotor.Utilities;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;

using UnityEngine;

public static class CharacterProfileHelper
{
	public const string DefaultName = "Default";

	public static readonly StaticString DefaultSenatorGuiElement = new StaticString("SenatorDefault");

	public static Cyrotor.Utilities.Random Random { get; set; }

	public static string GenerateName(Empire empire, SimulationObject context)
	{
		IDatabase<NameGeneratorDefinition> database = Databases.GetDatabase<NameGeneratorDefinition>(false);
		foreach (NameGeneratorDefinition nameGeneratorDefinition in database.GetValues())
		{
			if (PrerequisiteHelper.CheckPrerequisites(context, nameGeneratorDefinition))
			{
				return nameGeneratorDefinition.GenerateName(empire, context, CharacterProfileHelper.Random);
			}
		}
		// Used when the database yields no qualifying definition, including when it is empty; this
		// is the same text as DefaultName.
		return "Default";
	}

	/// <summary>
	/// Both GetGuiElement overloads only log an error and return null, so callers get no element.
	/// </summary>
	public static HeroGuiElement GetGuiElement(SimulationObject context)
	{
		Diagnostics.LogError("CharacterProfileHelper should no longer be used");
		return null;
	}

	public static HeroGuiElement GetGuiElement(StaticString name)
	{
		Diagnostics.LogError("CharacterProfileHelper should no longer be used");
		return null;
	}
}
