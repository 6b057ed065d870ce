/*
 * Moves the choosing empire's fleets out of space that the other empire influences. ApplyEffect
 * goes through the fleets and skips several kinds: automated and privateering fleets, fleets
 * already at one of the empire's own star systems, and fleets that fail the XML-loaded
 * prerequisites or meta prerequisites. For each remaining fleet it picks a destination: the
 * nearest colonized system, else the first visible node outside that influence found by
 * breadth-first search, else the home system. It then cancels the fleet's actions and teleports
 * it. IsValid runs similar filters but no prerequisites, and fails when a fleet that would be
 * moved is in an encounter. The search queue, visited list and prerequisite context are instance
 * fields reused for every fleet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Xna.Simulation;

public class ContextualDiplomaticTermEffect_RemoveFleetsFromInfluence : ContextualDiplomaticTermEffect, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
	/// <summary>
	/// Each XML element name maps to one prerequisite type; the array is returned unchanged by
	/// Prerequisites.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName="PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName="InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName="TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites
	{
		get;
		set;
	}

	[XmlIgnore]
	public virtual Prerequisite[] Prerequisites
	{
		get 
		{ 
			return XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Checked together with Prerequisites for each fleet in ApplyEffect, where this object is
	/// passed as both the prerequisite and the meta prerequisite provider.
	/// </summary>
	[XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
	public MetaPrerequisite[] MetaPrerequisites
	{
		get;
		set;
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		effectDescriptions.Add(this.effectDescription);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfDefense departmentOfDefense = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		DepartmentOfLabour departmentOfLabour = empireWithChoice.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		Game.AssertNotNull(positioningService);
		// Each fleet is handled on its own; any skip or failed search moves on to the next fleet
		// without touching the others.
		for (var i = 0; i < departmentOfDefense.Fleets.Count; i++) {
			Fleet fleet = departmentOfDefense.Fleets[i];
			if (fleet.IsAutomated) {
				continue;
			}
			// Cannot carry out privateering while diplo pressure is being applied
			if (fleet.IsPrivateering) {
				continue;
			}
			// A fleet in an encounter is only logged and left where it is; IsValid reports this
			// case as a failure.
			if (fleet.IsInEncounter) {
				Game.LogWarning("Failed to move {0}: Fleet is in encounter.", new object[] {
					fleet
				});
			} else if (!(fleet.SystemWhichInfluences == null) && fleet.SystemWhichInfluences.Empire == otherEmpire) {
				// Only fleets inside the other empire's influence go further. Their next valid
				// node is both the start of the search and the position tested against the
				// empire's own star systems.
				if (!fleet.Position.NextValidNodePosition.IsValid) {
					Game.LogError("Failed to move {0}: position is not valid.", new object[] {
						fleet
					});
				} else {
					// If fleet is already inside star system kept, we don't need to move it
					if (departmentOfTheInterior.GetStarSystem(fleet.Position.NextValidNodePosition, false) != null) {
						continue;
					}
					// The shared context is pointed at this fleet, and its interpreter context is
					// emptied before the fleet is registered. Without this, values from the
					// previous fleet would still be present during this check.
					this.prerequisiteContext.SimulationObject = fleet.SimulationObject;
					this.prerequisiteContext.InterpreterContext.Clear();
					this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, fleet.SimulationObject);
					if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, this, this)) {
						continue;
					}
					NodePosition targetSystem = NodePosition.Invalid;
					// Nearest colonized system by straight galaxy distance; strict less-than keeps
					// the first one on ties. For example, distances 5, 3, 3 pick the second
					// system. Influence is not tested for this choice.
					if (departmentOfTheInterior.ColonizedStarSystems.Count > 0) {
						float closestDistance = float.MaxValue;
						for (int systemIndex = 0; systemIndex < departmentOfTheInterior.ColonizedStarSystems.Count; systemIndex++) {
							ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[systemIndex];
							float distance = GalaxyPosition.Distance(fleet.GalaxyPosition, colonizedStarSystem.GalaxyPosition);
							if (distance < closestDistance) {
								targetSystem = colonizedStarSystem.NodePosition;
								closestDistance = distance;
							}
						}
					}
					if (!targetSystem.IsValid) {
						// Breadth-first search from the fleet's node. Only visible nodes (Known
						// or better) that are still under the other empire's influence are
						// expanded. The first one outside that influence becomes the target, which
						// also ends the while loop.
						GameNode gameNode = positioningService.GetGameNode(fleet.Position.NextValidNodePosition);
						// The start node is marked visited before the loop, so it is never queued
						// again through a neighbour.
						this.gameNodeQueue.Enqueue(gameNode);
						this.testedGameNodes.Add(gameNode.NodePosition);
						while (!targetSystem.IsValid && this.gameNodeQueue.Count > 0) {
							GameNode node = this.gameNodeQueue.Dequeue();
							IEnumerable<GameNode> neighbours = node.GetNeighbours(empireWithChoice);
							foreach (GameNode neighbour in neighbours) {
								if (!this.testedGameNodes.Contains(neighbour.NodePosition) && !neighbour.Visibility.IsInvisible(empireWithChoice)) {
									if (neighbour.Visibility[empireWithChoice] >= EntityVisibility.Layer.Known) {
										// Neighbours that are invisible or below Known are neither
										// accepted nor expanded, so the search never crosses
										// unexplored space.
										if (neighbour.SystemWhichInfluences == null || neighbour.SystemWhichInfluences.Empire != otherEmpire) {
											targetSystem = neighbour.NodePosition;
											break;
										}
										this.gameNodeQueue.Enqueue(neighbour);
										this.testedGameNodes.Add(neighbour.NodePosition);
									}
								}
							}
						}
						// Both collections are fields reused by the next fleet. When a target is
						// found early, nodes are still queued and must be dropped here.
						this.gameNodeQueue.Clear();
						this.testedGameNodes.Clear();
					}
					// This last fallback is reached only when the empire has no colonized systems
					// and the search found no node outside the influence.
					if (!targetSystem.IsValid && departmentOfTheInterior.HomeSystemNode != null) {
						targetSystem = departmentOfTheInterior.HomeSystemNode.NodePosition;
					}
					if (!targetSystem.IsValid) {
						Game.LogWarning("Failed to find a destination for {0}. It will not be moved.", new object[] {
							fleet
						});
					} else {
						// Every action whose initiator is this fleet is cancelled, not just
						// movement, before the destroyed check and the teleport.
						Game.AssertNotNull(targetSystem);
						// We need to cancel movement action...
						departmentOfLabour.ClientCancelActions((EntityAction match) => match.Initiator == fleet);
						// Sanity check
						if (fleet.Destroyed) {
							// The fleet is rechecked after the cancellation and is skipped, not
							// teleported, if it is destroyed.
							continue;
						}		
						fleet.Teleport(targetSystem);
					}
				}
			}
		}
	}

	/// <summary>
	/// Fails with OneOrMoreFleetsAreInEncounter at the first fleet that passes the filters and is
	/// in an encounter. Here the encounter test comes last, so an engaged fleet outside the
	/// influence, or already at an own system, does not fail.
	/// </summary>
	public override bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos)
	{
		if (!base.IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos))
		{
			return false;
		}
		DepartmentOfDefense departmentOfDefense = empireWithChoice.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		DepartmentOfTheInterior departmentOfTheInterior = empireWithChoice.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(departmentOfTheInterior);
		for (var i = 0; i < departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = departmentOfDefense.Fleets[i];
			if (fleet.IsAutomated)
			{
				continue;
			}
			// Cannot carry out privateering while diplo pressure is applied
			if (fleet.IsPrivateering)
			{
				continue;
			}
			// Fleets with no influencing system, or influenced by anyone but the other empire,
			// need no move and cannot block the term.
			ColonizedStarSystem systemWhichInfluences = departmentOfDefense.Fleets[i].SystemWhichInfluences;
			if (systemWhichInfluences == null || systemWhichInfluences.Empire != otherEmpire)
			{
				continue;
			}
			if (departmentOfTheInterior.GetStarSystem(fleet.Position.NextValidNodePosition, false) != null)
			{
				continue;
			}
			if (!fleet.IsInEncounter)
			{
				continue;
			}
			FailureInfo.Add(FailureFlags.OneOrMoreFleetsAreInEncounter, failureInfos);
			return false;
		}
		return true;
	}

	private StaticString effectDescription = "%ContextualDiplomacyRemoveFleetsFromInfluenceEffectTitle";

	/// <summary>
	/// These are shared across fleets and calls. ApplyEffect empties both after each search, so
	/// they are empty between searches.
	/// </summary>
	private Queue<GameNode> gameNodeQueue = new Queue<GameNode>();

	private List<NodePosition> testedGameNodes = new List<NodePosition>();

	/// <summary>
	/// Reused for every prerequisite check; ApplyEffect resets its simulation object and
	/// interpreter context for each fleet.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
}
