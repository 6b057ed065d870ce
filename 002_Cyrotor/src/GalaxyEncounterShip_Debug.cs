/*
 * Ties a ship entity to its simulation object's size and to a motion follower. Ignite adds the
 * generic encounter ship descriptor and the encounter descriptor that matches the ship's size,
 * then refreshes the object. The owning flotilla calls ResetMotionBehaviourData and registers the
 * resulting follower, and Update copies that follower's pose onto the entity and VisualTransform
 * each frame.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;
public class GalaxyEncounterShip_Debug : GalaxyEncounterEntity_Debug
{
    /// <summary>
    /// Maps a ship size descriptor name to the matching encounter size descriptor name that Ignite
    /// adds.
    /// </summary>
    private static Dictionary<StaticString, StaticString> shipSizeEncounterDescriptors;

    static GalaxyEncounterShip_Debug()
    {
        GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors = new Dictionary<StaticString, StaticString>();
        GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors.Add("ShipSizeSmall", "EncounterShipSizeSmall");
        GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors.Add("ShipSizeMedium", "EncounterShipSizeMedium");
        GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors.Add("ShipSizeLarge", "EncounterShipSizeLarge");
        GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors.Add("ShipSizeMothership", "EncounterShipSizeMothership");
    }

    public EncounterEntityMotionFollower MotionBehaviourData { get; private set; }

    public Vector3 FormationPosition { get; set; }

    public StaticString ShipSize
    {
        get
        {
            // The size is the name of the simulation object's descriptor of type ShipSize. It is
            // null when no simulation object is set.
            if (this.SimulationObject != null)
            {
                return this.SimulationObject.GetDescriptorNameFromType("ShipSize");
            }
            return null;
        }
    }

    public void Ignite()
    {
        Cyrotor.Unity.Framework.IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        Encounter.AssertNotNull(database);
        SimulationDescriptor descriptor = null;
        if (database != null && database.TryGetValue("ClassShipEncounter", out descriptor))
        {
            this.SimulationObject.AddDescriptor(descriptor);
        }
        StaticString staticString = null;
        // A size with no entry in the map adds no size descriptor, and the object is still
        // refreshed below.
        if (GalaxyEncounterShip_Debug.shipSizeEncounterDescriptors.TryGetValue(this.ShipSize, out staticString))
        {
            SimulationDescriptor shipSizeDescriptor = null;
            if (database.TryGetValue(staticString, out shipSizeDescriptor))
            {
                this.SimulationObject.AddDescriptor(shipSizeDescriptor);
            }
        }
        this.SimulationObject.Refresh();
    }

    public void ResetMotionBehaviourData()
    {
        if (this.MotionBehaviourData != null)
        {
            this.MotionBehaviourData.Dispose();
        }
        // The follower is rebuilt from the current FormationPosition, so the slot must be assigned
        // first.
        this.MotionBehaviourData = new EncounterEntityMotionFollower(this.FormationPosition, 0.0);
    }

    protected override void Awake()
    {
        base.Awake();
        this.subEntityTypes.Add(EncounterEntityType.ShipSection);
    }

    protected override void Update()
    {
        // Until a flotilla has created the follower, the ship keeps its pose and its transform is
        // left alone.
        if (this.MotionBehaviourData == null)
        {
            return;
        }
        this.Position = this.MotionBehaviourData.Position;
        this.Rotation = this.MotionBehaviourData.Rotation;
        this.VisualTransform.position = this.Position;
        this.VisualTransform.rotation = this.Rotation;
    }
}
