/*
 * Carries the quest that a journal, active-quest or visibility change concerns.
 */
using System;

public class QuestJournalChangeEventArgs : EventArgs
{
    public QuestJournalChangeEventArgs(Quest quest)
    {
        this.Quest = quest;
    }

    public Quest Quest { get; private set; }
}
