/*
 * Window that lists the blockaded trading routes of a trading blockade notification. When shown,
 * it takes the notification from the base window. On refresh it fills one line per route from the
 * notification's route dictionary, and it drops the reference when hidden.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class TradingBlockadeNotificationWindow : NotificationWindow
{
	public Transform TradingBlockadeLinePrefab;

	public AgeTransform TradingBlockadeLineTable;

	private NotificationTradingBlockade NotifTradingBlockade { get; set; }

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Refresh relies on this cast succeeding; any other notification type would leave the
		// property null.
		NotifTradingBlockade = GuiNotification as NotificationTradingBlockade;
		Game.AssertNotNull(NotifTradingBlockade);
	}

	protected override void OnEndHide()
	{
		NotifTradingBlockade = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Reserves enough child lines for all routes before binding them.
		TradingBlockadeLineTable.ReserveChildren(NotifTradingBlockade.RouteCount, TradingBlockadeLinePrefab, "BlockadeRouteLine");
		// Each dictionary entry, a route and its blockaded-node info, is passed to BindLine along
		// with its position.
		TradingBlockadeLineTable.RefreshChildrenIDictionary(NotifTradingBlockade.RouteBlockadeDictionary, BindLine);
		TradingBlockadeLineTable.ArrangeChildren();
	}

	/// <summary>
	/// Every line prefab is expected to carry a TradingBlockadeNotificationLine component.
	/// </summary>
	private void BindLine(AgeTransform tableItem, KeyValuePair<TradingRoute, TradingRouteBlockadedNodeInfo> kvp, int index)
	{
		TradingBlockadeNotificationLine component = tableItem.GetComponent<TradingBlockadeNotificationLine>();
		Game.AssertNotNull(component);
		component.Bind(kvp.Key, kvp.Value);
	}
}
