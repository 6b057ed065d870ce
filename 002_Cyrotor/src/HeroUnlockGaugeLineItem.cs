/*
 * One row of the class odds table. Bind wraps the unlocked class in a GuiHeroProperty and makes it
 * the row tooltip's target, anchored to the caller's transform. Refresh must follow, since it
 * fills that property's description, the class icon and a background whose height shows the
 * class's share of the gauge's points next turn. In god mode a click or double-click posts an
 * order adding 10 or 990 points to the class. When the order is processed, the enclosing
 * HeroUnlockSidePanel is marked dirty.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class HeroUnlockGaugeLineItem : GuiBehaviour
{
	public AgePrimitiveImage Background;

	public AgePrimitiveImage ClassIcon;

	public HeroUnlockClassGauge ClassGauge;

	public HeroUnlockGauge Gauge;

	private AgeTooltip classTooltip;

	private GuiHeroProperty guiHeroPropertyClass;

	public void Bind(HeroUnlockClassGauge classGauge, HeroUnlockGauge gauge, AgeTransform anchor)
	{
		this.ClassGauge = classGauge;
		this.Gauge = gauge;
		this.guiHeroPropertyClass = new GuiHeroProperty(this.ClassGauge.UnlockedClass, "CategoryHeroClass");
		// The tooltip is looked up once and reused on later Binds.
		if (this.classTooltip == null)
		{
			this.classTooltip = base.AgeTransform.AgeTooltip;
		}
		this.classTooltip.Class = this.guiHeroPropertyClass.TooltipClass;
		this.classTooltip.Target = this.guiHeroPropertyClass;
		this.classTooltip.Anchor = anchor;
	}

	public void Unbind()
	{
		this.classTooltip.ReleaseData();
		this.guiHeroPropertyClass = null;
		this.ClassGauge = null;
		this.Gauge = null;
	}

	public void Refresh()
	{
		string arg = Gui.Localize("%AcademySideHeroClassUnlockFormat", new object[]
		{
			this.guiHeroPropertyClass.Title.ToUpper(),
			this.ClassGauge.GetPointsStock().ToString(0, false, false)
		});
		string gaugeDetails = this.ClassGauge.GetDetails();
		if (string.IsNullOrEmpty(gaugeDetails))
		{
			gaugeDetails = Gui.Localize("%AcademySideHeroClassUnlockNoProgressTitle");
		}
		this.guiHeroPropertyClass.AdditionalDescription = "\r\n" + arg + "\r\n" + gaugeDetails;
		this.ClassIcon.Image = this.guiHeroPropertyClass.GetImage("Small");
		float classShare = 0f;
		// A gauge with no points next turn leaves the share at 0 rather than dividing by zero.
		if (this.Gauge.GetPointsNextTurn() != 0f)
		{
			classShare = this.ClassGauge.GetPointsNextTurn() / this.Gauge.GetPointsNextTurn();
		}
		// The background fills upward from the bottom: a share of 0.25 gives PercentTop 75, and
		// shares of 2% or less hide it.
		if (classShare > 0.02f)
		{
			this.Background.Visible = true;
			this.Background.AgeTransform.PercentTop = 100f * (1f - classShare);
		}
		else
		{
			this.Background.Visible = false;
		}
	}

	private void OnClickCb()
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderAddHeroUnlockGaugeClassPoints order = new OrderAddHeroUnlockGaugeClassPoints(activePlayerController.Empire.Index, this.ClassGauge.HeroUnlockPointsResourceName, 10f);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		}
	}

	private void OnDoubleClickCb()
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			PlayerController activePlayerController = Gui.GetActivePlayerController();
			OrderAddHeroUnlockGaugeClassPoints order = new OrderAddHeroUnlockGaugeClassPoints(activePlayerController.Empire.Index, this.ClassGauge.HeroUnlockPointsResourceName, 990f);
			Ticket ticket;
			activePlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		}
	}

	/// <summary>
	/// Runs when the posted order's ticket is raised; does nothing when no HeroUnlockSidePanel is
	/// above this row.
	/// </summary>
	private void OnOrderProcessed(object sender, EventArgs args)
	{
		HeroUnlockSidePanel componentInParent = base.GetComponentInParent<HeroUnlockSidePanel>();
		if (componentInParent != null)
		{
			componentInParent.Dirty = true;
		}
	}
}
