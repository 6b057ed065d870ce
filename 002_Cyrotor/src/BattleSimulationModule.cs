/*
 * Wraps one encounter module as a simulation entity attached to a ship section. Its name, GUIDs,
 * position and rotation come from that section, its ship and the flotilla. Ignite stores the
 * module and section, copies the module definition's battle actions, and sets ignited. The phase
 * methods only carry on destruction and clear ignited once the module is fully destroyed. A module
 * can follow a master: SetMaster moves the StatusChanged subscription, and the master's new status
 * or destruction is then copied onto this module.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleSimulationModule : BattleSimulationEntity, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
  protected bool ignited;
  protected BattleSimulationShipSection section;
  protected EncounterModule encounterModule;

  public BattleSimulationModule()
    : base()
  {
  }

  public virtual bool AutonomouslyUpdated
  {
    get { return false; }
  }

  public Module Module
  {
    get
    {
      if (this.encounterModule != null)
      {
        return this.encounterModule.Module;
      }
      return null;
    }
  }

  public BattleSimulationModule Master
  {
    get;
    private set;
  }

  public override StaticString Name
  {
    get
    {
      // Combines the section name and this entity's base name with a hyphen.
      return this.section.Name + "-" + (string)base.Name;
    }
  }

  public GameEntityGUID FlotillaEncounterGUID
  {
    get { return this.section.FlotillaEncounterGUID; }
  }

  public GameEntityGUID ShipEncounterGUID
  {
    get { return this.section.ShipEncounterGUID; }
  }

  public GameEntityGUID ModuleEncounterGUID
  {
    get { return this.EncounterEntityGUID; }
  }

  public override Vector3 Position
  {
    get { return this.section.Ship.Flotilla.Position; }
  }

  public override Quaternion Rotation
  {
    get { return this.section.Ship.Flotilla.Rotation; }
  }

  public override IEncounterEntity Parent
  {
    get { return this.section; }
  }

  public virtual IEnumerator Ignite(BattleSimulation simulation, EncounterModule referenceModule, BattleSimulationShipSection simulationSection)
  {
    if (referenceModule == null)
    {
      throw new ArgumentNullException("referenceModule");
    }

    if (simulationSection == null)
    {
      throw new ArgumentNullException("simulationSection");
    }

    // Module and section are stored before Initialize, so the section-backed members already work
    // while it runs.
    this.encounterModule = referenceModule;        
    this.section = simulationSection;
    this.Initialize(simulation, referenceModule);

    this.BattleActions = new List<BattleActionDefinition>();
    List<BattleActionDefinition> battleActions = new List<BattleActionDefinition>(referenceModule.Module.Definition.GetBattleActions());
    for (int index = 0; index < battleActions.Count; index++)
    {
      this.AddBattleAction(battleActions[index]);
    }

    this.PostInitialize();

    this.ignited = true;
    yield break;
  }

  /// <summary>
  /// Detaches from the old master before attaching to the new one, so at most one master's events
  /// are followed; passing null only detaches.
  /// </summary>
  public void SetMaster(BattleSimulationModule master)
  {
    if (this.Master != null)
    {
      this.Master.StatusChanged -= Master_StatusChanged;
    }

    this.Master = master;

    if (this.Master != null)
    {
      this.Master.StatusChanged += Master_StatusChanged;
    }
  }

  public override void PhaseStart(BattleSimulation simulation)
  {
    if (ignited == false)
    {
      return;
    }
  }

  public override void PhaseUpdate(BattleSimulation simulation)
  {
    // Destruction keeps updating before the ignited check, so a destroyed module goes on after
    // ignited has been cleared.
    if (this.Status == EncounterEntityStatus.Destroyed)
    {
      this.UpdateDestruction(simulation);
    }

    if (ignited == false)
    {
      return;
    }

    if (this.HasBeenFullyDestroyed)
    {
      this.ignited = false;
    }
  }

  public override void PhaseEnd(BattleSimulation simulation)
  {
    if (ignited == false)
    {
      return;
    }
  }

  public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
  {
    this.section.GetPositionAndRotationAtTime(time, out position, out rotation);
  }

  protected override void Dispose(bool disposing)
  {
    if (this.disposed)
    {
      return;
    }

    base.Dispose(disposing);

    // The disposed flag is set only on the disposing path.
    if (disposing)
    {
      this.section = null;
      this.disposed = true;
    }
  }

  /// <summary>
  /// Destruction of the master goes through this module's own Destroy. Any other status is copied
  /// with the raised-event flag forced true, whatever the master's args carried.
  /// </summary>
  private void Master_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
  {
    if (args.NewStatus == EncounterEntityStatus.Destroyed)
    {
      this.Destroy(args.InstructionsContainer);
    }
    else
    {
      this.SetStatus(args.NewStatus, args.InstructionsContainer, true);
    }
  }
}
