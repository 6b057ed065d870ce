/*
 * Applies a declaration of war between two sides. Attackers are the proposer's whole alliance, or
 * only the provider when the proposer has no alliance; defenders are the receiver's alliance, or
 * only the receiver. When the proposer's alliance has more than one member and the registry sets a
 * positive renouncement duration, each other member gets an AllianceRenouncement that ends that
 * many turns from now. Every attacker-defender pair then gets the definition's state through
 * SetDiplomaticRelation, a war instance order is posted when a server controller exists, and any
 * listed properties are zeroed on each pair's diplomatic objects before both sides are refreshed.
 * The static notification cache is shared, so it is cleared at the start of each application.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DiplomaticTermDeclareWar : DiplomaticTerm, IDiplomaticTermManagement
{
    public DiplomaticTermDeclareWar(DiplomaticTermDeclareWarDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
    {
    }

    protected DiplomaticTermDeclareWar()
    {
    }

    public override bool Equals(DiplomaticTerm other)
    {
        return base.GetType() == other.GetType();
    }

    void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
    {
        DiplomaticTermDeclareWarDefinition definition = base.Definition as DiplomaticTermDeclareWarDefinition;
        Game.AssertNotNull(definition);
        IAllianceRepositoryService allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        List<Empire> attackers = new List<Empire>();
        List<Empire> defenders = new List<Empire>();
        // The attacking side is built from the proposer's alliance, including the proposer itself.
        Alliance alliance = allianceRepositoryService.FindAllianceOf(EmpireWhichProposes);
        if (alliance != null)
        {
            foreach (AllianceEmpire allianceEmpire in alliance)
            {
                attackers.Add(allianceEmpire.Empire);
            }
        }
        else
        {
            // With no proposer alliance, the provider alone forms the attacking side.
            attackers.Add(EmpireWhichProvides);
        }
        Alliance defenderAlliance = allianceRepositoryService.FindAllianceOf(EmpireWhichReceives);
        if (defenderAlliance != null)
        {
            foreach (AllianceEmpire defenderAllianceEmpire in defenderAlliance)
            {
                defenders.Add(defenderAllianceEmpire.Empire);
            }
        }
        else
        {
            defenders.Add(EmpireWhichReceives);
        }
        // A renouncement is recorded only when allies exist besides the proposer.
        if (alliance != null && alliance.EmpireCount > 1)
        {
            // A registry value of 0 or less, or a missing value (which defaults to 0), skips
            // renouncement.
            int renouncementDuration = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(DiplomaticTermDeclareWar.AllianceRenouncementRegistryKey, 0);
            if (renouncementDuration > 0)
            {
                IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
                Game.AssertNotNull(endTurnService);
                // Example: on turn 40 with a duration of 10, each renouncement ends on turn 50.
                int renouncementEndTurn = endTurnService.Turn + renouncementDuration;
                foreach (AllianceEmpire memberAllianceEmpire in alliance)
                {
                    Empire empire = memberAllianceEmpire.Empire;
                    if (empire != EmpireWhichProposes)
                    {
                        DepartmentOfForeignAffairs memberForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                        Game.AssertNotNull(memberForeignAffairs);
                        // Each renouncement names the proposer, the alliance GUID and the full
                        // defender list, and a new instance is created for every member.
                        AllianceRenouncement allianceRenouncement = new AllianceRenouncement(renouncementEndTurn, EmpireWhichProposes, alliance.GUID, defenders);
                        memberForeignAffairs.AddAllianceRenouncement(allianceRenouncement);
                    }
                }
            }
        }
        // Must be cleared before the pair loop, since SetDiplomaticRelation reads it to notify
        // each empire only once per declaration.
        NotifiedEmpireCache.Clear();
        // Every attacker is paired with every defender: 2 attackers and 3 defenders give 6 calls.
        for (int i = 0; i < attackers.Count; i++)
        {
            for (int j = 0; j < defenders.Count; j++)
            {
                this.SetDiplomaticRelation(attackers[i], defenders[j], definition.DiplomaticRelationStateReference);
            }
        }
        if (EmpireWhichProposes.PlayerControllers.Server != null)
        {
            OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance();
            for (int k = 0; k < attackers.Count; k++)
            {
                // The war order lists the same sides by empire index.
                orderCreateWarInstance.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(attackers[k].Index));
            }
            for (int l = 0; l < defenders.Count; l++)
            {
                orderCreateWarInstance.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(defenders[l].Index));
            }
            EmpireWhichProposes.PlayerControllers.Server.PostOrder(orderCreateWarInstance);
        }
        // A null list means there is nothing to reset, and the refresh calls are skipped too.
        if (definition.PropertiesToReset != null)
        {
            for (int m = 0; m < attackers.Count; m++)
            {
                Empire attacker = attackers[m];
                DepartmentOfForeignAffairs attackerForeignAffairs = attacker.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(attackerForeignAffairs);
                for (int n = 0; n < defenders.Count; n++)
                {
                    Empire defender = defenders[n];
                    DepartmentOfForeignAffairs defenderForeignAffairs = defender.GetAgency<DepartmentOfForeignAffairs>();
                    Game.AssertNotNull(defenderForeignAffairs);
                    // Each side's object describing the other, looked up by the other empire's
                    // index.
                    SimulationObjectWrapper attackerDiplomaticObject = attackerForeignAffairs.GetDiplomaticEmpireSimulationObject(defender.Index);
                    SimulationObjectWrapper defenderDiplomaticObject = defenderForeignAffairs.GetDiplomaticEmpireSimulationObject(attacker.Index);
                    for (int propertyIndex = 0; propertyIndex < definition.PropertiesToReset.Length; propertyIndex++)
                    {
                        StaticString key = definition.PropertiesToReset[propertyIndex];
                        // Each listed property's base value is set to 0 on both objects, e.g. a
                        // value of 25 becomes 0 for this pair.
                        attackerDiplomaticObject.SetPropertyBaseValue(key, 0f);
                        defenderDiplomaticObject.SetPropertyBaseValue(key, 0f);
                    }
                }
                // Each attacker is refreshed once, after all of its defender pairs have been
                // reset.
                attacker.Refresh(false);
            }
            // Defenders are refreshed only after all attackers are done, once each even when they
            // appear in several pairs.
            for (int defenderIndex = 0; defenderIndex < defenders.Count; defenderIndex++)
            {
                Empire refreshedDefender = defenders[defenderIndex];
                refreshedDefender.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Sets the war state both ways between two empires with the proposer as instigator, then
    /// resets diplomatic pressure each way.
    /// </summary>
    private void SetDiplomaticRelation(Empire empire, Empire otherEmpire, StaticString diplomaticRelationName)
    {
        DepartmentOfForeignAffairs foreignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        DepartmentOfForeignAffairs otherForeignAffairs = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.Assert(foreignAffairs != null && otherForeignAffairs != null);
        // An empire is notified only on the first pair it appears in; the proposer is never
        // notified as the first side, and the receiver is never notified as the second.
        bool notifyOtherEmpire = !NotifiedEmpireCache.Contains(empire) && empire.Index != EmpireWhichProposes.Index;
        if (notifyOtherEmpire)
        {
            NotifiedEmpireCache.Add(empire);
        }
        bool notifyOpponent = !NotifiedEmpireCache.Contains(otherEmpire) && otherEmpire.Index != EmpireWhichReceives.Index;
        if (notifyOpponent)
        {
            NotifiedEmpireCache.Add(otherEmpire);
        }
        foreignAffairs.SetDiplomaticRelationState(otherEmpire, diplomaticRelationName, notifyOtherEmpire, EmpireWhichProposes);
        otherForeignAffairs.SetDiplomaticRelationState(empire, diplomaticRelationName, notifyOpponent, EmpireWhichProposes);
        foreignAffairs.ResetDiplomaticPressureValueTowardEmpire(otherEmpire);
        otherForeignAffairs.ResetDiplomaticPressureValueTowardEmpire(empire);
    }

    /// <summary>
    /// Static, so it is shared by every instance and persists between declarations until the next
    /// Clear.
    /// </summary>
    private static readonly List<Empire> NotifiedEmpireCache = new List<Empire>();

    private static readonly StaticString AllianceRenouncementRegistryKey = (StaticString)"Gameplay/Diplomacy/Alliance/RenouncementTurnDuration";
}
