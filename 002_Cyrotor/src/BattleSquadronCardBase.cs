/*
 * Common base for squadron cards. Load adds a time-window recorder for the squadron health ratio,
 * and Refresh updates the health gauge animations once the card is loaded. An optional targeting
 * arrow is hidden on Bind and Unbind. SetTargetingArrow places it on a circle around the card and
 * tints it by side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class BattleSquadronCardBase : BattleEntityCard, ITargetingArrowProvider
{
	#region Public Members
    public AgePrimitiveLabel ShipTitleLabel;

	/// <summary>
	/// Radius that SetTargetingArrow passes to SetPolarCoordinates when placing the arrow.
	/// </summary>
	public float TargetingArrowRadius = 1f;
	public bool UseTargetingArrow;
	public AgePrimitiveImage TargetingArrow;
	#endregion

	#region Private Members
	private BattleSquadronCardPositionning squadronPositionning;
	#endregion

	#region Public Propreties
	public bool CanUseTargetArrow
	{
		get
		{
			// Bind and Unbind touch the arrow only when the flag is set and an arrow image is
			// assigned.
			return this.UseTargetingArrow && this.TargetingArrow != null;
		}
	}
	#endregion

	public BattleSquadronCardPositionning SquadronPositionning
	{
		get
		{
			// Caches the cast of Positionning; if that is not a BattleSquadronCardPositionning,
			// the result stays null and the cast is retried on each access.
			if (this.squadronPositionning == null)
			{
				this.squadronPositionning = (this.Positionning as BattleSquadronCardPositionning);
			}
			return this.squadronPositionning;
		}
	}

	#region Public Methods
	public override void Load()
	{
		base.Load();
		this.recentValuesRecorderByProperty.Add(SimulationProperties.EncounterModule_Squadron.HealthRatio, new TimeSpanValuesRecorder(TrackingDuration));
	}

	public override void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		if (!this.isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleSquadronCardBase. Please load it before binding it!");
			return;
		}

		base.Bind(battleCardHolder, galaxyEncounter, visibilityObstacles);

		if (this.CanUseTargetArrow)
		{
			this.TargetingArrow.Visible = false;
		}
	}

	public override void Unbind()
	{
		if (this.CanUseTargetArrow)
		{
			this.TargetingArrow.Visible = false;
		}

		base.Unbind();
	}

	public void SetTargetingArrow(float angle)
	{
		if (this.TargetingArrow == null)
		{
			Gui.LogError("Trying to Setup a Targeting Arrow but it's not referenced :(");
			return;
		}

		if (this.GuiBattleCardHolder != null)
		{
			this.TargetingArrow.Visible = true;

			if (this.GuiBattleCardHolder.Empire.Index == Gui.PlayerEmpire.Index)
			{
				this.TargetingArrow.TintColor = Gui.GetColor("ColorBattlePlayerSide", false);
			}
			else
			{
				this.TargetingArrow.TintColor = Gui.GetColor("ColorBattleEnemySide", false);
			}

			// C# remainder keeps the dividend's sign, so negative results get 360 added: -90 stays
			// -90 and becomes 270, 450 gives 90, 720 gives 0, and the result lies in [0, 360).
			angle = angle % 360f;

			if (angle < 0f)
			{
				angle = angle + 360f;
			}

			this.TargetingArrow.AgeTransform.SetPolarCoordinates(angle, TargetingArrowRadius, false);
			// The tilt uses the same normalised angle as the polar placement, so the arrow's
			// rotation matches its position around the card.
			this.TargetingArrow.AgeTransform.TiltAngle = angle;
		}
		else
		{
			this.TargetingArrow.Visible = false;
		}
	}
	#endregion

	#region Private Methods
	protected override void Refresh()
	{
		base.Refresh();

		// Skips the gauge animation update while the card is not loaded.
		if (this.IsLoaded)
		{
			this.UpdateHealthGaugeAnimationStates();
		}
	}
	#endregion
}
