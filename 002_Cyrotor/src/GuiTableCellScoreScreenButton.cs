/*
 * Holds the EndGameSummary of a journal row and offers two actions: showing its victory screen and
 * deleting it after confirmation. OnScoreScreenCb binds VictoryScreen to the summary, hides
 * JournalModalWindow and shows the victory screen. OnDeleteEntryCb opens a confirmation box, and
 * OnConfirmDeleteEntry deletes the summary through the statistics service and sets Dirty on the
 * GuiWindow of MotherClient.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableCellScoreScreenButton : GuiTableCell
{
	public GuiTableCellScoreScreenButton()
	{
	}

	private EndGameSummary endGameSummary;

	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, interactive);
		if (this.property != null)
		{
			this.endGameSummary = (this.property.GetValue(this.data, null) as EndGameSummary);
		}
	}

	public override void Unbind()
	{
		base.Unbind();
		this.endGameSummary = null;
	}

	public override void SetComparable(object data)
	{
		// Every row gets the same key, so sorting on this column does not tell rows apart.
		this.Comparable = 0f;
	}

	private void OnScoreScreenCb(GameObject obj = null)
	{
		if (this.endGameSummary != null)
		{
			VictoryScreen window = Gui.GuiService.GetWindow<VictoryScreen>(true);
			window.Bind(this.endGameSummary, true);
			// The journal window is hidden before the victory screen is shown.
			Gui.GuiService.HideWindow<JournalModalWindow>(false);
			Gui.GuiService.ShowWindow(window, false);
		}
	}

	private void OnDeleteEntryCb(GameObject obj = null)
	{
		// MotherClient must be present, because the confirmation handler later reads its
		// GuiWindow.
		if (this.endGameSummary != null && MotherClient != null)
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%JournalDeleteEntryConfirmationDescription"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmDeleteEntry), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
		}
	}

	private void OnConfirmDeleteEntry(object sender, MessageBoxResultEventArgs e)
	{
		// Any result other than Ok, such as cancel, keeps the entry.
		if (e.Result != MessageBoxResult.Ok)
		{
			return;
		}
		IGameStatisticsManagementService gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
		// Without the statistics service, nothing is deleted and no window is marked.
		if (gameStatisticsManagementService == null)
		{
			return;
		}
		gameStatisticsManagementService.DeleteEndGameSummary(this.endGameSummary);
		GuiWindow component = MotherClient.GetComponent<GuiWindow>();
		if (component != null)
		{
			// Marks the owning window Dirty after the entry has been deleted.
			component.Dirty = true;
		}
	}
}
