/*
 * Shows the active tutorial quest as a popup panel and keeps its size, position and layer in step
 * with the rest of the interface. Bind stores the quest and its gui element, SetupPages keeps the
 * pages whose prerequisites pass and sizes the description to the tallest page, then Show leads to
 * OnBeginShow, which fills the text and places the panel. Placement comes from the element's
 * anchor mode and is played through modifier items 0 and 1 of the transform's first modifier set
 * for X and Y, while item 2 animates the height. The selected page and the minimized state are
 * remembered per tutorial name until Init clears them. Callers outside the panel recompute its
 * layer or hide it through UpdateLayerAndVisibilityAccordingToOtherWindows, based on which
 * screens, notifications and modals are open.
 */
using Cyrotor.Game;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TutorialPopupPanel : GuiPanel
{
	/// <summary>
	/// Highlight keys that are added on the first display of the popup and removed on its first
	/// hide.
	/// </summary>
	public static readonly StaticString TutorialBoxHighlightKey = "TutorialPopupPanel_Box";

	public static readonly StaticString NextPageButtonHighlightKey = "TutorialPopupPanel_NextPage";

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel DescriptionLabel;

	public AnimatedPortraitDisplay AnimatedPortrait;

	public GameObject DisplayedPortrait;

	public AgeControlButton CloseButton;

	public AgeControlToggle MinimizeToggle;

	public AgeControlButton ShowLocationButton;

	public AgeControlButton PreviousPageButton;

	public StepSelector PageSelector;

	public AgeControlButton NextPageButton;

	public AgeTransform PanelContentGroup;

	public AgeTransform ContentGroup;

	public AgeTransform BottomButtonsGroup;

	public AgeLayerIndex DefaultLayer;

	public AgeLayerIndex ForegroundLayer;

	public AgeLayerIndex OverlayViewLayer;

	private bool minimized;

	private bool disableAnimation;

	private Quest tutorial;

	private TutorialGuiElement tutorialGuiElement;

	/// <summary>
	/// Index into the element's PopupPages, not into availablePages. It stays -1 until SetupPages
	/// picks a page.
	/// </summary>
	private int pageIndex = -1;

	/// <summary>
	/// Margin in unscaled units. UpdatePosition multiplies it by the current upscale factor.
	/// </summary>
	private float windowBorderMargin = 10f;

	/// <summary>
	/// True from Init until the first hide. The first-display highlights exist only while it is
	/// true.
	/// </summary>
	private bool firstDisplay = true;

	/// <summary>
	/// Indices into PopupPages whose prerequisites passed in SetupPages. A position in the page
	/// selector is a position in this list.
	/// </summary>
	private List<int> availablePages = new List<int>();

	/// <summary>
	/// Stores the selector position, which is an index into availablePages, keyed by tutorial name,
	/// so a rebound tutorial reopens on the page it was left at.
	/// </summary>
	private Dictionary<StaticString, int> lastPageSeenByTutorial = new Dictionary<StaticString, int>();

	/// <summary>
	/// Names of tutorials the user minimized. UpdateHeight reapplies this state every time the
	/// panel is laid out.
	/// </summary>
	private HashSet<StaticString> minimizedTutorial = new HashSet<StaticString>();

	public Color ObjectiveVariableColor = new Color(0.5f, 0.5f, 0.625f);

	public float ResizingAnimationDuration = 0.1f;

	public float PositioningAnimationSpeed = 1550f;

	public bool IsBound
	{
		get
		{
			return !(null == tutorial);
		}
	}

	/// <summary>
	/// Returns null when no tutorial is bound or pageIndex is out of range, for example -1 before
	/// SetupPages has run.
	/// </summary>
	public TutorialGuiElement.TutorialPage CurrentPage
	{
		get
		{
			if (tutorial != null && tutorialGuiElement.PopupPages != null && 0 <= pageIndex && pageIndex < tutorialGuiElement.PopupPages.Length)
			{
				return tutorialGuiElement.PopupPages[pageIndex];
			}
			return null;
		}
	}

	public int PageIndex
	{
		get
		{
			return pageIndex;
		}
		// Raises TutorialPageChanged on every assignment, even when the value does not change.
		private set
		{
			pageIndex = value;
			if (this.TutorialPageChanged != null)
			{
				this.TutorialPageChanged(pageIndex, CurrentPage);
			}
		}
	}

	private float ActualHeight
	{
		get
		{
			return PanelContentGroup.Height;
		}
	}

	/// <summary>
	/// Falls back to UnderScreens when no tutorial is bound.
	/// </summary>
	private TutorialDefinition.TutorialPopupLayer Layer
	{
		get
		{
			if (tutorial != null)
			{
				return ((TutorialDefinition)(object)tutorial.QuestDefinition).Layer;
			}
			return TutorialDefinition.TutorialPopupLayer.UnderScreens;
		}
	}

	public event Action<int, TutorialGuiElement.TutorialPage> TutorialPageChanged;

	/// <summary>
	/// UnderScreens hides the panel when any screen, modal or notification is open. FleetsScreen
	/// also hides it unless the fleets screen is visible. The three "Above" layers never hide the
	/// panel; AboveScreens and AboveNotifications only move it to ForegroundLayer when a covering
	/// window is open. For example, AboveScreens with a notification open uses ForegroundLayer.UID,
	/// and with nothing open it uses OverlayViewLayer.UID.
	/// </summary>
	public void UpdateLayerAndVisibilityAccordingToOtherWindows(bool isAnyScreenVisible, bool isAnyNotificationVisible, bool isAnyModalVisible)
	{
		if (!IsBound)
		{
			return;
		}
		uint layerUID = 0u;
		bool staysVisible = true;
		switch (Layer)
		{
		case TutorialDefinition.TutorialPopupLayer.UnderScreens:
			if (isAnyScreenVisible || isAnyModalVisible || isAnyNotificationVisible)
			{
				staysVisible = false;
			}
			else
			{
				layerUID = OverlayViewLayer.UID;
			}
			break;
		case TutorialDefinition.TutorialPopupLayer.FleetsScreen:
			if (isAnyScreenVisible || isAnyModalVisible || isAnyNotificationVisible || !Gui.GuiService.GetWindow<FleetsScreen>(true).Visible)
			{
				staysVisible = false;
			}
			else
			{
				layerUID = OverlayViewLayer.UID;
			}
			break;
		case TutorialDefinition.TutorialPopupLayer.AboveScreens:
			if (isAnyModalVisible || isAnyNotificationVisible)
			{
				layerUID = ForegroundLayer.UID;
			}
			else
			{
				layerUID = OverlayViewLayer.UID;
			}
			break;
		case TutorialDefinition.TutorialPopupLayer.AboveNotifications:
			if (isAnyModalVisible)
			{
				layerUID = ForegroundLayer.UID;
			}
			else
			{
				layerUID = OverlayViewLayer.UID;
			}
			break;
		case TutorialDefinition.TutorialPopupLayer.AboveModalWindows:
			layerUID = OverlayViewLayer.UID;
			break;
		}
		if (staysVisible)
		{
			// The layer index is edited through a local and then assigned back, so the new UID
			// reaches the transform through its LayerIndex setter.
			AgeLayerIndex ageLayerIndex = base.AgeTransform.LayerIndex;
			AgeLayerIndex.ApplyNewUID(ref ageLayerIndex, layerUID);
			base.AgeTransform.LayerIndex = ageLayerIndex;
		}
		else
		{
			Hide(true);
		}
	}

	public override void Load()
	{
		base.Load();
		// Marks each modifier item as not scalable. SetHeight and SetPosition divide the values
		// they feed these items by the upscale factor themselves.
		for (int i = 0; i < base.AgeTransform.AgeFirstModifierSet.ModifierItems.Length; i++)
		{
			base.AgeTransform.AgeFirstModifierSet.ModifierItems[i].Scalable = false;
		}
		PinnedQuestWindow window = Gui.GuiService.GetWindow<PinnedQuestWindow>(true);
		Gui.AssertNotNull(window);
		if (window != null)
		{
			// Lets a popup anchored below the pinned quest move when that panel shows or hides.
			// Unload removes this handler.
			window.PinnedQuestPanel.VisibilityChanged += PinnedQuestPanel_VisibilityChanged;
		}
		else
		{
			Diagnostics.LogError("[{0}] Windows is missing", typeof(GameOverlayWindow));
		}
		PageSelector.OnStepSwitched += StepSelector_PageSelected;
	}

	public override void Unload()
	{
		PageSelector.OnStepSwitched -= StepSelector_PageSelected;
		AnimatedPortrait.Unbind();
		PinnedQuestWindow window = Gui.GuiService.GetWindow<PinnedQuestWindow>(true);
		if (window != null)
		{
			window.PinnedQuestPanel.VisibilityChanged -= PinnedQuestPanel_VisibilityChanged;
		}
		base.Unload();
	}

	/// <summary>
	/// Resets the per-session memory: the first-display highlights come back, and every tutorial
	/// starts on its first available page, not minimized.
	/// </summary>
	public void Init()
	{
		firstDisplay = true;
		lastPageSeenByTutorial.Clear();
		minimizedTutorial.Clear();
	}

	public override string ToString()
	{
		return "Tutorial";
	}

	/// <summary>
	/// If the quest name has no TutorialGuiElement, the error is logged and the method returns
	/// without setting up pages or showing the panel.
	/// </summary>
	public void Bind(Quest activeTutorial)
	{
		tutorial = activeTutorial;
		tutorialGuiElement = Gui.GetGuiElement(tutorial.Name) as TutorialGuiElement;
		if (tutorialGuiElement == null)
		{
			Gui.LogError("[Tutorial] Missing TutorialGuiElement for quest '{0}'", tutorial.Name);
			return;
		}
		SetupPages();
		Show(true);
	}

	/// <summary>
	/// Hides the panel before the quest is cleared, so the hide callbacks still see the bound
	/// tutorial.
	/// </summary>
	public void Unbind()
	{
		Hide(true);
		tutorial = null;
		tutorialGuiElement = null;
	}

	/// <summary>
	/// The portrait is bound only when a portrait object is assigned. RefreshNow fills the text and
	/// buttons before UpdateTransform measures the height and places the panel.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (null != DisplayedPortrait)
		{
			AnimatedPortrait.Bind(DisplayedPortrait, null, true, true, null, null, null);
			AnimatedPortrait.AgeTransform.Visible = true;
		}
		else
		{
			AnimatedPortrait.AgeTransform.Visible = false;
		}
		Gui.AssertNotNull(tutorial);
		RefreshNow();
		UpdateTransform();
		if (firstDisplay)
		{
			TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
			window.HighlightManager.AddHighlight(new TutorialGuiElement.Highlight(TutorialBoxHighlightKey, GuiHighlightManager.Highlight.Informative));
			window.HighlightManager.AddHighlight(new TutorialGuiElement.Highlight(NextPageButtonHighlightKey, GuiHighlightManager.Highlight.Interactive));
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		// Removes the first-display highlights on the first hide only. Clearing firstDisplay keeps
		// them from returning until Init runs.
		if (firstDisplay)
		{
			TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
			window.HighlightManager.RemoveHighlight(TutorialBoxHighlightKey);
			window.HighlightManager.RemoveHighlight(NextPageButtonHighlightKey);
		}
		firstDisplay = false;
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		if (null != DisplayedPortrait)
		{
			AnimatedPortrait.Unbind();
		}
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();

		if (IsBound)
		{
			UpdateQuestDescription();
			UpdatePageButtonsVisibility();
		}
	}

	/// <summary>
	/// The toggle state is always synced. The rest runs only when the state changes or forceApply
	/// is set. Minimized height is ContentGroup.Y, the part above the content; expanded height adds
	/// ContentGroup.Height. For example, with Y 40 and Height 200 the panel is 240 expanded and 40
	/// minimized.
	/// </summary>
	private void SetMinimized(bool minimize, bool animate = true, bool forceApply = false)
	{
		MinimizeToggle.State = minimize;
		if (forceApply || minimize != minimized)
		{
			minimized = minimize;
			// While this is the first display, the next-page highlight follows the minimized
			// state: removed when minimized, added back when expanded.
			if (firstDisplay)
			{
				TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
				if (minimized)
				{
					window.HighlightManager.RemoveHighlight(NextPageButtonHighlightKey);
				}
				else
				{
					window.HighlightManager.AddHighlight(new TutorialGuiElement.Highlight(NextPageButtonHighlightKey, GuiHighlightManager.Highlight.Interactive));
				}
			}
			SetHeight((!minimized) ? (ContentGroup.Y + ContentGroup.Height) : ContentGroup.Y, animate);
			MinimizeToggle.AgeTransform.StartAllModifiers(!minimized, true);
		}
	}

	/// <summary>
	/// The title falls back to the element's PopupTitle when the page has no title. The quest
	/// localizes the description, with ObjectiveVariableColor as the color argument.
	/// </summary>
	private void UpdateQuestDescription()
	{
		if (tutorialGuiElement != null && CurrentPage != null)
		{
			TitleLabel.Text = (string.IsNullOrEmpty(CurrentPage.Title) ? tutorialGuiElement.PopupTitle : Gui.Localize(CurrentPage.Title));
			DescriptionLabel.Text = tutorial.Localize(CurrentPage.Description, ObjectiveVariableColor);
		}
		else
		{
			Gui.LogWarning("[Tutorial] Missing TutorialGuiElement for quest '{0}'", tutorial.Name);
			TitleLabel.Text = tutorial.Name;
			DescriptionLabel.Text = string.Empty;
		}
	}

	/// <summary>
	/// Measures every page, including pages that fail their prerequisites, by setting each
	/// description with AdjustHeightToContent on and keeping the largest height. It then fixes the
	/// label at that height plus the scaled paragraph spacing, so paging never resizes the panel.
	/// For example, pages measuring 120, 180 and 150 give 180 plus the spacing.
	/// </summary>
	private void SetupPages()
	{
		availablePages.Clear();
		float maxHeight = float.MinValue;
		DescriptionLabel.AdjustHeightToContent = true;
		for (int i = 0; i < tutorialGuiElement.PopupPages.Length; i++)
		{
			TutorialGuiElement.TutorialPage tutorialPage = tutorialGuiElement.PopupPages[i];
			if (tutorialPage.Prerequisites == null || PrerequisiteHelper.CheckPrerequisites(Gui.PlayerEmpire.SimulationObject, tutorialPage))
			{
				availablePages.Add(i);
			}
			DescriptionLabel.Text = tutorial.Localize(tutorialGuiElement.PopupPages[i].Description, ObjectiveVariableColor);
			maxHeight = Mathf.Max(maxHeight, DescriptionLabel.AgeTransform.Height);
		}
		DescriptionLabel.AdjustHeightToContent = false;
		DescriptionLabel.AgeTransform.Height = maxHeight + AgeUtils.CurrentUpscaleFactor() * DescriptionLabel.NewParagraphSpacing;
		DescriptionLabel.Text = string.Empty;
		Gui.Assert(availablePages.Count > 0, "no pages are available for tutorial {0}", tutorial.Name);
		int value = 0;
		// TryGetValue leaves 0 when the tutorial was never seen. The stored value is a selector
		// position, so it is mapped through availablePages: with pages {0,2,3} and a stored value
		// of 1, PageIndex becomes 2.
		lastPageSeenByTutorial.TryGetValue(tutorial.Name, out value);
		PageIndex = availablePages[value];
		PageSelector.Setup(availablePages.Count, value);
		UpdatePageButtonsVisibility();
	}

	/// <summary>
	/// On the first page the previous button stays visible but is disabled, while the next button
	/// is hidden on the last page. The location button shows only when the current step has markers
	/// and no choice. The bottom group hides when none of its controls is visible.
	/// </summary>
	private void UpdatePageButtonsVisibility()
	{
		PageSelector.AgeTransform.Visible = PageSelector.IsSetUp;
		PreviousPageButton.Visible = PageSelector.IsSetUp;
		PreviousPageButton.Enable = PageSelector.HasPrevious;
		NextPageButton.Visible = (PageSelector.IsSetUp && PageSelector.HasNext);
		QuestStep currentStep = tutorial.GetCurrentStep();
		ShowLocationButton.Visible = (tutorial.HasMarkers(currentStep) && !currentStep.HasChoice());
		BottomButtonsGroup.Visible = (PreviousPageButton.Visible || PageSelector.AgeTransform.Visible || ShowLocationButton.Visible || NextPageButton.Visible);
		UpdateTransform();
	}

	private void UpdateTransform()
	{
		UpdateHeight();
		UpdatePosition();
	}

	private void UpdateHeight()
	{
		// The inner group is arranged before the outer one, so ActualHeight reads the outer group
		// after the inner content has been laid out.
		ContentGroup.ArrangeChildren();
		PanelContentGroup.ArrangeChildren();
		SetHeight(ActualHeight);
		// Forced and without animation, this reapplies the remembered minimized height on top of
		// the full height that was just set.
		SetMinimized(minimizedTutorial.Contains(tutorial.Name), animate: false, forceApply: true);
	}

	/// <summary>
	/// The animated path drives modifier item 2 from the current height to the target height, both
	/// divided by the upscale factor, over ResizingAnimationDuration. The other path sets the
	/// scaled height directly.
	/// </summary>
	private void SetHeight(float height, bool animate = false)
	{
		if (animate)
		{
			float resizingAnimationDuration = ResizingAnimationDuration;
			float currentHeight = base.AgeTransform.Height;
			float fromHeight = currentHeight / AgeUtils.CurrentUpscaleFactor();
			float toHeight = height / AgeUtils.CurrentUpscaleFactor();
			AgeModifierItem ageModifierItem = base.AgeTransform.AgeFirstModifierSet.ModifierItems[2];
			ageModifierItem.SetValue(0, fromHeight);
			ageModifierItem.SetValue(1, toHeight);
			ageModifierItem.Duration = resizingAnimationDuration;
			ageModifierItem.StartAnimation();
		}
		else
		{
			base.AgeTransform.Height = height;
		}
	}

	/// <summary>
	/// Computes the target top-left corner in scaled units from the anchor mode. The fixed 4 and 10
	/// gaps are not multiplied by the upscale factor, unlike margin. For example, RightCentered
	/// with the window's right edge at 1920, an upscale factor of 1 and a width of 400 gives x =
	/// 1920 - 10 - 400 = 1510.
	/// </summary>
	private void UpdatePosition()
	{
		GameOverlayWindow window = Gui.GuiService.GetWindow<GameOverlayWindow>(true);
		PinnedQuestWindow pinnedQuestWindow = Gui.GuiService.GetWindow<PinnedQuestWindow>(true);
		Gui.AssertNotNull(window);
		Gui.AssertNotNull(pinnedQuestWindow);
		float margin = windowBorderMargin * AgeUtils.CurrentUpscaleFactor();
		float width = base.AgeTransform.Width;
		float height = ActualHeight;
		float x = 0f;
		float y = 0f;
		EPopupAnimationType animType = EPopupAnimationType.None;
		SetAttach(attachTop: false, attachBottom: false);
		switch (tutorialGuiElement.AnchorMode)
		{
		case TutorialGuiElement.TutorialPopupAnchorMode.AboveEndTurn:
		{
			EndTurnWindow endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(true);
			Gui.AssertNotNull(endTurnWindow);
			x = endTurnWindow.AgeTransform.Right - margin - width;
			y = endTurnWindow.AgeTransform.Y + 4f - height;
			animType = EPopupAnimationType.RightToLeft;
			break;
		}
		case TutorialGuiElement.TutorialPopupAnchorMode.AboveFleetsScreen:
		{
			FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(true);
			Gui.AssertNotNull(fleetsScreen);
			x = fleetsScreen.FleetsManagementPanel.AgeTransform.Right - width;
			y = fleetsScreen.FleetsManagementPanel.AgeTransform.Y - 4f - height;
			animType = EPopupAnimationType.BottomToTop;
			break;
		}
		case TutorialGuiElement.TutorialPopupAnchorMode.BelowPinnedQuest:
			x = pinnedQuestWindow.AgeTransform.Right - margin - width;
			// When the pinned quest panel is shown, the popup sits 4 below its bottom edge;
			// otherwise it sits 10 below that panel's top.
			y = (pinnedQuestWindow.PinnedQuestPanel.Shown ? (pinnedQuestWindow.PinnedQuestPanel.AgeTransform.Bottom + 4f) : (pinnedQuestWindow.PinnedQuestPanel.AgeTransform.Y + 10f));
			animType = EPopupAnimationType.RightToLeft;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.NextToEmpireBanner:
			x = window.TopLeftBannersGroup.Right + 4f;
			y = window.TopLeftBannersGroup.Y;
			animType = EPopupAnimationType.TopToBottom;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.RightCentered:
			x = window.AgeTransform.Right - margin - width;
			y = window.AgeTransform.CenterY - height * 0.5f;
			animType = EPopupAnimationType.RightToLeft;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.TopLeft:
			x = margin;
			y = margin;
			animType = EPopupAnimationType.LeftToRight;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.BottomLeft:
			x = margin;
			y = window.AgeTransform.Bottom - margin - height;
			animType = EPopupAnimationType.LeftToRight;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.TopRight:
			x = window.AgeTransform.Right - margin - width;
			y = margin;
			animType = EPopupAnimationType.RightToLeft;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.BottomRight:
			x = window.AgeTransform.Right - margin - width;
			y = window.AgeTransform.Bottom - margin - height;
			animType = EPopupAnimationType.RightToLeft;
			break;
		case TutorialGuiElement.TutorialPopupAnchorMode.LeftCentered:
			x = margin;
			y = window.AgeTransform.CenterY - height * 0.5f;
			animType = EPopupAnimationType.LeftToRight;
			break;
		}
		// Page switches set this flag so the popup updates in place instead of sliding in again.
		// With None, the start and end positions are equal.
		if (disableAnimation)
		{
			animType = EPopupAnimationType.None;
		}
		SetPosition(x, y, animType);
	}

	private void SetAttach(bool attachTop, bool attachBottom)
	{
		base.AgeTransform.AttachBottom = attachBottom;
		base.AgeTransform.AttachTop = attachTop;
	}

	/// <summary>
	/// Only the axis of the slide starts off screen, and the other axis is fixed at its target.
	/// LeftToRight starts at -width, RightToLeft at the window width plus width, TopToBottom at
	/// -height, and BottomToTop at the window height plus height. None fixes both axes.
	/// </summary>
	private void SetPosition(float x, float y, EPopupAnimationType animType)
	{
		GameOverlayWindow window = Gui.GuiService.GetWindow<GameOverlayWindow>(true);
		Gui.AssertNotNull(window);
		float width = base.AgeTransform.Width;
		float height = ActualHeight;
		bool xFixed = false;
		bool yFixed = false;
		switch (animType)
		{
		case EPopupAnimationType.RightToLeft:
		case EPopupAnimationType.LeftToRight:
			yFixed = true;
			break;
		case EPopupAnimationType.BottomToTop:
		case EPopupAnimationType.TopToBottom:
			xFixed = true;
			break;
		default:
			yFixed = true;
			xFixed = true;
			break;
		}
		float fromX = x;
		if (!xFixed)
		{
			if (animType == EPopupAnimationType.LeftToRight)
			{
				fromX = 0f - width;
			}
			else if (animType == EPopupAnimationType.RightToLeft)
			{
				fromX = window.AgeTransform.Width + width;
			}
		}
		float fromY = y;
		if (!yFixed)
		{
			if (animType == EPopupAnimationType.TopToBottom)
			{
				fromY = 0f - height;
			}
			else if (animType == EPopupAnimationType.BottomToTop)
			{
				fromY = window.AgeTransform.Height + height;
			}
		}
		// All four values are converted to unscaled units because the modifier items were made
		// non-scalable in Load.
		fromX /= AgeUtils.CurrentUpscaleFactor();
		x /= AgeUtils.CurrentUpscaleFactor();
		fromY /= AgeUtils.CurrentUpscaleFactor();
		y /= AgeUtils.CurrentUpscaleFactor();
		SetUpAnimation(fromX, x, fromY, y);
	}

	/// <summary>
	/// The normalized direction is scaled to PositioningAnimationSpeed, so both axes finish
	/// together at that overall speed. For example, a slide of 400 along x only gives a = (1550, 0)
	/// and an x duration of about 0.26 s. A zero-length move normalizes to a zero vector.
	/// </summary>
	private void SetUpAnimation(float fromX, float toX, float fromY, float toY)
	{
		Vector2 a = new Vector2(toX - fromX, toY - fromY);
		a.Normalize();
		a *= PositioningAnimationSpeed;
		AnimateX(fromX, toX, a.x);
		AnimateY(fromY, toY, a.y);
	}

	private void AnimateX(float from, float to, float speed)
	{
		// The position is set to the start value before the animation starts, so the panel does
		// not show for a frame at its old place.
		base.AgeTransform.X = from;
		AnimateModifier(0, from, to, speed);
	}

	private void AnimateY(float from, float to, float speed)
	{
		base.AgeTransform.Y = from;
		AnimateModifier(1, from, to, speed);
	}

	private void AnimateModifier(int modifierIndex, float from, float to, float speed)
	{
		AgeModifierItem ageModifierItem = base.AgeTransform.AgeFirstModifierSet.ModifierItems[modifierIndex];
		ageModifierItem.SetValue(0, from);
		ageModifierItem.SetValue(1, to);
		// Duration is the distance divided by the speed, taken as an absolute value. An axis with
		// zero speed, such as the fixed axis or a zero-length move, gets 1 second.
		ageModifierItem.Duration = Math.Abs((speed != 0f) ? ((to - from) / speed) : 1f);
		ageModifierItem.StartAnimation();
	}

	private void OnClickPreviousPageCb()
	{
		Gui.Assert(PageSelector.HasPrevious);
		PageSelector.Previous();
	}

	private void OnClickNextPageCb()
	{
		Gui.Assert(PageSelector.HasNext);
		PageSelector.Next();
	}

	/// <summary>
	/// Maps the selector position to a PopupPages index and remembers the position for this
	/// tutorial. Animation is turned off only for the duration of the refresh.
	/// </summary>
	private void StepSelector_PageSelected(int pageIndex)
	{
		PageIndex = availablePages[pageIndex];
		lastPageSeenByTutorial[tutorial.Name] = pageIndex;
		disableAnimation = true;
		UpdatePageButtonsVisibility();
		RefreshNow();
		disableAnimation = false;
	}

	/// <summary>
	/// Records the new state per tutorial so UpdateHeight restores it on later layouts and rebinds.
	/// </summary>
	private void OnMinimizeCb()
	{
		SetMinimized(!minimized);
		if (minimized)
		{
			minimizedTutorial.Add(tutorial.Name);
		}
		else
		{
			minimizedTutorial.Remove(tutorial.Name);
		}
		Gui.PlaySound(3828810567u);
	}

	private void OnClickShowLocationCb()
	{
		Gui.GuiGameWindowService.ShowQuestLocation(tutorial, tutorial.GetCurrentStep());
	}

	/// <summary>
	/// The confirmation text depends on whether the game runs in beginner tutorial mode.
	/// OnCloseConfirmation receives the user's answer.
	/// </summary>
	private void OnCloseButtonCb()
	{
		bool @bool = Gui.Game.TutorialMode == GameSettingsConstants.TutorialBeginner;
		Gui.GuiService.ShowMessage(Gui.Localize(@bool ? "%TutorialConfirmCloseBeginnerDescription" : "%TutorialConfirmCloseDescription"), MessageBoxType.INFORMATIVE, OnCloseConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	/// <summary>
	/// Only an Ok answer continues. It switches the tutorial mode to none through the gameplay
	/// options service and then applies that mode.
	/// </summary>
	private void OnCloseConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result != MessageBoxResult.Ok)
		{
			return;
		}
		if (tutorial == null || ((TutorialDefinition)(object)tutorial.QuestDefinition).IsClosable)
		{
			Gui.LogWarning("[Tutorial] Current tutorial is {0} and should not be closable.", (tutorial == null) ? "null" : tutorial.Name.ToString());
		}
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		Gui.Assert(gameplayOptionsService != null, "GameplayOptionService not available. Tutorial could not be disabled.");
		// If the service is missing, the assertion fires and the tutorial mode is left unchanged.
		if (gameplayOptionsService != null)
		{
			gameplayOptionsService.TutorialMode = GameSettingsConstants.TutorialNone;
			TutorialManager.ApplyTutorialMode();
		}
	}

	/// <summary>
	/// Only popups anchored below the pinned quest depend on that panel, so only they are
	/// repositioned.
	/// </summary>
	private void PinnedQuestPanel_VisibilityChanged(object sender, EventArgs e)
	{
		if (IsBound && tutorialGuiElement.AnchorMode == TutorialGuiElement.TutorialPopupAnchorMode.BelowPinnedQuest)
		{
			UpdatePosition();
		}
	}

	/// <summary>
	/// Height and position both depend on the upscale factor, so a scale change recomputes both.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		if (IsBound)
		{
			UpdateTransform();
		}
	}

	/// <summary>
	/// Each value names the direction of the slide-in; None means the panel appears at its target
	/// without moving.
	/// </summary>
	private enum EPopupAnimationType
	{
		None,
		LeftToRight,
		RightToLeft,
		TopToBottom,
		BottomToTop
	}
}
