/*
 * Manages the on-screen card for one fighter duel at a fixed world position. It owns a simple and
 * a detailed BattleFighterDuelCard and passes every fighter registration to both. The first
 * registered fighter activates it; while active, each frame shows at most one of the two cards,
 * chosen by camera distance, and updates that card's positioning. When the last fighter is
 * unregistered it deactivates, hides its card, and destroys its own game object once neither card
 * is still visible. Bind must run before any registration, since Bind loads and binds the cards
 * that the registrations are forwarded to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleFighterDuelCardController : MonoBehaviour
{
    /// <summary>
    /// The distance thresholds are multiplied by this factor in Bind. With 0.5, the card is visible
    /// from 2.5 to 400 units, and it switches to detailed below 100.
    /// </summary>
    public static readonly float ScaleFactor = 0.5f;
    public static readonly float DistanceMin = 5f;
    public static readonly float DistanceMax = 800f;
    public static readonly float DistanceSimplified = 200f;

    private List<IGuiBattleCardHolder> registeredFighters = new List<IGuiBattleCardHolder>();

    private List<IGuiBattleCardHolder> visibilityObstacles;

    /// <summary>
    /// Holds which of the two cards is currently shown, or null when neither is. Switching always
    /// hides the previous card first.
    /// </summary>
    private BattleFighterDuelCard activeFighterDuelCard;
    private float visibilityDistanceMinWithScale;
    private float visibilityDistanceMaxWithScale;
    private float visibilityDistanceSimplifiedWithScale;
    private GalaxyEncounter galaxyEncounter;
    private Transform cameraTransform;
    private BattleScanViewWindow battleScanViewWindow;
    private bool isBound;
    /// <summary>
    /// Set on deactivation; Update then waits for both cards to finish hiding before destroying
    /// this object. Bind resets it.
    /// </summary>
    private bool destroyOnEndHide;

    public GameEntityGUID MatchGUID { get; private set; }
    public Vector3 Position { get; private set; }

    public bool IsInScanView { get; set; }
    public bool IsInOverview { get; set; }

    public bool IsActive { get; private set; }

    public BattleFighterDuelCard BattleFighterDuelCardSimple;
    public BattleFighterDuelCard BattleFighterDuelCardDetailed;

    public int RegisteredFightersCount
    {
        get
        {
            return this.registeredFighters.Count;
        }
    }

    public void Bind(GameEntityGUID matchGUID, Vector3 position, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
    {
        if (galaxyEncounter == null)
        {
            throw new ArgumentNullException("galaxyEncounter");
        }

        if (this.isBound)
        {
            this.Unbind();
        }

        this.isBound = true;
        this.destroyOnEndHide = false;

        this.IsActive = false;
        this.MatchGUID = matchGUID;
        this.Position = position;

        this.galaxyEncounter = galaxyEncounter;
        this.visibilityObstacles = visibilityObstacles;

        // Fetches the BattleScanViewWindow from the GUI service and stores it; Unbind clears it.
        this.battleScanViewWindow = Gui.GuiService.GetWindow<BattleScanViewWindow>(true);

        this.registeredFighters.Clear();
        
        // Each card is initialised, loaded and bound, then hidden instantly. The two cards start
        // invisible until RefreshVisibility picks one.
        this.BattleFighterDuelCardSimple.AgeTransform.Init();
        this.BattleFighterDuelCardSimple.Load();
        this.BattleFighterDuelCardSimple.Bind(this.MatchGUID, this.Position, this.galaxyEncounter, visibilityObstacles);
        this.BattleFighterDuelCardSimple.Hide(true);

        this.BattleFighterDuelCardDetailed.AgeTransform.Init();
        this.BattleFighterDuelCardDetailed.Load();
        this.BattleFighterDuelCardDetailed.Bind(this.MatchGUID, this.Position, this.galaxyEncounter, visibilityObstacles);
        this.BattleFighterDuelCardDetailed.Hide(true);

        visibilityDistanceMinWithScale = DistanceMin * ScaleFactor;
        visibilityDistanceMaxWithScale = DistanceMax * ScaleFactor;
        visibilityDistanceSimplifiedWithScale = DistanceSimplified * ScaleFactor;

        // The camera is taken from the simple card's galaxy screen, so that card must have a
        // GuiGalaxyScreen assigned.
        cameraTransform = BattleFighterDuelCardSimple.GuiGalaxyScreen.Camera.CameraTransform;
    }

    public void Unbind()
    {
        this.isBound = false;

        this.MatchGUID = GameEntityGUID.Zero;
        this.Position = Vector3.zero;
        this.galaxyEncounter = null;
        this.visibilityObstacles = null;
        this.battleScanViewWindow = null;

        this.BattleFighterDuelCardSimple.Unload();
        this.BattleFighterDuelCardSimple.Unbind();
        this.BattleFighterDuelCardSimple.Hide(true);

        this.BattleFighterDuelCardDetailed.Unload();
        this.BattleFighterDuelCardDetailed.Unbind();
        this.BattleFighterDuelCardDetailed.Hide(true);

        this.registeredFighters.Clear();
    }

    public void RegisterFighter(IGuiBattleCardHolder fighterCardHolder)
    {
        // Duplicates are logged and ignored, so each card receives a given fighter at most once.
        if (this.registeredFighters.Contains(fighterCardHolder))
        {
            Gui.Log("[FB] Trying to register the fighter {0} of group {1} in Duel {2} who is already registered.", new object[] { fighterCardHolder.EncounterEntity.EncounterEntityGUID, fighterCardHolder.EncounterEntity.GroupEncounterGUID, this.MatchGUID });
            return;
        }

        this.registeredFighters.Add(fighterCardHolder);
        
        this.BattleFighterDuelCardSimple.RegisterFighter(fighterCardHolder);
        this.BattleFighterDuelCardDetailed.RegisterFighter(fighterCardHolder);

        // Only the transition from zero to one fighter activates the controller; later
        // registrations just mark both cards for refresh.
        if (this.registeredFighters.Count == 1)
        {
            this.Activate(true);
        }

        this.BattleFighterDuelCardSimple.Dirty = true;
        this.BattleFighterDuelCardDetailed.Dirty = true;
    }

    public void UnregisterFighter(IGuiBattleCardHolder fighterCardHolder)
    {
        if (!this.registeredFighters.Contains(fighterCardHolder))
        {
            Gui.Log("[FB] Trying to unregister the fighter {0} of group {1} in Duel {2} who is not registered.", new object[] { fighterCardHolder.EncounterEntity.EncounterEntityGUID, fighterCardHolder.EncounterEntity.GroupEncounterGUID, this.MatchGUID });
            return;
        }

        this.BattleFighterDuelCardSimple.UnregisterFighter(fighterCardHolder);
        this.BattleFighterDuelCardDetailed.UnregisterFighter(fighterCardHolder);

        this.registeredFighters.Remove(fighterCardHolder);

        // Removing the last fighter deactivates the controller, which starts the hide-then-destroy
        // sequence in Update.
        if (this.registeredFighters.Count == 0)
        {
            this.Activate(false);
        }
    }

    public bool IsFighterRegistered(IGuiBattleCardHolder fighterCardHolder)
    {
        return this.registeredFighters.Contains(fighterCardHolder);
    }

    private void RefreshVisibility()
    {
        // Both cards are hidden outside the scan view and while the overview is open.
        if (!this.IsInScanView || this.IsInOverview)
        {
            if (this.activeFighterDuelCard != null)
            {
                this.activeFighterDuelCard.Hide();
                this.activeFighterDuelCard = null;
            }

            return;
        }

        if (this.registeredFighters.Count == 0)
        {
            if (this.activeFighterDuelCard != null)
            {
                this.activeFighterDuelCard.Hide();
                this.activeFighterDuelCard = null;
            }

            return;
        }

        Vector3 worldPosition = this.Position;
        Vector3 cameraPosition = cameraTransform.position;

        Vector3 cameraPointingVector = worldPosition - cameraPosition;
        float distance = cameraPointingVector.magnitude;
        cameraPointingVector.Normalize();

        // Despite its name, this flag is also true when the camera is closer than the minimum
        // distance. Both cards are hidden in either case.
        bool tooFar = distance < this.visibilityDistanceMinWithScale || distance > this.visibilityDistanceMaxWithScale;

        if (tooFar)
        {
            this.BattleFighterDuelCardSimple.Hide();
            this.BattleFighterDuelCardDetailed.Hide();
            this.activeFighterDuelCard = null;
            return;
        }

        // Example with the scaled values: a camera 50 units away shows the detailed card, 150
        // shows the simple one, and 500 or 2 shows neither.
        if (distance < this.visibilityDistanceSimplifiedWithScale)
        {
            // Show is called only when the choice changes, so a card already showing is not
            // re-shown every frame.
            if (this.activeFighterDuelCard != this.BattleFighterDuelCardDetailed)
            {
                if (this.activeFighterDuelCard != null)
                {
                    this.activeFighterDuelCard.Hide();
                }

                this.activeFighterDuelCard = this.BattleFighterDuelCardDetailed;

                this.activeFighterDuelCard.Show();
            }
        }
        else
        {
            if (this.activeFighterDuelCard != this.BattleFighterDuelCardSimple)
            {
                if (this.activeFighterDuelCard != null)
                {
                    this.activeFighterDuelCard.Hide();
                }

                this.activeFighterDuelCard = this.BattleFighterDuelCardSimple;

                this.activeFighterDuelCard.Show();
            }
        }
    }

    private void Update()
    {
        if (!this.IsActive)
        {
            // After deactivation, the object is destroyed only once both cards report not visible,
            // which lets a running hide finish first.
            if (this.destroyOnEndHide && !this.BattleFighterDuelCardSimple.Visible && !this.BattleFighterDuelCardDetailed.Visible)
            {
                Destroy(this.gameObject);
            }

            return;
        }

        this.RefreshVisibility();

        if (this.activeFighterDuelCard != null)
        {
            // Only the shown card is repositioned.
            this.activeFighterDuelCard.Positionning.UpdatePositionning();
        }
    }

    private void Activate(bool activate)
    {
        this.IsActive = activate;

        if (!this.IsActive)
        {
            // Setting the flag here, before hiding, lets Update destroy the object once the hide
            // has completed.
            this.destroyOnEndHide = true;
            if (this.activeFighterDuelCard != null)
            {
                this.activeFighterDuelCard.Hide();
                this.activeFighterDuelCard = null;
            }
        }
    }
}
