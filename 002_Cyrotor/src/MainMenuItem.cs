/*
 * Drives one top-level entry of the main menu. Bind fills the entry's title, icon, tooltip and
 * enabled state, then lays out any sub-items under it; each sub-item is bound through
 * BindMainMenuSubItem. Hovering fades in the sub-item container and starts a coroutine that waits
 * for the cursor to leave the button, then fades the container back out. While a fade runs, a
 * second coroutine keeps re-sending position updates to the sub-items and stretches the button
 * over them. Clicks and hover changes reach the owning screen through SendMessage, so Bind must
 * run before BindToCircles or any callback.
 */
using System;
using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using UnityEngine;

public class MainMenuItem : GuiBehaviour
{
	public MainMenuScreenGuiElement.MainMenuEntry MainMenuEntry { get; private set; }

	public AgeModifierItem BlurTintColorModifierItem
	{
		get
		{
			// The modifier item is looked up once and cached. Later reads reuse it without
			// searching the modifier set again.
			if (this.privateBlurTintColorModifierItem == null)
			{
				this.privateBlurTintColorModifierItem = this.BlurModifierSet.GetModifierItem("GuiBlurBackground", "TintColor");
				Gui.AssertNotNull(this.privateBlurTintColorModifierItem);
			}
			return this.privateBlurTintColorModifierItem;
		}
	}

