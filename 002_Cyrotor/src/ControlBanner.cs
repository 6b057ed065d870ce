/*
 * Builds a row of toggle buttons from the entries of the GUI element named ControlBanner, with one
 * toggle per listed screen and separators between them, and shows or hides a screen when its
 * toggle is used. Load creates the row and subscribes to the event and cursor services, and Unload
 * removes those subscriptions and destroys the row. BindInspectedEmpire hooks the foreign,
 * interior and domestic departments of an empire, plus the contextual diplomacy service, and
 * UnbindInspectedEmpire releases them. Every event handler here only sets Dirty, and Refresh
 * refreshes each toggle and then lays out the table again.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class ControlBanner : GuiPanel
{
	/// <summary>
	/// Prefab cloned under TogglesTable for each Button entry. AddScreenToggle takes a
	/// ControlBannerToggle from the clone and binds it without a null check, so the prefab must
	/// carry that component.
	/// </summary>
	public Transform TogglePrefab;

	public Transform SeparatorPrefab;

	/// <summary>
	/// Parent of every toggle and separator clone; Refresh arranges it and Unload destroys all of
	/// its children.
	/// </summary>
	public AgeTransform TogglesTable;

	private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

	private DepartmentOfDomesticAffairs privateDepartmentOfDomesticAffairs;

	private DepartmentOfTheInterior privateDepartmentOfTheInterior;

	/// <summary>
	/// Holds only the bound toggles, in creation order; separators are never added. Unload walks
	/// this list to detach each screen's VisibilityChanged handler before clearing it.
	/// </summary>
	private List<ControlBannerToggle> toggles = new List<ControlBannerToggle>();

	public Empire PlayerEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// The setter moves the DiplomaticRelationStateChange subscription from the old department to
	/// the new one, so only the current department holds this handler, and assigning null only
	/// detaches. The other two department properties follow the same pattern.
	/// </summary>
	private DepartmentOfForeignAffairs DepartmentOfForeignAffairs
	{
		get
		{
			return this.privateDepartmentOfForeignAffairs;
		}
		set
		{
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
			this.privateDepartmentOfForeignAffairs = value;
			if (this.privateDepartmentOfForeignAffairs != null)
			{
				this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += new EventHandler<DiplomaticRelationStateChangeEventArgs>(this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange);
			}
		}
	}

	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.privateDepartmentOfTheInterior;
		}
		set
		{
			if (this.privateDepartmentOfTheInterior != null)
			{
				this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange -= new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange);
			}
			this.privateDepartmentOfTheInterior = value;
			if (this.privateDepartmentOfTheInterior != null)
			{
				this.privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange += new System.ComponentModel.CollectionChangeEventHandler(this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange);
			}
		}
	}

	private DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
	{
		get
		{
			return this.privateDepartmentOfDomesticAffairs;
		}
		set
		{
			if (this.privateDepartmentOfDomesticAffairs != null)
			{
				this.privateDepartmentOfDomesticAffairs.OnElectionComplete -= new EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
				// The Senate handler is attached only when a Senate exists at assignment time, so
				// a department bound without one never reports law slot changes here.
				if (this.privateDepartmentOfDomesticAffairs.Senate != null)
				{
					this.privateDepartmentOfDomesticAffairs.Senate.OnNumberOfNewlyActiveLawSlotsChanged -= new EventHandler(this.Senate_OnNewlyActiveLawSlotsChanged);
				}
			}
			this.privateDepartmentOfDomesticAffairs = value;
			if (this.privateDepartmentOfDomesticAffairs != null)
			{
				this.privateDepartmentOfDomesticAffairs.OnElectionComplete += new EventHandler<ElectionCompletedEventArgs>(this.DepartmentOfDomesticAffairs_OnElectionComplete);
				if (this.privateDepartmentOfDomesticAffairs.Senate != null)
				{
					this.privateDepartmentOfDomesticAffairs.Senate.OnNumberOfNewlyActiveLawSlotsChanged += new EventHandler(this.Senate_OnNewlyActiveLawSlotsChanged);
				}
			}
		}
	}

	public override void Load()
	{
		base.Load();
		// The row layout comes from data: each element's Type decides what is created, and the
		// order of the elements is the order of the row.
		ControlBannerGuiElement controlBannerGuiElement = Gui.GetGuiElement("ControlBanner") as ControlBannerGuiElement;
		if (controlBannerGuiElement == null)
		{
			Gui.LogError("Could not find the ControlBannerGuiElement named ControlBanner");
			return;
		}
		foreach (ControlBannerGuiElement.ControlBannerElement controlBannerElement in controlBannerGuiElement.ControlBannerElements)
		{
			// A Button whose WindowName does not resolve to a GuiScreen is skipped, and it leaves
			// no gap in the row.
			if (controlBannerElement.Type == "Button")
			{
				GuiScreen guiScreen = Gui.GuiService.GetWindow(controlBannerElement.WindowName) as GuiScreen;
				if (guiScreen != null)
				{
					this.AddScreenToggle(guiScreen);
				}
			}
			else
			{
				// Types other than Button and Separator create nothing.
				if (controlBannerElement.Type == "Separator")
				{
					AgeTransform ageTransform = this.TogglesTable.InstantiateChild(this.SeparatorPrefab, "Separator");
					Gui.AssertNotNull(ageTransform);
				}
			}
		}
		// Each += adds another handler, so every Load needs a matching Unload to remove these two
		// subscriptions.
		IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
		Gui.AssertNotNull(eventService);
		eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
		ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		cursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
	}

	public override void Unload()
	{
		ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		cursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		// Each toggle's screen handler, highlight registration and binding are released before the
		// list is cleared and the clones are destroyed. This way no screen calls back into a
		// destroyed toggle.
		for (int i = 0; i < this.toggles.Count; i++)
		{
			ControlBannerToggle controlBannerToggle = this.toggles[i];
			controlBannerToggle.Screen.VisibilityChanged -= new EventHandler(this.GuiScreen_VisibilityChanged);
			controlBannerToggle.HighlightTarget.Unregister();
			controlBannerToggle.Unbind();
		}
		this.toggles.Clear();
		this.TogglesTable.DestroyAllChildren();
		IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
		}
		base.Unload();
	}

	/// <summary>
	/// Does nothing while any modal is visible, outside the normal view, or for a null screen;
	/// otherwise it flips the screen's visibility.
	/// </summary>
	public void OnControlBannerToggle(GuiScreen guiScreen)
	{
		IGuiGameWindowService guiGameWindowService = Gui.GuiGameWindowService;
		if (guiGameWindowService.IsAnyModalVisible)
		{
			return;
		}
		if (!guiGameWindowService.IsInNormalView)
		{
			return;
		}
		if (guiScreen == null)
		{
			return;
		}
		if (guiScreen.Visible)
		{
			Gui.GuiService.HideWindow(guiScreen, false);
		}
		else
		{
			Gui.GuiService.ShowWindow(guiScreen, false);
			// Only opening a screen is reported to the game service, with the screen's object
			// name; closing reports nothing.
			IPrismGameService prismGameService = Cyrotor.Unity.Framework.Services.GetService<IPrismGameService>();
			if (prismGameService != null)
			{
				prismGameService.Notify(PrismDataType.ScreenOpened, guiScreen.name, null);
			}
		}
	}

	/// <summary>
	/// Resolves the screen by name and toggles it once for each enabled toggle bound to that
	/// screen. An unknown name, or toggles that are all disabled, change nothing.
	/// </summary>
	public void ToggleScreen(string screenName)
	{
		GuiScreen targetGuiScreen = Gui.GuiService.GetWindow(screenName) as GuiScreen;
		foreach (ControlBannerToggle controlBannerToggle in this.TogglesTable.GetChildren<ControlBannerToggle>(true))
		{
			if (controlBannerToggle.Screen == targetGuiScreen && controlBannerToggle.Toggle.Enable)
			{
				this.OnControlBannerToggle(targetGuiScreen);
			}
		}
	}

	/// <summary>
	/// Adds the contextual diplomacy handler on every call, so each call must be matched by
	/// UnbindInspectedEmpire. A null empire leaves the department properties as they were.
	/// </summary>
	public void BindInspectedEmpire(Empire playerEmpire)
	{
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.DepartmentOfForeignAffairs = this.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			this.DepartmentOfTheInterior = this.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
			this.DepartmentOfDomesticAffairs = this.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
		}
		IContextualDiplomacyService contextualDiplomacyService = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
		Gui.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.OnTermNoLongerNewlyAvailable += new EventHandler<EventArgs>(this.ContextualDiplomacyService_OnTermNoLongerNewlyAvailable);
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		IContextualDiplomacyService contextualDiplomacyService = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
		Gui.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.OnTermNoLongerNewlyAvailable -= new EventHandler<EventArgs>(this.ContextualDiplomacyService_OnTermNoLongerNewlyAvailable);
		// Assigning null runs each property setter, which detaches that department's handlers.
		this.DepartmentOfForeignAffairs = null;
		this.DepartmentOfTheInterior = null;
		this.DepartmentOfDomesticAffairs = null;
		this.PlayerEmpire = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Toggles are refreshed first, so the table arranges them after their state is updated.
		for (int i = 0; i < this.toggles.Count; i++)
		{
			ControlBannerToggle controlBannerToggle = this.toggles[i];
			controlBannerToggle.Refresh();
		}
		this.TogglesTable.ArrangeChildren(false);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Once the banner has finished hiding, the colouring of each toggle is recomputed.
		for (int i = 0; i < this.toggles.Count; i++)
		{
			ControlBannerToggle controlBannerToggle = this.toggles[i];
			controlBannerToggle.RefreshChroma();
		}
	}

	private void AddScreenToggle(GuiScreen guiScreen)
	{
		// The clone is named from the screen's runtime type: a screen of type FooScreen gives a
		// child named FooScreenToggle.
		AgeTransform ageTransform = this.TogglesTable.InstantiateChild(this.TogglePrefab, guiScreen.GetType().Name + "Toggle");
		ControlBannerToggle component = ageTransform.GetComponent<ControlBannerToggle>();
		component.Bind(this, guiScreen);
		this.toggles.Add(component);
		// A visibility change of the screen from any source dirties the banner, so the toggle
		// states can follow; Unload removes this handler.
		guiScreen.VisibilityChanged += new EventHandler(this.GuiScreen_VisibilityChanged);
	}

	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfDomesticAffairs_OnElectionComplete(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void GuiScreen_VisibilityChanged(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// Of all raised events, only EventGameplayUnlocked dirties the banner.
		if (e.RaisedEvent is EventGameplayUnlocked)
		{
			this.Dirty = true;
		}
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		this.Dirty = true;
	}

	private void ContextualDiplomacyService_OnTermNoLongerNewlyAvailable(object sender, EventArgs e)
	{
		this.Dirty = true;
	}

	private void Senate_OnNewlyActiveLawSlotsChanged(object sender, EventArgs e)
	{
		this.Dirty = true;
	}
}
