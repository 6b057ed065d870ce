/*
 * Shows the governor hero assigned to a colonized star system, or assign controls when there is
 * none, and posts assign and unassign orders through the active player controller. Bind stores the
 * node, system, education agency and end-turn service, and the property setters move event
 * subscriptions from old values to new ones; Unbind clears them again. A system hero change, a
 * hero property change, or entering the main or finished-and-locked turn state only marks the
 * panel dirty, and Refresh then rebuilds the widgets from the bound system. Assign button state is
 * computed by RefreshAssignButtons, either directly or through the tutorial disabler hook set up
 * in Bind.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;

public class ColonyHeroSidePanel : SidePanel
{
	public AgeControlButton NoHeroButton;
	public AgePrimitiveImage NoHeroPortraitIcon;
	public AgeControlButton AssignButton;
	public AgeControlButton UnassignButton;
	public AgeControlButton InspectButton;
	public AgeTransform HeroPortraitGroup;
	public AgeControlButton InspectPortraitButton;
	public AgePrimitiveImage HeroPortraitIcon;
	public AgePrimitiveLabel HeroNoGovernorTitle;
	public AgeTooltip HeroTooltip;
	public AgeTransform HeroInformationGroup;
	public AgePrimitiveLabel HeroNameLabel;
	public AgePrimitiveImage ClassIcon;
	public AgePrimitiveImage AffinityIcon;
	public AgeTooltip ClassTooltip;
	public AgeTooltip AffinityTooltip;
	public ProgressCircularGauge ExperienceGauge;
	public AgePrimitiveLabel LevelLabel;
	public AgeTransform UnspentSkillsGroup;
	public AgePrimitiveLabel UnspentSkillsValue;
	public GuiTutorialDisablerTarget AssignButtonDisabler;
	private ColonizedStarSystem privateColonizedStarSystem;
	private Hero privateAssignedHero;
	private IEndTurnService privateEndTurnService;

	private StarSystemNode StarSystemNode { get; set; }

	private DepartmentOfEducation DepartmentOfEducation { get; set; }

	/// <summary>
	/// The setter removes the handler from the old service before adding it to the new one. Bind
	/// and Unbind rely on this to avoid duplicate subscriptions.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += new EventHandler<GameClientStateChangeEventArgs>(this.EndTurnService_GameClientStateChange);
			}
		}
	}

	private ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.privateColonizedStarSystem;
		}
		// Moves the AssignedHeroChanged handler the same way, so only the currently bound system
		// can mark this panel dirty.
		set
		{
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.AssignedHeroChanged -= new EventHandler(this.ColonizedStarSystem_AssignedHeroChanged);
			}
			this.privateColonizedStarSystem = value;
			if (this.privateColonizedStarSystem != null)
			{
				this.privateColonizedStarSystem.AssignedHeroChanged += new EventHandler(this.ColonizedStarSystem_AssignedHeroChanged);
			}
		}
	}

	private Hero AssignedHero
	{
		get
		{
			return this.privateAssignedHero;
		}
		set
		{
			// Equal values are skipped, so repeated AssignedHeroChanged events for the same hero
			// leave its single HeroPropertyChange handler untouched.
			if (this.privateAssignedHero != value)
			{
				if (this.privateAssignedHero != null)
				{
					this.privateAssignedHero.HeroPropertyChange -= new EventHandler<EventArgs>(this.AssignedHero_Refreshed);
				}
				this.privateAssignedHero = value;
				if (this.privateAssignedHero != null)
				{
					this.privateAssignedHero.HeroPropertyChange += new EventHandler<EventArgs>(this.AssignedHero_Refreshed);
				}
			}
		}
	}

	public void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
	{
		Gui.AssertNotNull(starSystemNode);
		Gui.AssertNotNull(colonizedStarSystem);
		this.StarSystemNode = starSystemNode;
		this.ColonizedStarSystem = colonizedStarSystem;
		this.DepartmentOfEducation = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfEducation>();
		this.EndTurnService = Services.GetService<IEndTurnService>();
		// This writes the backing field rather than the AssignedHero property, so no
		// HeroPropertyChange handler is attached at bind time. The property setter attaches one
		// when the system reports a hero change.
		this.privateAssignedHero = this.ColonizedStarSystem.AssignedHero;
		if (this.AssignButtonDisabler != null)
		{
			// The manual refresh hook is set only on a disabler that is not yet initialized, and
			// registration happens only while it is unregistered. Later binds reuse both.
			if (!this.AssignButtonDisabler.Initialized)
			{
				this.AssignButtonDisabler.OnRefreshManual = new Action<IGuiTutorialDisablerTarget>(this.AssignButtonDisabler_OnRefresh);
			}
			if (!this.AssignButtonDisabler.IsRegistered)
			{
				this.AssignButtonDisabler.Register();
			}
		}
	}

	public void Unbind()
	{
		this.privateAssignedHero = null;
		this.HeroTooltip.ReleaseData();
		this.EndTurnService = null;
		this.DepartmentOfEducation = null;
		this.ColonizedStarSystem = null;
		this.StarSystemNode = null;
		this.AffinityTooltip.ReleaseData();
		this.ClassTooltip.ReleaseData();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Both references are set by Bind. Without them the panel logs a warning and leaves the
		// widgets as they were.
		if (this.StarSystemNode == null)
		{
			Gui.LogWarning("Trying to refresh SystemHeroSidePanel without any StarSystemNode");
			return;
		}
		if (this.ColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to refresh SystemHeroSidePanel without any ColonizedStarSystem");
			return;
		}
		if (this.AssignedHero != null)
		{
			GuiHero guiHero = new GuiHero(this.AssignedHero);
			this.HeroNameLabel.Visible = true;
			this.HeroPortraitGroup.Visible = true;
			this.HeroPortraitIcon.Image = guiHero.GetImage(Gui.ImageSize.Medium);
			this.HeroTooltip.Target = guiHero;
			this.AssignButton.Visible = false;
			this.UnassignButton.Visible = true;
			this.HeroNoGovernorTitle.Visible = false;
			this.InspectButton.Visible = true;
			this.NoHeroButton.Visible = false;
			this.HeroInformationGroup.Visible = true;
			this.HeroNameLabel.Text = guiHero.Title;
			// Affinity and class icons and tooltips are built from the hero definition's
			// references, tagged with their category names. Their tooltip content is cleared and
			// the property object is set as the target.
			GuiHeroProperty affinityProperty = new GuiHeroProperty(guiHero.HeroDefinition.AffinityReference, "CategoryHeroAffinity");
			GuiHeroProperty classProperty = new GuiHeroProperty(guiHero.HeroDefinition.ClassReference, "CategoryHeroClass");
			this.AffinityIcon.Image = affinityProperty.GetImage("Small");
			this.ClassIcon.Image = classProperty.GetImage("Small");
			this.AffinityTooltip.Class = affinityProperty.TooltipClass;
			this.AffinityTooltip.Target = affinityProperty;
			this.AffinityTooltip.Content = string.Empty;
			this.ClassTooltip.Class = classProperty.TooltipClass;
			this.ClassTooltip.Target = classProperty;
			this.ClassTooltip.Content = string.Empty;
			float experience = guiHero.Experience;
			float nextLevelRequestedExperience = guiHero.NextLevelRequestedExperience;
			this.ExperienceGauge.Refresh(experience, nextLevelRequestedExperience);
			this.LevelLabel.Text = guiHero.Level.ToString();
			// The unspent skills group is optional. When present, it is visible only when the hero
			// has at least one skill point.
			if (this.UnspentSkillsGroup != null)
			{
				int availableSkillPoints = guiHero.Hero.AvailableSkillPoints;
				this.UnspentSkillsGroup.Visible = (availableSkillPoints > 0);
				if (this.UnspentSkillsGroup.Visible)
				{
					this.UnspentSkillsValue.Text = availableSkillPoints.ToString();
					// Chooses the label's side from the experience ratio. For example, 30 of 100
					// gives 0.3, which attaches it left; 60 of 100 gives 0.6, which attaches it
					// right.
					float experienceRatio = experience / nextLevelRequestedExperience;
					this.UnspentSkillsValue.AgeTransform.AttachLeft = (experienceRatio < 0.5f);
					this.UnspentSkillsValue.AgeTransform.AttachRight = (experienceRatio >= 0.5f);
				}
			}
			FailureInfo failureInfo;
			// Unassigning is allowed or refused by the system. When refused, the button is
			// disabled and the tooltip shows the returned failure.
			if (this.ColonizedStarSystem.CanBeUnassignedFrom(out failureInfo))
			{
				this.UnassignButton.Enable = true;
				this.UnassignButton.AgeTransform.AgeTooltip.Content = "%HeroUnassignStarSystemDescription";
				return;
			}
			this.UnassignButton.Enable = false;
			this.UnassignButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%HeroUnassignStarSystemDescription", failureInfo);
			return;
		}
		else
		{
			// No hero branch: shows the assign and no-hero buttons, and hides the hero details and
			// tooltip target.
			this.HeroInformationGroup.Visible = false;
			this.HeroPortraitGroup.Visible = false;
			this.HeroTooltip.Target = null;
			this.AssignButton.Visible = true;
			this.UnassignButton.Visible = false;
			this.HeroNoGovernorTitle.Visible = true;
			this.InspectButton.Visible = false;
			this.NoHeroButton.Visible = true;
			Gui.ForceRealTextureSize(this.NoHeroPortraitIcon, true);
			// When a tutorial disabler exists, its Refresh is used instead of calling
			// RefreshAssignButtons here. The hook set in Bind, AssignButtonDisabler_OnRefresh,
			// makes that call.
			if (this.AssignButtonDisabler != null)
			{
				this.AssignButtonDisabler.Refresh();
				return;
			}
			this.RefreshAssignButtons();
			return;
		}
	}

	private void RefreshAssignButtons()
	{
		// Checks are tried in order. An empire with no active heroes gives a NoHeroesInDepartment
		// failure. Next, the system's own test with a null hero can refuse. Otherwise the button
		// is enabled with the plain description.
		if (this.ColonizedStarSystem != null)
		{
			DepartmentOfEducation departmentOfEducation = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfEducation>();
			FailureInfo failureInfo;
			if (departmentOfEducation.ActiveHeroes.Count == 0)
			{
				this.AssignButton.Enable = false;
				failureInfo = new FailureInfo(FailureFlags.NoHeroesInDepartment);
				this.AssignButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%HeroAssignStarSystemDescription", failureInfo);
			}
			else if (!this.ColonizedStarSystem.CanHeroBeAssignedTo(null, out failureInfo))
			{
				this.AssignButton.Enable = false;
				this.AssignButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo("%HeroAssignStarSystemDescription", failureInfo);
			}
			else
			{
				this.AssignButton.Enable = true;
				this.AssignButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%HeroAssignStarSystemDescription");
			}
			// The no-hero button mirrors the assign button's enabled state and tooltip, so both
			// controls always agree.
			this.NoHeroButton.Enable = this.AssignButton.Enable;
			this.NoHeroButton.AgeTransform.AgeTooltip.Copy(this.AssignButton.AgeTransform.AgeTooltip);
		}
	}

	private void OnAssignCb()
	{
		// Opens the hero selection window for this system, and routes the chosen hero to
		// OnConfirmHeroAssignment.
		HeroSelectionModalWindow window = Gui.GuiService.GetWindow<HeroSelectionModalWindow>(true);
		window.Delegate = new HeroSelectionModalWindow.SelectionDelegate(this.OnConfirmHeroAssignment);
		window.Assignation = this.ColonizedStarSystem;
		Gui.GuiService.ShowWindow(window, false);
	}

	private void OnUnassignCb()
	{
		Hero assignedHero = this.ColonizedStarSystem.AssignedHero;
		if (assignedHero != null)
		{
			// With cooldown turns left, the player must confirm first. For example, 2 remaining
			// turns are passed into the confirmation text.
			float assignmentCooldownTurnsRemaining = assignedHero.GetAssignmentCooldownTurnsRemaining();
			if (assignmentCooldownTurnsRemaining > 0f)
			{
				Gui.GuiService.ShowMessage(Gui.Localize("%HeroUnassignConfirmation", assignmentCooldownTurnsRemaining.ToString()), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnUnassignConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
				return;
			}
			// With no cooldown left, the confirmation runs directly with Ok, so both paths post
			// the order in one place.
			this.OnUnassignConfirmation(this, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
		}
	}

	private void OnUnassignConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		// The hero is read again here, so a hero changed or removed while the message box was open
		// is handled. Cancel, or no hero, posts nothing.
		Hero assignedHero = this.ColonizedStarSystem.AssignedHero;
		if (e.Result == MessageBoxResult.Ok && assignedHero != null)
		{
			OrderUnassignHero order = new OrderUnassignHero(assignedHero.Empire.Index, assignedHero, false);
			Gui.GetActivePlayerController().PostOrder(order);
		}
	}

	private void OnInspectCb()
	{
		Gui.AssertNotNull(this.ColonizedStarSystem);
		// The null check returns as well, whatever the assertion does.
		if (this.ColonizedStarSystem == null)
		{
			return;
		}
		if (this.ColonizedStarSystem.AssignedHero != null)
		{
			HeroInspectionModalWindow inspectionWindow = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
			inspectionWindow.Bind(this.ColonizedStarSystem.AssignedHero);
			Gui.GuiService.ShowWindow(inspectionWindow, false);
			return;
		}
		// Without a hero, inspecting falls back to the same selection flow as OnAssignCb.
		HeroSelectionModalWindow selectionWindow = Gui.GuiService.GetWindow<HeroSelectionModalWindow>(true);
		selectionWindow.Delegate = new HeroSelectionModalWindow.SelectionDelegate(this.OnConfirmHeroAssignment);
		selectionWindow.Assignation = this.ColonizedStarSystem;
		Gui.GuiService.ShowWindow(selectionWindow, false);
	}

	private void OnConfirmHeroAssignment(Hero hero)
	{
		Diagnostics.Assert(this.ColonizedStarSystem != null);
		// The order carries the chosen hero's empire index and targets the bound system.
		OrderAssignHero order = new OrderAssignHero(hero.Empire.Index, hero, this.ColonizedStarSystem, false);
		Gui.GetActivePlayerController().PostOrder(order);
	}

	private void ColonizedStarSystem_AssignedHeroChanged(object sender, EventArgs e)
	{
		// Goes through the property, so the HeroPropertyChange subscription moves to the new hero
		// before the panel is marked dirty.
		this.AssignedHero = this.ColonizedStarSystem.AssignedHero;
		this.Dirty = true;
	}

	private void AssignedHero_Refreshed(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Tutorial hook: first recomputes the assign state, then applies the disabler's process to
	/// both buttons and their tooltips.
	/// </summary>
	private void AssignButtonDisabler_OnRefresh(IGuiTutorialDisablerTarget target)
	{
		this.RefreshAssignButtons();
		target.ApplyTargetProcess(this.AssignButton.AgeTransform, this.AssignButton.AgeTransform.AgeTooltip);
		target.ApplyTargetProcess(this.NoHeroButton.AgeTransform, this.NoHeroButton.AgeTransform.AgeTooltip);
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only entering the main turn state or the finished-and-locked state marks the panel
		// dirty. Other state changes are ignored.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
