using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Sets both sides, allies included, to the definition's relation state. It then posts a war
/// instance and zeroes the listed diplomatic properties between every attacker and defender.
/// </summary>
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
        IAllianceRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        List<Empire> list = new List<Empire>();
        List<Empire> list2 = new List<Empire>();
        // The attacker side is every member of the proposer's alliance, proposer included; without
        // an alliance it is the provider alone.
        Alliance alliance = service.FindAllianceOf(EmpireWhichProposes);
        if (alliance != null)
        {
            foreach (AllianceEmpire allianceEmpire in alliance)
            {
                list.Add(allianceEmpire.Empire);
            }
        }
        else
        {
            list.Add(EmpireWhichProvides);
        }
        // The defender side is every member of the receiver's alliance, or the receiver alone.
        Alliance alliance2 = service.FindAllianceOf(EmpireWhichReceives);
        if (alliance2 != null)
        {
            foreach (AllianceEmpire allianceEmpire2 in alliance2)
            {
                list2.Add(allianceEmpire2.Empire);
            }
        }
        else
        {
            list2.Add(EmpireWhichReceives);
        }
        // Each other member of a multi-empire attacker alliance gets a renouncement ending the
        // registry's number of turns from now. Example: turn 20 with value 5 gives turn 25. A
        // value of 0 or less, or a missing key, adds none.
        if (alliance != null && alliance.EmpireCount > 1)
        {
            int num = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(DiplomaticTermDeclareWar.AllianceRenouncementRegistryKey, 0);
            if (num > 0)
            {
                IEndTurnService service2 = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
                Game.AssertNotNull(service2);
                int num2 = service2.Turn + num;
                foreach (AllianceEmpire allianceEmpire3 in alliance)
                {
                    Empire empire = allianceEmpire3.Empire;
                    if (empire != EmpireWhichProposes)
                    {
                        DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
                        Game.AssertNotNull(agency);
                        AllianceRenouncement allianceRenouncement = new AllianceRenouncement(num2, EmpireWhichProposes, alliance.GUID, list2);
                        agency.AddAllianceRenouncement(allianceRenouncement);
                    }
                }
            }
        }
        // The cache is static and shared by all instances, so it is cleared before each
        // declaration to notify each empire at most once.
        NotifiedEmpireCache.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            for (int j = 0; j < list2.Count; j++)
            {
                this.SetDiplomaticRelation(list[i], list2[j], definition.DiplomaticRelationStateReference);
            }
        }
        // The war instance is created only through the server order, posted only when the proposer
        // has a server controller.
        if (EmpireWhichProposes.PlayerControllers.Server != null)
        {
            OrderCreateWarInstance orderCreateWarInstance = new OrderCreateWarInstance();
            for (int k = 0; k < list.Count; k++)
            {
                orderCreateWarInstance.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(list[k].Index));
            }
            for (int l = 0; l < list2.Count; l++)
            {
                orderCreateWarInstance.DefenderEmpireDescriptors.Add(new WarEmpireDescriptor(list2[l].Index));
            }
            EmpireWhichProposes.PlayerControllers.Server.PostOrder(orderCreateWarInstance);
        }
        // Listed properties are zeroed in both directions for every attacker-defender pair. Each
        // attacker is refreshed after its pairs, and defenders once all pairs are done.
        if (definition.PropertiesToReset != null)
        {
            for (int m = 0; m < list.Count; m++)
            {
                Empire empire2 = list[m];
                DepartmentOfForeignAffairs agency2 = empire2.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(agency2);
                for (int n = 0; n < list2.Count; n++)
                {
                    Empire empire3 = list2[n];
                    DepartmentOfForeignAffairs agency3 = empire3.GetAgency<DepartmentOfForeignAffairs>();
                    Game.AssertNotNull(agency3);
                    // Each empire holds its own simulation object for the other, looked up by the
                    // other's Index.
                    SimulationObjectWrapper diplomaticEmpireSimulationObject = agency2.GetDiplomaticEmpireSimulationObject(empire3.Index);
                    SimulationObjectWrapper diplomaticEmpireSimulationObject2 = agency3.GetDiplomaticEmpireSimulationObject(empire2.Index);
                    for (int num3 = 0; num3 < definition.PropertiesToReset.Length; num3++)
                    {
                        StaticString key = definition.PropertiesToReset[num3];
                        diplomaticEmpireSimulationObject.SetPropertyBaseValue(key, 0f);
                        diplomaticEmpireSimulationObject2.SetPropertyBaseValue(key, 0f);
                    }
                }
                empire2.Refresh(false);
            }
            for (int num4 = 0; num4 < list2.Count; num4++)
            {
                Empire empire4 = list2[num4];
                empire4.Refresh(false);
            }
        }
    }

    private void SetDiplomaticRelation(Empire empire, Empire otherEmpire, StaticString diplomaticRelationName)
    {
        DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
        DepartmentOfForeignAffairs agency2 = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.Assert(agency != null && agency2 != null);
        // Each side's relation change is flagged for notification only the first time that empire
        // appears. The proposer is never flagged on the attacker side, and the receiver never on
        // the defender side.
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
        agency.SetDiplomaticRelationState(otherEmpire, diplomaticRelationName, notifyOtherEmpire, EmpireWhichProposes);
        agency2.SetDiplomaticRelationState(empire, diplomaticRelationName, notifyOpponent, EmpireWhichProposes);
        // Diplomatic pressure is reset in both directions for every pair.
        agency.ResetDiplomaticPressureValueTowardEmpire(otherEmpire);
        agency2.ResetDiplomaticPressureValueTowardEmpire(empire);
    }

    private static readonly List<Empire> NotifiedEmpireCache = new List<Empire>();

    private static readonly StaticString AllianceRenouncementRegistryKey = (StaticString)"Gameplay/Diplomacy/Alliance/RenouncementTurnDuration";
}
