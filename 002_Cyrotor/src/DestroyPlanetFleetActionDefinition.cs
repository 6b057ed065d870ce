/*
 * Defines a fleet action that destroys a planet in the star system the fleet orbits, with the
 * target carried as an EntityActionContext_Planet. A context comes either from a Planet or GUID
 * passed by the caller, or from GetAvailableContext, which scans the orbited system's planets and
 * returns the first one CheckContext accepts. CheckContext layers the inherited checks, the empire
 * rules in CheckIfEmpireCanDestroyPlanet and the fleet's weapon readiness. The nested
 * SimulationDescriptorSet holds descriptors that ApplyEffects puts onto a planet after its
 * prerequisites pass, and PostDeserialization validates these sets after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xna.Simulation;

[XmlRoot("DestroyPlanetFleetAction")]
[XmlType("DestroyPlanetFleetAction")]
public class DestroyPlanetFleetActionDefinition : FleetActionDefinition
{
	#region StaticFields

	public static readonly StaticString ActionDefinitionReference = "DestroyPlanetFleetAction";
	public static readonly StaticString TargetedForDestructionDescriptorName = "TargetedForDestruction";
	public static readonly StaticString TargetingPlanetForDestructionDescriptorName = "TargetingPlanetForDestruction";

	#endregion

	public DestroyPlanetFleetActionDefinition()
	{ }

	#region Xml Serialization

	/// <summary>
	/// Each DescriptorSet element becomes one nested SimulationDescriptorSet; a missing list is
	/// only logged in PostDeserialization and does not stop loading.
	/// </summary>
	[XmlElement(Type = typeof(SimulationDescriptorSet), ElementName = "DescriptorSet")]
	public SimulationDescriptorSet[] DescriptorSets { get; set; }

	#endregion

	#region Properties

	/// <summary>
	/// Needs a context and can find one, so CanBeExecuted with no context calls GetAvailableContext
	/// and then CheckContext on the result.
	/// </summary>
	public override bool IsContextNeeded { get { return true; } }

	public override bool IsAbleToFindAvailableContexts { get { return true; } }

	/// <summary>
	/// Overrides the base default of false.
	/// </summary>
	public override bool ConsiderForIdleFleets { get { return true; } }

	/// <summary>
	/// Not an over-time action, unlike the decolonize and empire-local definitions.
	/// </summary>
	public override bool ActionOverTime { get { return false; } }

	#endregion

	#region Methods

	public override void PostDeserialization()
	{
		base.PostDeserialization();

		if (this.DescriptorSets == null)
		{
			Data.LogError("{0} '{1}' has no DescriptorSets.", new object[] { this.GetType(), this.Name });
		}
		else
		{
			// Each set is validated with this definition as parent, so its error message can name
			// this definition.
			for (int index = 0; index < this.DescriptorSets.Length; index++)
			{
				this.DescriptorSets[index].PostDeserialization(this);
			}
		}
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Only the first parameter is read and the rest are ignored; an empty array goes straight
		// to the warning.
		if (parameters.Length > 0)
		{
			if (parameters[0] is Planet)
			{
				return new EntityActionContext_Planet((Planet)parameters[0]);
			}

			// A ulong is treated as a GUID and looked up in the game entity repository; an unknown
			// GUID falls through to the warning.
			if (parameters[0] is ulong)
			{
				GameEntityGUID guid = (GameEntityGUID)((ulong)parameters[0]);
				IGameEntity entity;
				IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(guid, out entity))
				{
					return new EntityActionContext_Planet((Planet)entity);
				}
			}
		}

		// Reached for an empty parameter list, an unsupported parameter type or a GUID that the
		// repository does not find.
		Game.LogWarning("The given parameters did not allow the function to build the requested context.");
		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// The context type is checked before the initiator type; either mismatch logs an error and
		// returns null without building an action.
		EntityActionContext_Planet contextInternal = context as EntityActionContext_Planet;
		if (contextInternal == null)
		{
			Game.LogError("The context is not of type EntityActionContext_Planet.");
			return null;
		}

		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.");
			return null;
		}

		return new DestroyPlanetFleetAction(entityActionID, this, fleet, contextInternal);
	}

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		// Unlike BuildEntityAction, a non-fleet initiator here throws instead of returning null.
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
		}

		// The fleet must be in orbit, and that orbit must be a star system node; otherwise one
		// failure flag is recorded and no context is returned.
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return null;
		}

		StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
		if (starSystemNode == null)
		{
			FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
			return null;
		}

		Planet planet = null;
		// Planets are tried in list order and the first one that passes CheckContext is returned,
		// so with several valid targets the lowest index is always chosen; each rejected planet
		// may add its own FailureInfo entries.
		for (int i = 0; i < starSystemNode.Planets.Count && planet == null; i++)
		{
			EntityActionContext_Planet context = new EntityActionContext_Planet(starSystemNode.Planets[i]);
			if (CheckContext(initiator, context, failureInfos))
			{
				return context;
			}
		}

		// When no planet passes, including when the system has none, one summary flag is added on
		// top of the per-planet reasons: NoSuitablePlanetFound if a weapon is charged, otherwise
		// DestructionWeaponCharging.
		if (fleet.HasAChargedDestructionWeapon())
		{
			FailureInfo.Add(FailureFlags.NoSuitablePlanetFound, failureInfos);
		}
		else
		{
			FailureInfo.Add(FailureFlags.DestructionWeaponCharging, failureInfos);
		}

		return null;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		// The inherited check only requires that a context exists, because IsContextNeeded is
		// true.
		if (!base.CheckContext(initiator, context, failureInfos))
			return false;

		// A wrong context or initiator type throws instead of recording a failure.
		var contextInternal = context as EntityActionContext_Planet;
		if (contextInternal == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[] { context.GetType() });
		}

		var fleetInternal = initiator as Fleet;
		if (fleetInternal == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
		}

		Planet planet = contextInternal.Planet;
		Game.AssertNotNull(planet);
		// Ownership and diplomacy rules are judged against the fleet's DisplayedEmpire.
		Empire empire = fleetInternal.DisplayedEmpire;

		// Empire rules come first, then fleet capability, then weapon charge; the first failing
		// step ends the check.
		if (!CheckIfEmpireCanDestroyPlanet(empire, planet, failureInfos))
			return false;

		// This failure returns false without adding any FailureInfo here.
		if (!fleetInternal.CanDestroyPlanets())
			return false;
		
		if (!fleetInternal.HasAChargedDestructionWeapon())
		{
			FailureInfo.Add(FailureFlags.DestructionWeaponCharging, failureInfos);
			return false;
		}

		return true;
	}

	private bool CheckIfEmpireCanDestroyPlanet(Empire empire, Planet planet, List<FailureInfo> failureInfos = null)
	{
		// Checks run in order and stop at the first failure: already destroyed, indestructible,
		// own colonized planet, own colony in the system, then influence and owner rules.
		if (planet.IsDestroyed)
		{
			FailureInfo.Add(FailureFlags.PlanetAlreadyDestroyed, failureInfos);
			return false;
		}

		if (planet.CannotBeDestroyed)
		{
			// Indestructible planets in a node tagged as a quest node get their own failure flag.
			if(planet.StarSystemNode.SimulationObject.Tags.Contains(StarSystemNode.QuestNodeTag))
			{
				FailureInfo.Add(FailureFlags.QuestPlanetCannotBeDestroyed, failureInfos);
			}
			else
			{
				FailureInfo.Add(FailureFlags.PlanetCannotBeDestroyed, failureInfos);
			}
			return false;
		}

		if (planet.ColonizedPlanet != null && planet.ColonizedPlanet.Empire == empire)
		{
			FailureInfo.Add(FailureFlags.CannotDestroyYourOwnPlanet, failureInfos);
			return false;
		}

		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		// Any Colony-state system of the acting empire at this node blocks destruction, even when
		// the planet itself belongs to another empire; the empire's outposts do not trigger this
		// rule.
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition))
		{
			if (colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Empire == empire)
			{
				FailureInfo.Add(FailureFlags.CannotDestroyYourOwnSystem, failureInfos);
				return false;
			}
		}

		// checking if target is inside the influence area of another empire
		StarSystemNode starSystemNode = planet.StarSystemNode;
		// The influencing empire comes from the node's SystemWhichInfluences; with none, the owner
		// rule alone applies.
		Empire system_influencer = null;
		if (starSystemNode.SystemWhichInfluences != null)
		{
			system_influencer = starSystemNode.SystemWhichInfluences.Empire;
		}

		// if in influence area and attacking empire cannot attack influencing empire
		bool checkInfluenceAttack = false;
		// The influence rule is used only when another empire influences the node, the attacker
		// has a foreign affairs department, a relation with that empire exists, and the relation
		// lacks CanDestroyInfluencedPlanets; a missing department or relation leaves it off.
		if (system_influencer != null)
		{
			if (system_influencer != empire)
			{
				// target planet is in influence area of other empire
				var departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
				if (departmentOfForeignAffairs != null)
				{
					var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(system_influencer);
					checkInfluenceAttack = diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanDestroyInfluencedPlanets);
				}
			}
		}

		Empire symbiosis_influencer;
		if (checkInfluenceAttack)
		{
			// Under the influence rule the owner check must pass and must also find an owner.
			// Example: the node is influenced by empire B without the ability, and there is no
			// colony and no outpost owner, so the owner is null and the attempt fails with
			// CannotDestroyInfluencedPlanets.
			bool canDestroyInfluence = CheckIfCanAttackPlanetSystemOwner(empire, planet, out symbiosis_influencer, failureInfos);
			if (!canDestroyInfluence || symbiosis_influencer == null)
			{
				FailureInfo.Add(FailureFlags.CannotDestroyInfluencedPlanets, failureInfos);
				return false;
			}
		}
		// not influence attack, check the owner of the planet
		else if (!CheckIfCanAttackPlanetSystemOwner(empire, planet, out symbiosis_influencer, failureInfos))
		{
			// Without the influence rule only the owner check applies, and a planet with no owner
			// passes it.
			FailureInfo.Add(FailureFlags.CannotDestroyOwnedPlanets, failureInfos);
			return false;
		}

		return true;
	}

	private bool CheckIfCanAttackPlanetSystemOwner(Empire empire, Planet planet, out Empire owner, List<FailureInfo> failureInfos = null)
	{
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);

		ColonizedStarSystem planetStarSystem = null;
		// The last Colony-state system seen becomes the owner unless one belongs to the acting
		// empire, which stops the loop. Example: acting empire A with colonies of B then C picks
		// C; colonies of B then A picks A and fails as the empire's own system.
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition))
		{
			if (colonizedStarSystem.State == StarSystemState.Colony)
			{
				planetStarSystem = colonizedStarSystem;
				if (planetStarSystem.Empire == empire)
				{
					break;
				}
			}
		}

		// planetStarSystem should be the owner of the star system, not the defense empire owner
		owner = null;
		if (planetStarSystem != null)
		{
			owner = planetStarSystem.Empire;
		}
		else
		{
			// check for outposts here where owner is planet owner not star system
			ColonizedPlanet planetColonizedPlanet = planet.ColonizedPlanet;
			// Only when no colony exists is the planet's colonizer used, and only if its star
			// system is in the Outpost state.
			if (planetColonizedPlanet != null && planetColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Outpost)
			{
				owner = planetColonizedPlanet.Empire;
			}
		}

		if (owner != null)
		{
			if (owner == empire)
			{
				FailureInfo.Add(FailureFlags.CannotDestroyYourOwnSystem, failureInfos);
				return false;
			}

			var departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null)
			{
				var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(owner);
				// As with influence, a missing department or relation imposes no restriction, so
				// the check passes.
				if (diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanDestroyOwnedPlanets))
				{
					FailureInfo.Add(FailureFlags.CannotDestroyOwnedPlanets, failureInfos);
					return false;
				}
			}
		}

		// Also reached when no owner is found, so unowned planets pass.
		return true;
	}

	#endregion

	/// <summary>
	/// One data-defined outcome for a destroyed planet: descriptors to apply, guarded by its own
	/// prerequisites.
	/// </summary>
	public class SimulationDescriptorSet : IPrerequisiteProvider
	{
		#region Xml Serialization

		[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
		public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
		public Prerequisite[] Prerequisites { get; set; }

		[XmlAttribute, DefaultValue(false)]
		public bool IgnorePlanetDestruction { get; set; }

		#endregion

		/// <summary>
		/// Cache for the descriptors resolved from SimulationDescriptorReferences; null until first
		/// read.
		/// </summary>
		private SimulationDescriptor[] simulationDescriptors;

		#region Properties

		[XmlIgnore]
		public SimulationDescriptor[] SimulationDescriptors
		{
			get
			{
				// Resolved on first access; the field is passed by ref so the helper can store the
				// resolved array in it.
				return this.simulationDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.simulationDescriptors);
			}
		}

		#endregion

		#region Methods

		public bool ApplyEffects(Planet planet)
		{
			// If prerequisites fail, the planet is left untouched and false tells the caller this
			// set did not apply.
			if (!PrerequisiteHelper.CheckPrerequisites(planet, this))
			{
				return false;
			}

			// Existing content and the planet type descriptors are removed before the set's
			// descriptors are added, so the new ones replace the old type instead of stacking with
			// it.
			planet.RemoveContent(false);
			planet.RemoveDescriptorByType("PlanetType");
			planet.RemoveDescriptorByType("PlanetGameplayType");
			for (int index = 0; index < this.SimulationDescriptors.Length; index++)
			{
				planet.AddDescriptor(this.SimulationDescriptors[index], false);
			}

			return true;
		}

		public void PostDeserialization(DestroyPlanetFleetActionDefinition parent)
		{
			// A set with no references is only logged and not rejected; the parent's type and name
			// are read only when the parent is not null.
			if (this.SimulationDescriptorReferences == null)
			{
				Data.LogError("In {0} {1}, a DescriptorSet has no Descriptors!", new object[] { parent != null ? (object)parent.GetType() : null, parent != null ? (object)parent.Name : null });
			}
		}

		#endregion
	}
}
