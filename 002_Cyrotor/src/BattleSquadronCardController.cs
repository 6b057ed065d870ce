/*
 * Drives one squadron's pair of battle cards, a detailed one and a simplified one, and links
 * squadrons that dock onto each other. Bind loads and binds both cards hidden and activates the
 * controller. Each Update while active then picks which card to show, if any, from camera
 * distance, occlusion, docking and view mode, and positions it. Through the holder it forwards
 * damage and health-ratio deltas to both cards and deactivates on destruction. On docking it
 * registers this squadron as attacker or escort on the dock holder's providers, or as a duelist.
 * As a provider itself it keeps the attackers registered on it and raises a collection event for
 * attacker cards.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class BattleSquadronCardController : MonoBehaviour, IDockHolderEntityCardProvider
{
	#region Public Events
	/// <summary>
	/// Raised after RegisteredAttackers changes, with Add or Remove and the holder as the element;
	/// the attacker card classes subscribe to it to mirror docked attackers.
	/// </summary>
	public event CollectionChangeEventHandler OnRegisteredAttackersCollectionChanged;
	#endregion

	#region Public Members
	public BattleSquadronCardDetailed DetailedBattleSquadronCard;
	public BattleSquadronCardSimple SimplifiedBattleSquadronCard;
	#endregion

	#region Private Members
	/// <summary>
	/// Other holders whose bounds can hide this card; stored by Bind and read by IsOccluded.
	/// </summary>
	private List<IGuiBattleCardHolder> visibilityObstacles;

	// Current State
	private BattleEntityCard activeBattleSquadronCard = null;
	/// <summary>
	/// Visibility distances multiplied by the holder's card scale factor, set by OnShowBattleScreen
	/// and zeroed on hide; for example, VisibilityDistanceMax 100 with scale factor 2 gives 200.
	/// </summary>
	private float visibilityDistanceMinWithScale = 0f;
	private float visibilityDistanceMaxWithScale = 0f;
	private float visibilityDistanceSimplifiedWithScale = 0.0f;
	private GalaxyEncounter galaxyEncounter;
	private Transform cameraTransform;
	private BattleScanViewWindow battleScanViewWindow;
	private IGuiBattleCardHolder privateBattleEntityCardHolder;
	/// <summary>
	/// Attackers docked on this squadron, in registration order; cleared on Bind and on Unbind.
	/// </summary>
	private List<IGuiBattleCardHolder> registeredAttackers = new List<IGuiBattleCardHolder>();
	/// <summary>
	/// Providers this squadron registered on when it last docked, so undocking unregisters from the
	/// same ones rather than querying DockHolder again.
	/// </summary>
	private List<IDockHolderEntityCardProvider> currentDockHolderEntityCardProviders = new List<IDockHolderEntityCardProvider>();
	#endregion

	#region Public Properties
	public IGuiBattleCardHolder GuiBattleCardHolder
	{
		get
		{
			return this.privateBattleEntityCardHolder;
		}
		private set
		{
			// Detaches the three handlers from the old holder before attaching them to the new
			// one. Assigning null in Unbind therefore leaves no handler behind, and assigning the
			// same holder again does not subscribe twice.
			if (this.privateBattleEntityCardHolder != null)
			{
				this.privateBattleEntityCardHolder.SimulationPropertyChanged -= this.GuiBattleCardHolder_SimulationPropertyChanged;
				this.privateBattleEntityCardHolder.DestructionComplete -= this.GuiBattleCardHolder_DestructionComplete;
				this.privateBattleEntityCardHolder.Docked -= this.GuiBattleCardHolder_Docked;
			}

			this.privateBattleEntityCardHolder = value;

			if (this.privateBattleEntityCardHolder != null)
			{
				this.privateBattleEntityCardHolder.SimulationPropertyChanged += this.GuiBattleCardHolder_SimulationPropertyChanged;
				this.privateBattleEntityCardHolder.DestructionComplete += this.GuiBattleCardHolder_DestructionComplete;
				this.privateBattleEntityCardHolder.Docked += this.GuiBattleCardHolder_Docked;
			}
		}
	}

	public bool IsInScanView { get; set; }
	public bool IsInOverview { get; set; }
	public bool IsActive { get; private set; }
	public bool IsDocked { get; private set; }

	public GuiBattleCardHolderDockingRole DockingRole { get; private set; }
	public IGuiBattleCardHolder DockHolder { get; private set; }

	public IEnumerable<BattleEntityCard> BattleEntityCards
	{
		// Yields the simplified card, then the detailed one; Docking_RegisterOnDockHolder walks
		// this on a dock holder's provider to register on both cards.
		get
		{
			yield return this.SimplifiedBattleSquadronCard;
			yield return this.DetailedBattleSquadronCard;
		}
	}

	public List<IGuiBattleCardHolder> RegisteredAttackers
	{
		// Returns the live list, not a copy; it changes through OnRegisterAttacker and
		// OnUnregisterAttacker.
		get
		{
			return this.registeredAttackers;
		}
	}
	#endregion

	#region Public Methods
	public void OnShowBattleScreen()
	{
		// Needs a bound holder. Until this runs after Bind, the three distances stay zero, so
		// RefreshVisibility treats any positive distance as too far and keeps both cards hidden.
		Gui.AssertNotNull(this.GuiBattleCardHolder);

		this.visibilityDistanceMinWithScale = this.GuiBattleCardHolder.VisibilityDistanceMin * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
		this.visibilityDistanceMaxWithScale = this.GuiBattleCardHolder.VisibilityDistanceMax * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
		this.visibilityDistanceSimplifiedWithScale = this.GuiBattleCardHolder.VisibilityDistanceSimplified * this.GuiBattleCardHolder.GuiBattleCardScaleFactor;
	}

	public void OnHideBattleScreen()
	{
		this.visibilityDistanceMinWithScale = 0f;
		this.visibilityDistanceMaxWithScale = 0f;
		this.visibilityDistanceSimplifiedWithScale = 0f;
	}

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

		// Rebinding first fully unbinds the previous holder, cards included.
		if (this.GuiBattleCardHolder != null)
		{
			this.Unbind();
		}

		this.GuiBattleCardHolder = battleCardHolder;
		this.galaxyEncounter = galaxyEncounter;
		this.visibilityObstacles = visibilityObstacles;
		this.battleScanViewWindow = Gui.GuiService.GetWindow<BattleScanViewWindow>(true);
		this.DockingRole = GuiBattleCardHolderDockingRole.Undefined;
		this.IsDocked = false;
		this.registeredAttackers.Clear();

		// Each card is initialised and loaded before its Bind, because the card Bind methods log
		// and return when not loaded. Both cards start hidden until RefreshVisibility picks one.
		this.DetailedBattleSquadronCard.AgeTransform.Init();
		this.DetailedBattleSquadronCard.Load();
		this.DetailedBattleSquadronCard.Bind(this.GuiBattleCardHolder, this.galaxyEncounter, visibilityObstacles);
		this.DetailedBattleSquadronCard.Hide(true);

		this.SimplifiedBattleSquadronCard.AgeTransform.Init();
		this.SimplifiedBattleSquadronCard.Load();
		this.SimplifiedBattleSquadronCard.Bind(this.GuiBattleCardHolder, this.galaxyEncounter, visibilityObstacles);
		this.SimplifiedBattleSquadronCard.Hide(true);

		// Taken from the detailed card's galaxy screen; RefreshVisibility uses it every frame as
		// the viewpoint for distance and occlusion.
		this.cameraTransform = this.DetailedBattleSquadronCard.GuiGalaxyScreen.Camera.CameraTransform;

		this.Activate(true);
	}

	public void Unbind()
	{
		// Each card is hidden, unbound and then unloaded, the reverse of the order Bind sets it
		// up.
		if (this.DetailedBattleSquadronCard != null)
		{
			this.DetailedBattleSquadronCard.Hide(true);
			this.DetailedBattleSquadronCard.Unbind();
			this.DetailedBattleSquadronCard.Unload();
		}

		if (this.SimplifiedBattleSquadronCard != null)
		{
			this.SimplifiedBattleSquadronCard.Hide(true);
			this.SimplifiedBattleSquadronCard.Unbind();
			this.SimplifiedBattleSquadronCard.Unload();
		}

		this.GuiBattleCardHolder = null;
		this.DockingRole = GuiBattleCardHolderDockingRole.Undefined;
		this.IsDocked = false;
		this.registeredAttackers.Clear();
		this.battleScanViewWindow = null;
		this.galaxyEncounter = null;
		this.visibilityObstacles = null;

		// Deactivation stops the per-frame refresh and hides whichever card was showing.
		this.Activate(false);
	}

	public void OnRegisterAttacker(IGuiBattleCardHolder cardHolder)
	{
		// The list is updated before the event is raised, so handlers reading RegisteredAttackers
		// already see the holder; a holder registered twice appears twice.
		this.RegisteredAttackers.Add(cardHolder);
		if (this.OnRegisteredAttackersCollectionChanged != null)
		{
			this.OnRegisteredAttackersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, cardHolder));
		}
	}

	public void OnUnregisterAttacker(IGuiBattleCardHolder cardHolder)
	{
		// List.Remove drops only the first matching entry, and the Remove event is raised even
		// when the holder was not in the list.
		this.RegisteredAttackers.Remove(cardHolder);
		if (this.OnRegisteredAttackersCollectionChanged != null)
		{
			this.OnRegisteredAttackersCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, cardHolder));
		}
	}
	#endregion

	#region Private Methods
	private void Activate(bool activate)
	{
		// Only deactivation hides the card here; activating shows nothing until the next
		// RefreshVisibility.
		this.IsActive = activate;

		// Hide activeBattleSquadronCard if exist
		if (!this.IsActive && this.activeBattleSquadronCard != null)
		{
			this.activeBattleSquadronCard.Hide(true);
			this.activeBattleSquadronCard = null;
		}
	}

	private void RefreshVisibility()
	{
		// A docked squadron hides both cards whatever the view mode.
		if (this.IsDocked)
		{
			// Hide both
			this.DetailedBattleSquadronCard.Hide();
			this.SimplifiedBattleSquadronCard.Hide();
			this.activeBattleSquadronCard = null;
		}
		else
		{
			// Outside the scan view, or in overview, only the card marked active is hidden.
			if (!this.IsInScanView || this.IsInOverview)
			{
				if (this.activeBattleSquadronCard != null)
				{
					// Hide the card if you are not the active one (trying to show)
					this.activeBattleSquadronCard.Hide();
					this.activeBattleSquadronCard = null;
				}
			}
			else
			{
				Vector3 position = this.GuiBattleCardHolder.Position;
				Vector3 cameraPosition = this.cameraTransform.position;

				// vector from camera to card
				Vector3 deltaPositionVector = position - cameraPosition;
				float distance = deltaPositionVector.magnitude;
				Vector3 cameraToNewPositionDirection = deltaPositionVector.normalized;

				// visibility checks
				bool distanceIsTooFar = distance < visibilityDistanceMinWithScale || distance > visibilityDistanceMaxWithScale;
				// The && skips the occlusion ray test unless the holder asks for it.
				bool isOccluded = this.GuiBattleCardHolder.CheckOcclusionForGuiBattleCard && this.IsOccluded(cameraPosition, cameraToNewPositionDirection);

				// Distances outside [min, max] or an occluded card hide both cards. Otherwise a
				// distance below the simplified threshold shows the detailed card, and anything
				// else shows the simplified one. With min 10, max 200 and threshold 50: 5 or 250
				// hides both, 30 shows detailed, 120 shows simplified.
				if (distanceIsTooFar || isOccluded)
				{
					// Hide both
					this.DetailedBattleSquadronCard.Hide();
					this.SimplifiedBattleSquadronCard.Hide();
					this.activeBattleSquadronCard = null;
				}
				else if (distance < visibilityDistanceSimplifiedWithScale)
				{
					// Show is called only when the chosen card changes, with the previous card
					// hidden first, so a steady view does not re-show a card each frame.
					if (activeBattleSquadronCard != this.DetailedBattleSquadronCard)
					{
						if (activeBattleSquadronCard != null)
						{
							activeBattleSquadronCard.Hide();
						}

						this.activeBattleSquadronCard = this.DetailedBattleSquadronCard;
						this.activeBattleSquadronCard.Show();
					}
				}
				else if (activeBattleSquadronCard != this.SimplifiedBattleSquadronCard)
				{
					if (activeBattleSquadronCard != null)
					{
						activeBattleSquadronCard.Hide();
					}

					this.activeBattleSquadronCard = this.SimplifiedBattleSquadronCard;
					this.activeBattleSquadronCard.Show();
				}
			}
		}
	}
	
	/// <summary>
	/// Casts a ray from the camera toward this card and reports true if it hits any other active
	/// holder's bounds before reaching this card.
	/// </summary>
	private bool IsOccluded(Vector3 cameraPosition, Vector3 cameraToNewPositionDirection)
	{
		// Camera-to-card distance; only hits closer than this count, so obstacles behind the card
		// are ignored.
		float cardDistance = (this.GuiBattleCardHolder.Position - cameraPosition).magnitude;
		for (int i = 0; i < this.visibilityObstacles.Count; i++)
		{
			IGuiBattleCardHolder battleCardHolder = this.visibilityObstacles[i];

			// Do not check against self.
			if (battleCardHolder == this.GuiBattleCardHolder)
			{
				continue;
			}

			// To avoid to check against inactive cards
			if (!battleCardHolder.IsActive)
			{
				continue;
			}

			// Card position and rotation.
			Vector3 position = battleCardHolder.Position;
			Quaternion rotation = battleCardHolder.Rotation;

			// Inverse rotation of the targeted card.
			Quaternion invRotation = Quaternion.Inverse(rotation);

			// Ray origin in the local space of the targeted card.
			Vector3 rayOrigin = cameraPosition - position;
			// Moving the ray into the obstacle's local space lets the axis-aligned Bounds test a
			// rotated box. Rotation preserves length, so the direction stays unit length and hit
			// distances stay comparable to cardDistance.
			rayOrigin = invRotation * rayOrigin;

			// Ray direction in the local space of the targeted card.
			Vector3 rayDirection = invRotation * cameraToNewPositionDirection;

			Ray ray = new Ray(rayOrigin, rayDirection);

			float distance = 0.0f;
			// The test box keeps the obstacle's local centre at 80% of its size, so a size of 10
			// becomes 8 and rays that graze the edges do not count.
			Bounds occlusionBox = new Bounds(battleCardHolder.LocalBounds.center, battleCardHolder.LocalBounds.size * 0.8f);

			if (occlusionBox.IntersectRay(ray, out distance) && distance < cardDistance)
			{
				return true;
			}
		}

		return false;
	}

	private void Update()
	{
		if (this.IsActive)
		{
			this.RefreshVisibility();

			// Positioning runs after the visibility pass, so a card shown this frame is placed in
			// the same frame.
			if (this.activeBattleSquadronCard != null)
			{
				this.activeBattleSquadronCard.Positionning.UpdatePositionning();
			}
		}
	}

	#region Events
	private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
			args.PropertyName == SimulationProperties.EncounterModule_Squadron.HealthRatio)
		{
			// Both cards record the change, the hidden one included, so either has the history
			// when it becomes the shown card.
			this.DetailedBattleSquadronCard.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
			this.SimplifiedBattleSquadronCard.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}

	private void GuiBattleCardHolder_DestructionComplete(object sender, EventArgs e)
	{
		// Only deactivates; the holder handlers stay attached until Unbind.
		this.Activate(false);
	}

	private void GuiBattleCardHolder_Docked(object sender, GuiBattleCardHolderDockedEventArgs args)
	{
		// Ignores notifications for any other entity by comparing encounter entity GUIDs.
		if (args.Entity.EncounterEntity.EncounterEntityGUID != this.GuiBattleCardHolder.EncounterEntity.EncounterEntityGUID)
		{
			Gui.LogError("[KT] Docking entities doesn't match. Should not happen!");
			return;
		}

		this.IsDocked = args.Docked;
		this.DockingRole = args.Role;
		this.DockHolder = args.DockHolder;

		// A fighter still registered in a duel is removed from it before the new role is handled.
		if (this.IsDocked && this.battleScanViewWindow.IsFighterInDuel(this.GuiBattleCardHolder))
		{
			this.battleScanViewWindow.UnregisterFighterDuel(this.GuiBattleCardHolder);
			Gui.LogWarning("[KT] Sometimes, a duelist fighter go on to be docked as something else while still being docked as duelist, so we unregister it first.");
		}

		// Every role marks both cards dirty. Assaulter and Chaser register as attackers, and
		// Chaser first drops any escort registration. Escort registers as escort, Duelist
		// registers or unregisters the duel with the window, and Target does nothing more.
		// Undocking runs the same branches, since Docking_RegisterOnDockHolder checks IsDocked.
		switch (this.DockingRole)
		{
			case GuiBattleCardHolderDockingRole.Assaulter:
				this.SimplifiedBattleSquadronCard.Dirty = true;
				this.DetailedBattleSquadronCard.Dirty = true;
				this.Docking_RegisterOnDockHolder(DockingMetaRole.Attacker);
				break;
			case GuiBattleCardHolderDockingRole.Chaser:
				this.SimplifiedBattleSquadronCard.Dirty = true;
				this.DetailedBattleSquadronCard.Dirty = true;
				this.Docking_RegisterOnDockHolder(DockingMetaRole.Attacker, forceUnregister: true);
				break;
			case GuiBattleCardHolderDockingRole.Duelist:
				this.SimplifiedBattleSquadronCard.Dirty = true;
				this.DetailedBattleSquadronCard.Dirty = true;
				if (this.IsDocked)
				{
					this.battleScanViewWindow.RegisterFighterDuel(this.GuiBattleCardHolder, args.DockInitialPosition, args.MatchGUID);
				}
				else
				{
					this.battleScanViewWindow.UnregisterFighterDuel(this.GuiBattleCardHolder, args.MatchGUID);
				}
				break;
			case GuiBattleCardHolderDockingRole.Escort:
				this.SimplifiedBattleSquadronCard.Dirty = true;
				this.DetailedBattleSquadronCard.Dirty = true;
				this.Docking_RegisterOnDockHolder(DockingMetaRole.Escort);
				break;
			case GuiBattleCardHolderDockingRole.Target:
				this.SimplifiedBattleSquadronCard.Dirty = true;
				this.DetailedBattleSquadronCard.Dirty = true;
				break;
			case GuiBattleCardHolderDockingRole.Undefined:
			default:
				Gui.LogWarning("Undefined Docking Role for entity {0}", args.Entity.EncounterEntity.Name);
				break;
		}
	}
	#endregion
	
	/// <summary>
	/// On docking, replaces the stored provider list with the dock holder's providers and registers
	/// this holder on every card of each. As Attacker it also calls each provider's
	/// OnRegisterAttacker, which on a BattleSquadronCardController raises its collection event. On
	/// undocking it reverses this for the stored providers and clears the list. forceUnregister
	/// matters only when docking as Attacker.
	/// </summary>
	private void Docking_RegisterOnDockHolder(DockingMetaRole metaRole, bool forceUnregister  = false)
	{
		if (this.IsDocked)
		{
			this.currentDockHolderEntityCardProviders.Clear();

			foreach (IDockHolderEntityCardProvider dockHolderEntityCardProvider in this.battleScanViewWindow.GetDockHolderEntityCardProviders(this.DockHolder))
			{
				// This method will be called only if the card is actually docking while in battle,
				// at this point, the providers already exist and are already loaded.
				Gui.AssertNotNull(dockHolderEntityCardProvider);

				foreach (BattleEntityCard battleEntityCard in dockHolderEntityCardProvider.BattleEntityCards)
				{
					if (metaRole == DockingMetaRole.Attacker)
					{
						if (forceUnregister && battleEntityCard.IsEscortedBy(this.GuiBattleCardHolder))
						{
							battleEntityCard.UnregisterEscortingEntity(this.GuiBattleCardHolder);
							Gui.LogWarning("[KT] Sometimes, a duelist fighter go on to be docked as chaser while still being docked as escort, so we unregister it first.");
						}

						battleEntityCard.RegisterAttackingEntity(this.GuiBattleCardHolder);
					}
					else if (metaRole == DockingMetaRole.Escort)
					{
						battleEntityCard.RegisterEscortingEntity(this.GuiBattleCardHolder);
					}
				}

				if (metaRole == DockingMetaRole.Attacker)
				{
					dockHolderEntityCardProvider.OnRegisterAttacker(this.GuiBattleCardHolder);
				}

				this.currentDockHolderEntityCardProviders.Add(dockHolderEntityCardProvider);
			}
		}
		else
		{
			foreach (IDockHolderEntityCardProvider dockHolderEntityCardProvider in this.currentDockHolderEntityCardProviders)
			{
				Gui.AssertNotNull(dockHolderEntityCardProvider);

				foreach (BattleEntityCard battleEntityCard in dockHolderEntityCardProvider.BattleEntityCards)
				{
					if (metaRole == DockingMetaRole.Attacker)
					{
						battleEntityCard.UnregisterAttackingEntity(this.GuiBattleCardHolder);
					}
					else if (metaRole == DockingMetaRole.Escort)
					{
						battleEntityCard.UnregisterEscortingEntity(this.GuiBattleCardHolder);
					}
				}

				if (metaRole == DockingMetaRole.Attacker)
				{
					dockHolderEntityCardProvider.OnUnregisterAttacker(this.GuiBattleCardHolder);
				}
			}

			this.currentDockHolderEntityCardProviders.Clear();
		}
	}

	/// <summary>
	/// Collapses docking roles into the two registration kinds; Assaulter and Chaser both map to
	/// Attacker.
	/// </summary>
	private enum DockingMetaRole
	{
		Escort,
		Attacker
	}
	#endregion
}
