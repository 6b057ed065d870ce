/*
 * Ownership state of one constellation. It reports whether the constellation has an owner and
 * whether a given empire owns it, the most expanded empire, colony counts per empire and the
 * ownership threshold. It also gives a localized owner label with its color, colony bonus
 * descriptors and effect descriptions, and raises events when the owner changes or the status is
 * disposed.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IConstellationOwnershipStatus
{
	event Action OnOwnerChanged;

	event Action OnDisposed;

	Constellation Constellation { get; }

	SimulationDescriptor[] ColonyBonusSimulationDescriptors { get; }

	bool HasOwner();

	bool IsOwnedBy(Empire empire);

	Empire GetMostExpandedEmpire();

	int GetColoniesCount(Empire empire);

	int GetOwnershipThreshold();

	/// <summary>
	/// Returns the owner's localized text and hands back its display color through the out
	/// parameter.
	/// </summary>
	string GetLocalizedOwner(out Color color);

	List<EffectDescription> GetEffectsDescription();
}
