/*
 * Lists the systems from a lost-roots-connectivity notification as node lines in a scroll view.
 * OnBeginShow caches the notification, and Refresh reads its system IDs from that cache. OnEndHide
 * drops the cache and unbinds every line. Each line is bound with this window's GameObject and one
 * system ID, and OnSelectSystemCb moves the galaxy view to a node and toggles the notification
 * off.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;
public class LostRootsConnectivityNotificationWindow : NotificationWindow
{
	public Transform LostRootsConnectivityNodeLinePrefab;

	public AgeControlScrollView GameNodeScrollView;

	public AgeTransform GameNodeTable;

	private NotificationLostRootsConnectivity NotificationLostRootsConnectivity
	{
		get;
		set;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Refresh takes SystemIDs from this property, so it relies on OnBeginShow having set it.
		this.NotificationLostRootsConnectivity = (this.GuiNotification as NotificationLostRootsConnectivity);
		Game.AssertNotNull(this.NotificationLostRootsConnectivity);
	}

	protected override void OnEndHide()
	{
		this.NotificationLostRootsConnectivity = null;
		// The cached notification is already cleared here, and each line is unbound before the
		// base hide runs.
		using (IEnumerator<LostRootsConnectivityNodeLine> enumerator = this.GameNodeTable.GetChildren<LostRootsConnectivityNodeLine>(false).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				LostRootsConnectivityNodeLine nodeLine = enumerator.Current;
				nodeLine.Unbind();
			}
		}
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.GameNodeTable.ReserveChildren(this.NotificationLostRootsConnectivity.SystemIDs.Count, this.LostRootsConnectivityNodeLinePrefab, "Node Line");
		this.GameNodeTable.RefreshChildrenIList<GameEntityGUID>(this.NotificationLostRootsConnectivity.SystemIDs, new AgeTransform.RefreshTableItem<GameEntityGUID>(this.BindNodeLine));
		this.GameNodeTable.ArrangeChildren(false);
		// Lets the scroll view recompute its position now that the table's height has changed.
		this.GameNodeScrollView.OnPositionRecomputed();
	}

	private void BindNodeLine(AgeTransform tableItem, GameEntityGUID systemID, int index)
	{
		LostRootsConnectivityNodeLine component = tableItem.GetComponent<LostRootsConnectivityNodeLine>();
		if (component != null)
		{
			// Passes this window's GameObject along with the system ID.
			component.Bind(base.gameObject, systemID);
		}
	}

	private void OnSelectSystemCb(GameNode gameNode)
	{
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(gameNode);
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
	}
}
