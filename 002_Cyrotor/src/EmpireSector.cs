/*
 * Draws one empire's sector of the diplomacy ring as seen by a watching empire: its arc, faction
 * icon, tribute buttons, leader card anchor and pressure gauges. Bind stores both empires and the
 * angle range, looks up the diplomacy services and any war between the two, then lays out each
 * part from StartAngle and EndAngle. Pointer and tribute callbacks are forwarded by name to the
 * client window, except that a click in GUI god mode edits pressure or war exhaust directly.
 * Unbind releases the references and the contextual diplomacy event subscription.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class EmpireSector : GuiBehaviour
{
	/// <summary>
	/// Alpha used while dimmed; EnableDimming and DisableDimming move between this value and 1.
	/// </summary>
	public static readonly float DimAlphaFactor = 0.6f;
	/// <summary>
	/// The pressure gauges span radii 0.35 to 0.89, a width of 0.54 shared by the positive and
	/// negative arcs.
	/// </summary>
	public static readonly float ArcPressureStartRadius = 0.35f;
	public static readonly float ArcPressureEndRadius = 0.89f;
	/// <summary>
	/// Base anchor radius, which RefreshLeaderCardAnchor scales down for sectors whose middle lies
	/// away from 180 degrees.
	/// </summary>
	public static readonly float LeaderCardAnchorRadius = 0.87f;
	public static readonly float HologramSizeDiminishingReturnRatio = 0.35f;
	public static readonly float HologramPositionDiminishingReturnRatio = 0.25f;
	public static readonly float FactionIconRadius = 0.94f;
	public static readonly float FactionSideButtonsOffset = 7.1f;
	/// <summary>
	/// Added to the sector's middle angle to place each tribute button beside the faction icon, on
	/// the same radius.
	/// </summary>
	public static readonly float WatchingTributeSideOffset = 9.1f;
	public static readonly float InspectedTributeSideOffset = 5f;
	/// <summary>
	/// Thickness of the moving trend strip, and how far its animation overshoots the edge of the
	/// diff band.
	/// </summary>
	public const float WarExhaustAnimThickness = 0.01f;
	public const float WarExhaustAnimOffset = 0.02f;

	#region Editor
	// Main sector button, which is also a hit collider
	public AgeControlButtonRadial ButtonSector;

	// Faction icon and circle
	public AgeTransform FactionIconGroup;
	public AgePrimitiveImage FactionIcon;
	public AgePrimitiveArc FactionIconCircle;

	// Leader card anchor
	public AgeTransform LeaderCardAnchor;

	// Gauge arcs
	public AgePrimitiveSector PositiveGaugeSector;
	public AgePrimitiveSector NegativeGaugeSector;
	public AgePrimitiveSector DiffGaugeSector;

	// Button arc expansion
	public AgeControlButtonRadial ButtonRadial;

	// Other UI-related fields and components
	public AgeModifierSet DimmingModifierSet;
	public AgeTransform ContextualAlertMarker;
	public GuiHighlightProjectedBaseTarget Highlight;

	// War exhaust sector gauge indicator
	public AgeModifierSector GaugeTrendModifierSector;
	public AgePrimitiveSector GaugeTrendSector;

	// Tribute
	public TributeItem WatchingTributeItem;
	public TributeItem InspectedTributeItem;
	#endregion

	#region Fields
	private DepartmentOfForeignAffairs departmentOfForeignAffairs;
	private IDiplomaticWarRepositoryService diplomaticWarRepositoryService;
	private IDiplomaticContractRepositoryService diplomaticContractRepositoryService;
	private IContextualDiplomacyService privateContextualDiplomacyService;
	private DiplomacyScreen diplomacyScreen;
	private DiplomaticContract proposedContract;
	private WarInstance warInstance;
	private float pressionGaugeLevel;
	#endregion

	#region Properties
	public bool Hovered
	{
		// True when the sector button or either tribute button is under the pointer.
		get { return this.ButtonRadial.Hovered || WatchingTributeItem.TributeButton.Hovered || InspectedTributeItem.TributeButton.Hovered; }
	}

	public GuiEmpire WatchingGuiEmpire
	{
		get;
		private set;
	}

	public GuiEmpire InspectedGuiEmpire
	{
		get;
		private set;
	}

	public float StartAngle
	{
		get;
		private set;
	}

	public float EndAngle
	{
		get;
		private set;
	}

	/// <summary>
	/// Distance in degrees of the sector's middle from 180; a sector from 90 to 150 has its middle
	/// at 120 and a CenterAngle of 60.
	/// </summary>
	public float CenterAngle
	{
		get;
		private set;
	}

	public GuiWindow Client
	{
		get;
		private set;
	}

	public LeaderCard LeaderCard
	{
		get;
		set;
	}

	public WarInstance WarInstance
	{
		get { return this.warInstance; }
	}

	public bool IsKnown
	{
		get;
		set;
	}

	private IContextualDiplomacyService ContextualDiplomacyService
	{
		get { return this.privateContextualDiplomacyService; }
		// Moves the OnTermNoLongerNewlyAvailable handler from the old service to the new one, so
		// assigning null in Unbind detaches it.
		set
		{
			if (this.privateContextualDiplomacyService != null)
			{
				this.privateContextualDiplomacyService.OnTermNoLongerNewlyAvailable -= ContextualDiplomacyService_OnTermNoLongerNewlyAvailable;
			}

			this.privateContextualDiplomacyService = value;

			if (this.privateContextualDiplomacyService != null)
			{
				this.privateContextualDiplomacyService.OnTermNoLongerNewlyAvailable += ContextualDiplomacyService_OnTermNoLongerNewlyAvailable;
			}
		}
	}
	#endregion

	#region Binding
	public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire, float startAngle, float endAngle, GuiWindow client)
	{
		this.WatchingGuiEmpire = watchingGuiEmpire;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.StartAngle = startAngle;
		this.EndAngle = endAngle;
		this.CenterAngle = Mathf.Abs((this.StartAngle + (this.EndAngle - this.StartAngle) * 0.5f) - 180f);
		this.Client = client;
		// The client must be a DiplomacyScreen, because BindFactionGroup and
		// RefreshContextualAlertMarker call it without a null check.
		this.diplomacyScreen = this.Client as DiplomacyScreen;
		this.departmentOfForeignAffairs = this.WatchingGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
		this.diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
		this.diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		this.ContextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		this.diplomaticContractRepositoryService.TryGetProposedDiplomaticContract(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, out this.proposedContract);
		this.diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire, out this.warInstance);
		// The inspected empire counts as known only if both the watching empire and the local
		// player know it; otherwise the gauges are hidden.
		this.IsKnown = GuiEmpire.IsKnownByLookingPlayer(InspectedGuiEmpire.Empire, this.WatchingGuiEmpire.Empire) && GuiEmpire.IsKnownByLookingPlayer(InspectedGuiEmpire.Empire, Gui.PlayerEmpire);

		// These layout steps read the angles, empires and services set above, so they must run
		// after them.
		BindArcs();
		BindFactionGroup();
		BindTributeItem();
		BindGauges();
		RefreshLeaderCardAnchor();
		RefreshPressureColors();

		if (this.Highlight != null)
		{
			this.Highlight.Specify(inspectedGuiEmpire.LocalizedName);
		}
	}

	public void Unbind()
	{
		if (this.Highlight != null)
		{
			this.Highlight.Unregister();
		}

		this.WatchingGuiEmpire = null;
		this.InspectedGuiEmpire = null;
		this.Client = null;
		this.diplomacyScreen = null;
		this.ContextualDiplomacyService = null;
		this.diplomaticContractRepositoryService = null;
		this.diplomaticWarRepositoryService = null;
		this.proposedContract = null;
		this.warInstance = null;
	}

	public void BindLeaderCard(LeaderCard leaderCard)
	{
		this.LeaderCard = leaderCard;
	}

	public void EnableDimming(bool instant = false)
	{
		// Does nothing when the alpha is already at the target. With instant the alpha is set at
		// once; otherwise the modifier set animates it.
		if (AgeTransform.Alpha != DimAlphaFactor)
		{
			if (instant)
			{
				AgeTransform.Alpha = DimAlphaFactor;
			}
			else
			{
				DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", DimAlphaFactor);
			}
		}
	}

	public void DisableDimming(bool instant = false)
	{
		if (AgeTransform.Alpha != 1f)
		{
			if (instant)
			{
				AgeTransform.Alpha = 1f;
			}
			else
			{
				DimmingModifierSet.AnimateTo("AgeTransform", "Alpha", 1f);
			}
		}
	}

	private void BindArcs()
	{
		ButtonSector.ReferenceSector.MinAngle = StartAngle;
		ButtonSector.ReferenceSector.MaxAngle = EndAngle;
	}

	private void BindFactionGroup()
	{
		// Position
		FactionIconGroup.SetPolarCoordinates((StartAngle + EndAngle) * 0.5f, FactionIconRadius, false);

		// Icon and color
		FactionIcon.Image = InspectedGuiEmpire.GetImageTexture(Gui.ImageSize.Medium, WatchingGuiEmpire.Empire);
		FactionIcon.TintColor = InspectedGuiEmpire.Color;
		FactionIconCircle.TintColor = InspectedGuiEmpire.Color;

		// The icon group is enabled only when the diplomacy screen allows negotiating with this
		// sector.
		FactionIconGroup.Enable = this.diplomacyScreen.CanNegotiateWith(this);

		// Contextual diplomacy marker
		RefreshContextualAlertMarker();
	}

	private void BindTributeItem()
	{
		// The watching item gives tribute from the watching empire to the inspected one, and the
		// inspected item takes it the other way.
		WatchingTributeItem.Bind(this, WatchingGuiEmpire.Empire, InspectedGuiEmpire.Empire, "TributeGive");
		InspectedTributeItem.Bind(this, InspectedGuiEmpire.Empire, WatchingGuiEmpire.Empire, "TributeTake");
		WatchingTributeItem.AgeTransform.SetPolarCoordinates((StartAngle + EndAngle) * 0.5f + WatchingTributeSideOffset, FactionIconRadius, false);
		InspectedTributeItem.AgeTransform.SetPolarCoordinates((StartAngle + EndAngle) * 0.5f + InspectedTributeSideOffset, FactionIconRadius, false);
	}

	private void RefreshContextualAlertMarker()
	{
		// Hidden by default; shown only when negotiation is possible and either new terms exist or
		// a truce can be forced on the inspected empire.
		this.ContextualAlertMarker.Visible = false;

		if (this.diplomacyScreen.CanNegotiateWith(this))
		{
			int numberOfAvailableTerms = ContextualDiplomacyService.GetNewlyAvailableTermCountWithEmpire(this.WatchingGuiEmpire.Empire, this.InspectedGuiEmpire.Empire);
			this.ContextualAlertMarker.Visible = ((numberOfAvailableTerms > 0) || this.departmentOfForeignAffairs.CanForceTruce(this.InspectedGuiEmpire.Empire, null));
		}
	}

	private void BindGauges()
	{
		// Empires that are unknown or eliminated get no gauges at all.
		if (!IsKnown || InspectedGuiEmpire.Empire.HasBeenEliminated)
		{
			this.PositiveGaugeSector.AgeTransform.Visible = false;
			this.NegativeGaugeSector.AgeTransform.Visible = false;
			this.DiffGaugeSector.AgeTransform.Visible = false;
			this.GaugeTrendSector.AgeTransform.Visible = false;
		}
		else
		{
			this.PositiveGaugeSector.MinAngle = StartAngle;
			this.PositiveGaugeSector.MaxAngle = EndAngle;

			this.NegativeGaugeSector.MinAngle = StartAngle;
			this.NegativeGaugeSector.MaxAngle = EndAngle;

			this.DiffGaugeSector.MinAngle = this.StartAngle;
			this.DiffGaugeSector.MaxAngle = this.EndAngle;

			this.GaugeTrendSector.MinAngle = this.StartAngle;
			this.GaugeTrendSector.MaxAngle = this.EndAngle;

			// Maps a gauge level of -1, 0 or 1 to 0, 0.5 or 1, which is the fraction of the radius
			// range given to the positive arc.
			float pressureGaugeLevel = (this.WatchingGuiEmpire.GetDiplomaticGaugeLevelWith(this.InspectedGuiEmpire.Empire) + 1f) * 0.5f;
			float pressureGaugeTrendValue = this.WatchingGuiEmpire.GetDiplomaticGaugeTrendWith(this.InspectedGuiEmpire.Empire);
			float globalRadiusRange = ArcPressureEndRadius - ArcPressureStartRadius;
			
			this.PositiveGaugeSector.MinRadius = ArcPressureStartRadius;
			// The positive arc also grows by the trend, clamped to 0..1. With level 0.2 and trend
			// 0.1 the fraction is 0.7, so the arc runs from 0.35 to 0.35 + 0.54 × 0.7 = 0.728 and
			// the negative arc fills 0.728 to 0.89.
			this.PositiveGaugeSector.MaxRadius = this.PositiveGaugeSector.MinRadius + (globalRadiusRange) * Mathf.Clamp01(pressureGaugeLevel + pressureGaugeTrendValue);
			// An arc of zero width is hidden; this happens when the clamped fraction is 0 for the
			// positive arc or 1 for the negative arc.
			this.PositiveGaugeSector.AgeTransform.Visible = (this.PositiveGaugeSector.MinRadius != this.PositiveGaugeSector.MaxRadius);

			this.NegativeGaugeSector.MinRadius = this.PositiveGaugeSector.MaxRadius;
			this.NegativeGaugeSector.MaxRadius = ArcPressureEndRadius;
			this.NegativeGaugeSector.AgeTransform.Visible = (this.NegativeGaugeSector.MinRadius != this.NegativeGaugeSector.MaxRadius);

			// The diff band marks the part of the arc that comes from the trend. For a rising
			// trend it sits at the top of the positive arc, 0.674 to 0.728 in the example above.
			// For a falling trend it starts at the positive arc's edge and reaches outward into
			// the negative arc.
			if (pressureGaugeTrendValue > 0f)
			{
				this.DiffGaugeSector.AgeTransform.Visible = true;

				this.DiffGaugeSector.MinRadius = Mathf.Max(this.PositiveGaugeSector.MinRadius, this.PositiveGaugeSector.MaxRadius - (globalRadiusRange) * pressureGaugeTrendValue);
				this.DiffGaugeSector.MaxRadius = this.PositiveGaugeSector.MaxRadius;
			}
			else if (pressureGaugeTrendValue < 0f)
			{
				this.DiffGaugeSector.AgeTransform.Visible = true;

				this.DiffGaugeSector.MinRadius = this.NegativeGaugeSector.MinRadius;
				this.DiffGaugeSector.MaxRadius = Mathf.Min(this.NegativeGaugeSector.MaxRadius, this.NegativeGaugeSector.MinRadius + (globalRadiusRange) * Mathf.Abs(pressureGaugeTrendValue));
			}
			else
			{
				this.DiffGaugeSector.AgeTransform.Visible = false;
			}

			this.GaugeTrendSector.AgeTransform.Visible = (pressureGaugeTrendValue != 0f);
			this.GaugeTrendModifierSector.enabled = (pressureGaugeTrendValue != 0f);

			// The trend strip is 0.01 thick. It lies at the diff band's inner edge for a rising
			// trend and at its outer edge otherwise, and takes the positive or the negative arc's
			// tint to match.
			if (this.GaugeTrendSector.AgeTransform.Visible)
			{
				this.GaugeTrendSector.MinRadius = (pressureGaugeTrendValue > 0f) ? this.DiffGaugeSector.MinRadius : this.DiffGaugeSector.MaxRadius - WarExhaustAnimThickness;
				this.GaugeTrendSector.MaxRadius = (pressureGaugeTrendValue > 0f) ? this.DiffGaugeSector.MinRadius + WarExhaustAnimThickness : this.DiffGaugeSector.MaxRadius;
				this.GaugeTrendSector.TintColor = (pressureGaugeTrendValue > 0f) ? this.PositiveGaugeSector.TintColor : this.NegativeGaugeSector.TintColor;
			}

			// The animation carries the strip across the boundary between the arcs. In the example
			// it starts at 0.674 and ends at 0.738 to 0.748, beyond the positive arc's edge. A
			// falling trend instead ends 0.01 to 0.02 inside the diff band's inner edge.
			if (this.GaugeTrendModifierSector.enabled)
			{
				this.GaugeTrendModifierSector.StartMinRadius = (pressureGaugeTrendValue > 0f) ? this.GaugeTrendSector.MinRadius : this.GaugeTrendSector.MaxRadius;
				this.GaugeTrendModifierSector.StartMaxRadius = (pressureGaugeTrendValue > 0f) ? this.GaugeTrendSector.MinRadius : this.GaugeTrendSector.MaxRadius;

				this.GaugeTrendModifierSector.EndMinRadius = (pressureGaugeTrendValue > 0f) ? this.DiffGaugeSector.MaxRadius - WarExhaustAnimThickness + WarExhaustAnimOffset : this.DiffGaugeSector.MinRadius - WarExhaustAnimOffset;
				this.GaugeTrendModifierSector.EndMaxRadius = (pressureGaugeTrendValue > 0f) ? this.DiffGaugeSector.MaxRadius + WarExhaustAnimOffset : this.DiffGaugeSector.MinRadius + WarExhaustAnimThickness - WarExhaustAnimOffset;
			}
		}
	}

	private void RefreshLeaderCardAnchor()
	{
		// Sectors away from 180 degrees pull the anchor inward by up to 25%. A CenterAngle of 60
		// gives 1 - 60/180 × 0.25 ≈ 0.917, so the radius becomes 0.87 × 0.917 ≈ 0.80.
		float offsetDiminishingReturnRatio = 1f - (this.CenterAngle / 180f) * HologramPositionDiminishingReturnRatio;
		float angle = (this.StartAngle + this.EndAngle) * 0.5f;
		this.LeaderCardAnchor.SetPolarCoordinates(angle, LeaderCardAnchorRadius * offsetDiminishingReturnRatio, false);
	}

	private void RefreshPressureColors()
	{
		this.PositiveGaugeSector.TintColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, true);
		this.NegativeGaugeSector.TintColor = DiplomacyScreen.GetPressureColor(this.WatchingGuiEmpire, this.InspectedGuiEmpire, false);
	}
	#endregion

	#region Events handling
	private void OnClickSectorCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			// Holding Left Alt reverses the direction of the 15-point change.
			int far = Input.GetKey(KeyCode.LeftAlt) ? -1 : 1;
			float exhaust = 15f;

			DiplomaticRelation relation = departmentOfForeignAffairs.GetDiplomaticRelation(this.InspectedGuiEmpire.Empire);
			if (relation.State.IsWarState)
			{
				// At war, 15 points of war exhaust go to the attacker role, or to the defender
				// role when Left Alt is held.
				this.WarInstance.TransferWarExhaust((far > 0 ? WarGroup.Role.Attacker : WarGroup.Role.Defender), exhaust);
			}
			else
			{
				// Outside war, pressure moves symmetrically. The watching empire's record of the
				// inspected empire gains 15 × far, the inspected empire's record of the watching
				// empire loses the same amount, and each record is refreshed after its base value
				// changes.
				SimulationObjectWrapper EmpireDSO = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(this.InspectedGuiEmpire.Index);
				float f = EmpireDSO.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);
				EmpireDSO.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, f + exhaust * far);
				EmpireDSO.Refresh();

				DepartmentOfForeignAffairs doa = this.InspectedGuiEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
				EmpireDSO = doa.GetDiplomaticEmpireSimulationObject(this.WatchingGuiEmpire.Index);
				f = EmpireDSO.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue);
				EmpireDSO.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, f - exhaust * far);
				EmpireDSO.Refresh();
			}

			// Marks the screen dirty so that it redraws with the edited values.
			diplomacyScreen.Dirty = true;
		}
		else if (this.Client != null)
		{
			// Outside god mode, the click is dispatched by method name to the client window, with
			// this sector as the argument.
			this.Client.SendMessage("OnClickEmpireSector", this);
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnHoverEmpireSector", this);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnLeaveEmpireSector", this);
		}
	}

	private void OnTributeItemEnter(TributeItem tributeItem)
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnHoverEmpireSector", this);
		}

		// Hovering a tribute button counts as hovering the sector and also shows that tribute on
		// the leader card. BindLeaderCard must have set the card beforehand, because it is used
		// without a null check.
		this.LeaderCard.ShowTribute(tributeItem);
	}

	private void OnTributeItemLeave()
	{
		if (this.Client != null)
		{
			this.Client.SendMessage("OnLeaveEmpireSector", this);
		}

		this.LeaderCard.HideTribute();
	}

	private void ContextualDiplomacyService_OnTermNoLongerNewlyAvailable(object sender, EventArgs e)
	{
		// Recomputes the alert marker whenever the service reports that a term is no longer newly
		// available.
		RefreshContextualAlertMarker();
	}
	#endregion
}
