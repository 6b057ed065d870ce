/*
 * Relays Mecanim animation events to the GalaxyModuleTurret bound through SetGalaxyModuleTurret;
 * events that arrive while none is bound are logged and dropped.
 */
using Cyrotor;
using UnityEngine;

/// <summary>
/// Dummy class existing only to receive the mecanim event coming from ibis proprieties.
/// <para>Forward them to galaxyModuleTurret instance</para>
/// </summary>
public class ModuleTurretMecanimEventReceiver : MonoBehaviour
{
    public bool Verbose;

    private GalaxyModuleTurret galaxyModuleTurret;

    public void SetGalaxyModuleTurret(GalaxyModuleTurret galaxyModuleTurret)
    {
        this.galaxyModuleTurret = galaxyModuleTurret;
    }

    /// <summary>
    /// Clears the binding whatever turret is passed; the argument is not compared with the bound
    /// one.
    /// </summary>
    public void ForgetModuleTurret(GalaxyModuleTurret galaxyModuleTurret)
    {
        this.galaxyModuleTurret = null;
    }

    [MecanimEventMethod]
    protected void MEventReady(MecanimEvent.MethodEntry.MethodParameters parameters)
    {
        // Verbose adds a log line for every event, while the unbound case is logged regardless.
        if (Verbose) Diagnostics.Log("[Turret] In {0}, MEventReady", name);

        if (galaxyModuleTurret != null)
        {
            galaxyModuleTurret.MEventReady();
        }
        else
        {
            Diagnostics.Log("[Turret] In {0}, MEventReady called but no turret is binded", name);
        }
    }

    [MecanimEventMethod]
    protected void MEventShot(MecanimEvent.MethodEntry.MethodParameters parameters)
    {
        if (Verbose) Diagnostics.Log("[Turret] In {0}, MEventShot({1})", name, parameters.IntValue);

        if (galaxyModuleTurret != null)
        {
            // The event's integer parameter is passed through unchanged.
            galaxyModuleTurret.MEventShot(parameters.IntValue);
        }
        else
        {
            Diagnostics.Log("[Turret] In {0}, MEventShot({1}) called but no turret is binded", name, parameters.IntValue);
        }
    }

    /// <summary>
    /// Accepts the constant-loop event and does nothing with it.
    /// </summary>
    [MecanimEventMethod]
    protected void MEventConstantLoop(MecanimEvent.MethodEntry.MethodParameters parameters)
    {
    }
}
