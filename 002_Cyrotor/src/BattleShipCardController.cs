using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Controller that manages the battle ship card items.
/// </summary>
public class BattleShipCardController : MonoBehaviour, IDockHolderEntityCardProvider
{
	#region Fields

	/// <summary>
	/// Gets the battle ship card detailed.
	/// </summary>
	public BattleShipCardDetailed DetailedBattleShipCard;

	/// <summary>
	/// Gets the battle ship card simple.
	/// </summary>
	public BattleShipCardSimple SimplifiedBattleShipCard;

	/// <summary>
	/// List of battle card holders that my occlude this battle card.
	/// </summary>
	private List<IGuiBattleCardHolder> visibilityObstacles;

	/// <summary>
	/// Gets the active battle ship card.
	/// </summary>
	private BattleEntityCard activeBattleShipCard;

	/// <summary>
	///  Combat Card Visibility CloseDistance * this.GuiBattleCardHolder.GuiBattleCardScaleFactor
	/// </summary>
	private float visibilityDistanceMinWithScale;

	/// <summary>
	///  Combat Card Visibility FarDistance * this.GuiBattleCardHolder.GuiBattleCardScaleFactor
	/// </summary>
	private float visibilityDistanceMaxWithScale;

	/// <summary>
	/// Battle Ship Card Visibility FarDistance * this.GuiBattleCardHolder.GuiBattleCardScaleFactor
	/// </summary>
	private float visibilityDistanceSimplifiedWithScale;

	/// <summary>
	/// The galaxy encounter of the battle entity bound with the battle card gui holder.
	/// </summary>
	private GalaxyEncounter galaxyEncounter;

	/// <summary>
	/// The transform of the main game camera.
	/// </summary>
	private Transform cameraTransform;

	/// <summary>
	/// The battle entity card holder this dock holder is bound to.
	/// </summary>
	private IGuiBattleCardHolder privateBattleEntityCardHolder;

    #endregion

    #region Properties

    /// <summary>
    /// Gets the targeted gui battle card holder.
    /// </summary>
    public IGuiBattleCardHolder GuiBattleCardHolder
    {
        get
        {
            return this.privateBattleEntityCardHolder;
        }

        // The old holder's handlers are removed before the field changes, so rebinding or
        // unbinding never leaves this controller subscribed to a holder it no longer tracks.
        private set
        {
            if (this.privateBattleEntityCardHolder != null)
            {
                this.privateBattleEntityCardHolder.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;
                this.privateBattleEntityCardHolder.DestructionComplete -= this.GuiBattleCardHolder_DestructionComplete;
            }

            this.privateBattleEntityCardHolder = value;

            if (this.privateBattleEntityCardHolder != null)
            {
                this.privateBattleEntityCardHolder.SimulationPropertyChanged += this.GuiBattleCardHolder_SimulationPropertyChanged;
                this.privateBattleEntityCardHolder.DestructionComplete += this.GuiBattleCardHolder_DestructionComplete;
            }
        }
    }

	/// <summary>
	/// Gets a value indicating whether this instance is visible.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			return this.activeBattleShipCard != null;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance is in scan view.
	/// </summary>
	public bool IsInScanView { get; set; }

