/*
 * A term that sets a diplomatic relation state between two sides, where each side is widened to
 * the alliance found for its empire, if there is one. For every provider and receiver pair, the
 * state is set in both directions, and an existing war between the pair is ended unless the new
 * state is War. Three static lists are reused as scratch space by every instance, and each call to
 * ApplyEffects clears them before it fills them.
 */
using System;
using System.Collections.Generic;

public class DiplomaticTermDiplomaticRelationState : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermDiplomaticRelationState(DiplomaticTermDiplomaticRelationStateDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{ }

	protected DiplomaticTermDiplomaticRelationState()
	{ }

	/// <summary>
	/// Adds no rule of its own, so the result is always the result of the base check.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
	{
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Equality depends on type only: two relation-state terms are equal whatever their target
	/// state or empires. A null argument gives false.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		return other is DiplomaticTermDiplomaticRelationState;
	}

	/// <summary>
	/// Appends the target state only when the definition really is a relation-state definition.
	/// </summary>
	public override string ToString()
	{
		var diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		if (diplomaticTermDiplomaticRelationStateDefinition != null)
		{
			return string.Format("{0} DestinationState: {1}", base.ToString(), diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference);
		}
		return base.ToString();
	}

	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		this.ApplyAbilityChanges(diplomaticContract, diplomaticOption);
		var diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		Game.Assert(diplomaticTermDiplomaticRelationStateDefinition != null);
		Game.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		Alliance alliance = allianceRepositoryService.FindAllianceOf(this.EmpireWhichProvides);
		Alliance receiverAlliance = allianceRepositoryService.FindAllianceOf(this.EmpireWhichReceives);
		// The lists are static and shared, so stale entries from an earlier call must be cleared
		// before the new sides are built.
		Providers.Clear();
		Receivers.Clear();
		// With an alliance, every member of the alliance found for the provider acts as a
		// provider. Without one, only EmpireWhichProvides does.
		if (alliance != null)
		{
			foreach (AllianceEmpire allianceEmpire in alliance)
			{
				Providers.Add(allianceEmpire.Empire);
			}
		}
		else
		{
			Providers.Add(this.EmpireWhichProvides);
		}
		if (receiverAlliance != null)
		{
			foreach (AllianceEmpire receiverAllianceEmpire in receiverAlliance)
			{
				Receivers.Add(receiverAllianceEmpire.Empire);
			}
		}
		else
		{
			Receivers.Add(this.EmpireWhichReceives);
		}
		IDiplomaticWarRepositoryService warRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
		Game.AssertNotNull(warRepositoryService);
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = warRepositoryService as IDiplomaticWarRepositoryControl;
		Game.AssertNotNull(diplomaticWarRepositoryControl);
		// The cache makes sure each empire is flagged for notification at most once across all the
		// pairs. For example, with providers {A, B}, receiver {C} and proposer A: the pair (A, C)
		// notifies only C, because A is the proposer, and the pair (B, C) notifies only B, because
		// C is already in the cache.
		NotifiedEmpireCache.Clear();
		for (int i = 0; i < Providers.Count; i++)
		{
			IForeignAffairsManagement foreignAffairsManagement = Providers[i].GetAgency<DepartmentOfForeignAffairs>();
			for (int j = 0; j < Receivers.Count; j++)
			{
				IForeignAffairsManagement receiverForeignAffairs = Receivers[j].GetAgency<DepartmentOfForeignAffairs>();
				Empire provider = Providers[i];
				Empire receiver = Receivers[j];
				// The proposer is never notified on the provider side.
				bool notifyProvider = !NotifiedEmpireCache.Contains(provider) && provider.Index != this.EmpireWhichProposes.Index;
				if (notifyProvider)
				{
					NotifiedEmpireCache.Add(provider);
				}
				// On the receiver side, the proposer is never notified either.
				bool notifyReceiver = !NotifiedEmpireCache.Contains(receiver) && receiver.Index != this.EmpireWhichProposes.Index;
				if (notifyReceiver)
				{
					NotifiedEmpireCache.Add(receiver);
				}
				// Setting the state in both departments lets each side record the same state
				// toward the other.
				foreignAffairsManagement.SetDiplomaticRelationState(receiver, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, notifyProvider, null);
				receiverForeignAffairs.SetDiplomaticRelationState(provider, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, notifyReceiver, null);
				WarInstance warInstance;
				// A pair that stays at war keeps its war instance; any other state destroys an
				// existing war between the two empires.
				if (diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference != DiplomaticRelationState.Names.Major.War && warRepositoryService.TryGetWarInstanceOpposingEmpires(provider, receiver, out warInstance))
				{
					diplomaticWarRepositoryControl.DestroyWarInstance(warInstance, true);
				}
			}
		}
	}

	/// <summary>
	/// These lists are static scratch storage shared by all instances, and each ApplyEffects call
	/// refills them.
	/// </summary>
	private static readonly List<Empire> Providers = new List<Empire>();
	private static readonly List<Empire> Receivers = new List<Empire>();
	private static readonly List<Empire> NotifiedEmpireCache = new List<Empire>();
}
