/*
 * Wraps one diplomatic ability held between two empires for display, and supplies its effect
 * descriptors and a factor that scales their shown values. For the faction pact ability,
 * GetDescriptors and ValueMultiplier both look up the simulation object that MyEmpire's
 * foreign-affairs department keeps for OtherEmpire, then read its faction pact effect descriptor.
 * Other abilities yield no descriptors and a multiplier of 1. The truce ability instead gets a
 * description that inserts the current status duration. The constructor caches the foreign-affairs
 * department that those lookups depend on.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public class GuiDiplomaticAbility : GuiWrapper, IDescriptorEffectProvider, IDescriptorEffectMultiplierProvider
{
	public static readonly StaticString FactionPactEffectType = "FactionPactEffect";

	public static readonly StaticString FactionPactBonusValuePropertyName = "FactionPactBonusValue";

	public static readonly StaticString FactionPactAbilityName = "FactionPact";

	public static readonly StaticString TruceAbilityName = "Truce";

	/// <summary>
	/// Taken from MyEmpire in the constructor; ValueMultiplier and GetDescriptors query it with
	/// OtherEmpire's index.
	/// </summary>
	private DepartmentOfForeignAffairs myDepartmentOfForeignAffairs;

	public DiplomaticAbility DiplomaticAbility
	{
		get;
		private set;
	}

	public Empire MyEmpire
	{
		get;
		private set;
	}

	public Empire OtherEmpire
	{
		get;
		private set;
	}

	public override string TooltipClass
	{
		get
		{
			return "DiplomaticAbility";
		}
	}

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return "ClassEmpire";
		}
	}

	/// <summary>
	/// Ratio of the pact bonus's current simulated value to the base value in its descriptor, e.g.
	/// base 10 and current 15 give 1.5. Falls back to 1 for non-pact abilities, a missing object or
	/// descriptor, an absent bonus property, or a base that is not positive, which also keeps the
	/// division away from zero.
	/// </summary>
	public float ValueMultiplier
	{
		get
		{
			if (DiplomaticAbility.Definition.Name != FactionPactAbilityName)
			{
				return 1f;
			}
			Cyrotor.Unity.Simulation.SimulationObjectWrapper diplomaticEmpireSimulationObject = myDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(OtherEmpire.Index);
			if (diplomaticEmpireSimulationObject == null)
			{
				return 1f;
			}
			SimulationDescriptor simulationDescriptor = diplomaticEmpireSimulationObject.GetDescriptorFromType(FactionPactEffectType);
			if (simulationDescriptor == null)
			{
				return 1f;
			}
			for (int i = 0; i < simulationDescriptor.SimulationPropertyDescriptors.Length; i++)
			{
				SimulationPropertyDescriptor simulationPropertyDescriptor = simulationDescriptor.SimulationPropertyDescriptors[i];
				if (simulationPropertyDescriptor == null || FactionPactBonusValuePropertyName.CompareHandleTo(simulationPropertyDescriptor.NameHandle) != 0)
				{
					continue;
				}
				float baseValue = simulationPropertyDescriptor.BaseValue;
				if (baseValue > 0f)
				{
					float factionPactBonusValue = diplomaticEmpireSimulationObject.GetPropertyValue(FactionPactBonusValuePropertyName);
					return factionPactBonusValue / baseValue;
				}
				// Only the first matching property is considered; a non-positive base on it ends
				// the search and gives 1.
				break;
			}
			return 1f;
		}
	}

	public override string Description
	{
		get
		{
			if (DiplomaticAbility.Definition.Name == TruceAbilityName)
			{
				IDiplomaticTributeService diplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
				int currentStatusDuration = diplomaticTributeService.GetCurrentStatusDuration(Gui.PlayerEmpire, OtherEmpire);
				// A negative duration counts as unavailable, so the plain base description is used
				// instead.
				if (currentStatusDuration >= 0)
				{
					return Gui.Localize(guiElement.Description, currentStatusDuration.ToString());
				}
			}
			return base.Description;
		}
	}

	/// <summary>
	/// The wrapper name is the empire diplomatic-ability prefix followed by the ability definition
	/// name.
	/// </summary>
	public GuiDiplomaticAbility(DiplomaticAbility diplomaticAbility, Empire myEmpire, Empire otherEmpire)
		: base(GuiEmpire.DiplomaticAbilityPrefix + (string)diplomaticAbility.Definition.Name)
	{
		DiplomaticAbility = diplomaticAbility;
		MyEmpire = myEmpire;
		OtherEmpire = otherEmpire;
		myDepartmentOfForeignAffairs = MyEmpire.GetAgency<DepartmentOfForeignAffairs>();
	}

	/// <summary>
	/// Yields at most one descriptor: the pact effect found on the other empire's diplomatic
	/// simulation object, located the same way as in ValueMultiplier.
	/// </summary>
	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (DiplomaticAbility.Definition.Name == FactionPactAbilityName)
		{
			Cyrotor.Unity.Simulation.SimulationObjectWrapper diplomaticEmpireSimulationObject = myDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(OtherEmpire.Index);
			SimulationDescriptor factionPactSimulationDescriptor = (diplomaticEmpireSimulationObject != null) ? diplomaticEmpireSimulationObject.GetDescriptorFromType(FactionPactEffectType) : null;
			if (factionPactSimulationDescriptor != null)
			{
				yield return factionPactSimulationDescriptor;
			}
		}
	}
}
