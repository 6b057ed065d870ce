using System;
using System.Collections.Generic;

/// <summary>
/// Term that moves two empires, together with any alliances they belong to, into the relation state
/// named by its definition.
/// </summary>
public class DiplomaticTermDiplomaticRelationState : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermDiplomaticRelationState(DiplomaticTermDiplomaticRelationStateDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{ }

	protected DiplomaticTermDiplomaticRelationState()
	{ }

	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos)
	{
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Any two relation-state terms compare equal, whatever their destination states are.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		return (object)other is DiplomaticTermDiplomaticRelationState;
	}

	public override string ToString()
	{
		var diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		if (diplomaticTermDiplomaticRelationStateDefinition != null)
		{
			return string.Format("{0} DestinationState: {1}", base.ToString(), diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference);
		}
		return base.ToString();
	}

	/// <summary>
	/// Every member of the provider's alliance gets paired with every member of the receiver's
	/// alliance. An empire with no alliance counts as a group of one. For example, a two-member
	/// alliance against a lone receiver gives 2 pairs and 4 SetDiplomaticRelationState calls.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		this.ApplyAbilityChanges(diplomaticContract, diplomaticOption);
		var diplomaticTermDiplomaticRelationStateDefinition = this.Definition as DiplomaticTermDiplomaticRelationStateDefinition;
		Game.Assert(diplomaticTermDiplomaticRelationStateDefinition != null);
		Game.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		IAllianceRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
		Alliance alliance = service.FindAllianceOf(this.EmpireWhichProvides);
		Alliance alliance2 = service.FindAllianceOf(this.EmpireWhichReceives);
		// The lists are static and shared by all instances, so they are cleared here. This method
		// must not re-enter itself while the loops below run.
		Providers.Clear();
		Receivers.Clear();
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
		if (alliance2 != null)
		{
			foreach (AllianceEmpire allianceEmpire2 in alliance2)
			{
				Receivers.Add(allianceEmpire2.Empire);
			}
		}
		else
		{
			Receivers.Add(this.EmpireWhichReceives);
		}
		IDiplomaticWarRepositoryService service2 = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
		Game.AssertNotNull(service2);
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = service2 as IDiplomaticWarRepositoryControl;
		Game.AssertNotNull(diplomaticWarRepositoryControl);
		NotifiedEmpireCache.Clear();
		for (int i = 0; i < Providers.Count; i++)
		{
			IForeignAffairsManagement foreignAffairsManagement = Providers[i].GetAgency<DepartmentOfForeignAffairs>();
			for (int j = 0; j < Receivers.Count; j++)
			{
				IForeignAffairsManagement foreignAffairsManagement2 = Receivers[j].GetAgency<DepartmentOfForeignAffairs>();
				Empire empire = Providers[i];
				Empire empire2 = Receivers[j];
				// An empire is notified only on its first appearance in this call. On the provider
				// side the proposer is never notified.
				bool flag = !NotifiedEmpireCache.Contains(empire) && empire.Index != this.EmpireWhichProposes.Index;
				if (flag)
				{
					NotifiedEmpireCache.Add(empire);
				}
				// On the receiver side, the proposer is never notified either.
				bool flag2 = !NotifiedEmpireCache.Contains(empire2) && empire2.Index != this.EmpireWhichProposes.Index;
				if (flag2)
				{
					NotifiedEmpireCache.Add(empire2);
				}
				// Each pair is set in both directions, so both departments agree on the new state.
				foreignAffairsManagement.SetDiplomaticRelationState(empire2, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, flag, null);
				foreignAffairsManagement2.SetDiplomaticRelationState(empire, diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference, flag2, null);
				WarInstance warInstance;
				// Moving to any state other than war ends an open war between the pair. This runs
				// after the states have been set.
				if (diplomaticTermDiplomaticRelationStateDefinition.DiplomaticRelationStateReference != DiplomaticRelationState.Names.Major.War && service2.TryGetWarInstanceOpposingEmpires(empire, empire2, out warInstance))
				{
					diplomaticWarRepositoryControl.DestroyWarInstance(warInstance, true);
				}
			}
		}
	}

	private static readonly List<Empire> Providers = new List<Empire>();
	private static readonly List<Empire> Receivers = new List<Empire>();
	private static readonly List<Empire> NotifiedEmpireCache = new List<Empire>();
}
