/*
 * Definition of a probe's move to a galaxy position, built as MoveToProbeAction from an
 * EntityActionContext_GalaxyPosition. The departure delay and duration are read in seconds from
 * XML and divided by the global Probe.SpeedMultiplier through the WithModifier properties. The
 * session service is fetched on first use and cached.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Xna.Simulation;

[XmlRoot("MoveToProbeAction")]
[XmlType("MoveToProbeAction")]
public class MoveToProbeActionDefinition : EntityActionDefinition
{
    /// <summary>
    /// Filled on first access through SessionService.
    /// </summary>
    private ISessionService sessionService;

    [XmlElement]
    public float DepartureDelayInSeconds { get; set; }

    public float DepartureDelayInSecondsWithModifier
    {
        get
        {
            // Divides only when the multiplier is positive, otherwise returns the raw delay; for
            // example, 4 seconds at multiplier 2 give 2 seconds.
            if (ProbeSpeedMultiplier > 0f)
            {
                return DepartureDelayInSeconds / ProbeSpeedMultiplier;
            }
            return DepartureDelayInSeconds;
        }
    }

    [XmlElement]
    public float DurationInSeconds { get; set; }

    public float DurationInSecondsWithModifier
    {
        get
        {
            // For example, 10 seconds at multiplier 2 give 5, and at multiplier 0.5 they give 20.
            return DurationInSeconds / ProbeSpeedMultiplier;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    private float ProbeSpeedMultiplier
    {
        get
        {
            return Probe.SpeedMultiplier;
        }
    }

    private ISessionService SessionService
    {
        get
        {
            // Looked up through the global Services registry and reused; a null result is looked
            // up again on the next access.
            if (sessionService == null)
            {
                sessionService = Services.GetService<ISessionService>();
            }
            return sessionService;
        }
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Unlike the diplomatic definitions, a wrong initiator or context type is logged as an
        // error.
        if (!(initiator is Probe))
        {
            Game.LogError("The EntityAction could not be created because the initiator is not a Probe");
            return null;
        }
        EntityActionContext_GalaxyPosition positionContext = context as EntityActionContext_GalaxyPosition;
        if (positionContext == null)
        {
            Game.LogError("The context must be a EntityActionContext_Vector.");
            return null;
        }
        return new MoveToProbeAction(entityActionID, this, initiator as Probe, positionContext);
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Only the first parameter is used, and it must be a boxed GalaxyPosition.
        if (parameters.Length > 0 && parameters[0] is GalaxyPosition)
        {
            return new EntityActionContext_GalaxyPosition((GalaxyPosition)parameters[0]);
        }
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        // A non-positive duration is only logged; the definition still loads.
        if (DurationInSeconds <= 0f)
        {
            Data.LogError("Invalid DurationInSeconds for {0}. Must be > 0", Name);
        }
    }
}
