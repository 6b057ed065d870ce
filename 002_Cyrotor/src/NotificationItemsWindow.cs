/*
 * Keeps the on-screen list of the player empire's notifications in step with the notification
 * service. It rebuilds that list only during the main, finished, or finished-and-locked turn
 * states. A collection change outside those states sets a flag, and the next state change into one
 * of them marks the window dirty. Services are attached as weak references once the game is
 * created and detached on release; the property setters move the event handlers between targets.
 * Right-click dismisses the notification under the cursor, and the Alt or Shift close command
 * dismisses or hides all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

public class NotificationItemsWindow : GuiWindow, IInputHandler
{
	public Empire PlayerEmpire { get; private set; }

	private Cyrotor.WeakReference<IGuiNotificationService> GuiNotificationService
	{
		get
		{
			return this.privateGuiNotificationService;
		}
		set
		{
			// Handlers are removed from the old target before switching, so a target never keeps a
			// handler for this window after being replaced or cleared with null.
			if (this.privateGuiNotificationService != null && this.privateGuiNotificationService.Target != null)
			{
				this.privateGuiNotificationService.Target.PlayerEmpireNotificationsCollectionChanged -= this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}
			this.privateGuiNotificationService = value;
			if (this.privateGuiNotificationService != null && this.privateGuiNotificationService.Target != null)
			{
				this.privateGuiNotificationService.Target.PlayerEmpireNotificationsCollectionChanged += this.GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}
		}
	}

	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}

	private bool CanRefreshNotificationItems
	{
		get
		{
			// The state type is cached. When nothing is cached yet, it is read once from the
			// end-turn control's last state. OnGameReleasing clears it so the next game reads it
			// again.
			if (this.currentGameClientStateType == null)
			{
				IEndTurnControl endTurnControl = this.EndTurnService.Target as IEndTurnControl;
				Gui.AssertNotNull(endTurnControl);
				this.currentGameClientStateType = endTurnControl.LastGameClientState.GetType();
			}
			return this.currentGameClientStateType == typeof(GameClientState_Turn_Main) || this.currentGameClientStateType == typeof(GameClientState_Turn_Finished) || this.currentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked);
		}
	}

	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick)
		{
			foreach (NotificationItem notificationItem in this.NotificationItemsTable.GetChildren<NotificationItem>(true))
			{
				// The first item whose screen rectangle holds the cursor is dismissed, and the
				// input is consumed. A right-click elsewhere returns false and passes on.
				if (notificationItem.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
				{
					Gui.GuiNotificationService.DismissGuiNotification(notificationItem.GuiNotification, false);
					notificationItem.Tootlip.DirtyTarget = true;
					Gui.PlaySound(202926010u);
					return true;
				}
			}
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Drag callbacks on the vertical scroll bar thumb are wired by method name to this
		// object's OnDragStartedCb and OnDragCompletedCb.
		AgeControlDragArea verticalThumb = this.NotificationItemsSW.VerticalScrollBar.Thumb.GetComponent<AgeControlDragArea>();
		verticalThumb.UseDragStarted = true;
		verticalThumb.OnDragStartedMethod = "OnDragStartedCb";
		verticalThumb.OnDragStartedObject = base.gameObject;
		verticalThumb.UseDragCompleted = true;
		verticalThumb.OnDragCompletedMethod = "OnDragCompletedCb";
		verticalThumb.OnDragCompletedObject = base.gameObject;
		yield break;
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// The frame and background start hidden until Refresh finds at least one notification.
		this.Frame.Alpha = 0f;
		this.Background.Alpha = this.Frame.Alpha;
		// The two services are awaited one after the other. Assigning them through the properties
		// attaches the event handlers.
		yield return Gui.WaitForServiceThenAssignWeakRef<IGuiNotificationService>(delegate (Cyrotor.WeakReference<IGuiNotificationService> serviceWeakRef)
		{
			this.GuiNotificationService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate (Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			this.EndTurnService = serviceWeakRef;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		this.Dirty = false;
		// Setting null detaches the handlers from both services.
		this.GuiNotificationService = null;
		this.EndTurnService = null;
		this.currentGameClientStateType = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		if (this.GuiNotificationService != null && this.GuiNotificationService.Target != null)
		{
			this.GuiNotificationService.Target.HideAllGuiNotifications();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		List<GuiNotification> playerEmpireGuiNotifications = this.GuiNotificationService.Target.GetPlayerEmpireGuiNotifications();
		this.NotificationItemsTable.ReserveChildren(playerEmpireGuiNotifications.Count, this.NotificationItemPrefab, "NotificationItem");
		this.NotificationItemsTable.RefreshChildrenIList(playerEmpireGuiNotifications, new AgeTransform.RefreshTableItem<GuiNotification>(this.BindNotificationItem));
		// The frame and background are fully shown when there is any notification and fully hidden
		// when the list is empty.
		this.Frame.Alpha = ((playerEmpireGuiNotifications.Count > 0) ? 1f : 0f);
		this.Background.Alpha = this.Frame.Alpha;
		foreach (NotificationItem notificationItem in this.NotificationItemsTable.GetChildren<NotificationItem>(true))
		{
			// Only the item for the service's current notification is toggled on.
			notificationItem.Toggle.State = (notificationItem.GuiNotification == this.GuiNotificationService.Target.CurrentGuiNotification);
		}
	}

	private void BindNotificationItem(AgeTransform tableItem, GuiNotification guiNotification, int index)
	{
		NotificationItem notificationItem = tableItem.GetComponent<NotificationItem>();
		if (notificationItem != null)
		{
			notificationItem.Bind(guiNotification);
		}
	}

	private void OnDragStartedCb(GameObject obj)
	{
		// During a thumb drag the scroll view covers the mouse, so the drag is not lost to what
		// lies beneath. It is released when the drag completes.
		this.NotificationItemsSW.AgeTransform.CoversMouse = true;
	}

	private void OnDragCompletedCb(GameObject obj)
	{
		this.NotificationItemsSW.AgeTransform.CoversMouse = false;
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.PlayerEmpire = playerEmpire;
		if (this.PlayerEmpire != null)
		{
			this.Dirty = true;
		}
	}

	private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (this.CanRefreshNotificationItems)
		{
			this.Dirty = true;
			return;
		}
		// Outside the allowed turn states the refresh is deferred, not dropped.
		this.refreshAsSoonAsPossible = true;
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// The cache is updated before the check below, so the check sees the new state.
		this.currentGameClientStateType = e.GameClientStateType;
		if (this.refreshAsSoonAsPossible && this.CanRefreshNotificationItems)
		{
			this.refreshAsSoonAsPossible = false;
			this.Dirty = true;
		}
	}

	private void OnCloseAllCb(GameObject obj = null)
	{
		// Alt takes precedence and dismisses all. Shift alone only hides them. Neither key does
		// nothing.
		if (Input.IsAltKeyDown())
		{
			this.GuiNotificationService.Target.DismissAllGuiNotifications();
			return;
		}
		if (Input.IsShiftKeyDown())
		{
			this.GuiNotificationService.Target.HideAllGuiNotifications();
		}
	}

	public AgeControlScrollView NotificationItemsSW;
	public Transform NotificationItemPrefab;
	public AgeTransform NotificationItemsTable;
	public AgeTransform Frame;
	public AgeTransform Background;
	private Type currentGameClientStateType;
	private bool refreshAsSoonAsPossible;
	private Cyrotor.WeakReference<IGuiNotificationService> privateGuiNotificationService;
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;
}
