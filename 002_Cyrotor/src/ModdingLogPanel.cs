/*
 * Keeps a newest-first list of log messages for the modding screen and mirrors it into a
 * scrollable table of line items. Each LogMessage call inserts at the front, sizes the table to
 * the list, rebinds every line through RefreshLogMessage and re-arranges the scroll view. The list
 * is cleared on both show and hide, so messages only last while the panel is visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModdingLogPanel : GuiPanel, IModdingPanel
{
    public Transform LogMessageLinePrefab;
    public AgeControlScrollView LogMessageScrollView;

    public AgeTransform LogMessageTable;

    public static readonly string ModLogMessageKeyPrefix = "%ModLogMessage";

    private List<ModdingLogPanel.LogMessageData> logMessagesList = new List<ModdingLogPanel.LogMessageData>();

    public enum LogMessageType
    {
        Informative,
        Error
    }

    public ModdingScreen ModdingScreen { get; set; }

    public void LogMessage(LogMessageType type, string message)
    {
        // Inserting at index 0 puts the newest message at the top. Every call rebinds all the
        // lines, so the work grows with the number of messages.
        this.logMessagesList.Insert(0, new LogMessageData(type, message));
        this.LogMessageTable.ReserveChildren(this.logMessagesList.Count, this.LogMessageLinePrefab, "LogMessage");
        this.LogMessageTable.RefreshChildrenIList<LogMessageData>(this.logMessagesList, new AgeTransform.RefreshTableItem<LogMessageData>(this.RefreshLogMessage));
        this.LogMessageTable.ArrangeChildren(false);
        this.LogMessageScrollView.OnPositionRecomputed();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Any message logged while the panel was hidden is dropped here. The list clears but the
        // table children are not rebound at this point.
        this.logMessagesList.Clear();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.logMessagesList.Clear();
    }

    private void RefreshLogMessage(AgeTransform tableItem, ModdingLogPanel.LogMessageData logMessageData, int index)
    {
        ModLogMessageLine component = tableItem.GetComponent<ModLogMessageLine>();
        if (component != null)
        {
            component.Refresh(logMessageData.Type, logMessageData.Message);
        }
    }

    AgeTransform IModdingPanel.AgeTransform { get { return this.AgeTransform; } }

    private struct LogMessageData
    {
        public LogMessageData(LogMessageType type, string message)
        {
            this.Type = type;
            this.Message = message;
        }
        public LogMessageType Type;

        public string Message;
    }
}
