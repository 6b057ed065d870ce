/*
 * Zeroes the choosing empire's conversion progress on the other empire's systems that are being
 * converted under its influence. It then applies a diplomatic pressure effect named by a fixed
 * database key. The definition is looked up lazily and cached. Both the description and
 * ApplyEffect assert that it is the turn-based kind; the description shows its duration scaled by
 * game speed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class ContextualDiplomaticTermEffect_ResetInfluenceConversion : ContextualDiplomaticTermEffect, IDiplomaticPressureEffectProvider
{
	[XmlIgnore]
	public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
	{
		// While the cached field is null, every read repeats the database lookup and logs an error
		// each time it fails.
		get{
			if (this.diplomaticPressureEffectDefinition == null) {
				IDatabase<DiplomaticPressureEffectDefinition> database = Databases.GetDatabase<DiplomaticPressureEffectDefinition>(false);
				if (!database.TryGetValue(DiplomaticPressureEffectDefinitionName, out this.diplomaticPressureEffectDefinition)) {
					Data.LogError("Could not retrieve DiplomaticPressureEffectDefinition {0}", new object[] {
						DiplomaticPressureEffectDefinitionName
					});
				}
			}
			return this.diplomaticPressureEffectDefinition;
		}
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		Game.AssertNotNull(DiplomaticPressureEffectDefinition);

		Game.Assert(DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns, "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.", 
			this.GetType(), DiplomaticPressureEffectDefinition.Name);

		float franticSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// Duration times game speed, rounded up. For example, 5 turns at a multiplier of 1.5 gives
		// 7.5, which is shown as 8.
		int roundedDuration = (int)Math.Ceiling(((DiplomaticPressureEffectDefinition_Turns)DiplomaticPressureEffectDefinition).Duration * franticSpeedMultiplier);
		string effectDescription = AgeLocalizer.Instance.LocalizeString(this.effectDescription);
		string text = string.Format(effectDescription, roundedDuration);
		effectDescriptions.Add(text);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		Game.AssertNotNull(DiplomaticPressureEffectDefinition);

		Game.Assert(DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns, "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.", 
			this.GetType(), DiplomaticPressureEffectDefinition.Name);

		DepartmentOfTheInterior agency = otherEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);

		for (var i = 0; i < agency.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = agency.ColonizedStarSystems[i];
			Game.AssertNotNull(colonizedStarSystem);
			// Only systems that are being converted, and whose influencing system belongs to the
			// choosing empire, have their progress set to 0.
			if (!colonizedStarSystem.IsBeingConverted)
			{
				continue;
			}
			if (colonizedStarSystem.SystemWhichInfluences == null || colonizedStarSystem.SystemWhichInfluences.Empire != empireWithChoice)
			{
				continue;
			}
			colonizedStarSystem.SetInfluenceConversionProgress(empireWithChoice, 0f);
		}


		DepartmentOfForeignAffairs foreignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(foreignAffairs);

		// The pressure effect is applied after the progress reset, through the choosing empire's
		// foreign affairs, with both empires as arguments.
		foreignAffairs.ApplyDiplomaticPressureEffect(this, new object[]
		{
			empireWithChoice,
			otherEmpire
		});
	}

	/// <summary>
	/// Cache for the getter; stays null until a lookup fills it.
	/// </summary>
	private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

	private static readonly StaticString DiplomaticPressureEffectDefinitionName = "ZeroInfluenceConversion";

	private StaticString effectDescription = "%ContextualDiplomacyResetandFreezeInfluenceEffects";
}
