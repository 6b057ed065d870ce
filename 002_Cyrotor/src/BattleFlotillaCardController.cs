/*
 * Drives one flotilla card for a battle entity holder: binding loads and binds the card and starts
 * per-frame work, and unbinding tears all of it down. While active, each Update decides visibility
 * from scan view, overview and the camera's distance to the holder. It pushes that visibility to
 * the registered ship card controllers, then repositions the card. Holder events feed selected
 * damage, shot and shield changes into the card, and deactivate it once destruction completes.
 * OnShowBattleScreen must run after Bind, or the distance range stays at zero.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class BattleFlotillaCardController : MonoBehaviour
{
	public IGuiBattleCardHolder BattleEntityCardHolder
	{
		get
		{
			return this.privateBattleEntityCardHolder;
		}
		// Moves the event subscriptions along with the holder, so a replaced or cleared holder
		// stops calling back into this controller.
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

	public bool IsInScanView { get; set; }

	public bool IsInOverview { get; set; }

	public bool IsActive { get; private set; }

	public void OnShowBattleScreen()
	{
		Gui.AssertNotNull(this.BattleEntityCardHolder);
		// Distance limits are scaled by the holder's factor, e.g. min 10, max 500 and scale factor
		// 2 give a visible band of 20 to 1000.
		this.visibilityDistanceMinWithScale = this.BattleEntityCardHolder.VisibilityDistanceMin * this.BattleEntityCardHolder.GuiBattleCardScaleFactor;
		this.visibilityDistanceMaxWithScale = this.BattleEntityCardHolder.VisibilityDistanceMax * this.BattleEntityCardHolder.GuiBattleCardScaleFactor;
	}

	public void OnHideBattleScreen()
	{
		// With both limits at zero, any positive distance is out of range, so outside overview the
		// card stays hidden.
		this.visibilityDistanceMinWithScale = 0f;
		this.visibilityDistanceMaxWithScale = 0f;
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
		// Rebinding first drops the previous holder's card state and subscriptions.
		if (this.BattleEntityCardHolder != null)
		{
			this.Unbind();
		}
		this.BattleEntityCardHolder = battleCardHolder;
		this.galaxyEncounter = galaxyEncounter;

		// Children from an earlier binding are forgotten, so ship controllers must register after
		// Bind.
		this.childBattleShipCardControllers.Clear();

		this.BattleFlotillaCard.AgeTransform.Init();
		this.BattleFlotillaCard.Load();
		this.BattleFlotillaCard.Bind(this.BattleEntityCardHolder, this.galaxyEncounter, visibilityObstacles);
		this.BattleFlotillaCard.Hide(true);
		// The camera transform is cached here and used by every later visibility check.
		this.cameraTransform = this.BattleFlotillaCard.GuiGalaxyScreen.Camera.CameraTransform;

		this.Activate(true);
	}

	public void Unbind()
	{
		this.BattleFlotillaCard.Hide(true);
		this.BattleFlotillaCard.Unbind();

		this.BattleFlotillaCard.Unload();
		this.BattleEntityCardHolder = null;
		this.galaxyEncounter = null;
		this.childBattleShipCardControllers.Clear();
		this.Activate(false);
	}

	public void RegisterChildBattleShipCardController(BattleShipCardController battleShipCardController)
	{
		this.childBattleShipCardControllers.Add(battleShipCardController);
	}

	private void Activate(bool activate)
	{
		this.IsActive = activate;
		if (!this.IsActive)
		{
			this.BattleFlotillaCard.Hide(true);
		}
	}

	private void RefreshVisibility()
	{
		// Outside scan view the card hides, but the child flags keep their last value.
		if (!this.IsInScanView)
		{
			this.BattleFlotillaCard.Hide();

			return;
		}

		var targetPosition = this.BattleEntityCardHolder.Position;
		var cameraPosition = this.cameraTransform.position;
		var distance = (targetPosition - cameraPosition).magnitude;

		bool isCardVisibilityRangeExceeded = distance < this.visibilityDistanceMinWithScale || distance > this.visibilityDistanceMaxWithScale;

		// Overview mode shows the card whatever the distance.
		if (isCardVisibilityRangeExceeded && !this.IsInOverview)
		{
			this.BattleFlotillaCard.Hide();

			for (int i = 0; i < this.childBattleShipCardControllers.Count; i++)
			{
				this.childBattleShipCardControllers[i].IsParentFlotillaCardVisible = false;
			}
		}
		else
		{
			this.BattleFlotillaCard.Show();

			for (int i = 0; i < this.childBattleShipCardControllers.Count; i++)
			{
				this.childBattleShipCardControllers[i].IsParentFlotillaCardVisible = true;
			}
		}
	}

	private void Update()
	{
		if (!this.IsActive)
		{
			return;
		}

		this.RefreshVisibility();
		this.BattleFlotillaCard.Positionning.UpdatePositionning();
	}

	private void GuiBattleCardHolder_SimulationPropertyChanged(object sender, GalaxyEncounterEntitySimulationPropertyChangedEventArgs args)
	{
		// Only these damage, shot/hit and shield properties are forwarded with their delta; any
		// other property change is ignored.
		if (args.PropertyName == SimulationProperties.EncounterShip.DamageApplied ||
			args.PropertyName == SimulationProperties.EncounterShip.DamageAppliedAbsorbedByShield ||
			args.PropertyName == SimulationProperties.EncounterShip.DamageAppliedAbsorbedByHullPlating ||
			args.PropertyName == SimulationProperties.EncounterShip.DamageReceived ||
			args.PropertyName == SimulationProperties.EncounterShip.DamageReceivedAbsorbedByShield ||
			args.PropertyName == SimulationProperties.EncounterShip.DamageReceivedAbsorbedByHullPlating ||
			args.PropertyName == SimulationProperties.EncounterShip.TotalShotSent ||
			args.PropertyName == SimulationProperties.EncounterShip.TotalHitSent ||
			args.PropertyName == SimulationProperties.EncounterShip.TotalShotReceived ||
			args.PropertyName == SimulationProperties.EncounterShip.TotalHitReceived ||
			args.PropertyName == SimulationProperties.Ship.Shield)
		{
			this.BattleFlotillaCard.RecordPropertyValueChange(args.PropertyName, args.DeltaValue);
		}
	}

	private void GuiBattleCardHolder_DestructionComplete(object sender, EventArgs e)
	{
		// Deactivation hides the card and stops Update work; subscriptions stay until Unbind or a
		// new Bind.
		this.Activate(false);
	}

	public BattleFlotillaCard BattleFlotillaCard;

	private float visibilityDistanceMinWithScale;
	private float visibilityDistanceMaxWithScale;

	private GalaxyEncounter galaxyEncounter;
	private Transform cameraTransform;

	private List<BattleShipCardController> childBattleShipCardControllers = new List<BattleShipCardController>();

	private IGuiBattleCardHolder privateBattleEntityCardHolder;
}
