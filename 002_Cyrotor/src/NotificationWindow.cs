/*
 * Base window for notifications. It binds one GuiNotification, sizes itself to the screen scale,
 * fills the title, icon, image and description, and routes its buttons and keys to the
 * notification service. Load binds the GuiBound properties, then BindControls wires each button by
 * object and by method name as a string. Each show subscribes to changes in the player's
 * notification collection so the next and previous buttons stay current, and each hide
 * unsubscribes. While the window is shown, a tutorial key named after the notification's type is
 * registered.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System.Collections;
using UnityEngine;

public class NotificationWindow : GuiWindow, IInputHandler, INotificationWindow
{
	/// <summary>
	/// Reference width and height of the image area at an upscale factor of 1.5; OnBeginShow scales
	/// them by the current factor divided by 1.5.
	/// </summary>
	public static float NotificationImageWidth = 1324f;

	public static float NotificationImageHeight = 712f;

	/// <summary>
	/// On a first show these are hidden at the start and animated in at the end; on later shows
	/// they are shown at once with their modifiers reset.
	/// </summary>
	public AgeTransform[] AnimateOnEndShowTransforms;

	/// <summary>
	/// Key last added to the tutorial service. It is removed before a new key is added and again on
	/// hide.
	/// </summary>
	private string tutorialKey;

	public GuiNotification GuiNotification { get; set; }

	/// <summary>
	/// Read by OnBeginShow, OnEndShow and subclasses to choose between animated and immediate
	/// display.
	/// </summary>
	public bool FirstShow { get; set; }

	[GuiBound]
	protected AgeControlButton ModalButton { get; set; }

	[GuiBound]
	protected AgeTransform TitleGroup { get; set; }

	[GuiBound]
	protected AgeTransform MainContainer { get; set; }

	[GuiBound]
	protected AgeControlButton NextNotificationButton { get; set; }

	[GuiBound]
	protected AgeControlButton PreviousNotificationButton { get; set; }

	[GuiBound]
	protected AgePrimitiveImage NotificationIcon { get; set; }

	[GuiBound]
	protected AgePrimitiveImage NotificationImage { get; set; }

	[GuiBound]
	protected AgePrimitiveLabel NotificationTitle { get; set; }

	[GuiBound]
	protected AgePrimitiveLabel NotificationDescription { get; set; }

	[GuiBound]
	protected AgeControlToggle AutoPopupToggle { get; set; }

	[GuiBound]
	protected AgeControlButton MinimizeButton { get; set; }

	[GuiBound]
	protected AgeControlButton DismissButton { get; set; }

	[GuiBound]
	protected AgeControlButton ShowLocationButton { get; set; }

	AgeTransform INotificationWindow.AgeTransform
	{
		get
		{
			return base.AgeTransform;
		}
	}

	bool INotificationWindow.Visible
	{
		get
		{
			return base.Visible;
		}
	}

	bool INotificationWindow.Showing
	{
		get
		{
			return base.Showing;
		}
	}

	bool INotificationWindow.Hiding
	{
		get
		{
			return base.Hiding;
		}
	}

	/// <summary>
	/// Needs the GuiBound properties, so Load calls it after BindAllProperties. ModalButton and
	/// MinimizeButton share the minimize callback.
	/// </summary>
	public virtual void BindControls()
	{
		this.ModalButton.OnActivateObject = base.gameObject;
		this.ModalButton.OnActivateMethod = "OnMinimizeCb";
		this.NextNotificationButton.OnActivateObject = base.gameObject;
		this.NextNotificationButton.OnActivateMethod = "OnNextNotificationCb";
		this.PreviousNotificationButton.OnActivateObject = base.gameObject;
		this.PreviousNotificationButton.OnActivateMethod = "OnPreviousNotificationCb";
		this.AutoPopupToggle.OnSwitchObject = base.gameObject;
		this.AutoPopupToggle.OnSwitchMethod = "OnSwitchAutoPopupCb";
		this.MinimizeButton.OnActivateObject = base.gameObject;
		this.MinimizeButton.OnActivateMethod = "OnMinimizeCb";
		this.DismissButton.OnActivateObject = base.gameObject;
		this.DismissButton.OnActivateMethod = "OnDismissCb";
		this.ShowLocationButton.OnActivateObject = base.gameObject;
		this.ShowLocationButton.OnActivateMethod = "OnShowLocationCb";
	}

	/// <summary>
	/// Right-click and exit minimize the window, up moves to the next notification and down to the
	/// previous one. Any other action returns false, leaving the input unhandled.
	/// </summary>
	public virtual bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			this.OnMinimizeCb(null);
			return true;
		}
		if (inputAction == InputAction.Up)
		{
			this.OnNextNotificationCb(null);
			return true;
		}
		if (inputAction == InputAction.Down)
		{
			this.OnPreviousNotificationCb(null);
			return true;
		}
		return false;
	}

	public bool IsBoundTo(GuiNotification guiNotif)
	{
		return this.GuiNotification == guiNotif;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		GuiBoundAttribute.BindAllProperties(this);
		this.BindControls();
		GuiButtonAligner[] buttonAligners = base.GetComponentsInChildren<GuiButtonAligner>();
		for (int index = 0; index < buttonAligners.Length; index++)
		{
			buttonAligners[index].Align();
		}
		if (this.NotificationImage != null)
		{
			// OR-ed in, so an image that already covers the mouse keeps doing so, and the window's
			// own setting is added.
			this.NotificationImage.AgeTransform.CoversMouse |= base.AgeTransform.CoversMouse;
		}
		yield break;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Example: an upscale factor of 1.5 gives a scale of 1 and a 1324 by 712 image area; a
		// factor of 3 doubles it to 2648 by 1424. The container height also adds the title group's
		// height.
		float scale = AgeUtils.CurrentUpscaleFactor() / 1.5f;
		this.MainContainer.Width = Mathf.Round(NotificationWindow.NotificationImageWidth * scale);
		this.MainContainer.Height = this.TitleGroup.Height + Mathf.Round(NotificationWindow.NotificationImageHeight * scale);
		bool hasLocation = this.GuiNotification.HasLocation;
		this.ShowLocationButton.AgeTransform.Visible = hasLocation;
		this.ShowLocationButton.AgeTransform.Enable = hasLocation;
		// Paired with the removal in OnBeginHide, so navigation is refreshed on collection changes
		// only while the window is shown.
		Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged);
		this.MainContainer.StartAllModifiers(true, false);
		this.Dirty = true;
		for (int index = 0; index < this.AnimateOnEndShowTransforms.Length; index++)
		{
			if (this.FirstShow)
			{
				this.AnimateOnEndShowTransforms[index].Visible = false;
			}
			else
			{
				this.AnimateOnEndShowTransforms[index].Visible = true;
				this.AnimateOnEndShowTransforms[index].ResetAllModifiers(false, true, true);
			}
		}
		this.NotifyVisibilityChanged();
		// When the service is absent no key is kept. Otherwise any previous key is replaced by the
		// notification's type name.
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		if (tutorialManagementService != null)
		{
			if (!string.IsNullOrEmpty(this.tutorialKey))
			{
				tutorialManagementService.RemoveKey(this.tutorialKey);
			}
			this.tutorialKey = this.GuiNotification.GetType().ToString();
			tutorialManagementService.AddKey(this.tutorialKey);
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (this.FirstShow)
		{
			for (int index = 0; index < this.AnimateOnEndShowTransforms.Length; index++)
			{
				this.AnimateOnEndShowTransforms[index].Visible = true;
				this.AnimateOnEndShowTransforms[index].StartAllModifiers(true, true);
			}
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		this.MainContainer.StartAllModifiers(false, false);
		Gui.GuiNotificationService.PlayerEmpireNotificationsCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged);
		base.OnBeginHide(instant);
		this.NotifyVisibilityChanged();
	}

	protected override void OnEndHide()
	{
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			if (tutorialManagementService != null)
			{
				tutorialManagementService.RemoveKey(this.tutorialKey);
			}
		}
		// Images are released on hide; Refresh sets the icon again on the next show.
		this.NotificationIcon.Image = null;
		this.NotificationImage.Image = null;
		base.OnEndHide();
	}

	protected virtual void OnDismissCb(GameObject obj = null)
	{
		Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, true);
	}

	protected virtual void OnShowLocationCb(GameObject obj = null)
	{
		if (this.GuiNotification.HasLocation)
		{
			this.GuiNotification.ShowLocation();
			// After moving to the location, the notification is toggled with false, where minimize
			// passes true.
			Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
		}
	}

	protected override void OnGameReleasing()
	{
		base.OnGameReleasing();
		// The window hides itself when the game is released.
		Gui.GuiService.HideWindow(this, false);
	}

	protected virtual void OnMinimizeCb(GameObject obj = null)
	{
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, true);
	}

	protected virtual void OnNextNotificationCb(GameObject obj = null)
	{
		Gui.GuiNotificationService.NavigateToNextNotification(this.GuiNotification);
	}

	protected virtual void OnPreviousNotificationCb(GameObject obj = null)
	{
		Gui.GuiNotificationService.NavigateToPreviousNotification(this.GuiNotification);
	}

	protected virtual void OnSwitchAutoPopupCb(GameObject obj = null)
	{
		this.GuiNotification.AutoPopUp = this.AutoPopupToggle.State;
	}

	/// <summary>
	/// The image and description are looked up only while they are visible, so a subclass that
	/// hides them skips those lookups.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.NotificationIcon.Image = this.GuiNotification.GetIcon(Gui.ImageSize.Medium);
		if (this.NotificationImage.AgeTransform.Visible)
		{
			this.NotificationImage.Image = this.GuiNotification.GetImage();
		}
		this.NotificationTitle.Text = this.GuiNotification.GetTitle();
		if (this.NotificationDescription.AgeTransform.Visible)
		{
			this.NotificationDescription.Text = this.GuiNotification.GetDescription();
		}
		this.AutoPopupToggle.State = this.GuiNotification.AutoPopUp;
		this.RefreshNavigation();
	}

	/// <summary>
	/// Any change to the player's notifications can add or remove a neighbour, so navigation is
	/// evaluated again.
	/// </summary>
	private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshNavigation();
	}

	private void RefreshNavigation()
	{
		this.NextNotificationButton.AgeTransform.Enable = Gui.GuiNotificationService.CanNavigateToNextNotification(this.GuiNotification);
		this.PreviousNotificationButton.AgeTransform.Enable = Gui.GuiNotificationService.CanNavigateToPreviousNotification(this.GuiNotification);
	}
}
