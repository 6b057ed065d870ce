/*
 * Shows an alliance update notification: a rename section with the old and new names, and a member
 * table for every update type except Destroy. OnBeginShow and Refresh each cast the notification,
 * log an error and hide the window if the type is Unknown. On the first show, OnBeginShow hides
 * both sections and OnEndShow then reveals them and starts their modifiers. On later shows,
 * OnBeginShow makes them visible at once and resets their modifiers.
 */
using System;
using Cyrotor;
using UnityEngine;

public class AllianceUpdateNotificationWindow : SimpleDescriptionNotificationWindow
{
	public Transform MemberLinePrefab;
	public AgeTransform MembersGroup;
	public AgeTransform MembersTable;
	public AgeTransform RenameGroup;
	public AgePrimitiveLabel PreviousNameLabel;
	public AgePrimitiveLabel NewNameLabel;

	protected override void OnBeginShow(bool instant)
	{
		this.NotificationAllianceUpdate = (this.GuiNotification as NotificationAllianceUpdate);
		Gui.Assert(this.NotificationAllianceUpdate != null);
		base.OnBeginShow(instant);
		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Unknown)
		{
			Gui.LogError("Unknown update type for the Alliance Update Notification");
			base.Hide(true);
			return;
		}
		// On the first show, hide the sections here so OnEndShow can reveal them and start their
		// modifiers.
		if (base.FirstShow)
		{
			this.RenameGroup.Visible = false;
			this.MembersGroup.Visible = false;
			return;
		}
		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
		{
			this.RenameGroup.Visible = true;
			this.RenameGroup.ResetAllModifiers(false, true, true);
		}
		else
		{
			this.RenameGroup.Visible = false;
		}
		if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
		{
			this.MembersGroup.Visible = true;
			this.MembersGroup.ResetAllModifiers(false, true, true);
			return;
		}
		this.MembersGroup.Visible = false;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (base.FirstShow)
		{
			if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
			{
				this.RenameGroup.Visible = true;
				this.RenameGroup.StartAllModifiers(true, true);
			}
			if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
			{
				this.MembersGroup.Visible = true;
				this.MembersGroup.StartAllModifiers(true, true);
			}
		}
	}

	protected override void Refresh()
	{
		this.NotificationAllianceUpdate = (this.GuiNotification as NotificationAllianceUpdate);
		Gui.Assert(this.NotificationAllianceUpdate != null);
		base.Refresh();
		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Unknown)
		{
			Gui.LogError("Unknown update type for the Alliance Update Notification");
			base.Hide(true);
			return;
		}
		if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
		{
			// Sizes the table to one row per alliance empire from the prefab, binds each row
			// through BindMemberLine, then lays the rows out.
			this.MembersTable.ReserveChildren(this.NotificationAllianceUpdate.AllianceGuiEmpires.Count, this.MemberLinePrefab, "AllianceMemberLine");
			this.MembersTable.RefreshChildrenIList(this.NotificationAllianceUpdate.AllianceGuiEmpires, new AgeTransform.RefreshTableItem<GuiEmpire>(this.BindMemberLine));
			this.MembersTable.ArrangeChildren(false);
			// Grows the group to end at the table's bottom edge plus its bottom margin and offset.
			// This needs the arranged table, so it must follow ArrangeChildren. For example, Y 30,
			// height 120, margin 4 and offset 2 give a height of 156.
			this.MembersGroup.Height = this.MembersTable.Y + this.MembersTable.Height + this.MembersTable.PixelMarginBottom + this.MembersTable.PixelOffsetBottom;
		}
		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
		{
			this.PreviousNameLabel.Text = this.NotificationAllianceUpdate.OldAllianceName;
			this.NewNameLabel.Text = this.NotificationAllianceUpdate.AllianceName;
		}
	}

	private void BindMemberLine(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		// Rows without an AllianceMemberLine component are left unbound.
		AllianceMemberLine component = tableItem.GetComponent<AllianceMemberLine>();
		if (component != null)
		{
			component.Bind(guiEmpire, AgeTextAnchor.MiddleCenter);
		}
	}

	private NotificationAllianceUpdate NotificationAllianceUpdate { get; set; }
}
