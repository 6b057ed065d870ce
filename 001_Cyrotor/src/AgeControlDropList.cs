/*
 * A drop-down selector that keeps item tables for labels, icons, colors and tooltips, and mirrors
 * them into a bound AgeControlPopup. The first enabled display mode, checked in the order labels,
 * icons, colors, decides the item count and what the current-item view shows. Left clicks open and
 * close the popup, and the popup's item clicks come back through OnItemClick, which selects an
 * item and notifies OnSelectionObject. CurrentItem and PopupMenu must be bound; Awake only logs an
 * error when either is missing. Pushing data into the popup or the view happens only in play mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Extensions;

// -- AgeControlDropList ---------------------
/// <summary>
/// AgeControlDropList is an AgeControl that allow to select among a list of items comparibly as to what can be found in common GUI libraries.
/// </summary>
[ExecuteInEditMode]
public class AgeControlDropList : AgeControl 
{		
	// ----------------------------------------------------------------
	public enum PopupAnchorMode
	{
		/// <summary>
		/// Side of the control where the popup opens. Top and Bottom flip to the other side when
		/// the popup would not fit; Right and Left never flip.
		/// </summary>
		Top,
		Bottom,
		Right,
		Left,
	}
	// ----------------------------------------------------------------
	// Members
	// ----------------------------------------------------------------
	public AgeTransform CurrentItem;
	public AgeControlPopup PopupMenu;
	public bool ShowLabels;
	public bool ShowIcons;
	public bool ShowColors;
	[SerializeField]
	PopupAnchorMode popupAnchor = PopupAnchorMode.Bottom;
	/// <summary>
	/// The tables are indexed by item index, so entry i of each table belongs to popup item i.
	/// </summary>
	[SerializeField]
	List<string> labelTable = new List<string>();
	[SerializeField]
	List<Texture2D> iconTable = new List<Texture2D>();
	[SerializeField]
	List<Color> colorTable = new List<Color>();
	[SerializeField]
	List<string> tooltipTable = new List<string>();	// Text to be used temporally for tooltips.
	/// <summary>
	/// Not serialized, unlike the other tables, so tooltip targets exist only after
	/// SetTooltipTargets runs at runtime.
	/// </summary>
	List<AgeTooltipTarget> tooltipTargetsTable = new List<AgeTooltipTarget>();	// List of Target Tooltip, stronger than text as you can config the content of the target
	[SerializeField]
	int selectedItem = -1;
	public GameObject OnSelectionObject;
	public string OnSelectionMethod = string.Empty;	
	public string OnSelectionData = string.Empty;
	//
	ReadOnlyCollection<string> labelTableReadOnly;
	ReadOnlyCollection<Texture2D> iconTableReadOnly;
	ReadOnlyCollection<Color> colorTableReadOnly;
	ReadOnlyCollection<string> tooltipTableReadOnly;
	ReadOnlyCollection<AgeTooltipTarget> tooltipTargetTableReadOnly;
	AgeControl.AgeControlInteractionState interactionState;
	// ----------------------------------------------------------------
	// Properties
	// ----------------------------------------------------------------
	public PopupAnchorMode PopupAnchor
	{
		get { return popupAnchor; }
		set	{ popupAnchor = value;	}
	}
	//
	public int ItemsCount
	{
		// Only one table counts. For example, with ShowLabels and ShowIcons both set, 3 labels and
		// 5 icons, the result is 3.
		get 
		{
			if (ShowLabels)
			{
				return LabelTable.Count;
			}
			else if (ShowIcons)
			{
				return IconTable.Count;
			}
			else if (ShowColors)
			{
				return ColorTable.Count;
			}
			else
			{
				return 0;
			}
		}
	}
	//
	public ReadOnlyCollection<string> LabelTable
	{
		get 
		{
			if (labelTableReadOnly == null)
			{
				labelTableReadOnly = labelTable.AsReadOnly();
			}
			return labelTableReadOnly;
		}
	}
	//
	public ReadOnlyCollection<Texture2D> IconTable
	{
		get 
		{
			if (iconTableReadOnly == null)
			{
				iconTableReadOnly = iconTable.AsReadOnly();
			}
			return iconTableReadOnly;
		}
	}
	//
	public ReadOnlyCollection<Color> ColorTable
	{
		get
		{
			if (colorTableReadOnly == null)
			{
				colorTableReadOnly = colorTable.AsReadOnly();
			}
			return colorTableReadOnly;
		}
	}
	//
	public ReadOnlyCollection<string> TooltipTable
	{
		get 
		{
			if (tooltipTableReadOnly == null)
			{
				tooltipTableReadOnly = tooltipTable.AsReadOnly();
			}
			return tooltipTableReadOnly;
		}
	}
	//
	public ReadOnlyCollection<AgeTooltipTarget> TooltipTargetTable
	{
		get 
		{
			if (tooltipTargetTableReadOnly == null)
			{
				tooltipTargetTableReadOnly = tooltipTargetsTable.AsReadOnly();
			}
			return tooltipTargetTableReadOnly;
		}
	}
	//
	public int SelectedItem
	{
		get { return selectedItem; }
		set 
		{ 
			// Only an index at or above ItemsCount is refused, with a warning. With 3 items, 3 is
			// refused, while 2, 0 or -1 are stored and forwarded to the popup.
			if (value >= ItemsCount)
			{
				Age.LogWarning("Trying to select the AgeControlDropList item index '{0}', while the drop list only have {1} items", value, ItemsCount);
				return;
			}
			selectedItem = value;
			PopupMenu.SetSelection(selectedItem);
			// The visual and tooltip updates are skipped outside play mode and for negative
			// indices.
			if (Application.isPlaying && selectedItem >= 0)
			{
				// Same priority as ItemsCount. Each branch re-checks the index against its own
				// table, so a shorter table just leaves the view unchanged.
				if (ShowLabels && value < LabelTable.Count)
				{
					CurrentItem.SendMessage("OnApplyTextHierarchical", LabelTable[selectedItem], SendMessageOptions.DontRequireReceiver);
				}
				else if (ShowIcons && value < IconTable.Count)
				{
					CurrentItem.SendMessage("OnApplyImageSpecialHierarchical", IconTable[selectedItem], SendMessageOptions.DontRequireReceiver);
				}
				else if (ShowColors && value < ColorTable.Count)
				{
					CurrentItem.SendMessage("OnApplyColorSpecialHierarchical", ColorTable[selectedItem], SendMessageOptions.DontRequireReceiver);
				}
				if (AgeTransform.AgeTooltip != null)
				{
					// Tooltip targets take precedence over plain tooltip text when both could
					// apply.
					if (TooltipTargetTable.Count > 0 && value < TooltipTargetTable.Count)
					{
						SetTooltip(gameObject, TooltipTargetTable[selectedItem]);
					}
					else if (TooltipTable.Count > 0 && value < TooltipTable.Count)
					{
						SetTooltip(gameObject, TooltipTable[selectedItem]);
					}
				}
				// The same tooltip is mirrored onto the current-item view when it carries its own
				// tooltip.
				if (CurrentItem.AgeTooltip != null)
				{
					if (TooltipTargetTable.Count > 0 && value < TooltipTargetTable.Count)
					{
						SetTooltip(CurrentItem.gameObject, TooltipTargetTable[selectedItem]);
					}
					else if (TooltipTable.Count > 0 && value < TooltipTable.Count)
					{
						SetTooltip(CurrentItem.gameObject, TooltipTable[selectedItem]);
					}
				}
			}
		}
	}
	//
	public override bool IsKeyExclusive { get { return true; } }
	//	
	public bool Hovered
	{
		get { return interactionState.Hover; }
		private set
		{
			if (interactionState.Hover != value) 
			{ 
				interactionState.Hover = value;
			}
		}
	}
	//
	public bool MenuActive
	{
		get { return interactionState.On; }
		private set
		{
			if (interactionState.On != value) 
			{
				interactionState.On = value;
			}
		}
	}
	// ----------------------------------------------------------------
	// Methodes
	// ----------------------------------------------------------------
	public void ReserveItems(int count)
	{
		// Forwards to the popup, which owns the item objects.
		PopupMenu.ReserveItems(count);
	}
	//
	public void SetLabels(IEnumerable<string> labels)
	{
		const bool expectedValue = true;
		// The caller must have enabled the label mode first. The check below repeats the condition
		// so the popup is not refreshed when the assertion does not stop execution.
		Age.Assert(ShowLabels == expectedValue);
		labelTable.Clear();
		foreach (var item in labels)
		{
			labelTable.Add(item);
		}
		if (ShowLabels) // if not it's probable that the control is still initializing
		{
			UpdateLabelsInPopup();
			if (Application.isPlaying)
			{
				AgeTransform.ApplyDirtyStructure();
			}
		}
	}
	//
	public void SetIcons(IEnumerable<Texture2D> icons)
	{
		const bool expectedValue = true;
		Age.Assert(ShowIcons == expectedValue);
		iconTable.Clear();
		foreach (var item in icons)
		{
			iconTable.Add(item);
		}
		if (ShowIcons) // if not it's probable that the control is still initializing
		{
			UpdateIconsInPopup();
			if (Application.isPlaying)
			{
				AgeTransform.ApplyDirtyStructure();
			}
		}
	}	
	//
	public void SetColors(IEnumerable<Color> colors)
	{
		const bool expectedValue = true;
		Age.Assert(ShowColors == expectedValue);
		colorTable.Clear();
		foreach (var item in colors)
		{
			colorTable.Add(item);
		}
		if (ShowColors) // if not it's probable that the control is still initializing
		{
			UpdateColorsInPopup();
			if (Application.isPlaying)
			{
				AgeTransform.ApplyDirtyStructure();
			}
		}
	}	
	//
	public void SetTooltips(IEnumerable<string> tooltips)
	{
		// Clearing both tooltip tables keeps a single tooltip source active; UpdateTooltipsInPopup
		// picks the target table only when it is non-empty.
		tooltipTable.Clear();
		tooltipTargetsTable.Clear();
		foreach (var item in tooltips)
		{
			tooltipTable.Add(item);
		}
		UpdateTooltipsInPopup();
	}
	//
	public void SetTooltipTargets(IEnumerable<AgeTooltipTarget> tooltipTargets)
	{
		tooltipTargetsTable.Clear();
		tooltipTable.Clear();
		foreach (var item in tooltipTargets)
		{
			tooltipTargetsTable.Add(item);
		}
		UpdateTooltipsInPopup();
	}
	//
	public void SetEnables(List<bool> enables, bool fadeOnDisable = false)
	{
		// Entry i enables or disables item i. Entries past ItemsCount each log a warning and are
		// skipped.
		for (int itemIndex = 0; itemIndex < enables.Count; itemIndex++)
		{
			EnableItem(itemIndex, enables[itemIndex], fadeOnDisable);
		}
	}
	//
	public void EnableItem(int itemIndex, bool enable, bool fadeOnDisable = false)
	{
		if (itemIndex >= ItemsCount)
		{
			Age.LogWarning("Trying to enable the AgeControlDropList item index '{0}', while the drop list only has {1} items", itemIndex, ItemsCount);
			return;
		}
		PopupMenu.EnableItem(itemIndex, enable, fadeOnDisable);
	}
	//
	public override void MouseEnter(Vector2 cursor)
	{
		if (!Hovered)
		{
			Hovered = true;
			NotifyChange(interactionState);
		}
		base.MouseEnter(cursor);
	}
	//
	public override void MouseLeave(Vector2 cursor)
	{
		if (Hovered)
		{
			Hovered = false;		
			NotifyChange(interactionState);
		}
		base.MouseLeave(cursor);
	}
	//
	public override void MouseDown(AgeMouseEventData mouseEventData) 
	{ 
		// Left button only. A click while the menu is open closes it and recomputes hover from the
		// cursor against the control's global rectangle, because the cursor may now be over the
		// popup instead.
		if (mouseEventData.MouseButtonIndex == 0)
		{
			if (MenuActive)
			{
				Hovered = AgeTransform.GetGlobalPosition().Contains(mouseEventData.Cursor);
				ClosePopupMenu(false);
			}
			else if (Hovered)
			{			
				OpenPopupMenu();
			}			
		}
	}
	//
	public override void MouseUp(AgeMouseEventData mouseEventData) 
	{ 
		if (mouseEventData.MouseButtonIndex == 0)
		{
			// Only refreshes the visual state; opening and closing happen on button down.
			NotifyChange(interactionState);
		}
	}
	//
	public override void FocusLoss() 
	{ 
		// Losing focus closes the popup with its normal (non-instant) close and clears the hover
		// state.
		base.FocusLoss();
		Hovered = false;
		ClosePopupMenu(false);
		NotifyChange(interactionState);
	}
	//
	public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		// In edit mode, the state is re-sent every render so the look matches the current
		// settings; the Update*InPopup calls do nothing here because they check play mode.
		if (!Application.isPlaying)
		{
			NotifyChange(interactionState);
			if (ShowLabels)
			{
				UpdateLabelsInPopup();
			}
			else if (ShowIcons)
			{
				UpdateIconsInPopup();
			}
			else if (ShowColors)
			{
				UpdateColorsInPopup();
			}
		}
	}
	//
	public override void OnResetInteraction()
	{
		if (ShowLabels)
		{
			UpdateLabelsInPopup();
		}
		else if (ShowIcons)
		{
			UpdateIconsInPopup();
		}
		else if (ShowColors)
		{
			UpdateColorsInPopup();
		}
		UpdateTooltipsInPopup();
		// Selects the first item only when items exist and nothing is selected; any other state
		// resets to -1. For example, 3 items with selectedItem 1 end up at -1.
		if (ItemsCount > 0 && selectedItem < 0)
		{
			SelectedItem = 0;
		}
		else
		{
			selectedItem = -1;
		}
		// Instant close runs even when the menu is not flagged active, so the popup is forced shut
		// on reset.
		ClosePopupMenu(true);
		Hovered = false;
		NotifyChange(interactionState);
	}
	//
	protected override void Awake()
	{
		base.Awake();
		// The bindings are checked only in play mode, so scenes can be edited while still
		// incomplete.
		if (Application.isPlaying)
		{
			if (CurrentItem == null)
			{
				Age.LogError("The AgeControlDropList '{0}' doesn't have any CurrentItem bound.", gameObject.GetPath(string.Empty));
			}
			if (PopupMenu == null)
			{
				Age.LogError("The AgeControlDropList '{0}' doesn't have any PopupMenu bound.", gameObject.GetPath(string.Empty));
			}
		}
	}
	// ----------------------------------------------------------------
	// Messages
	// ----------------------------------------------------------------
	void OpenPopupMenu()
	{
		if (!MenuActive)
		{
			MenuActive = true;
			float xOffset = 0.0f;
			float yOffset = 0.0f;
			switch (PopupAnchor)
			{
				case PopupAnchorMode.Bottom:
				{
					yOffset = AgeTransform.Height;
					// Example: control height 20, popup height 100. Bottom places the popup at +20
					// and, if that does not fit, at -100 so it sits above the control.
					if (!CanFitInClipperVertically(yOffset))
					{						
						yOffset = -PopupMenu.AgeTransform.Height;
					}
					break;
				}
				case PopupAnchorMode.Top:
				{
					yOffset = -PopupMenu.AgeTransform.Height;
					if (!CanFitInClipperVertically(yOffset))
					{						
						yOffset = AgeTransform.Height;
					}
					break;
				}
				case PopupAnchorMode.Right:
				{
					xOffset = AgeTransform.Width;
					break;
				}
				case PopupAnchorMode.Left:
				{
					xOffset = -PopupMenu.AgeTransform.Width;
					break;
				}
			}
			PopupMenu.OpenMenu(xOffset, yOffset);
		}
	}
	//
	bool CanFitInClipperVertically(float y)
	{
		// Walks every ancestor. Any ancestor that clips its content and whose global rectangle
		// does not fully contain the span from yMin to yMax rejects the placement; the walk is
		// capped at 1000 steps.
		int iterationCount = 0; // To prevent infinite loop
		var child = AgeTransform.Parent;
		var globalPosition = AgeTransform.GetGlobalPosition();
		float yMin = globalPosition.y + y;
		float yMax = globalPosition.y + y + PopupMenu.AgeTransform.Height;
		while (child != null && iterationCount++ < 1000)
		{
			if (child.ClipContent)
			{
				var clippedGlobalPosition = child.GetGlobalPosition();
				if (yMin < clippedGlobalPosition.y || yMax > clippedGlobalPosition.y + clippedGlobalPosition.height)
				{
					return false;
				}
				child = child.Parent;
			}
			else
			{
				child = child.Parent;
			}
		}
		// Final screen check. For example, a global y of 500, an offset of 20 and a popup height
		// of 100 give a span from 520 to 620, which fails on a 600-pixel-high screen.
		if (yMin < 0.0f || yMax > Screen.height)
		{
			return false;
		}
		return true;
	}
	//
	void ClosePopupMenu(bool instant)
	{
		// When the menu is closed, the focused control is cleared, so keyboard focus no longer
		// stays on this exclusive control.
		if (MenuActive || instant)
		{
			MenuActive = false;
			PopupMenu.CloseMenu(instant);
			if (AgeManager.Instance.FocusedControl != null)
			{
				AgeManager.Instance.FocusedControl = null;
			}
		}
	}
	//
	void OnItemClick(GameObject obj)
	{
		// The item index comes from the popup's own lookup of the clicked transform, and it goes
		// through SelectedItem so the range check and view update apply.
		AgeTransform at = obj.GetComponent<AgeTransform>();
		if (at == null)
		{
			Age.LogError("In the AgeControlDropList '{0}', clicked on an item '{1}' that is not an AgeTransform", gameObject.GetPath(string.Empty), obj.GetPath(string.Empty));
			return;
		}
		SelectedItem = PopupMenu.IndexOfItem(at);
		// Uses Unity's object-to-bool conversion, so a destroyed receiver is skipped as well as a
		// null one.
		if (OnSelectionObject
			&& !string.IsNullOrEmpty(OnSelectionMethod))
		{
			OnSelectionObject.SendMessage(OnSelectionMethod, gameObject, SendMessageOptions.RequireReceiver);
		}
		ClosePopupMenu(false);
		Hovered = false;
		NotifyChange(interactionState);
	}
	//
	void UpdateLabelsInPopup()
	{
		if (Application.isPlaying)
		{
			PopupMenu.SetLabels(labelTable);
		}
	}
	//
	void UpdateIconsInPopup()
	{
		if (Application.isPlaying)
		{
			PopupMenu.SetImages(iconTable);
		}
	}
	//
	void UpdateColorsInPopup()
	{
		if (Application.isPlaying)
		{
			PopupMenu.SetColors(colorTable);
		}
	}
	// 
	void UpdateTooltipsInPopup()
	{
		if (Application.isPlaying)
		{
			// Target tooltips replace plain text whenever any are set.
			if (tooltipTargetsTable.Count > 0)
			{
				PopupMenu.SetTooltips(tooltipTargetsTable);
			}
			else
			{
				PopupMenu.SetTooltips(tooltipTable);
			}
		}
	}
	//
	void SetTooltip(GameObject receiver, AgeTooltipTarget newTarget)
	{		
		if (newTarget != null)
		{			
			// The payload is read again from TooltipTargetTable at selectedItem, which is the same
			// entry both callers pass as newTarget.
			receiver.SendMessage("OnSetTooltipTarget", TooltipTargetTable[selectedItem], SendMessageOptions.DontRequireReceiver);
		}
		else // empty tooltip received : close the tooltip
		{
			receiver.SendMessage("OnResetTooltipTarget", TooltipTargetTable[selectedItem], SendMessageOptions.DontRequireReceiver);
		}
	}
	//
	void SetTooltip(GameObject receiver, string content)
	{
		// An empty or null string resets the receiver's tooltip instead of setting it.
		if (!string.IsNullOrEmpty(content))
		{			
			receiver.SendMessage("OnSetTooltip", content, SendMessageOptions.DontRequireReceiver);
		}
		else // empty tooltip received : close the tooltip
		{
			receiver.SendMessage("OnResetTooltip", SendMessageOptions.DontRequireReceiver);
		}
	}
}
