using UnityEngine;
public class GalaxyEncounterShipSubEntity_Debug : GalaxyEncounterEntity_Debug
{
    public Quaternion LocalRotation { get; set; }

    public GalaxyEncounterShip_Debug GalaxyEncounterShip { get; set; }

    /// <summary>
    /// Keeps the current offset from the owning ship and applies it to the ship's pose at the given
    /// time. The position offset and the rotation offset are both kept relative to the ship.
    /// Without a ship, returns its own pose.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
    {
        position = this.Position;
        rotation = this.Rotation;
        if (this.GalaxyEncounterShip != null)
        {
            Vector3 offsetFromShip = Quaternion.Inverse(this.GalaxyEncounterShip.Rotation) * (this.Position - this.GalaxyEncounterShip.Position);
            Quaternion quaternion = Quaternion.Inverse(this.GalaxyEncounterShip.Rotation) * this.Rotation;
            this.GalaxyEncounterShip.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration, 0u);
            position += rotation * offsetFromShip;
            rotation *= quaternion;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.subEntityTypes.Add(EncounterEntityType.Module);
    }

    protected override void Update()
    {
        this.Position = this.VisualTransform.position;
        // Requires GalaxyEncounterShip to be set. The rotation follows the ship with LocalRotation
        // applied on top.
        this.Rotation = this.GalaxyEncounterShip.Rotation * this.LocalRotation;
    }
}
