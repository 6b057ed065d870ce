/*
 * Holds a shield's radius, its owner and the event type tied to a hit. IsActive reads the owner's
 * simulation object tags and reports the shield as inactive only while the disabled tag is
 * present.
 */
using Cyrotor;

public class ShieldData
{
    #region Fields

    public static readonly StaticString ShieldStatusDisabledDescriptorName = (StaticString)"ShieldStatusDisabled";
    #endregion

    #region Constructors and Destructor

    public ShieldData(IBattleSimulationEntity shieldOwner, float shieldRadius, EncounterEventType hitAssociatedEvent)
    {
        this.ShieldRadius = shieldRadius;
        this.HitAssociatedEvent = hitAssociatedEvent;
        this.ShieldOwner = shieldOwner;
    }

    #endregion

    #region Properties

    public float ShieldRadius { get; private set; }

    public EncounterEventType HitAssociatedEvent { get; private set; }

    public IBattleSimulationEntity ShieldOwner { get; private set; }

    /// <summary>Gets whether the shield is no longer disabled.</summary>
    public bool IsActive
    {
        get
        {
            if (this.ShieldOwner != null && this.ShieldOwner.SimulationObject != null)
            {
                return (this.ShieldOwner.SimulationObject.Tags.Contains(ShieldData.ShieldStatusDisabledDescriptorName) == false);
            }

            // With no owner or no simulation object there is nothing to check, so the shield
            // counts as active.
            return true;
        }
    }
    #endregion
}
