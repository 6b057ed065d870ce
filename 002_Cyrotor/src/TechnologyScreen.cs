/*
 * Drives a zoomable radial technology tree for the empire the local player inspects: quadrants are
 * wedges of a wheel, split into stage rings that hold technology items, with link lines drawn
 * between items. When the player empire changes, the screen unbinds the old empire and rebuilds
 * stages, items and links from the GUI wrapper service, then mirrors the department's research
 * queue into GuiTechnologiesQueue. Toggling an item edits that local queue at once and posts a
 * queue or cancel order for the active player; department events rebuild the queue and mark the
 * screen dirty. The viewport switches between zoom 1 and 3 through three animated modifiers, and
 * while zoomed in it can be dragged, glides with inertia and is clamped to bounds each frame.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class TechnologyScreen : GuiScreen, ITechnologyQuadrantClient, ITechnologyItemClient, IGameplayLockedScreen
{
	/// <summary>
	/// Unscaled side length of the wheel at zoom 1; the zoom code writes it as the literal 680,
	/// with 340 as its half and 2040 as its tripled size.
	/// </summary>
	public const float ViewportNormalizedSize = 680f;

	/// <summary>
	/// Zoom value when fully zoomed in; the zoom logic compares zoomController.CurrentValue with
	/// the literal 3, while 1 means fully zoomed out.
	/// </summary>
	public const float MaxZoomFactor = 3f;

	/// <summary>
	/// Duration of the click, cursor, switch and focus zoom transitions.
	/// </summary>
	public const float FastTransitionDuration = 0.3f;

	/// <summary>
	/// Duration of the delayed zoom-in run on the first show after an empire is bound.
	/// </summary>
	public const float SlowTransitionDuration = 0.5f;

	/// <summary>
	/// Share of the last drag velocity kept as release speed, matching the 0.5 factor in
	/// OnDragMoved.
	/// </summary>
	public const float SpeedInitialDampening = 0.5f;

	/// <summary>
	/// Matches the factor 2 in SpecificUpdate: each axis of the glide speed loses twice its release
	/// speed per second.
	/// </summary>
	public const float SpeedDecelarationFactor = 2f;

	/// <summary>
	/// Minimum seconds between two link animations in SpecificUpdate.
	/// </summary>
	public const float LinkAnimationDelay = 0.1f;

	public Transform ResearchStatusSidePanelPrefab;

	public Transform ResearchKeySidePanelPrefab;

	public AgeTransform MainContainer;

	public AgeTransform Viewport;

	public Transform TechnologyQuadrantPrefab;

	public AgeTransform TechnologyQuadrantsContainer;

	public AgeTransform CenterWheel;

	public AgePrimitiveSector CenterDisk;

	public Transform TechnologyQuadrantIconPrefab;

	public AgeTransform QuadrantIconsContainer;

	public Transform TechnologyItemPrefab;

	public AgeTransform TechnologiesContainer;

	public Transform TechnologyLinkItemPrefab;

	public AgeTransform TechnologyLinksContainer;

	public AgeTransform HighlightFrame;

	public AgeTransform StageHighlightTargetsGroup;

	public GuiHighlightBaseTarget Stage0HighlightTarget;

	public TechnologyLookupPanel TechnologyLookupPanel;

	public AudioMaterial ShowScreenAudioMaterial;

	public AudioMaterial QueueTechnologyAudioMaterial;

	public AudioMaterial QueueTechnologyAtFirstPositionAudioMaterial;

	public AudioMaterial DequeueTechnologyAudioMaterial;

	/// <summary>
	/// Scales only the Viewport width and height with the zoom value, from a 680 by 680 base; bound
	/// to zoomController in Load and unbound in Unload.
	/// </summary>
	private GuiValueObserverMultiplier viewportZoomObserver;

	/// <summary>
	/// Holds the current zoom value, 1 zoomed out and 3 zoomed in; handed to quadrants, items and
	/// links so they rescale with it.
	/// </summary>
	private GuiValueController zoomController;

	private ResearchStatusSidePanel researchStatusSidePanel;

	private ResearchKeySidePanel researchKeySidePanel;

	/// <summary>
	/// The status and key panels, shown together on begin show and hidden together on begin hide.
	/// </summary>
	private SidePanel[] technologyRelatedSidePanels;

	/// <summary>
	/// Bound to the inspected empire's simulation object; Refresh checks each link definition
	/// against it to decide which links are drawn.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	private DepartmentOfScience privateDepartmentOfScience;

	private DepartmentOfTheInterior inspectedDepartmentOfTheInterior;

	/// <summary>
	/// First modifier set of Viewport: item 0 animates X, item 1 animates Y and item 2 the zoom
	/// value, each with a start value at index 0 and an end value at index 1.
	/// </summary>
	private AgeModifierSet viewportModifierSet;

	/// <summary>
	/// Angular width of every quadrant, 360 divided by the quadrant count: 6 quadrants give 60
	/// degrees each.
	/// </summary>
	private float quadrantAngle;

	/// <summary>
	/// Half the latest drag velocity in pixels per second; it becomes the glide speed when a drag
	/// ends and sets how fast that glide slows.
	/// </summary>
	private Vector2 maxInertialSpeed;

	/// <summary>
	/// Current glide velocity of the zoomed-in viewport; zeroed when a drag starts and by every
	/// zoom or translate, and sector clicks and focus zooms are ignored while it is nonzero.
	/// </summary>
	private Vector2 intertialSpeed;

	/// <summary>
	/// Quadrant items keyed by quadrant name, filled in Load; technology, link and unlock handling
	/// index it directly, so each technology's quadrant name must be a key.
	/// </summary>
	private Dictionary<string, TechnologyQuadrantItem> quadrantsByName;

	/// <summary>
	/// Links made visible by the last Refresh; SpecificUpdate animates one of them picked at
	/// random.
	/// </summary>
	private List<TechnologyLinkItem2> activeLinks;

	/// <summary>
	/// Seconds since the last link animation, reset on show and after each animation.
	/// </summary>
	private float currentTime;

	/// <summary>
	/// Set when an empire is bound so the next completed show ends with a centered zoom-in; cleared
	/// once that zoom is started.
	/// </summary>
	private bool firstShow;

	/// <summary>
	/// Local mirror of the research queue; the same list instance is handed to every technology
	/// item and to the status side panel.
	/// </summary>
	public List<GuiTechnology2> GuiTechnologiesQueue
	{
		get;
		private set;
	}

	/// <summary>
	/// Rebuilt from the department's suggestions on each Refresh; SpecificUpdate marks each item
	/// found in it.
	/// </summary>
	public List<GuiTechnology2> SuggestedGuiTechnologies
	{
		get;
		private set;
	}

	/// <summary>
	/// Created per bound empire in BindTechnologies and set to null on unbind; FocusTechnology and
	/// link binding index it directly, so an unknown key throws.
	/// </summary>
	public Dictionary<GuiTechnology2, TechnologyItem2> TechnologyItemByGuiTechnology
	{
		get;
		private set;
	}

	public TechnologyScreenGuiElement TechnologyScreenGuiElement
	{
		get;
		private set;
	}

	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// The screen is usable only when the inspected empire has a home system node; otherwise the
	/// failure info reports NoHomeSystem.
	/// </summary>
	public bool IsAccessible
	{
		get
		{
			return this.inspectedDepartmentOfTheInterior.HomeSystemNode != null;
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.NoHomeSystem);
		}
	}

	/// <summary>
	/// Swapping the department moves the unlock, link-unlock and queue-change handlers from the old
	/// department to the new one.
	/// </summary>
	public DepartmentOfScience InspectedDepartmentOfScience
	{
		get
		{
			return this.privateDepartmentOfScience;
		}
		private set
		{
			// Detach from the previous department first, so a replaced department stops updating
			// this screen and assigning the same one again leaves a single handler.
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked -= new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
				this.privateDepartmentOfScience.TechnologyLinkUnlocked -= new DepartmentOfScience.TechnologyLinkUnlockedEventHandler(this.DepartmentOfScience_TechnologyLinkUnlocked);
				this.privateDepartmentOfScience.ResearchQueueChanged -= new DepartmentOfScience.ConstructionChangeEventHandler(this.DepartmentOfScience_ResearchQueueChanged);
			}
			this.privateDepartmentOfScience = value;
			if (this.privateDepartmentOfScience != null)
			{
				this.privateDepartmentOfScience.TechnologyUnlocked += new DepartmentOfScience.TechnologyUnlockedEventHandler(this.DepartmentOfScience_TechnologyUnlocked);
				this.privateDepartmentOfScience.TechnologyLinkUnlocked += new DepartmentOfScience.TechnologyLinkUnlockedEventHandler(this.DepartmentOfScience_TechnologyLinkUnlocked);
				this.privateDepartmentOfScience.ResearchQueueChanged += new DepartmentOfScience.ConstructionChangeEventHandler(this.DepartmentOfScience_ResearchQueueChanged);
			}
		}
	}

	public AgeTransform HighlightFrameOverride
	{
		get
		{
			return this.HighlightFrame;
		}
	}

	public ResearchKeySidePanel ResearchKeySidePanel
	{
		get
		{
			return this.researchKeySidePanel;
		}
	}

	public Dictionary<string, TechnologyQuadrantItem> QuadrantsByName
	{
		get
		{
			return this.quadrantsByName;
		}
	}

	/// <summary>
	/// Focus request made while hidden, consumed by DefferedDoZoomIn when the next show ends.
	/// </summary>
	private GuiTechnology2 FocusedTechnology
	{
		get;
		set;
	}

	public TechnologyScreen()
	{
	}

	/// <summary>
	/// Zooms onto a technology now when visible; when hidden, stores it so the zoom runs after the
	/// screen finishes showing. The key must exist in TechnologyItemByGuiTechnology.
	/// </summary>
	public void FocusTechnology(GuiTechnology2 guiTechnology)
	{
		if (base.Visible)
		{
			// Cleared here so a stale pending focus is not replayed on the next show.
			this.FocusedTechnology = null;
			TechnologyItem2 technologyItem = this.TechnologyItemByGuiTechnology[guiTechnology];
			this.ForceZoomIn(technologyItem);
			technologyItem.FocusTechnology();
		}
		else
		{
			this.FocusedTechnology = guiTechnology;
		}
	}

	/// <summary>
	/// Centers the clicked quadrant; ignored while a zoom animation runs, an item is dragged or the
	/// view still glides.
	/// </summary>
	void ITechnologyQuadrantClient.OnSectorClick(TechnologyQuadrantItem item)
	{
		if (!this.viewportModifierSet.ModifiersRunning && !TechnologyItem2.Dragging && this.intertialSpeed.sqrMagnitude == 0f)
		{
			// The aim point lies 170 units, a quarter of the 680 wheel, from the center along the
			// sector's middle angle: angle 0 gives (0, -170), angle 90 gives (170, 0).
			float angle = 0.5f * (item.MinAngle + item.MaxAngle);
			float radians = Mathf.Deg2Rad * (90f - angle);
			float length = 170f;
			float aimX = length * Mathf.Cos(radians);
			float aimY = -length * Mathf.Sin(radians);
			Vector2 aimPoint;
			aimPoint = new Vector2(aimX, aimY);
			// Zoomed out, the aim is in wheel units and DoZoomIn triples it itself; zoomed in, it
			// is tripled here because DoTranslate uses it as given.
			if (this.zoomController.CurrentValue != 3f)
			{
				this.DoZoomIn(aimPoint, 0.3f);
			}
			else
			{
				aimPoint *= 3f;
				this.DoTranslate(aimPoint, 0.3f);
			}
		}
	}

	/// <summary>
	/// Cancels research of a queued technology by posting a cancel order with the construction's
	/// GUID; if the technology is not in the department's queue, it logs and changes nothing.
	/// </summary>
	void ITechnologyItemClient.DequeueTechnology(GuiTechnology2 guiTechnology)
	{
		Construction construction = this.InspectedDepartmentOfScience.ResearchQueue.Get(guiTechnology.TechnologyDefinition);
		if (construction == null)
		{
			Gui.LogError("Could not find technology '{0}' in the research queue", new object[]
			{
				guiTechnology.Name
			});
			return;
		}
		// The local queue drops the technology before the order is processed, so the UI updates at
		// once; the queue-changed event later rebuilds it from the department.
		this.GuiTechnologiesQueue.Remove(guiTechnology);
		Gui.PlaySound(this.DequeueTechnologyAudioMaterial);
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderCancelResearch(activePlayerController.Empire.Index, construction.GUID);
		activePlayerController.PostOrder(order);
	}

	/// <summary>
	/// Handles a toggle whose state the player has just flipped: on with an Available technology
	/// queues it, off with an InProgress or Queued one dequeues it, and any other pairing only logs
	/// an error.
	/// </summary>
	void ITechnologyItemClient.OnToggleTechnologyItem(TechnologyItem2 technologyItem)
	{
		Gui.AssertNotNull(technologyItem);
		Gui.AssertNotNull(technologyItem.GuiTechnology);
		ScienceConstructibleElement.State technologyState = this.InspectedDepartmentOfScience.GetTechnologyState(technologyItem.GuiTechnology.TechnologyDefinition);
		if (technologyItem.Toggle.State && technologyState == ScienceConstructibleElement.State.Available)
		{
			this.QueueTechnology(technologyItem.GuiTechnology);
			technologyItem.Refresh();
			// The toggle is disabled right after posting an order, so the same item cannot send a
			// second order from its toggle until it is enabled again.
			technologyItem.Toggle.Enable = false;
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null && this.InspectedEmpire != null)
			{
				// Tutorial notification, sent only when the event service exists and an empire is
				// inspected.
				eventService.Notify(new EventTutorial_TechnologySelected(this.InspectedEmpire, technologyItem.GuiTechnology.TechnologyDefinition.Name));
			}
		}
		else
		{
			// A dequeue returns early, so the error log below is reached only by mismatched toggle
			// and state pairs.
			if (!technologyItem.Toggle.State && (technologyState == ScienceConstructibleElement.State.InProgress || technologyState == ScienceConstructibleElement.State.Queued))
			{
				((ITechnologyItemClient)this).DequeueTechnology(technologyItem.GuiTechnology);
				technologyItem.Refresh();
				technologyItem.Toggle.Enable = false;
				return;
			}
			Gui.LogError("Trying to " + (technologyItem.Toggle.State ? "queue" : "unqueue") + " technology {0} in state {1}", new object[]
			{
				technologyItem.GuiTechnology.Name,
				technologyState
			});
		}
	}

	/// <summary>
	/// Both components must sit on the Viewport object; Load and the zoom code use them without
	/// null checks.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.zoomController = this.Viewport.GetComponent<GuiValueController>();
		this.viewportZoomObserver = this.Viewport.GetComponent<GuiValueObserverMultiplier>();
	}

	/// <summary>
	/// Builds the empire-independent parts: quadrant items and icons from the screen definition,
	/// zoom bindings and the two side panels. Technologies and links are bound later, per empire.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.GuiTechnologiesQueue = new List<GuiTechnology2>();
		this.SuggestedGuiTechnologies = new List<GuiTechnology2>();
		this.viewportModifierSet = this.Viewport.AgeFirstModifierSet;
		this.TechnologyScreenGuiElement = (Gui.GetGuiElement("TechnologyScreenDefinition") as TechnologyScreenGuiElement);
		Gui.AssertNotNull(this.TechnologyScreenGuiElement);
		// A definition with no quadrants would divide by zero here.
		this.quadrantAngle = 360f / this.TechnologyScreenGuiElement.QuadrantGuiElements.Length;
		this.quadrantsByName = new Dictionary<string, TechnologyQuadrantItem>();
		this.TechnologyQuadrantsContainer.ReserveChildren(this.TechnologyScreenGuiElement.QuadrantGuiElements.Length, this.TechnologyQuadrantPrefab, "Item");
		// BindQuadrant runs once per quadrant element and fills quadrantsByName, which every later
		// technology binding needs.
		this.TechnologyQuadrantsContainer.RefreshChildrenArray<TechnologyQuadrantGuiElement>(this.TechnologyScreenGuiElement.QuadrantGuiElements, new AgeTransform.RefreshTableItem<TechnologyQuadrantGuiElement>(this.BindQuadrant));
		this.viewportZoomObserver.Bind(this.zoomController);
		// Only size follows zoom; position is driven by the viewport modifiers and drag code.
		this.viewportZoomObserver.MultiplyX = false;
		this.viewportZoomObserver.MultiplyY = false;
		this.viewportZoomObserver.MultiplyWidth = true;
		this.viewportZoomObserver.NormalizedWidth = 680f;
		this.viewportZoomObserver.MultiplyHeight = true;
		this.viewportZoomObserver.NormalizedHeight = 680f;
		this.TechnologyLinksContainer.GetComponent<GuiValueObserverBlender>().Bind(this.zoomController);
		// The center disk spans MinQuadrantRadius of the scaled wheel: radius 0.25 at upscale 1
		// gives 170 pixels, and the negative half offsets center it.
		this.CenterWheel.Width = 680f * AgeUtils.CurrentUpscaleFactor() * this.TechnologyScreenGuiElement.MinQuadrantRadius;
		this.CenterWheel.PixelOffsetLeft = -0.5f * this.CenterWheel.Width;
		this.CenterWheel.Height = 680f * AgeUtils.CurrentUpscaleFactor() * this.TechnologyScreenGuiElement.MinQuadrantRadius;
		this.CenterWheel.PixelOffsetTop = -0.5f * this.CenterWheel.Height;
		this.QuadrantIconsContainer.ReserveChildren(this.TechnologyScreenGuiElement.QuadrantGuiElements.Length, this.TechnologyQuadrantIconPrefab, "Item");
		this.QuadrantIconsContainer.RefreshChildrenArray<TechnologyQuadrantGuiElement>(this.TechnologyScreenGuiElement.QuadrantGuiElements, new AgeTransform.RefreshTableItem<TechnologyQuadrantGuiElement>(this.BindQuadrantIcon));
		this.researchStatusSidePanel = this.sidePanelsWindow.AddSidePanel<ResearchStatusSidePanel>(this.ResearchStatusSidePanelPrefab);
		this.researchKeySidePanel = this.sidePanelsWindow.AddSidePanel<ResearchKeySidePanel>(this.ResearchKeySidePanelPrefab);
		// The key panel reports back to this screen's game object.
		this.researchKeySidePanel.Client = base.gameObject;
		// Waits one frame before building the side panel array and the active link list.
		yield return null;
		this.technologyRelatedSidePanels = new SidePanel[]
		{
			this.researchStatusSidePanel,
			this.researchKeySidePanel
		};
		this.activeLinks = new List<TechnologyLinkItem2>();
		yield break;
	}

	/// <summary>
	/// Releases what Load built, in roughly reverse order; the side panels are removed from the
	/// window before their references are cleared.
	/// </summary>
	protected override void Unload()
	{
		this.activeLinks = null;
		this.sidePanelsWindow.RemoveSidePanel(this.researchKeySidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.researchStatusSidePanel);
		this.researchStatusSidePanel = null;
		this.researchKeySidePanel = null;
		this.technologyRelatedSidePanels = null;
		foreach (TechnologyQuadrantItem technologyQuadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			technologyQuadrantItem.Unbind();
		}
		this.quadrantsByName = null;
		this.GuiTechnologiesQueue = null;
		this.TechnologyLinksContainer.GetComponent<GuiValueObserverBlender>().Unbind();
		this.viewportZoomObserver.Unbind();
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield break;
	}

	/// <summary>
	/// Refreshes the technology wrappers, shows the side panels and lookup panel, then refreshes at
	/// once.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		// Raised only around RefreshNow, so items can tell a refresh caused by showing from later
		// ones.
		TechnologyItem2.ContainerNewlyShown = true;
		base.OnBeginShow(instant);
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(this.InspectedDepartmentOfScience);
		this.sidePanelsWindow.ShowSidePanels(this.technologyRelatedSidePanels);
		this.sidePanelsWindow.ShowTransition();
		this.TechnologyLookupPanel.Show();
		Gui.PlaySound(this.ShowScreenAudioMaterial);
		this.RefreshNow();
		TechnologyItem2.ContainerNewlyShown = false;
		this.currentTime = 0f;
		// Clears any drag state left from an earlier visit so clicks and focus zooms are accepted.
		TechnologyItem2.Dragging = false;
		Gui.PlaySound(762488376u);
	}

	/// <summary>
	/// Zooming waits for the show to finish so the modifiers start from the settled layout.
	/// </summary>
	protected override void OnEndShow()
	{
		base.OnEndShow();
		base.StartCoroutine(this.DefferedDoZoomIn());
	}

	protected override void OnBeginHide(bool instant)
	{
		this.sidePanelsWindow.HideSidePanels(this.technologyRelatedSidePanels);
		// Ends any pointer interaction on the viewport before the hide begins.
		this.Viewport.AgeControl.OnResetInteraction();
		base.OnBeginHide(instant);
		Gui.PlaySound(2404102090u);
	}

	protected override void OnEndHide()
	{
		this.TechnologyLookupPanel.Hide();
		base.OnEndHide();
	}

	/// <summary>
	/// Refreshes quadrants, recomputes which links are drawn and which technologies are suggested,
	/// then the visible side panels.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		foreach (TechnologyQuadrantItem technologyQuadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			technologyQuadrantItem.Refresh();
		}
		// Every link is hidden first and only re-shown if it passes both checks below, so
		// activeLinks matches what is visible.
		this.activeLinks.Clear();
		foreach (TechnologyLinkItem2 linkItem in this.TechnologyLinksContainer.GetChildren<TechnologyLinkItem2>(false))
		{
			linkItem.AgeTransform.Visible = false;
			Gui.AssertNotNull(!(linkItem.GuiTechnologyLink == null));
			Gui.AssertNotNull(!(linkItem.GuiTechnologyLink.SourceGuiTechnology == null));
			Gui.Assert(this.TechnologyItemByGuiTechnology.ContainsKey(linkItem.GuiTechnologyLink.SourceGuiTechnology));
			Gui.AssertNotNull(!(linkItem.GuiTechnologyLink.TargetGuiTechnology == null));
			Gui.Assert(this.TechnologyItemByGuiTechnology.ContainsKey(linkItem.GuiTechnologyLink.TargetGuiTechnology));
			TechnologyItem2 sourceTechnologyItem = this.TechnologyItemByGuiTechnology[linkItem.GuiTechnologyLink.SourceGuiTechnology];
			TechnologyItem2 targetTechnologyItem = this.TechnologyItemByGuiTechnology[linkItem.GuiTechnologyLink.TargetGuiTechnology];
			// A link is drawn only when both ends are visible by definition.
			if (!sourceTechnologyItem.VisibleByDefinition || !targetTechnologyItem.VisibleByDefinition)
			{
				continue;
			}
			// The link definition must satisfy the inspected empire's prerequisites under the
			// Discard flag.
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.prerequisiteContext, linkItem.GuiTechnologyLink.TechnologyLinkDefinition, ConstructionFlags.Discard))
			{
				continue;
			}
			linkItem.AgeTransform.Visible = true;
			this.activeLinks.Add(linkItem);
		}
		this.SuggestedGuiTechnologies.Clear();
		IList<TechnologyDefinition> suggestedTechnologies = this.InspectedDepartmentOfScience.SuggestedTechnologies;
		int i = 0;
		int count = suggestedTechnologies.Count;
		while (i < count)
		{
			// Suggestions are mapped to wrappers by name; a name without a wrapper adds whatever
			// the lookup returns.
			this.SuggestedGuiTechnologies.Add(Gui.GuiWrapperProviderService.GetGuiTechnology2(suggestedTechnologies[i].Name, false));
			i++;
		}
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	/// <summary>
	/// Per frame: applies glide and bounds while zoomed in, updates item visibility and suggestion
	/// marks, highlights the quadrant under the cursor, animates a link every 0.1 s and syncs the
	/// zoom toggle.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (this.InspectedEmpire != null)
		{
			if (this.zoomController.CurrentValue == 3f)
			{
				// Bounds apply each frame while zoomed in, before the glide moves the viewport.
				this.EnforceBounds();
				if (this.intertialSpeed.sqrMagnitude > 0f)
				{
					this.Viewport.X += this.intertialSpeed.x * Time.deltaTime;
					this.Viewport.Y += this.intertialSpeed.y * Time.deltaTime;
					// Each axis slows by twice the release speed per second and is set to 0 once
					// it would change sign: a release speed of 400 loses 800 per second, so it
					// reaches zero after about 0.5 s.
					bool movingPositive = this.intertialSpeed.x > 0f;
					this.intertialSpeed.x = this.intertialSpeed.x - this.maxInertialSpeed.x * 2f * Time.deltaTime;
					if ((movingPositive && this.intertialSpeed.x < 0f) || (!movingPositive && this.intertialSpeed.x > 0f))
					{
						this.intertialSpeed.x = 0f;
					}
					movingPositive = (this.intertialSpeed.y > 0f);
					this.intertialSpeed.y = this.intertialSpeed.y - this.maxInertialSpeed.y * 2f * Time.deltaTime;
					if ((movingPositive && this.intertialSpeed.y < 0f) || (!movingPositive && this.intertialSpeed.y > 0f))
					{
						this.intertialSpeed.y = 0f;
					}
				}
			}
			// Start and end of the zoom modifier; equal values mean the running animation is a
			// translate, not a zoom.
			float zoomStart = (float)this.viewportModifierSet.ModifierItems[2].GetValue(0);
			float zoomEnd = (float)this.viewportModifierSet.ModifierItems[2].GetValue(1);
			bool zoomTransitionRunning = this.viewportModifierSet.ModifiersRunning && zoomStart != zoomEnd;
			int i = 0;
			int count = this.TechnologiesContainer.Children.Count;
			while (i < count)
			{
				TechnologyItem2 component = this.TechnologiesContainer.Children[i].GetComponent<TechnologyItem2>();
				component.UpdateVisibility();
				component.UpdateSuggestionTop(this.SuggestedGuiTechnologies.Contains(component.GuiTechnology));
				i++;
			}
			Vector2 screenPoint = AgeManager.Instance.AgeCursor.ScreenPoint;
			// Cursor moved into viewport-local coordinates before testing each quadrant's sector.
			screenPoint.x -= this.Viewport.X;
			screenPoint.y -= this.Viewport.Y;
			for (int j = 0; j < this.TechnologyQuadrantsContainer.Children.Count; j++)
			{
				TechnologyQuadrantItem quadrantItem = this.TechnologyQuadrantsContainer.Children[j].GetComponent<TechnologyQuadrantItem>();
				quadrantItem.Highlight(quadrantItem.BackgroundSector.Contains(screenPoint), this.zoomController.CurrentValue, zoomTransitionRunning, this.CenterWheel.Width);
			}
			this.currentTime += Time.deltaTime;
			// A single random active link animates once more than 0.1 s have passed; the timer
			// restarts only when one does.
			if (this.currentTime > 0.1f && this.activeLinks.Count > 0)
			{
				TechnologyLinkItem2 technologyLinkItem = this.activeLinks[UnityEngine.Random.Range(0, this.activeLinks.Count)];
				technologyLinkItem.Animate();
				this.currentTime = 0f;
			}
			// At exactly 3 or 1 the toggle mirrors the zoom and stays usable.
			if (this.zoomController.CurrentValue == 3f)
			{
				this.researchKeySidePanel.ZoomInToggle.State = true;
				this.researchKeySidePanel.ZoomInToggle.Enable = true;
				return;
			}
			if (this.zoomController.CurrentValue == 1f)
			{
				this.researchKeySidePanel.ZoomInToggle.State = false;
				this.researchKeySidePanel.ZoomInToggle.Enable = true;
				return;
			}
			// Mid-zoom, the toggle is locked and already shows the target: on when the zoom
			// modifier ends at 3.
			if (zoomTransitionRunning)
			{
				this.researchKeySidePanel.ZoomInToggle.Enable = false;
				this.researchKeySidePanel.ZoomInToggle.State = (3f == (float)this.viewportModifierSet.ModifierItems[2].GetValue(1));
			}
		}
	}

	protected override void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Technologies accept input only while the client state is ready; a new turn marks the
		// screen dirty.
		this.TechnologiesContainer.Enable = Gui.GuiGameWindowService.IsClientStateReady(e.GameClientStateType);
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Order matters: stages, then technologies, which need quadrantsByName, then links, which need
	/// TechnologyItemByGuiTechnology; the queue is rebuilt before the status panel receives it.
	/// </summary>
	private void BindInspectedEmpire()
	{
		this.InspectedDepartmentOfScience = this.InspectedEmpire.GetAgency<DepartmentOfScience>();
		this.inspectedDepartmentOfTheInterior = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>();
		Gui.AssertNotNull(this.InspectedDepartmentOfScience);
		Gui.AssertNotNull(this.inspectedDepartmentOfTheInterior);
		this.BindStages(this.InspectedEmpire);
		this.BindTechnologies();
		this.BindTechnologyLinks();
		// A new empire always starts zoomed out, and firstShow schedules a zoom-in on the next
		// show.
		this.ForceZoomOut();
		this.firstShow = true;
		this.RebuildGuiTechnologiesQueue();
		this.researchStatusSidePanel.BindInspectedEmpire(this.InspectedEmpire, this.GuiTechnologiesQueue);
		this.prerequisiteContext.SimulationObject = this.InspectedEmpire.SimulationObject;
		// The interpreter context is cleared and holds only the new empire's simulation object.
		this.prerequisiteContext.InterpreterContext.Clear();
		this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.InspectedEmpire.SimulationObject);
		this.Dirty = true;
	}

	/// <summary>
	/// Undoes BindInspectedEmpire in reverse order: links before technologies, technologies before
	/// stages, departments last.
	/// </summary>
	private void UnbindInspectedEmpire()
	{
		this.prerequisiteContext.SimulationObject = null;
		this.prerequisiteContext.InterpreterContext.Clear();
		this.researchStatusSidePanel.UnbindInspectedEmpire();
		this.GuiTechnologiesQueue.Clear();
		this.UnbindTechnologyLinks();
		this.UnbindTechnologies();
		this.UnbindStages();
		this.InspectedDepartmentOfScience = null;
		this.inspectedDepartmentOfTheInterior = null;
		// Passing null leaves the wrapper service bound to no department.
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(null);
	}

	/// <summary>
	/// Refreshes the wrappers, then rebuilds the local queue from the department's pending
	/// constructions in order, storing each construction on its wrapper.
	/// </summary>
	private void RebuildGuiTechnologiesQueue()
	{
		Gui.GuiWrapperProviderService.UpdateGuiTechnologies2(this.InspectedDepartmentOfScience);
		this.GuiTechnologiesQueue.Clear();
		for (int i = 0; i < this.InspectedDepartmentOfScience.ResearchQueue.PendingConstructions.Count; i++)
		{
			Construction construction = this.InspectedDepartmentOfScience.ResearchQueue.PendingConstructions[i];
			GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(construction.ConstructibleElement.Name, false);
			// A construction without a wrapper is treated as Researched, so both unknown and
			// finished technologies are left out.
			ScienceConstructibleElement.State technologyState = (guiTechnology != null) ? this.InspectedDepartmentOfScience.GetTechnologyState(guiTechnology.TechnologyDefinition) : ScienceConstructibleElement.State.Researched;
			if (technologyState != ScienceConstructibleElement.State.Researched)
			{
				if (guiTechnology != null)
				{
					guiTechnology.Construction = construction;
					this.GuiTechnologiesQueue.Add(guiTechnology);
				}
			}
		}
	}

	/// <summary>
	/// One item per technology wrapper; BindTechnologyItem registers each in the map, its quadrant
	/// and the lookup panel.
	/// </summary>
	private void BindTechnologies()
	{
		this.TechnologyItemByGuiTechnology = new Dictionary<GuiTechnology2, TechnologyItem2>();
		this.TechnologiesContainer.ReserveChildren(Gui.GuiWrapperProviderService.GuiTechnologies2.Count, this.TechnologyItemPrefab, "Item");
		this.TechnologiesContainer.RefreshChildrenIList<GuiTechnology2>(Gui.GuiWrapperProviderService.GuiTechnologies2, new AgeTransform.RefreshTableItem<GuiTechnology2>(this.BindTechnologyItem));
	}

	private void UnbindTechnologies()
	{
		// Unregisters from the lookup panel and quadrants before unbinding items and dropping the
		// map.
		this.TechnologyLookupPanel.UnbindTechnologies();
		foreach (TechnologyQuadrantItem technologyQuadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			technologyQuadrantItem.UnregisterTechnologies();
		}
		foreach (AgeTransform technologyTransform in this.TechnologiesContainer.Children)
		{
			technologyTransform.GetComponent<TechnologyItem2>().Unbind();
		}
		this.TechnologyItemByGuiTechnology = null;
	}

	private void BindTechnologyLinks()
	{
		this.TechnologyLinksContainer.ReserveChildren(Gui.GuiWrapperProviderService.GuiTechnologyLinks.Count, this.TechnologyLinkItemPrefab, "Item");
		this.TechnologyLinksContainer.RefreshChildrenIList<GuiTechnologyLink2>(Gui.GuiWrapperProviderService.GuiTechnologyLinks, new AgeTransform.RefreshTableItem<GuiTechnologyLink2>(this.BindTechnologyLink));
		// Active links are cleared; the next Refresh decides which newly bound links are drawn.
		this.activeLinks.Clear();
	}

	private void UnbindTechnologyLinks()
	{
		foreach (TechnologyLinkItem2 technologyLinkItem in this.TechnologyLinksContainer.GetChildren<TechnologyLinkItem2>(true))
		{
			technologyLinkItem.Unbind();
		}
	}

	/// <summary>
	/// Rebinds unlocks and deeds of every stage in every quadrant for the empire, then sizes the
	/// stage 0 highlight target to the first stage of the first quadrant.
	/// </summary>
	private void BindStages(Empire empire)
	{
		foreach (TechnologyQuadrantItem technologyQuadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			foreach (TechnologyStageItem stageItem in technologyQuadrantItem.TechnologyStagesContainer.GetChildren<TechnologyStageItem>(true))
			{
				// Marks each stage so its next refresh is treated as the first.
				stageItem.FirstRefresh = true;
				stageItem.BindUnlocks(empire);
				stageItem.BindDeed(empire);
			}
		}
		if (this.Stage0HighlightTarget != null)
		{
			AgeTransform ageTransform = this.Stage0HighlightTarget.AgeTransform;
			ageTransform.Visible = true;
			TechnologyQuadrantItem component = this.TechnologyQuadrantsContainer.Children[0].GetComponent<TechnologyQuadrantItem>();
			if (component != null)
			{
				TechnologyStageItem firstStageItem = component.TechnologyStagesContainer.Children[0].GetComponent<TechnologyStageItem>();
				if (firstStageItem != null)
				{
					// The target is a centered square whose side is the stage height times its
					// MinRadius: a side of 136 in a 680 group gives fractions 0.2 and margins of
					// 40, so edges sit at 40 and 60 percent.
					float sideLength = firstStageItem.AgeTransform.Height * firstStageItem.MinRadius;
					float heightFraction = sideLength / this.StageHighlightTargetsGroup.Height;
					float widthFraction = sideLength / this.StageHighlightTargetsGroup.Width;
					float horizontalMargin = 100f * ((1f - widthFraction) / 2f);
					float verticalMargin = 100f * ((1f - heightFraction) / 2f);
					ageTransform.PercentLeft = horizontalMargin;
					ageTransform.PercentRight = 100f - horizontalMargin;
					ageTransform.PercentTop = verticalMargin;
					ageTransform.PercentBottom = 100f - verticalMargin;
					this.Stage0HighlightTarget.Register();
					return;
				}
			}
			// Reached only when the first quadrant or its first stage lacks the expected
			// component; the target is then hidden and not registered.
			ageTransform.Visible = false;
		}
	}

	private void UnbindStages()
	{
		if (this.Stage0HighlightTarget != null)
		{
			this.Stage0HighlightTarget.Unregister();
		}
		foreach (TechnologyQuadrantItem technologyQuadrantItem in this.TechnologyQuadrantsContainer.GetChildren<TechnologyQuadrantItem>(true))
		{
			foreach (TechnologyStageItem stageItem in technologyQuadrantItem.TechnologyStagesContainer.GetChildren<TechnologyStageItem>(true))
			{
				stageItem.UnbindDeed();
				stageItem.UnbindUnlocks();
			}
		}
	}

	/// <summary>
	/// Gives each quadrant a wedge of quadrantAngle centered on its CenterAngle: with 6 quadrants,
	/// center 90 yields 60 to 120 degrees.
	/// </summary>
	private void BindQuadrant(AgeTransform item, TechnologyQuadrantGuiElement quadrantGuiElement, int index)
	{
		item.name = quadrantGuiElement.Name;
		TechnologyQuadrantItem component = item.GetComponent<TechnologyQuadrantItem>();
		float minAngle = quadrantGuiElement.CenterAngle - 0.5f * this.quadrantAngle;
		float maxAngle = quadrantGuiElement.CenterAngle + 0.5f * this.quadrantAngle;
		component.Bind(quadrantGuiElement, this.TechnologyScreenGuiElement.MaxTechnologyStages, this.TechnologyScreenGuiElement.MinQuadrantRadius, this.TechnologyScreenGuiElement.MaxQuadrantRadius, minAngle, maxAngle, 680f, this.zoomController, this);
		this.quadrantsByName.Add(quadrantGuiElement.Name, component);
	}

	private void BindQuadrantIcon(AgeTransform item, TechnologyQuadrantGuiElement quadrantGuiElement, int index)
	{
		item.name = quadrantGuiElement.Name;
		// Icons sit on a circle of a quarter of the wheel size around the wheel center, using the
		// same angle convention as sector clicks.
		float wheelCenterX = this.CenterWheel.Width * 0.5f;
		float wheelCenterY = this.CenterWheel.Height * 0.5f;
		float radiusX = this.CenterWheel.Width * 0.25f;
		float radiusY = this.CenterWheel.Height * 0.25f;
		// Angle 90 gives cos 0 = 1, placing the icon at the center plus radiusX horizontally, at
		// the center height.
		item.CenterX = wheelCenterX + radiusX * Mathf.Cos(Mathf.Deg2Rad * (90f - quadrantGuiElement.CenterAngle));
		item.CenterY = wheelCenterY - radiusY * Mathf.Sin(Mathf.Deg2Rad * (90f - quadrantGuiElement.CenterAngle));
		item.GetComponent<AgePrimitiveImage>().Image = Gui.GetTexture(quadrantGuiElement, Gui.ImageSize.Small, null);
		item.AgeTooltip.Content = quadrantGuiElement.Description;
		// The tooltip anchor depends on the angle band: 45 to 135 up-left, over 135 to 225
		// down-left, over 225 to 315 down-right, anything else up-right.
		if (quadrantGuiElement.CenterAngle >= 45f && quadrantGuiElement.CenterAngle <= 135f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.UpLeft;
			return;
		}
		if (quadrantGuiElement.CenterAngle > 135f && quadrantGuiElement.CenterAngle <= 225f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.DownLeft;
			return;
		}
		if (quadrantGuiElement.CenterAngle > 225f && quadrantGuiElement.CenterAngle <= 315f)
		{
			item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.DownRight;
			return;
		}
		item.AgeTooltip.AnchorMode = AgeTooltipAnchorMode.UpRight;
	}

	/// <summary>
	/// Binds one technology item and registers it in the map, in its quadrant by name and in the
	/// lookup panel; a duplicate wrapper would throw on Add.
	/// </summary>
	private void BindTechnologyItem(AgeTransform item, GuiTechnology2 guiTechnology, int index)
	{
		item.name = guiTechnology.Title;
		TechnologyItem2 component = item.GetComponent<TechnologyItem2>();
		component.Bind(guiTechnology, this.GuiTechnologiesQueue, this.InspectedDepartmentOfScience, this, this.zoomController);
		this.TechnologyItemByGuiTechnology.Add(guiTechnology, component);
		// The quadrant must already be in quadrantsByName, so Load must have run.
		this.quadrantsByName[guiTechnology.GuiTechnologyStage.TechnologyQuadrantDefinition.Name].RegisterTechnology(component);
		this.TechnologyLookupPanel.BindTechnology(component);
	}

	/// <summary>
	/// Places a link as an arc between the centers of the source and target stage rings, at the
	/// angles of both items; both stages are resolved in the source item's quadrant.
	/// </summary>
	private void BindTechnologyLink(AgeTransform item, GuiTechnologyLink2 guiTechnologyLink, int index)
	{
		item.name = guiTechnologyLink.Title + " " + guiTechnologyLink.TechnologyLinkDefinition.Name;
		TechnologyItem2 sourceTechnologyItem = this.TechnologyItemByGuiTechnology[guiTechnologyLink.SourceGuiTechnology];
		TechnologyQuadrantItem technologyQuadrantItem = this.quadrantsByName[sourceTechnologyItem.GuiTechnology.GuiTechnologyStage.TechnologyQuadrantDefinition.Name];
		TechnologyStageItem sourceStage = technologyQuadrantItem.GetStageByName(sourceTechnologyItem.GuiTechnology.GuiTechnologyStage.Name);
		// A ring's center radius is the mean of its bounds: 0.2 and 0.4 give 0.3.
		float sourceRadius = 0.5f * (sourceStage.MinRadius + sourceStage.MaxRadius);
		float sourceAngle = sourceStage.GetTechnologyAngle(sourceTechnologyItem);
		TechnologyItem2 targetTechnologyItem = this.TechnologyItemByGuiTechnology[guiTechnologyLink.TargetGuiTechnology];
		TechnologyStageItem targetStage = technologyQuadrantItem.GetStageByName(targetTechnologyItem.GuiTechnology.GuiTechnologyStage.Name);
		float targetRadius = 0.5f * (targetStage.MinRadius + targetStage.MaxRadius);
		float targetAngle = targetStage.GetTechnologyAngle(targetTechnologyItem);
		float firstAngle = Mathf.Min(sourceAngle, targetAngle);
		float secondAngle = Mathf.Max(sourceAngle, targetAngle);
		float minRadius = Mathf.Min(sourceRadius, targetRadius);
		float maxRadius = Mathf.Max(sourceRadius, targetRadius);
		// On one ring the angles are sorted and both radii equal the ring's radius.
		if (sourceRadius == targetRadius)
		{
			firstAngle = Mathf.Min(sourceAngle, targetAngle);
			secondAngle = Mathf.Max(sourceAngle, targetAngle);
			minRadius = sourceRadius;
			maxRadius = sourceRadius;
		}
		else if (sourceRadius < targetRadius)
		{
			// Across rings, the angle bounds follow the radius order rather than min/max: firstAngle is
			// the angle at the inner end and secondAngle at the outer end. Only a same-ring link sorts
			// the angles.
			firstAngle = sourceAngle;
			secondAngle = targetAngle;
			minRadius = sourceRadius;
			maxRadius = targetRadius;
		}
		else
		{
			firstAngle = targetAngle;
			secondAngle = sourceAngle;
			minRadius = targetRadius;
			maxRadius = sourceRadius;
		}
		TechnologyLinkItem2 component = item.GetComponent<TechnologyLinkItem2>();
		// Thickness of one stage ring: radii 0.2 to 1.0 over 4 stages give 0.2.
		float interradius = (this.TechnologyScreenGuiElement.MaxQuadrantRadius - this.TechnologyScreenGuiElement.MinQuadrantRadius) / this.TechnologyScreenGuiElement.MaxTechnologyStages;
		// Exclusion links are drawn on the source ring only; cost-reduction links and any other
		// subcategory use the ring-to-ring line.
		if (guiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
		{
			component.BindCostReductionLine(guiTechnologyLink, minRadius, maxRadius, firstAngle, secondAngle, interradius, this.zoomController);
			return;
		}
		if (guiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeExclusion)
		{
			component.BindExclusionLine(guiTechnologyLink, sourceRadius, firstAngle, secondAngle, interradius, this.zoomController);
			return;
		}
		component.BindCostReductionLine(guiTechnologyLink, minRadius, maxRadius, firstAngle, secondAngle, interradius, this.zoomController);
	}

	/// <summary>
	/// Marks the screen dirty and resets to zoom out one frame later via DeferredZoomout; the scale
	/// argument is not used.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.Dirty = true;
		base.StartCoroutine(this.DeferredZoomout());
	}

	private void OnDragStarted(GameObject obj)
	{
		// Dragging is a static flag on TechnologyItem2, shared with every item.
		TechnologyItem2.Dragging = true;
		this.intertialSpeed = Vector2.zero;
	}

	/// <summary>
	/// Drag moves the viewport only when fully zoomed in.
	/// </summary>
	private void OnDragMoved(Vector2 offset)
	{
		if (this.zoomController.CurrentValue == 3f)
		{
			this.Viewport.X += offset.x;
			this.Viewport.Y += offset.y;
			// Records half the drag velocity: 10 pixels in 0.02 s gives 0.5 × 500 = 250 pixels per
			// second.
			this.maxInertialSpeed = 0.5f * offset / Time.deltaTime;
			this.EnforceBounds();
		}
	}

	private void OnDragCompleted(GameObject obj)
	{
		TechnologyItem2.Dragging = false;
		// Releasing hands the last recorded velocity to the glide.
		this.intertialSpeed = this.maxInertialSpeed;
	}

	/// <summary>
	/// A pending focus wins and runs at once; otherwise, on the first show after binding, it waits
	/// 0.5 s and zooms to the wheel center over 0.5 s.
	/// </summary>
	private IEnumerator DefferedDoZoomIn()
	{
		if (this.FocusedTechnology != null)
		{
			TechnologyItem2 technologyItem = this.TechnologyItemByGuiTechnology[this.FocusedTechnology];
			this.ForceZoomIn(technologyItem);
			technologyItem.FocusTechnology();
			this.FocusedTechnology = null;
		}
		else if (this.firstShow)
		{
			yield return new WaitForSeconds(0.5f);
			Vector2 aimPoint;
			aimPoint = new Vector2(0f, 0f);
			this.DoZoomIn(aimPoint, 0.5f);
			this.firstShow = false;
		}
		yield break;
	}

	/// <summary>
	/// Zooms toward the cursor, taken relative to the viewport center and divided by the upscale
	/// factor to get unscaled units.
	/// </summary>
	private void OnZoomIn(GameObject obj)
	{
		Vector2 aimPoint;
		aimPoint = new Vector2((AgeManager.Instance.AgeCursor.ScreenPoint.x - this.Viewport.CenterX) / AgeUtils.CurrentUpscaleFactor(), (AgeManager.Instance.AgeCursor.ScreenPoint.y - this.Viewport.CenterY) / AgeUtils.CurrentUpscaleFactor());
		this.DoZoomIn(aimPoint, 0.3f);
	}

	/// <summary>
	/// Animates from zoom 1 to 3 so the aim point ends at the container center; ignored when
	/// already at 3 or while modifiers run.
	/// </summary>
	private void DoZoomIn(Vector2 aimPoint, float transitionDuration)
	{
		if (this.zoomController.CurrentValue != 3f && !this.viewportModifierSet.ModifiersRunning)
		{
			float zoomedSize = 2040f;
			float viewportWidth = this.Viewport.Width / AgeUtils.CurrentUpscaleFactor();
			float viewportHeight = this.Viewport.Height / AgeUtils.CurrentUpscaleFactor();
			// The aim is clamped to the current viewport half-size in unscaled units: ±340 at zoom
			// 1.
			aimPoint.x = Mathf.Clamp(aimPoint.x, -0.5f * viewportWidth, 0.5f * viewportWidth);
			aimPoint.y = Mathf.Clamp(aimPoint.y, -0.5f * viewportHeight, 0.5f * viewportHeight);
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.Lerp;
			this.viewportModifierSet.ModifierItems[0].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			// Target X centers the 2040-wide zoomed wheel, then shifts by the tripled aim: a
			// 1280-wide container and aim 0 give 0.5 × (1280 − 2040) = −380; aim 100 gives −680.
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - zoomedSize) - aimPoint.x * 3f);
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.Lerp;
			this.viewportModifierSet.ModifierItems[1].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - zoomedSize) - aimPoint.y * 3f);
			this.viewportModifierSet.ModifierItems[2].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 1f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 3f);
			this.viewportModifierSet.StartModifiers(true);
			// Any glide stops so it does not fight the animation.
			this.intertialSpeed = Vector2.zero;
			Gui.PlaySound(2069825638u);
		}
	}

	/// <summary>
	/// Pans at zoom 3 to an aim point already in zoomed units; only blocked while modifiers run.
	/// </summary>
	private void DoTranslate(Vector2 aimPoint, float transitionDuration)
	{
		if (!this.viewportModifierSet.ModifiersRunning)
		{
			float zoomedSize = 2040f;
			float viewportWidth = this.Viewport.Width / AgeUtils.CurrentUpscaleFactor();
			float viewportHeight = this.Viewport.Height / AgeUtils.CurrentUpscaleFactor();
			aimPoint.x = Mathf.Clamp(aimPoint.x, -0.5f * viewportWidth, 0.5f * viewportWidth);
			aimPoint.y = Mathf.Clamp(aimPoint.y, -0.5f * viewportHeight, 0.5f * viewportHeight);
			// Smooth Catmull-Rom pan instead of the linear zoom motion.
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.CatMullRom;
			this.viewportModifierSet.ModifierItems[0].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - zoomedSize) - aimPoint.x);
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.CatMullRom;
			this.viewportModifierSet.ModifierItems[1].Duration = transitionDuration;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - zoomedSize) - aimPoint.y);
			this.viewportModifierSet.ModifierItems[2].Duration = transitionDuration;
			// Equal zoom start and end mark this as a translate, which SpecificUpdate does not
			// treat as a zoom transition.
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 3f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 3f);
			this.viewportModifierSet.StartModifiers(true);
			this.intertialSpeed = Vector2.zero;
		}
	}

	/// <summary>
	/// Animates from zoom 3 to 1 back to a centered 680 wheel; ignored when already at 1 or while
	/// modifiers run.
	/// </summary>
	private void OnZoomOut(GameObject obj)
	{
		if (this.zoomController.CurrentValue != 1f && !this.viewportModifierSet.ModifiersRunning)
		{
			float wheelSize = 680f;
			this.viewportModifierSet.ModifierItems[0].AnimationMode = AgeInterpolationMode.Lerp;
			this.viewportModifierSet.ModifierItems[0].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[0].SetValue(0, this.Viewport.X / AgeUtils.CurrentUpscaleFactor());
			// Centering the 680 wheel: a 1280-wide container gives X = 0.5 × (1280 − 680) = 300.
			this.viewportModifierSet.ModifierItems[0].SetValue(1, 0.5f * (this.MainContainer.Width / AgeUtils.CurrentUpscaleFactor() - wheelSize));
			this.viewportModifierSet.ModifierItems[1].AnimationMode = AgeInterpolationMode.Lerp;
			this.viewportModifierSet.ModifierItems[1].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[1].SetValue(0, this.Viewport.Y / AgeUtils.CurrentUpscaleFactor());
			this.viewportModifierSet.ModifierItems[1].SetValue(1, 0.5f * (this.MainContainer.Height / AgeUtils.CurrentUpscaleFactor() - wheelSize));
			this.viewportModifierSet.ModifierItems[2].Duration = 0.3f;
			this.viewportModifierSet.ModifierItems[2].SetValue(0, 3f);
			this.viewportModifierSet.ModifierItems[2].SetValue(1, 1f);
			this.viewportModifierSet.StartModifiers(true);
			this.intertialSpeed = Vector2.zero;
			Gui.PlaySound(3081231081u);
		}
	}

	private IEnumerator DeferredZoomout()
	{
		yield return null;
		this.ForceZoomOut();
		yield break;
	}

	/// <summary>
	/// Jumps to zoom 1 without animation: stops the glide and any running modifiers and centers the
	/// wheel in scaled pixels.
	/// </summary>
	private void ForceZoomOut()
	{
		this.intertialSpeed = Vector2.zero;
		float scaledWheelSize = 680f * AgeUtils.CurrentUpscaleFactor();
		// Extents are recomputed first so the container size read below is current.
		this.MainContainer.ComputeExtents(0f, 0f);
		this.viewportModifierSet.ResetModifiers(true, false);
		// Unlike the modifier targets, Viewport.X and Y are set here in scaled pixels, hence 680
		// times the upscale factor.
		this.Viewport.X = 0.5f * (this.MainContainer.Width - scaledWheelSize);
		this.Viewport.Y = 0.5f * (this.MainContainer.Height - scaledWheelSize);
		this.zoomController.ForceValue(1f);
	}

	/// <summary>
	/// Zooms or pans onto a technology item, under the same guards as sector clicks.
	/// </summary>
	private void ForceZoomIn(TechnologyItem2 item)
	{
		if (!this.viewportModifierSet.ModifiersRunning && !TechnologyItem2.Dragging && this.intertialSpeed.sqrMagnitude == 0f)
		{
			Vector2 aimPoint;
			// The item's normalized position on the 680 wheel minus 340 is its offset from the
			// center: (500, 200) gives (160, −140).
			aimPoint = new Vector2(item.ZoomMultiplier.NormalizedX - 340f, item.ZoomMultiplier.NormalizedY - 340f);
			if (this.zoomController.CurrentValue != 3f)
			{
				this.DoZoomIn(aimPoint, 0.3f);
				return;
			}
			aimPoint *= 3f;
			this.DoTranslate(aimPoint, 0.3f);
		}
	}

	/// <summary>
	/// Runs the switch by the key panel toggle's state: on zooms in at the center, off zooms out.
	/// </summary>
	private void OnZoomSwitch()
	{
		if (this.researchKeySidePanel.ZoomInToggle.State)
		{
			Vector2 aimPoint;
			aimPoint = new Vector2(0f, 0f);
			this.DoZoomIn(aimPoint, 0.3f);
			return;
		}
		this.OnZoomOut(null);
	}

	/// <summary>
	/// Alt puts the technology at the head of the queue, locally and in the posted order, with its
	/// own sound; otherwise it goes to the tail.
	/// </summary>
	private void QueueTechnology(GuiTechnology2 guiTechnology)
	{
		OrderQueueResearch.QueuePosition queuePosition = Input.IsAltKeyDown() ? OrderQueueResearch.QueuePosition.Head : OrderQueueResearch.QueuePosition.Tail;
		if (queuePosition == OrderQueueResearch.QueuePosition.Head)
		{
			this.GuiTechnologiesQueue.Insert(0, guiTechnology);
			Gui.PlaySound(this.QueueTechnologyAtFirstPositionAudioMaterial);
		}
		else
		{
			this.GuiTechnologiesQueue.Add(guiTechnology);
			Gui.PlaySound(this.QueueTechnologyAudioMaterial);
		}
		PlayerController activePlayerController = Gui.GetActivePlayerController();
		Order order = new OrderQueueResearch(activePlayerController.Empire.Index, guiTechnology.Name, queuePosition);
		activePlayerController.PostOrder(order);
	}

	// The empire banner's buyout (sent by name): the bought technology leaves the local queue at once, as a dequeued one does;
	// ResearchQueueChanged later rebuilds it from the department.
	private void OnBuyout(GuiTechnology2 guiTechnology)
	{
		this.GuiTechnologiesQueue.Remove(guiTechnology);
		if (base.Visible)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Unbinds the previous empire before taking the new one; a null empire leaves the screen
	/// unbound.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		if (this.InspectedEmpire != null)
		{
			this.UnbindInspectedEmpire();
		}
		this.InspectedEmpire = playerEmpire;
		if (this.InspectedEmpire != null)
		{
			this.BindInspectedEmpire();
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Keeps the container's center inside the viewport: a 1280 container and 2040 viewport allow X
	/// from 640 − 2040 = −1400 up to 640.
	/// </summary>
	private void EnforceBounds()
	{
		if (this.Viewport.X > this.MainContainer.Width * 0.5f)
		{
			this.Viewport.X = this.MainContainer.Width * 0.5f;
		}
		else if (this.Viewport.X < 0.5f * this.MainContainer.Width - this.Viewport.Width)
		{
			this.Viewport.X = 0.5f * this.MainContainer.Width - this.Viewport.Width;
		}
		if (this.Viewport.Y > this.MainContainer.Height * 0.5f)
		{
			this.Viewport.Y = this.MainContainer.Height * 0.5f;
		}
		else if (this.Viewport.Y < 0.5f * this.MainContainer.Height - this.Viewport.Height)
		{
			this.Viewport.Y = 0.5f * this.MainContainer.Height - this.Viewport.Height;
		}
	}

	/// <summary>
	/// The local queue is rebuilt even while hidden; only a visible screen is marked dirty.
	/// </summary>
	private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		this.RebuildGuiTechnologiesQueue();
		if (base.Visible)
		{
			this.Dirty = true;
		}
	}

	/// <summary>
	/// Rebuilds the queue, then, if visible, refreshes just the quadrant or item hit by the
	/// unlocked stage or technology.
	/// </summary>
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement scienceConstructibleElement)
	{
		this.RebuildGuiTechnologiesQueue();
		if (!base.Visible)
		{
			return;
		}
		// A stage unlock refreshes its quadrant when a stage wrapper is found.
		if (scienceConstructibleElement is TechnologyStageDefinition)
		{
			GuiTechnologyStage guiTechnologyStage = Gui.GuiWrapperProviderService.GetGuiTechnologyStage(scienceConstructibleElement.Name);
			if (guiTechnologyStage != null)
			{
				TechnologyQuadrantItem technologyQuadrantItem = this.quadrantsByName[guiTechnologyStage.TechnologyQuadrantDefinition.Name];
				technologyQuadrantItem.Refresh();
			}
		}
		if (scienceConstructibleElement is TechnologyDefinition)
		{
			GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(scienceConstructibleElement.Name, false);
			TechnologyItem2 technologyItem;
			// A technology unlock refreshes its item and the item's quadrant, and is skipped when
			// no wrapper or item exists.
			if (guiTechnology != null && this.TechnologyItemByGuiTechnology.TryGetValue(guiTechnology, out technologyItem))
			{
				technologyItem.Refresh();
				GuiTechnologyStage technologyGuiStage = guiTechnology.GuiTechnologyStage;
				TechnologyQuadrantItem technologyQuadrant = this.quadrantsByName[technologyGuiStage.TechnologyQuadrantDefinition.Name];
				technologyQuadrant.Refresh();
			}
		}
	}

	private void DepartmentOfScience_TechnologyLinkUnlocked(object sender, TechnologyLinkDefinition technologyLink)
	{
		// Link unlocks only mark the screen dirty, so the next Refresh re-evaluates link
		// visibility.
		this.Dirty = true;
	}
}
