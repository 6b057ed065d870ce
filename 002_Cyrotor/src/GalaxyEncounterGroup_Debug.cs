using UnityEngine;
/// <summary>
/// Holds flotillas and modules and positions itself from its alive ship descendants. After Ignite
/// creates the positioning controller, each Update refreshes the entities it uses, takes the
/// computed pose when one is available and pushes it onto VisualTransform. The pose query for any
/// time comes from the same controller. Before Ignite, the pose query falls back to the last stored
/// pose.
/// </summary>
public class GalaxyEncounterGroup_Debug : GalaxyEncounterEntity_Debug
{
    public string ShortName { get; set; }

    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
    {
        if (this.positioningController != null)
        {
            this.positioningController.ComputePositionAndRotationAtTime(time, out position, out rotation);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration, 0u);
        }
    }

    public void Ignite()
    {
        this.positioningController = new GalaxyEncounterEntityPositioningController(this, new EncounterEntityFilterDefinition(EncounterEntityType.Ship, EncounterEntityTags.Alive));
    }

    protected override void Awake()
    {
        base.Awake();
        // Flotillas and modules are the direct child types, so a ship filter is passed down
        // through flotillas to reach their ships.
        this.subEntityTypes.Add(EncounterEntityType.Flotilla);
        this.subEntityTypes.Add(EncounterEntityType.Module);
    }

    protected override void Update()
    {
        // Ignite must have run before the first Update, because the controller is used without a
        // null check.
        this.positioningController.RefreshSubEntitiesUsedForPositionning();
        Vector3 groupPosition;
        Quaternion quaternion;
        if (this.positioningController.ComputePositionAndRotation(out groupPosition, out quaternion))
        {
            this.Position = groupPosition;
            this.Rotation = quaternion;
        }
        this.VisualTransform.position = this.Position;
        this.VisualTransform.rotation = this.Rotation;
    }

    private void OnDrawGizmosSelected()
    {
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.up * 10f, Color.green);
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.forward * 10f, Color.blue);
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.right * 10f, Color.red);
    }

    private GalaxyEncounterEntityPositioningController positioningController;
}
