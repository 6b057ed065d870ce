/*
 * Simulates one section of a ship in a battle, placed between a BattleSimulationShip parent and
 * its BattleSimulationModule children. Ignite is a coroutine that binds the section to its ship
 * and builds one module per reference module. It ignites, registers and adopts each module, then
 * links slave modules to their masters before marking the section ignited. Until that flag is set,
 * the phase methods forward nothing. Afterwards they drive only the modules that are not
 * autonomously updated; the autonomous ones are registered with the simulation instead. Position,
 * rotation, name and encounter identifiers are all read through the parent ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

public class BattleSimulationShipSection : BattleSimulationEntity, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
    /// <summary>
    /// Set only as the last step of Ignite, so phase methods never iterate modules while Modules is
    /// still being filled.
    /// </summary>
    private bool ignited;

    private BattleSimulationShip ship;

    /// <summary>
    /// Holds only modules whose AutonomouslyUpdated is false; this section calls their PhaseStart,
    /// PhaseUpdate and PhaseEnd itself.
    /// </summary>
    private List<BattleSimulationModule> modulesToUpdate = new List<BattleSimulationModule>();

    public override StaticString Name
    {
        get
        {
            // Ship "A" with section "B" gives "A-B"; it needs ship to be assigned, which happens
            // in Ignite.
            return this.ship.Name + "-" + base.Name;
        }
    }

    public GameEntityGUID FlotillaEncounterGUID
    {
        get
        {
            return this.ship.FlotillaEncounterGUID;
        }
    }

    public GameEntityGUID ShipEncounterGUID
    {
        get
        {
            return this.ship.EncounterEntityGUID;
        }
    }

    public BattleSimulationModule[] Modules { get; private set; }

    public BattleSimulationShip Ship
    {
        get
        {
            return this.ship;
        }
    }

    public override Vector3 Position
    {
        get
        {
            return this.Ship.Position;
        }
    }

    public override Quaternion Rotation
    {
        get
        {
            return this.Ship.Rotation;
        }
    }

    public override IEncounterEntity Parent
    {
        get
        {
            return this.ship;
        }
    }

    public override IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            return this.Modules;
        }
    }

    /// <summary>
    /// Chooses the module subtype by category: Weapon and Squadron get their own classes, and every
    /// other category gets the plain base class. A null module throws instead of returning null.
    /// </summary>
    public static BattleSimulationModule BuildBattleSimulationModule(Module referenceModule)
    {
        if (referenceModule == null)
        {
            throw new Cyrotor.Diagnostics.Exception("Trying to build a BattleSimulationModule from a null module");
        }

        if (referenceModule.Category == ModuleCategory.Weapon)
        {
            return new BattleSimulationModule_Weapon();
        }

        if (referenceModule.Category == ModuleCategory.Squadron)
        {
            return new BattleSimulationModule_Squadron();
        }

        return new BattleSimulationModule();
    }

    public IEnumerator Ignite(BattleSimulation simulation, EncounterShipSection referenceShipSection, BattleSimulationShip simulationShip)
    {
        if (referenceShipSection == null)
        {
            throw new ArgumentNullException("referenceShipSection");
        }

        if (simulationShip == null)
        {
            throw new ArgumentNullException("simulationShip");
        }

        // Assigned before Initialize and module ignition because Name, Position, Rotation and the
        // encounter GUIDs all read through this.ship.
        this.ship = simulationShip;
        this.Initialize(simulation, referenceShipSection);
        this.Modules = new BattleSimulationModule[referenceShipSection.Modules.Length];
        for (int i = 0; i < referenceShipSection.Modules.Length; i++)
        {
            BattleSimulationModule newModule = BuildBattleSimulationModule(referenceShipSection.Modules[i].Module);
            this.Modules[i] = newModule;

            // Each module is routed exactly once: either to this section's update list or to the
            // simulation's autonomous entities.
            if (newModule.AutonomouslyUpdated == false)
            {
                modulesToUpdate.Add(newModule);
            }
            else
            {
                simulation.RegisterAutonomousEntity(newModule);
            }

            // Hands the module's Ignite enumerator to whatever drives this coroutine. Register and
            // AddChild for that module run only when this method is resumed afterward.
            yield return this.Modules[i].Ignite(simulation, referenceShipSection.Modules[i], this);
            simulation.Register(this.Modules[i]);
            base.AddChild(this.Modules[i]);
        }

        // Master links are set in a second pass because a slave's master may sit later in the
        // array. GetModuleFromIndex can only find it once every module has been built.
        for (int i = 0; i < this.Modules.Length; i++)
        {
            Module module = this.Modules[i].Module;
            if (module == null)
            {
                continue;
            }

            if (module.IsSlave == true)
            {
                // Looks up the master by Module.Index rather than array position; if nothing
                // matches, SetMaster receives null.
                BattleSimulationModule master = this.GetModuleFromIndex(module.Master.Index);
                this.Modules[i].SetMaster(master);
            }
        }

        this.PostInitialize();
        this.ignited = true;
    }

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < modulesToUpdate.Count; i++)
        {
            modulesToUpdate[i].PhaseStart(simulation);
        }
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        // Destruction is updated before the ignition guard, so it still runs on a section that is
        // not ignited.
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            this.UpdateDestruction(simulation);
        }

        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < modulesToUpdate.Count; i++)
        {
            modulesToUpdate[i].PhaseUpdate(simulation);
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }

        for (int i = 0; i < modulesToUpdate.Count; i++)
        {
            modulesToUpdate[i].PhaseEnd(simulation);
        }
    }

    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
    {
        this.Ship.GetPositionAndRotationAtTime(time, out position, out rotation);
    }

    public override void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
    {
        base.UpdateStatus(instructionsContainer);
        // Destroys the section only if it is alive, its maximum health exceeds 0.00001, and its
        // health is at or below zero. A section with maximum health 0 is never destroyed by this
        // check.
        if (this.Status == EncounterEntityStatus.Alive && this.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth) > 0.00001f && this.GetPropertyValue(SimulationProperties.ShipSection.Health) <= 0f)
        {
            this.Destroy(instructionsContainer);
        }
    }

    /// <summary>
    /// Adds a flotilla shield (when there is a flotilla), then a ship shield, then a section
    /// shield. With a ship radius of 10, a flotilla factor of 1.5 gives 15, and a section factor of
    /// 0.5 gives 5.
    /// </summary>
    protected override void InitializeShieldData()
    {
        base.InitializeShieldData();
        float shipShieldradius = this.ship.GetPropertyValue(SimulationProperties.Ship.ShieldRadius);

        if (this.ship.Flotilla != null)
        {
            this.ShieldData.Add(new ShieldData(this.ship.Flotilla, shipShieldradius * this.ship.Flotilla.GetPropertyValue(SimulationProperties.Flotilla.ShieldRadiusFactor), EncounterEventType.Attack_HitShield));
        }

        this.ShieldData.Add(new ShieldData(this.ship, shipShieldradius, EncounterEventType.Attack_HitShield));
        this.ShieldData.Add(new ShieldData(this, this.GetPropertyValue(SimulationProperties.ShipSection.ShieldRadius) * shipShieldradius, EncounterEventType.Attack_HitShield));
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);
        // The disposed flag is set only on this branch, so a call with disposing false can be
        // followed by a full disposal.
        if (disposing)
        {
            this.ship = null;

            if (this.Modules != null)
            {
                for (int i = 0; i < this.Modules.Length; i++)
                {
                    this.Modules[i].Dispose();
                    this.Modules[i] = null;
                }

                this.Modules = null;
            }

            modulesToUpdate.Clear();
            this.disposed = true;
        }
    }

    /// <summary>
    /// Linear search on each module's Module.Index; returns null when Modules is not built yet or
    /// no index matches.
    /// </summary>
    private BattleSimulationModule GetModuleFromIndex(int index)
    {
        if (this.Modules == null)
        {
            return null;
        }

        for (int i = 0; i < this.Modules.Length; i++)
        {
            Module module = this.Modules[i].Module;
            if (module != null && module.Index == index)
            {
                return this.Modules[i];
            }
        }

        return null;
    }
}
