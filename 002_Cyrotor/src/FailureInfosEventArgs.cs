/*
 * Event data pairing a message with a list of failure entries; the list is stored by reference,
 * not copied.
 */
using System;
using System.Collections.Generic;

public class FailureInfosEventArgs : EventArgs
{
    public string Message { get; private set; }

    public List<FailureInfo> FailureInfos { get; private set; }

    public FailureInfosEventArgs(string message, List<FailureInfo> failureInfos)
    {
        this.Message = message;
        this.FailureInfos = failureInfos;
    }
}
