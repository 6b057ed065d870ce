#region

using System.Collections;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;

#endregion

/// <summary>
/// View side of a planet, bound to a Planet game entity in Ignite. Subclasses supply the orbit,
/// alignment and focus behaviour.
/// </summary>
public abstract class AbstractGalaxyPlanet : GalaxyEntity
{
    #region Fields

    private GalaxyStarSystem galaxyStarSystem;

    private Transform planetOverviewCameraAnchor;

    #endregion

    #region Constructors and Destructors

    protected AbstractGalaxyPlanet()
    {
    }

    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets the transform to use for the planet Overview camera.
    /// </summary>
    /// <value>
    ///     The planet overview camera anchor.
    /// </value>
    public Transform PlanetOverviewCameraAnchor
    {
        get
        {
            // The anchor is found by name anywhere under this transform and cached. If it is
            // missing, null is returned and the error is logged again on every access.
            if (this.planetOverviewCameraAnchor == null)
            {
                this.planetOverviewCameraAnchor = transform.FindDeepChild("PlanetOverviewCameraAnchor");
                if (this.planetOverviewCameraAnchor == null)
                {
                    Diagnostics.LogError("AbstractGalaxyPlanet has no child named 'PlanetOverviewCameraAnchor'.");
                }
            }

            return this.planetOverviewCameraAnchor;
        }
    }

    public abstract float OrbitDistance { get; set; }

    public float InitialOrbitDistance { get; set; }

    public virtual GalaxyStarSystem GalaxyStarSystem
    {
        get
        {
            return this.galaxyStarSystem;
        }
        set
        {
            // Every assignment, including null, notifies the subclass through
            // OnGalaxyStarSystemSetted.
            this.galaxyStarSystem = value;
            this.OnGalaxyStarSystemSetted();
        }
    }

    public Planet Planet { get; protected set; }

    #endregion

    #region Public Methods and Operators

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);
        // Base ignition has already run before a non-Planet entity is rejected with an exception.
        this.Planet = gameEntity as Planet;

        if (this.Planet == null)
        {
            throw new System.InvalidOperationException("The game entity is not a Planet.");
        }
    }

    /// <summary>
    /// The default does nothing. Subclasses override it to react.
    /// </summary>
    public virtual void SetStarSystemCullingVisibility(bool visibility)
    {
    }

    public virtual void SetStarSystemQualityLevel(int quality)
    {
    }

    public virtual void SetInternalQualityLevel(int quality)
    {
    }

    public override void Release(UnbindType unbindType)
    {
        base.Release(unbindType);
        // The field is cleared directly, bypassing the setter, so OnGalaxyStarSystemSetted is not
        // called during release.
        this.galaxyStarSystem = null;
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Starts the planet aligning itself on a circle, in its orbit.
    /// </summary>
    /// <param name="duration">
    ///     The duration to reach the desired distance.
    /// </param>
    public abstract void StartAlignment(float duration);

    /// <summary>
    ///     Stops the planet aligning itself on a circle, in its orbit.
    /// </summary>
    /// <param name="duration">
    ///     The duration to reach the desired distance.
    /// </param>
    public abstract void StopAlignment(float duration);

    /// <summary>
    ///     Spreads the planet aligning itself on a circle, but on the plane that would contain the orbit.
    /// </summary>
    /// <param name="duration">
    ///     The duration to reach the desired distance.
    /// </param>
    public abstract void SpreadAlignment(float duration);

    /// <summary>
    /// Triggers the behavior when the planet is focus.
    /// </summary>
    /// <param name="focused">If set to <c>true</c> then planet is focused, otherwise it is unfocused.</param>
    public abstract void OnPlanetFocused(bool focused);

    public abstract void RefreshOrbit();

    protected abstract void OnGalaxyStarSystemSetted();
    #endregion
}
