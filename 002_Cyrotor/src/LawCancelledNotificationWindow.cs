/*
 * Lists the laws named in a law-cancelled notification, one line per law definition, and
 * rearranges the content container around the resized table.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using UnityEngine;
public class LawCancelledNotificationWindow : NotificationWindow
{
	public Transform LawCancelledLinePrefab;

	public AgeTransform LawCancelledLinesTable;

	public AgeTransform ContentContainer;

	public float MaxMainContainerHeight;

	private NotificationLawCancelled NotificationLawCancelled
	{
		get;
		set;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Marks the window dirty on each show, so Refresh rebuilds the lines for the notification
		// now bound.
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.NotificationLawCancelled = (this.GuiNotification as NotificationLawCancelled);
		Gui.AssertNotNull(this.NotificationLawCancelled);
		// Reserves one child per cancelled law, then binds each definition to its line through
		// BindCancelledLawLine.
		this.LawCancelledLinesTable.ReserveChildren(this.NotificationLawCancelled.CancelledLaws.Count, this.LawCancelledLinePrefab, "CancelledLawLine");
		this.LawCancelledLinesTable.RefreshChildrenIList<LawDefinition>(this.NotificationLawCancelled.CancelledLaws, new AgeTransform.RefreshTableItem<LawDefinition>(this.BindCancelledLawLine));
		this.LawCancelledLinesTable.ArrangeChildren(false);
		// The container is arranged after the table so it uses the table's new size.
		this.ContentContainer.ArrangeChildren(false);
	}

	private void BindCancelledLawLine(AgeTransform tableItem, LawDefinition lawDefinition, int index)
	{
		LawCancelledNotificationLine component = tableItem.GetComponent<LawCancelledNotificationLine>();
		if (component != null)
		{
			component.Bind(lawDefinition);
		}
	}
}
