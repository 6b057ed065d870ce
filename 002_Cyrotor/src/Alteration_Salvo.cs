/*
 * Turns salvo and attack-preparation events on a weapon module into timed shoot orders for its
 * turrets. Ignite binds the entity as the weapon. CreateSalvo asks the salvo alteration service to
 * create the salvo, which also yields the AoE inflictor count per turret. When the target is
 * itself a salvo or a module, CreateSalvo notifies that target instead of queueing turret orders.
 * PrepareAttack builds a zero-projectile alignment order timed just before the preparation ends.
 * When an order is due, each turret on the active line of sight receives TurretShootOrders
 * staggered by turret index, and the weapon's current line of sight is updated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class Alteration_Salvo : Alteration
{

	#region static fields
	
	/// <summary>
	/// Stagger factors for successive turrets. The static constructor overwrites the standard min
	/// and max pair from the runtime registry.
	/// </summary>
	static float turretsShootingDelayFactorMin = 0.5f;
	static float turretsShootingDelayFactorMax = 0.5f;
    /// <summary>
    /// Stagger between fake targets of a flotilla. The static constructor does not touch this pair,
    /// so it keeps these values.
    /// </summary>
    static float turretsAOEShootingDelayFactorMin = 0.2f;
    static float turretsAOEShootingDelayFactorMax = 0.2f;

    /// <summary>
    /// Runs once before the class is first used, so every instance shares the registry values.
    /// </summary>
    static Alteration_Salvo()
    {
		turretsShootingDelayFactorMin = Runtime.Registry.GetValue<float>("Gameplay/Encounter/Realization/MultipleTurretsShootingDelayFactorMin");
        turretsShootingDelayFactorMax = Runtime.Registry.GetValue<float>("Gameplay/Encounter/Realization/MultipleTurretsShootingDelayFactorMax");
    }

	#endregion

    /// <summary>
    /// Assigned in Ignite from Entity and read by every order built in HandleEvent.
    /// </summary>
    public GalaxyEncounterModule_Weapon Weapon { get; private set; }

    #region IAlteration

    public override IEnumerator Ignite(AlterationController alterationController)
    {
        yield return base.Ignite(alterationController);
        this.Weapon = Entity as GalaxyEncounterModule_Weapon;
        Encounter.AssertNotNull(this.Weapon);
    }

    public override EventResponse HandleEvent(StaticString eventName, params object[] parameters)
    {
        // Defaults leave hasSalvoOrder false, so events other than CreateSalvo and PrepareAttack
        // reach the Pass return with nothing queued.
        int projectilesCount = 0;
        float startTime = 0f;
        float startTimeEnd = 0f;
        float hitTime = 0f;
        float hitTimeEnd = 0f;
        int turretSalvoBehaviour = 0;
        int salvoAoEInflictorsCountPerTurret = 0;
        IGalaxyEncounterEntity target = null;
        IGalaxyEncounterEntity subTarget = null;
        IGalaxyEncounterSalvoAlterationService salvoAlterationService = null;
        bool missTarget = false;
        bool hasSalvoOrder = false;
        int activeLineOfSightIndex = -1;

        if (eventName == global::AlterationController.Events.CreateSalvo)
        {
            // With fewer than three parameters hasSalvoOrder stays false and nothing is queued.
            if (parameters.Length >= 3)
            {
                target = parameters[0] as IGalaxyEncounterEntity;
                Encounter.AssertNotNull(target);
                subTarget = parameters[1] as IGalaxyEncounterEntity;
                Encounter.AssertNotNull(subTarget);
                EncounterReportInstruction_CreateSalvo instructionCreateSalvo = parameters[2] as EncounterReportInstruction_CreateSalvo;
                Encounter.AssertNotNull(instructionCreateSalvo);

                double salvoStartTime = instructionCreateSalvo.StartTime;
                double shootingDuration = instructionCreateSalvo.ShootingDuration;
                double salvoHitTime = instructionCreateSalvo.HitTime;

                missTarget = instructionCreateSalvo.Miss;
                projectilesCount = instructionCreateSalvo.ProjectilesCount;
                startTime = (float)salvoStartTime;
                startTimeEnd = startTime + (float)shootingDuration;
                hitTime = (float)salvoHitTime;
                // Shooting and hit windows share one duration, e.g. start 10.0, duration 1.5 and
                // hit 12.0 give shooting from 10.0 to 11.5 and hits from 12.0 to 13.5.
                hitTimeEnd = hitTime + (float)shootingDuration;

                if (salvoAlterationService == null)
                {
                    salvoAlterationService = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
                }

                // The returned count is handed unchanged to every shoot order built below.
                salvoAoEInflictorsCountPerTurret = salvoAlterationService.CreateSalvo(instructionCreateSalvo.SalvoEncounterGUID);

                hasSalvoOrder = true;

                activeLineOfSightIndex = instructionCreateSalvo.LineOfSightIndex;

                //-----------------------------------------------------------------//

                bool newPlanB = false;

                // A GUID mismatch on target or sub-target is logged and skips the salvo-or-module
                // hand-off below. hasSalvoOrder then stays true, so turret orders are still
                // issued.
                if (target != null && target.EncounterEntityGUID != instructionCreateSalvo.TargetEncounterGUID)
                {
                    newPlanB = true;
                    Diagnostics.LogWarning("Strange things happening target.EncounterEntityGUID != instructionCreateSalvo.TargetEncounterGUID {0} != {1}", target.EncounterEntityGUID, instructionCreateSalvo.TargetEncounterGUID);
                }

                if (subTarget != null && subTarget.EncounterEntityGUID != instructionCreateSalvo.SubTargetEncounterGUID)
                {
                    newPlanB = true;
                    Diagnostics.LogWarning("Strange things happening subTarget.EncounterEntityGUID != instructionCreateSalvo.SubTargetEncounterGUID {0} != {1}", subTarget.EncounterEntityGUID, instructionCreateSalvo.SubTargetEncounterGUID);
                }

                if (!newPlanB)
                {
                    // Salvo and module targets get no turret orders; instead the target itself is
                    // told it is being attacked.
                    if (instructionCreateSalvo.TargetType == EncounterEntityType.Salvo || instructionCreateSalvo.TargetType == EncounterEntityType.Module)
                    {
                        hasSalvoOrder = false;

                        if (instructionCreateSalvo.TargetType == EncounterEntityType.Salvo)
                        {
                            GalaxyEncounterSalvo salvoTarget = target as GalaxyEncounterSalvo;
                            if (salvoTarget != null)
                            {
                                // Passes the instruction's double times, not the float copies made
                                // above.
                                salvoTarget.OnBeeingAttacked(instructionCreateSalvo.TargetEncounterGUID,
                                                            instructionCreateSalvo.SalvoEncounterGUID,
                                                            Weapon.GalaxyWeaponDefinition,
                                                            instructionCreateSalvo.HitTime,
                                                            instructionCreateSalvo.ShootingDuration);
                            }
                        }
                        else
                        {
                            GalaxyEncounterModule_Squadron moduleTarget = target as GalaxyEncounterModule_Squadron;
                            moduleTarget.OnBeingAttacked(this.Weapon.GalaxyWeaponDefinition);
                        }
                    }
                }
            }
        }

        else if (eventName == global::AlterationController.Events.PrepareAttack)
        {
            if (parameters.Length >= 3)
            {
                target = parameters[0] as IGalaxyEncounterEntity;
                Encounter.AssertNotNull(target);
                subTarget = parameters[1] as IGalaxyEncounterEntity;
                Encounter.AssertNotNull(target);
                EncounterReportInstruction_PrepareAttack instructionPrepareAttack = parameters[2] as EncounterReportInstruction_PrepareAttack;
                Encounter.AssertNotNull(instructionPrepareAttack);

                projectilesCount = 0;
                // The start is pinned 0.01 before the preparation ends, e.g. start 5.0 and
                // preparation 2.0 give 6.99. Start equals start end, and hit equals hit end.
                startTime = (float)(instructionPrepareAttack.StartTime + instructionPrepareAttack.PreparationDuration - 1e-2f);
                startTimeEnd = startTime;
                hitTime = (float)instructionPrepareAttack.HitTime;
                hitTimeEnd = hitTime;
                // These two flags are the whole behaviour for PrepareAttack; missTarget stays
                // false on this path.
                turretSalvoBehaviour = TurretShootOrder.FlagAlignAtEnd | TurretShootOrder.FlagPlayAlignmentSound;
                
                // Same exclusion as CreateSalvo: salvo and module targets get no turret orders.
                if (target.Type != EncounterEntityType.Salvo && target.Type != EncounterEntityType.Module)
                {
                    hasSalvoOrder = true;
                }

                activeLineOfSightIndex = instructionPrepareAttack.LineOfSightIndex;
            }
        } 

        if (hasSalvoOrder)
        {
            // One pair of random offset vectors, each component in [0, 1], is drawn per event and
            // shared by every order.
            Vector3 startTimeOffsetRange = new Vector3(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f));
            Vector3 hitTimeOffsetRange   = new Vector3(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f));
            List<GalaxyModuleTurret> turrets = this.Weapon.GetTurretsByLineOfSightIndex(activeLineOfSightIndex);

            // A null turret list skips queueing, but the line of sight is still recorded below.
            if (turrets != null)
            {
                int turretsCount = turrets.Count;
                // Total groups across the weapon, e.g. 3 turrets with 4 projectiles give 12. The
                // total goes into each order with its turret index.
                int turretGroupsCount = turretsCount * projectilesCount;

                if (missTarget)
                {
                    // A miss adds both the ignore-shield and miss flags, and the orders in this
                    // loop and the PrepareAttack flotilla loop carry a miss value of 1.
                    turretSalvoBehaviour |= TurretShootOrder.FlagIgnoreShield | TurretShootOrder.FlagMissTarget;
                }

                // Ship targets get one order per turret. Every order aims at one section visual,
                // drawn once for the whole event; a sub-target that is not a ship section leaves
                // the visual null.
                if (target is GalaxyEncounterShip)
                {
                    IGalaxyModuleSection subTargetVisual = null;

                    if (subTarget is GalaxyEncounterShipSection)
                    {
                        GalaxyEncounterShipSection subTargetEncounterModule = subTarget as GalaxyEncounterShipSection;
                        subTargetVisual = subTargetEncounterModule.GetRandomSectionVisual();
                    }
					
                    for (int turretIndex = 0; turretIndex < turretsCount; ++turretIndex)
                    {
						float turretsShootingDelayFactor =	UnityEngine.Random.Range(turretsShootingDelayFactorMin, turretsShootingDelayFactorMax);
						// When min and max are equal the factor is fixed and the delay grows with
						// turret index, e.g. shooting duration 1.0 and factor 0.5 give delays 0,
						// 0.5 and 1.0 s for turrets 0 to 2.
						float shootingDelay = turretIndex * (float)this.Weapon.EncounterModule.GetPropertyValue( SimulationProperties.ShipModule_Weapon.ShootingDuration ) * turretsShootingDelayFactor;

                        // shot order
                        TurretShootOrder turretShootOrder = new TurretShootOrder(target, subTargetVisual, this.Weapon.GalaxyWeaponDefinition,
                                                                                 startTime + shootingDelay, startTimeOffsetRange,
                                                                                 hitTime + shootingDelay, startTimeEnd + shootingDelay, hitTimeOffsetRange, hitTimeEnd + shootingDelay,
                                                                                 projectilesCount, missTarget ? 1.0f : 0.0f, turretSalvoBehaviour,
                                                                                 salvoAoEInflictorsCountPerTurret, turretGroupsCount, turretIndex);
                        turrets[turretIndex].AddTurretShootOrder(turretShootOrder);
                    }
                }
                else if (target is GalaxyEncounterFlotilla)
                {
                    GalaxyEncounterFlotilla targetFlotilla = (GalaxyEncounterFlotilla)target;

                    // During PrepareAttack only the flotilla's first fake target is aimed at; if
                    // it is null no orders are queued.
                    if (eventName == global::AlterationController.Events.PrepareAttack)
                    {
                        IGalaxyTarget encounterEntity = targetFlotilla.GetFirstFakeTarget();

                        if (encounterEntity != null)
                        {
                            for (int turretIndex = 0; turretIndex < turretsCount; ++turretIndex)
                            {
                                float turretsShootingDelayFactor = UnityEngine.Random.Range(turretsShootingDelayFactorMin, turretsShootingDelayFactorMax);
                                float shootingDelay              = turretIndex * (float)this.Weapon.EncounterModule.GetPropertyValue(SimulationProperties.ShipModule_Weapon.ShootingDuration) * turretsShootingDelayFactor;

                                TurretShootOrder turretShootOrder = new TurretShootOrder(encounterEntity, (IGalaxyModuleSection)null, Weapon.GalaxyWeaponDefinition,
                                                                                         startTime + shootingDelay, startTimeOffsetRange, 
                                                                                         hitTime + shootingDelay, startTimeEnd + shootingDelay, hitTimeOffsetRange, hitTimeEnd + shootingDelay,
                                                                                         projectilesCount, missTarget ? 1.0f : 0.0f, turretSalvoBehaviour, 
                                                                                         salvoAoEInflictorsCountPerTurret, turretGroupsCount, turretIndex);
                                turrets[turretIndex].AddTurretShootOrder(turretShootOrder);
                            }
                        }
                    }
                    else
                    {
                        // For CreateSalvo, each turret gets one order per non-null fake target.
                        // These orders carry turret index 0, no behaviour flags and a miss value
                        // of 0.
                        for (int turretIndex = 0; turretIndex < turretsCount; ++turretIndex)
                        {
						    float turretsShootingDelayFactor = UnityEngine.Random.Range(turretsShootingDelayFactorMin, turretsShootingDelayFactorMax);
						    float shootingDelay =  turretIndex * (float)this.Weapon.EncounterModule.GetPropertyValue( SimulationProperties.ShipModule_Weapon.ShootingDuration ) * turretsShootingDelayFactor;
						    // The fake target count is read again for every turret.
						    int encounterEntityCount = targetFlotilla.GetFakeTargetsCount();

                            for (int encounterEntityIndex = 0; encounterEntityIndex < encounterEntityCount; ++encounterEntityIndex)
                            {
                                IGalaxyTarget encounterEntity = targetFlotilla.GetFakeTargetAt(encounterEntityIndex);

                                if (encounterEntity == null)
                                {
                                    continue;
                                }

                                float turretsAOEShootingDelayFactor =	UnityEngine.Random.Range(turretsAOEShootingDelayFactorMin, turretsAOEShootingDelayFactorMax);
                                // shootingDelay grows in place, so the offsets pile up across fake
                                // targets. With factor 0.2, targets 0, 1 and 2 get extra delays of
                                // 0, 0.2 and 0.6 s, and a skipped null target adds nothing.
                                shootingDelay += turretsAOEShootingDelayFactor * encounterEntityIndex;
                                // startTimeEnd is reset to half the AoE factor past the start,
                                // e.g. factor 0.2 gives a 0.1 s shooting window before the delay
                                // is added.
                                startTimeEnd  = startTime + turretsAOEShootingDelayFactor/2;

                                TurretShootOrder turretShootOrders = new TurretShootOrder(encounterEntity, (IGalaxyModuleSection)null, this.Weapon.GalaxyWeaponDefinition,
                                                                                          startTime + shootingDelay, startTimeOffsetRange, 
                                                                                          hitTime + shootingDelay, startTimeEnd + shootingDelay, hitTimeOffsetRange, hitTimeEnd + shootingDelay,
                                                                                          projectilesCount, 0.0f, 0, salvoAoEInflictorsCountPerTurret, turretGroupsCount, 0);
                                turrets[turretIndex].AddTurretShootOrder(turretShootOrders);
                            }
                        }
                    }
                }
            }

            // Recorded whenever an order was due, even if no turrets were found or no order was
            // queued.
            this.Weapon.CurrentLineOfSightIndex = activeLineOfSightIndex;
        }
        
		// Returns Pass for both handled events and for every other event.
		return EventResponse.Pass;
    }

    #endregion
}
