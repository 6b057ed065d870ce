/*
 * Event data that holds a change action and the GUID of the quest it refers to.
 */
using System;

public class QuestRepositoryChangeEventArgs : EventArgs
{
	public QuestRepositoryChangeAction Action
	{
		get;
		private set;
	}

	public ulong QuestGUID
	{
		get;
		private set;
	}

	public QuestRepositoryChangeEventArgs(QuestRepositoryChangeAction action, ulong questGUID)
	{
		this.Action = action;
		this.QuestGUID = questGUID;
	}
}
