/*
 * Displays the game's academy for one inspected empire: its level progress, location, owner and
 * active hero count. BindInspectedEmpire attaches the empire's education agency and the game's
 * academy, and records the empire index. UnbindInspectedEmpire clears all three and resets the
 * index to -1, which makes Refresh return right after the base refresh. Academy and agency events
 * only mark the panel dirty, and Refresh rebuilds every widget from the current academy state, so
 * binding has to come before showing or refreshing. Showing the panel forces an immediate refresh.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class AcademyInfoSidePanel : SidePanel
{
	public AgePrimitiveImage Banner;
	public AgePrimitiveLabel AcademyTitle;
	public ProgressCircularGauge ProgressCircularGauge;
	public AgePrimitiveLabel LevelLabel;
	public AgePrimitiveLabel AcademyLocationValue;
	public AgeTransform LocateSystemButton;
	public AgePrimitiveLabel AcademyOwnerValue;
	public AgePrimitiveLabel AcademyHeroesCountTitle;
	public AgeTransform AcademyOwnerButton;
	public AgeTransform AcademyLocationGroup;
	public AgeTransform AcademyOwnerGroup;
	public AgeTransform AcademyDestroyedLabel;
	private DepartmentOfEducation departmentOfEducation;
	private Academy academy;
	/// <summary>
	/// -1 means no empire is bound, and Refresh tests this before it touches Academy.
	/// </summary>
	private int activePlayerEmpireIndex = -1;

	public DepartmentOfEducation DepartmentOfEducation
	{
		get
		{
			return this.departmentOfEducation;
		}
		// The handler is removed from the previous agency before it is added to the new one, so
		// rebinding or setting null leaves no duplicate or stale subscription.
		private set
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange -= new CollectionChangeEventHandler(this.DepartmentOfEducation_ActiveHeroesCollectionChange);
			}
			this.departmentOfEducation = value;
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange += new CollectionChangeEventHandler(this.DepartmentOfEducation_ActiveHeroesCollectionChange);
			}
		}
	}

	public Academy Academy
	{
		get
		{
			return this.academy;
		}
		// Uses the same detach-then-attach pattern for the three academy events, each of which
		// only marks the panel dirty.
		private set
		{
			if (this.academy != null)
			{
				this.academy.AcademyDiscovered -= new EventHandler<EventArgs>(this.Academy_AcademyDiscovered);
				this.academy.OwnerChanged -= new EventHandler<AcademyOwnerChangedEventArgs>(this.Academy_OwnerChanged);
				this.academy.LevelUpdated -= new EventHandler<EventArgs>(this.Academy_LevelUpdated);
			}
			this.academy = value;
			if (this.academy != null)
			{
				this.academy.AcademyDiscovered += new EventHandler<EventArgs>(this.Academy_AcademyDiscovered);
				this.academy.OwnerChanged += new EventHandler<AcademyOwnerChangedEventArgs>(this.Academy_OwnerChanged);
				this.academy.LevelUpdated += new EventHandler<EventArgs>(this.Academy_LevelUpdated);
			}
		}
	}

	public void BindInspectedEmpire(Empire empire)
	{
		this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		// This index is later used to read the empire's exploration entry for the academy's world
		// object and to compare against the owner's index.
		this.activePlayerEmpireIndex = empire.Index;
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		global::Game game = gameService.Game as global::Game;
		Diagnostics.Assert(game != null);
		// The academy comes from the running game rather than from the empire, so whichever empire
		// is bound sees the same academy instance.
		this.Academy = game.Academy;
		Diagnostics.Assert(this.Academy != null);
	}

	public void UnbindInspectedEmpire()
	{
		this.Academy = null;
		this.DepartmentOfEducation = null;
		this.activePlayerEmpireIndex = -1;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.activePlayerEmpireIndex < 0)
		{
			return;
		}
		// The gauge fills by level points against the current level threshold.
		this.ProgressCircularGauge.Refresh(this.Academy.AcademyLevelPoints, this.Academy.AcademyLevelThreshold);
		this.LevelLabel.Text = this.Academy.Level.ToString();
		// The destroyed state is read from the player's GUI empire. It replaces the location and
		// owner groups with the destroyed label.
		if (Gui.PlayerGuiEmpire.HasDestroyedAcademy)
		{
			this.AcademyLocationGroup.Visible = false;
			this.AcademyOwnerGroup.Visible = false;
			this.AcademyDestroyedLabel.Visible = true;
		}
		else
		{
			this.AcademyLocationGroup.Visible = true;
			this.AcademyOwnerGroup.Visible = true;
			this.AcademyDestroyedLabel.Visible = false;
			// The location is shown only when the world academy exists and the bound empire's
			// exploration entry, read as a byte, is 4 or more. Otherwise a placeholder title is
			// shown and the locate button is disabled with a failure tooltip.
			if (this.Academy.WorldAcademy != null && (byte)this.Academy.WorldAcademy.Exploration[this.activePlayerEmpireIndex] >= 4)
			{
				this.AcademyLocationValue.Text = this.Academy.WorldAcademy.LocalizedName;
				this.LocateSystemButton.Enable = true;
				this.LocateSystemButton.AgeTooltip.Content = "%AcademySideLocateSystemDescription";
			}
			else
			{
				this.AcademyLocationValue.Text = "%AcademySideLocationUnknownTitle";
				this.LocateSystemButton.Enable = false;
				this.LocateSystemButton.AgeTooltip.Content = Gui.FormatFailure("%AcademySideLocateSystemDescription", FailureFlags.AcademyLocationUnknown, null, null, null);
			}
			if (this.Academy.OwnerEmpire != null)
			{
				GuiEmpire guiEmpire = new GuiEmpire(this.Academy.OwnerEmpire);
				this.AcademyOwnerValue.Text = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true);
			}
			else
			{
				this.AcademyOwnerValue.Text = "%AcademySideNobodyOwnsAcademyTitle";
			}
			// The hero list button is usable only when the bound empire owns the academy. An
			// unowned academy also disables it.
			this.AcademyOwnerButton.Enable = (this.Academy.OwnerEmpire != null && this.Academy.OwnerEmpire.Index == this.activePlayerEmpireIndex);
			if (this.AcademyOwnerButton.Enable)
			{
				this.AcademyOwnerButton.AgeTooltip.Content = "%AcademySideHeroListDescription";
			}
			else
			{
				this.AcademyOwnerButton.AgeTooltip.Content = Gui.FormatFailure("%AcademySideHeroListDescription", FailureFlags.YouDontOwnTheAcademy, null, null, null);
			}
		}
		// There are three wordings. 0 uses a fixed key; 1 uses the singular key; anything higher
		// uses the plural key, formatted with the count. For example, 3 gives the plural text with
		// 3.
		int count = this.Academy.ActiveHeroes.Count;
		if (count == 0)
		{
			this.AcademyHeroesCountTitle.Text = "%AcademySideHeroCountNoneTitle";
		}
		else if (count == 1)
		{
			this.AcademyHeroesCountTitle.Text = Gui.Localize("%AcademySideHeroCountSingleTitle", new object[] { count });
		}
		else
		{
			this.AcademyHeroesCountTitle.Text = Gui.Localize("%AcademySideHeroCountPluralTitle", new object[] { count });
		}
		// Resizes the panel to the content group's top margin plus its height, so the panel
		// matches the rebuilt content.
		base.AgeTransform.Height = this.ContentGroup.PixelMarginTop + this.ContentGroup.Height;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Refreshes at once instead of waiting for the dirty flag, so the values are current when
		// the panel appears.
		this.RefreshNow();
	}

	private void OnAcademyLevelGaugeCb(GameObject obj = null)
	{
		Gui.Log("OnAcademyLevelGaugeCb");
	}

	private void OnSeeQuestCb()
	{
		Gui.Log("OnSeeQuestCb");
	}

	private void OnAcademyLocateCb()
	{
		// Asserts that the world academy exists, then asks the game window service to show the
		// galaxy overview level at its position.
		Gui.AssertNotNull(this.Academy.WorldAcademy);
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.Academy.WorldAcademy.GalaxyPosition);
	}

	private void OnCompleteHeroListCb()
	{
		Gui.GuiService.ShowWindow<HeroCompleteListModalWindow>(false);
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void Academy_AcademyDiscovered(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void Academy_OwnerChanged(object sender, AcademyOwnerChangedEventArgs e)
	{
		this.Dirty = true;
	}

	private void Academy_LevelUpdated(object sender, EventArgs e)
	{
		this.Dirty = true;
	}
}
