using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;

/// <summary>
/// The <see cref="GalaxyEncounterModule"/> is a part of a set of classes <see cref="IGalaxyObject"/> that are used to represent a <see cref="GalaxyEncounter"/> in the 3d world.
/// They are created/released and managed by a <see cref="GalaxyEncounterDirector"/> .
/// </summary>
public class GalaxyEncounterModule : GalaxyEncounterEntity, IEncounterEntityModule, IEncounterEntityShip, IEncounterEntityFlotilla, IEncounterEntityGroup
{
    #region Fields
    protected bool isIgnited;
    protected EncounterModule encounterModule;
    protected GalaxyEncounterShipSection galaxyEncounterShipSection;
    #endregion    

    #region Constructors
    public GalaxyEncounterModule() : base()
    {
    }
    #endregion

    #region Public Properties
    public EncounterModule EncounterModule
    {
        get
        {
            return encounterModule;
        }
    }
    #endregion

    #region IEncounterEntityGroup Members
    public override EncounterEntity EncounterEntity
    {
        get
        {
            return encounterModule;
        }
    }

    /// <summary>
    /// Returns GameEntityGUID.Zero before ignition and after Release.
    /// </summary>
    public GameEntityGUID FlotillaEncounterGUID
    {
        get
        {
            if (encounterModule != null)
            {
                return encounterModule.FlotillaEncounterGUID;
            }
            return GameEntityGUID.Zero;
        }
    }

    public GameEntityGUID ShipEncounterGUID
    {
        get
        {
            if (encounterModule != null)
            {
                return encounterModule.ShipEncounterGUID;
            }
            return GameEntityGUID.Zero;
        }
    }

    public GameEntityGUID ModuleEncounterGUID
    {
        get
        {
            return EncounterEntityGUID;
        }
    }
    #endregion

    #region IEncounterEntity Members
    public override IEncounterEntity Parent
    {
        get
        {
            return galaxyEncounterShipSection;
        }
    }

    /// <summary>
    /// A module shares its section's occlusion, so both are hidden or shown together.
    /// </summary>
    public override GameEntityGUID OcclusionGUID
    {
        get
        {
            if (galaxyEncounterShipSection != null)
            {
                return galaxyEncounterShipSection.OcclusionGUID;
            }

            return base.OcclusionGUID;
        }
    }
    #endregion

    #region Public/Protected Methods
    /// <summary>
    /// A module has no children, so ignition only sets its links and builds the alterations.
    /// </summary>
    public virtual IEnumerator Ignite(EncounterModule encounterModule, GalaxyEncounterShipSection parentSection, IGalaxyEncounterEntityRepository entityRepository)
    {
        if (encounterModule == null)
        {
            throw new ArgumentNullException("encounterModule");
        }

        EncounterEntityGUID = encounterModule.EncounterEntityGUID;
        this.encounterModule = encounterModule;
        galaxyEncounterShipSection = parentSection;

        yield return BuildAlterationController();
        isIgnited = true;
    }

    /// <summary>
    /// Carries the module's current offset from its ship over to the ship's pose at the given time.
    /// The position offset is kept in the ship's frame: a module at (10,0,0) beside an unturned ship
    /// at the origin is at (0,0,-10) once the ship has turned 90 degrees about y. Without a ship, the
    /// current pose is returned.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        position = Position;
        rotation = Rotation;

        if (galaxyEncounterShipSection != null && galaxyEncounterShipSection.GalaxyEncounterShip != null)
        {
            Vector3 offset = Quaternion.Inverse(galaxyEncounterShipSection.GalaxyEncounterShip.Rotation) * (Position - galaxyEncounterShipSection.GalaxyEncounterShip.Position);
            Quaternion offsetRotation = Quaternion.Inverse(galaxyEncounterShipSection.GalaxyEncounterShip.Rotation) * Rotation;
            galaxyEncounterShipSection.GalaxyEncounterShip.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
            position += rotation * offset;
            rotation *= offsetRotation;
        }
    }

    public override void Release()
    {
        base.Release();
        encounterModule = null;
        galaxyEncounterShipSection = null;
        isIgnited = false;
    }
    #endregion

    /// <summary>
    /// Modules also get the destruction alteration on top of the base ones.
    /// </summary>
    protected override void BuildAlterations()
    {
        base.BuildAlterations();
        this.AlterationController.AddAlteration(new Alteration_Destruction());
    }
}