	/// <summary>
	/// Gets a value indicating whether this instance is active.
	/// </summary>
	public bool IsActive { get; private set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance is parent flotilla card visible.
	/// </summary>
	public bool IsParentFlotillaCardVisible { get; set; }

	/// <summary>
	/// Gets the battle entity cards.
	/// </summary>
	public IEnumerable<BattleEntityCard> BattleEntityCards
	{
		// Always yields both cards, simplified first, whichever one is currently shown.
		get
		{
			yield return this.SimplifiedBattleShipCard;
			yield return this.DetailedBattleShipCard;
		}
	}
    #endregion

    #region Methods
    /// <summary>
    /// Called when showing the battle screen.
    /// </summary>
    public void OnShowBattleScreen()
    {
        Gui.AssertNotNull(this.GuiBattleCardHolder);
        // Thresholds are scaled once per battle screen. For example, VisibilityDistanceMin 10 with
        // scale factor 2 gives 20. They stay 0 until OnShowBattleScreen runs.
        this.visibilityDistanceMinWithScale = this.GuiBattleCardHolder.VisibilityDistanceMin * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
        this.visibilityDistanceMaxWithScale = this.GuiBattleCardHolder.VisibilityDistanceMax * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
        this.visibilityDistanceSimplifiedWithScale = this.GuiBattleCardHolder.VisibilityDistanceSimplified * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
    }

    /// <summary>
    /// Called when hiding the battle screen.
    /// </summary>
    public void OnHideBattleScreen()
    {
        // With the max distance at 0, any positive camera distance counts as too far, so
        // RefreshVisibility hides both cards while the screen is hidden.
        this.visibilityDistanceMinWithScale = 0f;
        this.visibilityDistanceMaxWithScale = 0f;
        this.visibilityDistanceSimplifiedWithScale = 0f;
    }

    /// <summary>
    /// Binds the specified battle card holder.
    /// </summary>
    /// <param name="battleCardHolder">The battle card holder.</param>
    /// <param name="galaxyEncounter">The galaxy encounter linked to the battle.</param>
    /// <param name="visibilityObstacles">The targets that may occlude the card holder.</param>
    public void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
    {
        if (battleCardHolder == null)
        {
            throw new ArgumentNullException("battleCardHolder");
        }

        if (galaxyEncounter == null)
        {
            throw new ArgumentNullException("galaxyEncounter");
        }

        // A controller that is already bound is unbound first, so the previous cards and event
        // handlers are released before the new holder is attached.
        if (this.GuiBattleCardHolder != null)
        {
            this.Unbind();
        }

        this.GuiBattleCardHolder = battleCardHolder;
        this.galaxyEncounter = galaxyEncounter;
        this.visibilityObstacles = visibilityObstacles;

        // Each card is initialised, loaded and bound, then force-hidden. Neither card shows until
        // RefreshVisibility picks one in Update.
        this.DetailedBattleShipCard.AgeTransform.Init();
        this.DetailedBattleShipCard.Load();
        this.DetailedBattleShipCard.Bind(this.GuiBattleCardHolder, this.galaxyEncounter, visibilityObstacles);
        this.DetailedBattleShipCard.Hide(true);

        this.SimplifiedBattleShipCard.AgeTransform.Init();
        this.SimplifiedBattleShipCard.Load();
        this.SimplifiedBattleShipCard.Bind(this.GuiBattleCardHolder, this.galaxyEncounter, visibilityObstacles);
        this.SimplifiedBattleShipCard.Hide(true);

        // The camera transform is cached once per Bind, from the detailed card's galaxy screen.
        this.cameraTransform = this.DetailedBattleShipCard.GuiGalaxyScreen.Camera.CameraTransform;

        // Update does nothing until the controller is activated.
        this.Activate(true);
    }

    /// <summary>
    /// Unbinds this instance.
    /// </summary>
    public void Unbind()
    {
        if (this.DetailedBattleShipCard != null)
        {
            // Each card is hidden before it is unbound and unloaded.
            this.DetailedBattleShipCard.Hide(true);
            this.DetailedBattleShipCard.Unbind();
            this.DetailedBattleShipCard.Unload();
        }

        if (this.SimplifiedBattleShipCard != null)
        {
            this.SimplifiedBattleShipCard.Hide(true);
            this.SimplifiedBattleShipCard.Unbind();
            this.SimplifiedBattleShipCard.Unload();
        }

        if (this.GuiBattleCardHolder != null)
        {
            // Going through the property setter also detaches the holder's event handlers.
            this.GuiBattleCardHolder = null;
        }

        this.galaxyEncounter = null;
        this.visibilityObstacles = null;
        this.Activate(false);
    }

    /// <summary>
    /// Triggered when a new battle is registered.
    /// </summary>
    /// <param name="cardHolder">The card holder.</param>
    public void OnRegisterAttacker(IGuiBattleCardHolder cardHolder)
    {
    }

    /// <summary>
    /// Triggered when a battle is ended.
    /// </summary>
    /// <param name="cardHolder">The card holder.</param>
    public void OnUnregisterAttacker(IGuiBattleCardHolder cardHolder)
    {
    }

    /// <summary>
    /// Activates the specified activate.
    /// </summary>
    /// <param name="activate">if set to <c>true</c> [activate].</param>
    private void Activate(bool activate)
    {
        this.IsActive = activate;
        // Deactivating force-hides the shown card. Activating shows nothing by itself; the next
        // Update decides.
        if (!this.IsActive && this.activeBattleShipCard != null)
        {
            this.activeBattleShipCard.Hide(true);
            this.activeBattleShipCard = null;
        }
    }

    /// <summary>
    /// Refreshes the visibility of the battle ship cards.
    /// </summary>
    private void RefreshVisibility()
    {
        // The ship card stays hidden outside scan view, and also whenever the parent flotilla card
        // is visible.
        if (!this.IsInScanView || this.IsParentFlotillaCardVisible)
        {
            if (this.activeBattleShipCard != null)
            {
                this.activeBattleShipCard.Hide();
                this.activeBattleShipCard = null;
            }

            return;
        }

        Vector3 newPosition = this.GuiBattleCardHolder.Position;
        Vector3 cameraPosition = this.cameraTransform.position;
        Vector3 cameraToNewPositionDirection = newPosition - cameraPosition;
        // The length is read before normalising. IsOccluded compares hit distances along the unit
        // direction against this length.
        float distanceFromCamera = cameraToNewPositionDirection.magnitude;
        cameraToNewPositionDirection = cameraToNewPositionDirection.normalized;

        // Example with scaled min 20, max 200 and simplified 80: at 10 nothing shows, at 50 the
        // detailed card shows, at 120 the simple card shows, and at 250 nothing shows.
        bool tooClose = distanceFromCamera < this.visibilityDistanceMinWithScale;
        bool tooFar = distanceFromCamera > this.visibilityDistanceMaxWithScale;

        // The raycast runs only when the holder asks for occlusion checks.
        bool occluded = this.GuiBattleCardHolder.CheckOcclusionForGuiBattleCard && this.IsOccluded(cameraPosition, cameraToNewPositionDirection, distanceFromCamera);

        if (tooClose || tooFar || occluded)
        {
            // Both cards are hidden, not only the active one.
            this.DetailedBattleShipCard.Hide();
            this.SimplifiedBattleShipCard.Hide();
            this.activeBattleShipCard = null;
            return;
        }

        if (distanceFromCamera < this.visibilityDistanceSimplifiedWithScale)
        {
            // Show and Hide are called only when the chosen card changes, not every frame.
            if (this.activeBattleShipCard != this.DetailedBattleShipCard)
            {
                if (this.activeBattleShipCard != null)
                {
                    this.activeBattleShipCard.Hide();
                }

                this.activeBattleShipCard = this.DetailedBattleShipCard;
                this.activeBattleShipCard.Show();
            }
        }
        else
        {
            if (this.activeBattleShipCard != this.SimplifiedBattleShipCard)
            {
                if (this.activeBattleShipCard != null)
                {
                    this.activeBattleShipCard.Hide();
                }

                this.activeBattleShipCard = this.SimplifiedBattleShipCard;
                this.activeBattleShipCard.Show();
            }
        }
    }

    /// <summary>
    /// Check if a battle card is being occluded by one of its obstacles.
    /// </summary>
    /// <param name="cameraPosition">The position of the camera.</param>
    /// <param name="cameraToNewPositionDirection">The direction from the camera position to the battle card.</param>
    /// <param name="distanceFromCamera">The distance from the camera to the battle card.</param>
    /// <returns>True if the battle card is hidden by an obstacle, false otherwise.</returns>
    private bool IsOccluded(Vector3 cameraPosition, Vector3 cameraToNewPositionDirection, float distanceFromCamera)
    {
        for (int i = 0; i < this.visibilityObstacles.Count; ++i)
        {
            var obstacle = this.visibilityObstacles[i];
            // The bound holder and inactive holders never occlude.
            if (obstacle == this.GuiBattleCardHolder)
            {
                continue;
            }

            if (!obstacle.IsActive)
            {
                continue;
            }

            Vector3 obstaclePosition = obstacle.Position;
            Quaternion obstacleRotation = obstacle.Rotation;
            Quaternion inverseObstacleRotation = Quaternion.Inverse(obstacleRotation);

            // The camera ray is moved into the obstacle's local frame (translated, then
            // inverse-rotated) so it can be tested against the local axis-aligned bounds. Only
            // rotation is undone; no scale is applied.
            Vector3 newStart = cameraPosition - obstaclePosition;
            newStart = inverseObstacleRotation * newStart;

            Vector3 newDir = inverseObstacleRotation * cameraToNewPositionDirection;

            Ray rayTest = new Ray(newStart, newDir);

            float newDistance = 0f;
            // Bounds are shrunk to 80% of their size around the same centre. For example, a size
            // of 10 becomes 8, so only rays through the inner part of the obstacle count as
            // blocking.
            Bounds properBounds = new Bounds(obstacle.LocalBounds.center, obstacle.LocalBounds.size * 0.8f);
            bool hit = properBounds.IntersectRay(rayTest, out newDistance);

            // An obstacle counts only if the ray enters it before reaching the card, so ships
            // behind the card never hide it.
            if (hit && newDistance < distanceFromCamera)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    private void Update()
    {
        if (!this.IsActive)
        {
            return;
        }

        this.RefreshVisibility();

        // Positioning runs after the visibility refresh, so only the card chosen this frame is
        // moved.
        if (this.activeBattleShipCard != null)
        {
            this.activeBattleShipCard.Positionning.UpdatePositionning();
        }
    }

    /// <summary>
    /// Triggers when the simulation properties of an event changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="GalaxyEncounterEntitySimulationPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
    {
        // Only these properties are forwarded. A new property must be added here to reach the
        // cards.
        if (
            args.PropertyName == SimulationProperties.EncounterShip.DamageApplied ||
            args.PropertyName == SimulationProperties.EncounterShip.DamageAppliedAbsorbedByShield ||
            args.PropertyName == SimulationProperties.EncounterShip.DamageAppliedAbsorbedByHullPlating ||
            args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
            args.PropertyName == SimulationProperties.EncounterShip.DamageReceivedAbsorbedByShield ||
            args.PropertyName == SimulationProperties.EncounterShip.DamageReceivedAbsorbedByHullPlating ||
            args.PropertyName == SimulationProperties.EncounterShip.TotalShotSent ||
            args.PropertyName == SimulationProperties.EncounterShip.TotalHitSent ||
            args.PropertyName == SimulationProperties.EncounterShip.TotalShotReceived ||
            args.PropertyName == SimulationProperties.EncounterShip.TotalHitReceived ||
            args.PropertyName == SimulationProperties.Ship.Shield ||
            args.PropertyName == SimulationProperties.Ship.ShipManpowerStock ||
            args.PropertyName == SimulationProperties.EncounterShip.ActiveBoardingPodCount)
        {
            // Both cards record the change, including the hidden one, so switching cards by
            // distance shows current values.
            this.DetailedBattleShipCard.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
            this.SimplifiedBattleShipCard.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
        }
    }

    /// <summary>
    /// Triggers when the destruction of the bound battle card holder is complete.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void GuiBattleCardHolder_DestructionComplete(object sender, EventArgs e)
    {
        // Destruction only deactivates the controller. The holder stays bound until Unbind.
        this.Activate(false);
    }
    #endregion
}