	public bool IsButtonHovered
	{
		get
		{
			// A hidden item never counts as hovered, so the hover-wait coroutine also ends when
			// the item is hidden.
			if (!base.AgeTransform.Visible)
			{
				return false;
			}
			// This is a hit test in global coordinates: the button's global rectangle against the
			// cursor position.
			if (this.Button.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
			{
				return true;
			}
			return false;
		}
	}

	public void Bind(MainMenuScreenGuiElement.MainMenuEntry mainMenuEntry, MainMenuScreen mainMenuScreen)
	{
		this.MainMenuEntry = mainMenuEntry;
		this.mainMenuScreen = mainMenuScreen;
		this.TitleLabel.Text = Gui.GetTitle(this.MainMenuEntry.Name);
		string description = Gui.GetDescription(this.MainMenuEntry.Name);
		this.Tooltip.Content = description;
		// This texture is passed as the default for the icon lookup by entry name.
		Texture2D defaultTexture = AgeManager.Instance.FindDynamicTexture("MainMenuDefaultLarge", false, false);
		this.IconImage.Image = Gui.GetTexture(this.MainMenuEntry.Name, Gui.ImageSize.Large, defaultTexture);
		// Entries not flagged Colored get the interactive-text tint. Colored entries leave the
		// tint as it is.
		if (!mainMenuEntry.Colored)
		{
			Color treeGoldOnBlack = Gui.GetColor("ColorMiscInteractiveText");
			this.IconImage.TintColor = treeGoldOnBlack;
		}
		base.AgeTransform.Enable = mainMenuEntry.Enabled;
		// Join Game is disabled with a reason in the tooltip when multiplayer is off in
		// preferences, or else when Steam is not running. The preference is checked first, so only
		// its reason shows when both fail.
		if (mainMenuEntry.Name == "MainMenuJoinGame")
		{
			if (!Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer)
			{
				base.AgeTransform.Enable = false;
				this.Tooltip.Content = Gui.FormatFailure(description, FailureFlags.IncompatibleWithModdingTools, null, null, null);
			}
			else if (!Services.GetService<ISteamService>().IsSteamRunning)
			{
				base.AgeTransform.Enable = false;
				this.Tooltip.Content = Gui.FormatFailure(description, FailureFlags.SteamNotRunning, null, null, null);
			}
		}
		// A null SubEntries skips all sub-item work. An empty array still reserves and refreshes
		// zero children but skips the layout below.
		if (this.MainMenuEntry.SubEntries != null)
		{
			this.SubItemsContainer.ReserveChildren(this.MainMenuEntry.SubEntries.Length, this.MainMenuSubItemPrefab, "MainMenuSubItem");
			this.SubItemsContainer.RefreshChildrenArray<MainMenuScreenGuiElement.MainMenuSubEntry>(this.MainMenuEntry.SubEntries, new AgeTransform.RefreshTableItem<MainMenuScreenGuiElement.MainMenuSubEntry>(this.BindMainMenuSubItem));
			if (this.MainMenuEntry.SubEntries.Length > 0)
			{
				// The children are stacked top to bottom in one arrangement pass with auto height.
				// Table mode is then switched off again, and the container starts at alpha 0 until
				// the fade-in.
				this.SubItemsContainer.IsTable = true;
				this.SubItemsContainer.Arrangement = AgeTableArrangement.TopToBottom;
				this.SubItemsContainer.AutoResizeHeight = true;
				this.SubItemsContainer.ArrangeChildren(false);
				this.SubItemsContainer.IsTable = false;
				this.SubItemsContainer.Alpha = 0f;
				foreach (MainMenuSubItem mainMenuSubItem in from x in this.SubItemsContainer.GetChildren<MainMenuSubItem>(true)
				select x)
				{
					// Each sub-item is told its Y position changed. A sub-item without a handler
					// is not an error.
					mainMenuSubItem.gameObject.SendMessage("OnPositionYModified", SendMessageOptions.DontRequireReceiver);
				}
				// The button is made at least as tall as the stacked sub-items. For example, a
				// 40-unit item with 120 units of sub-items gets a 120-unit button.
				this.Button.AgeTransform.Height = Math.Max(this.SubItemsContainer.Height, base.AgeTransform.Height);
			}
		}
	}

	public void Unbind()
	{
		this.MainMenuEntry = null;
		this.mainMenuScreen = null;
	}

	public void BindToCircles()
	{
		OutGameCircleXConstrained component = base.GetComponent<OutGameCircleXConstrained>();
		if (component != null)
		{
			// Top-level items follow the screen's first circle. This reads the screen stored by
			// Bind.
			component.Circle = this.mainMenuScreen.Circles[0];
		}
	}

	private void BindMainMenuSubItem(AgeTransform tableItem, MainMenuScreenGuiElement.MainMenuSubEntry mainMenuSubEntry, int index)
	{
		MainMenuSubItem component = tableItem.GetComponent<MainMenuSubItem>();
		if (component != null)
		{
			component.Bind(mainMenuSubEntry, this.mainMenuScreen);
			component.BindToCircles();
		}
	}

	private IEnumerator ConstrainMenuSubItemsOnCircleDuringAnimation()
	{
		// The loop runs at least once, one pass per frame. Each pass notes whether any sub-item
		// still has running modifiers and re-sends its Y message. It stops when the screen or this
		// item is hidden, or when neither the container nor any sub-item is animating.
		bool atLeastOneModifierRunning;
		do
		{
			atLeastOneModifierRunning = false;
			foreach (MainMenuSubItem mainMenuSubItem in this.SubItemsContainer.GetChildren<MainMenuSubItem>(true))
			{
				atLeastOneModifierRunning |= mainMenuSubItem.AgeTransform.ModifiersRunning;
				mainMenuSubItem.gameObject.SendMessage("OnPositionYModified", SendMessageOptions.DontRequireReceiver);
			}
			MainMenuSubItem firstMainMenuSubItem = this.SubItemsContainer.GetChildren<MainMenuSubItem>(true).FirstOrDefault<MainMenuSubItem>();
			if (firstMainMenuSubItem != null)
			{
				// The button is widened from this item's left edge to the right edge of the first
				// sub-item's button. For example, the item at x 100 and a sub-item at x 300 with a
				// 150-wide button give a width of 350.
				this.Button.AgeTransform.Width = firstMainMenuSubItem.AgeTransform.GetGlobalPosition().x - base.AgeTransform.GetGlobalPosition().x + firstMainMenuSubItem.Button.AgeTransform.Width;
			}
			else
			{
				this.Button.AgeTransform.Height = base.AgeTransform.Height;
			}
			yield return null;
		}
		while (this.mainMenuScreen.Visible && base.AgeTransform.Visible && (this.SubItemsContainer.ModifiersRunning || atLeastOneModifierRunning));
		yield break;
	}

	private IEnumerator KeepShowingSubMenuWhileHover()
	{
		if (Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu)
		{
			// With animation on, this waits frame by frame until the cursor leaves the button. It
			// then clears the handle before hiding, so a later mouse enter can start a new wait.
			do
			{
				yield return null;
			}
			while (this.IsButtonHovered);
			this.keepShowingSubMenuWhileHoverCoroutine = null;
			this.HideOrRehideSubMenu();
		}
		else
		{
			yield return null;
		}
		yield break;
	}

	private void ShowOrReshowSubMenu()
	{
		// A fade running backward is turned around, and one running forward is left alone. Only a
		// stopped fade starts fresh together with a new constraint coroutine, so turning a running
		// fade around adds no second coroutine.
		if (this.ContainerModifierAlpha.IsRunning)
		{
			if (this.ContainerModifierAlpha.IsReverse)
			{
				this.ContainerModifierAlpha.ReverseAnimation();
			}
		}
		else
		{
			this.ContainerModifierAlpha.StartAnimation();
			UnityCoroutine.StartCoroutine(this, this.ConstrainMenuSubItemsOnCircleDuringAnimation(), Gui.CoroutineExceptionCb);
		}
		// The screen is notified, with this item as argument, whether or not an animation started.
		this.mainMenuScreen.gameObject.SendMessage("OnMouseEntered", this);
	}

	private void HideOrRehideSubMenu()
	{
		// This mirrors ShowOrReshowSubMenu: a forward-running fade is reversed, and a stopped one
		// starts in reverse.
		if (this.ContainerModifierAlpha.IsRunning)
		{
			if (!this.ContainerModifierAlpha.IsReverse)
			{
				this.ContainerModifierAlpha.ReverseAnimation();
			}
		}
		else
		{
			this.ContainerModifierAlpha.StartAnimationReverse();
			UnityCoroutine.StartCoroutine(this, this.ConstrainMenuSubItemsOnCircleDuringAnimation(), Gui.CoroutineExceptionCb);
		}
		this.mainMenuScreen.gameObject.SendMessage("OnMouseLeft", this);
	}

	private void OnClickCb(GameObject obj = null)
	{
		IViewService viewService = Services.GetService<IViewService>();
		// Clicks are ignored unless the current view is an out-game view whose scene has loaded.
		if (viewService == null || !(viewService.CurrentView is OutGameView))
		{
			return;
		}
		OutGameView outGameView = viewService.CurrentView as OutGameView;
		if (!outGameView.IsSceneLoaded)
		{
			return;
		}
		if (this.mainMenuScreen != null)
		{
			// The handler name is built from the entry name. For example, MainMenuJoinGame calls
			// OnClickMainMenuJoinGame on the screen, and a missing handler is not an error.
			this.mainMenuScreen.gameObject.SendMessage("OnClick" + this.MainMenuEntry.Name, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		// A non-null handle means a hover wait is in progress, so further enter events do nothing.
		if (this.keepShowingSubMenuWhileHoverCoroutine == null)
		{
			if (Cyrotor.Unity.Framework.Application.Preferences.AnimatedMainMenu)
			{
				this.ShowOrReshowSubMenu();
			}
			this.keepShowingSubMenuWhileHoverCoroutine = UnityCoroutine.StartCoroutine(this, this.KeepShowingSubMenuWhileHover(), Cyrotor.Unity.Gui.Gui.CoroutineExceptionCb);
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
	}

	public Transform MainMenuSubItemPrefab;

	public AgeControlButton Button;

	public AgePrimitiveImage IconImage;

	public AgePrimitiveLabel TitleLabel;

	public AgeTooltip Tooltip;

	public AgeTransform SubItemsContainer;

	public AgeModifierPosition MainModifierPosition;

	public AgeModifierAlpha MainModifierAlpha;

	public AgeModifierAlpha LabelModifierAlpha;

	public AgeModifierAlpha BackgroundModifierAlpha;

	public AgeModifierSet BlurModifierSet;

	/// <summary>
	/// This is the fade of the sub-item container. Its running and reverse state decide whether
	/// show or hide starts it or turns it around.
	/// </summary>
	public AgeModifierAlpha ContainerModifierAlpha;

	private MainMenuScreen mainMenuScreen;

	/// <summary>
	/// This is the handle of the hover-wait coroutine, or null when none has been started or it was
	/// cleared after the cursor left.
	/// </summary>
	private UnityCoroutine keepShowingSubMenuWhileHoverCoroutine;

	private AgeModifierItem privateBlurTintColorModifierItem;
}
