/*
 * Represents one encounter group in the 3D scene as the parent of its flotilla objects. Ignite, a
 * coroutine, creates and ignites one flotilla object for each encounter flotilla that has ships,
 * registers each one and subscribes to every ship's destruction. It then builds alterations and a
 * positioning controller over the flotillas. The pose follows the same scheme as a flotilla: a
 * weighted average from the positioning controller, with the cached list re-filtered after ships
 * are destroyed only while the director is not using the group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
/// <summary>
/// The <see cref="GalaxyEncounterGroup"/> is a part of a set of classes <see cref="IGalaxyObject"/> that are used to represent a <see cref="GalaxyEncounter"/> in the 3d world.
/// They are created/released and managed by a <see cref="GalaxyEncounterDirector"/> .
/// </summary>
public class GalaxyEncounterGroup : GalaxyEncounterEntity
{
    #region Static Fields
    /// <summary>
    /// Descriptor type whose name becomes the group name in Ignite.
    /// </summary>
    static StaticString groupRoleDescriptorType = new StaticString("GroupRole");
    static StaticString groupNoName = new StaticString("GroupNoName");
    #endregion

    #region Fields
    /// <summary>
    /// Set once any ship in the group completes its destruction; it is not cleared here.
    /// </summary>
    private bool positioningControllerNeedsToBeRefreshed;
    private GalaxyEncounterEntityPositioningController positioningController;

    private List<GalaxyEncounterFlotilla> flotillas = new List<GalaxyEncounterFlotilla>();
    private ReadOnlyCollection<GalaxyEncounterFlotilla> cachedFlotillas;
    private EncounterGroup encounterGroup;
    private StaticString groupName;
    #endregion    

    #region Constructors
    public GalaxyEncounterGroup() : base()
    {
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// As in the flotilla, a pending refresh is applied as soon as the director lets go.
    /// </summary>
    public override void SetUsedByDirector(bool used)
    {
        base.SetUsedByDirector(used);

        if (this.isUsedByDirector == false && this.positioningControllerNeedsToBeRefreshed)
        {
            this.positioningController.RefreshSubEntitiesUsedForPositionning();
        }
    }

    public override void UpdatePositionAndRotation(double currentTime)
    {
        if (this.positioningController == null)
        {
            return;
        }

        if (this.positioningControllerNeedsToBeRefreshed && this.isUsedByDirector == false)
        {
            this.positioningController.RefreshSubEntitiesUsedForPositionning();
        }

        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        if (this.positioningController.ComputePositionAndRotation(out position, out rotation))
        {
            Position = position;
            Rotation = rotation;
        }
    }
    #endregion

    #region Private Methods
    private void InitPositioningController()
    {
        EncounterEntityFilterDefinition filter = new EncounterEntityFilterDefinition(EncounterEntityType.Ship, EncounterEntityTags.Alive);
        this.positioningController = new GalaxyEncounterEntityPositioningController(this, filter);
        this.positioningController.RefreshSubEntitiesUsedForPositionning();
    }

    #region IEncounterEntityGroup Members

    public override EncounterEntity EncounterEntity
    {
        get
        {
            return encounterGroup;
        }
    }

    public EncounterGroup EncounterGroup
    {
        get
        {
            return encounterGroup;
        }
    }

    public ReadOnlyCollection<GalaxyEncounterFlotilla> Flotillas
    {
        get
        {
            // Created on first access. The read-only wrapper is a view of the list, so flotillas
            // added later still show through it.
            return cachedFlotillas ?? (cachedFlotillas = flotillas.AsReadOnly());
        }
    }
    #endregion

    public System.Collections.IEnumerator Ignite(EncounterGroup encounterGroup, IGalaxyEncounterEntityRepository entityRepository)
    {
        if (encounterGroup == null)
        {
            throw new ArgumentNullException("encounterGroup");
        }

        EncounterEntityGUID = encounterGroup.EncounterEntityGUID;
        this.encounterGroup = encounterGroup;
        this.groupName = encounterGroup.GetDescriptorNameFromType(groupRoleDescriptorType);
        // A group without a GroupRole descriptor name falls back to GroupNoName.
        if (this.groupName == null)
            this.groupName = GalaxyEncounterGroup.groupNoName;

        //BuildFlotillas
        for (int flotillaIndex = 0; flotillaIndex < encounterGroup.Flotillas.Length; flotillaIndex++)
        {
            EncounterFlotilla encounterFlotilla = encounterGroup.Flotillas[flotillaIndex];

            // Flotillas without ships get no object, so positions in Flotillas can differ from
            // those in the encounter group, though the object name keeps the original index.
            if (encounterFlotilla.Ships == null || encounterFlotilla.Ships.Length == 0)
            {
                continue;
            }

            GameObject flotillaGameObject = new GameObject("Flotilla#" + encounterGroup.Index + "#" + flotillaIndex);
            GalaxyEncounterFlotilla galaxyEncounterFlotilla = flotillaGameObject.AddComponent<GalaxyEncounterFlotilla>();
            if (galaxyEncounterFlotilla != null)
            {
                // Parented before ignition, so the flotilla's ships, which attach to the
                // flotilla's parent, end up under this group's myTransform.
                flotillaGameObject.transform.parent = this.myTransform;
                yield return galaxyEncounterFlotilla.Ignite(encounterFlotilla, this, entityRepository);

                entityRepository.Register(galaxyEncounterFlotilla);
                flotillas.Add(galaxyEncounterFlotilla);

                // The group subscribes to each ship alongside the flotilla, and each handler
                // removes only itself.
                for (int shipIndex = 0; shipIndex < galaxyEncounterFlotilla.Ships.Length; shipIndex++)
                {
                    galaxyEncounterFlotilla.Ships[shipIndex].DestructionComplete += GalaxyEncounterShip_DestructionComplete;
                }
            }
        }

        yield return this.BuildAlterationController();

        // Comes after all flotillas exist so that its first refresh sees them.
        this.InitPositioningController();
    }

    /// <summary>
    /// Without a positioning controller, before Ignite ends or after Release, the base pose is
    /// used; unlike a flotilla, there is no motion-controller step.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        if (this.positioningController != null)
        {
            this.positioningController.ComputePositionAndRotationAtTime(time, out position, out rotation);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
        }
    }

    /// <summary>
    /// Flotillas are released, destroyed immediately and dropped. The same list object is kept, so
    /// Flotillas stays valid but empty.
    /// </summary>
    public override void Release()
    {
        base.Release();

        encounterGroup = null;

        for (int flotillaIndex = 0; flotillaIndex < flotillas.Count; flotillaIndex++)
        {
            flotillas[flotillaIndex].Release();

            GameObject.DestroyImmediate(flotillas[flotillaIndex].gameObject);
        }

        flotillas.Clear();

        if (this.positioningController != null)
        {
            this.positioningController.Dispose();
            this.positioningController = null;
        }
    }

    public override StaticString Name
    {
        get
        {
            return groupName;
        }
    }

    public override IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            // Yields the flotillas lazily in build order, so each enumeration sees the list as it
            // is at that moment.
            for (int shipIndex = 0; shipIndex < flotillas.Count; shipIndex++)
            {
                yield return flotillas[shipIndex];
            }
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Only raises the refresh flag; the next update or the director's release applies it.
    /// </summary>
    private void GalaxyEncounterShip_DestructionComplete(object sender, EventArgs e)
    {
        GalaxyEncounterShip galaxyEncounterShip = sender as GalaxyEncounterShip;
        if (galaxyEncounterShip != null)
        {
            this.positioningControllerNeedsToBeRefreshed = true;
            galaxyEncounterShip.DestructionComplete -= GalaxyEncounterShip_DestructionComplete;
        }
    }
    #endregion
}
