using UnityEngine;
using System.Collections.Generic;

using System.Diagnostics;

/// <summary>
/// Per-frame log grouped into contexts, one per command or step. The buffers are reused across
/// frames, and clearing is skipped while paused so the paused frame can still be inspected.
/// </summary>
public class AgeTechniqueDebug
{
    public static readonly bool IsLogEnable = false;

    public struct LogContext
    {
        public AgeTechniqueLogContext ContextType;
        public int                    CommandIndex;
        public string                 StepName;
    }

    private struct LogMessage
    {
        public string              Message;
        public AgeTechniqueLogType Type;
    }

    private List<LogMessage>[]      logs;

    private LogContext[]            contexts;
    private int[]                   logCount;

    private AgeForwardIndexAllocator    logAllocator; 

    /// <summary>
    /// -1 means no context is open. Contexts cannot nest: a push requires this to be -1.
    /// </summary>
    private int currentContextIndex = -1;

    // Pause the execution
    private bool isBreak            = false;
    private int  breakFrame         = -1;

    public bool IsPaused
    {
        get { return isBreak; }
    }

    public AgeTechniqueDebug(int maxLogCount)
    {
        logAllocator        = new AgeForwardIndexAllocator(maxLogCount);

        contexts            = new LogContext[maxLogCount];

        logs                = new List<LogMessage>[maxLogCount];
        logCount            = new int[maxLogCount];

        for ( int i = 0; i < contexts.Length; ++i)
        {
            // Message lists are created once and reused. logCount, not the list's Count, marks how
            // many entries are valid this frame.
            logs[i]   = new List<LogMessage>();
        }

        currentContextIndex = -1;
    }

    public bool StartFrame(bool enable = false)
    {
        if (isBreak && Time.frameCount != breakFrame
#if UNITY_EDITOR
            && !UnityEditor.EditorApplication.isPaused
#endif
            )
        {
            isBreak = false;
        }

        if (!isBreak)
        {
            // While paused, the previous frame's logs are kept; the return value tells the caller
            // whether to record a new frame.
            Clear();
        }

        return !isBreak;
    }

    public void EndFrame()
    {
        
    }

    public int GetContextCount()
    {
        return logAllocator.Count;
    }

    public int GetLogCountForContextAt(int idx)
    {
        Age.Assert(idx >= 0 && idx < logCount.Length);
        return logCount[idx];
    }

    public LogContext GetContextAt(int idx)
    {
        Age.Assert(idx >= 0 && idx < contexts.Length);
        return contexts[idx];
    }

    public string GetLogMessageAt(int commandIndex, int msgIndex)
    {
        int commmandLogCount = GetLogCountForContextAt(commandIndex);
        Age.Assert(msgIndex >= 0 && msgIndex < commmandLogCount);
        return logs[commandIndex][msgIndex].Message;
    }

    public AgeTechniqueLogType GetLogMessageTypeAt(int commandIndex, int msgIndex)
    {
        int commmandLogCount = GetLogCountForContextAt(commandIndex);
        Age.Assert(msgIndex >= 0 && msgIndex < commmandLogCount);
        return logs[commandIndex][msgIndex].Type;
    }

    /// <summary>
    /// Calls to these methods are removed entirely unless AGE_ENABLE_TECHNIQUE_LOGS is defined, so
    /// their arguments are not evaluated either.
    /// </summary>
    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void PushCommand(int commandIdx)
    {
        PushContext(new LogContext {ContextType = AgeTechniqueLogContext.Command, CommandIndex = commandIdx });
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void PopCommand(int commandIdx)
    {
        Age.Assert(currentContextIndex >= 0);
        Age.Assert(contexts[currentContextIndex].ContextType == AgeTechniqueLogContext.Command);
        Age.Assert(contexts[currentContextIndex].CommandIndex == commandIdx);
        PopContext();
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void PushStep(string stepName)
    {
        PushContext(new LogContext { ContextType = AgeTechniqueLogContext.Step, StepName = stepName });
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void PopStep(string stepName)
    {
        Age.Assert(currentContextIndex >= 0 && currentContextIndex < contexts.Length);
        Age.Assert(contexts[currentContextIndex].ContextType == AgeTechniqueLogContext.Step);
        Age.Assert(contexts[currentContextIndex].StepName == stepName);
        PopContext();
    }

    // User API
    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogInfo(string msg, params object[] args)
    {
        Log(AgeTechniqueLogType.Info, msg, args);
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogInfo(bool condition, string msg, params object[] args)
    {
        if (condition)
        {
            Log(AgeTechniqueLogType.Info, msg, args);
        }
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogWarning(string msg, params object[] args)
    {
        Log(AgeTechniqueLogType.Warning, msg, args);
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogWarning(bool condition, string msg, params object[] args)
    {
        if (condition)
        {
            Log(AgeTechniqueLogType.Warning, msg, args);
        }
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogError(string msg, params object[] args)
    {
        Log(AgeTechniqueLogType.Error, msg, args);
    }

    [Conditional("AGE_ENABLE_TECHNIQUE_LOGS")]
    public void LogError(bool condition, string msg, params object[] args)
    {
        if (condition)
        {
            Log(AgeTechniqueLogType.Error, msg, args);
        }
    }

    public void Break()
    {
        DoBreak(string.Empty);
    }

    public void Break(string msg, params string[] args)
    {
        DoBreak(msg, args);
    }

    public void Clear()
    {
        logAllocator.Clear();
        currentContextIndex = -1;
    }

    private void PushContext(LogContext context)
    {
        Age.Assert(currentContextIndex < 0);

        // When capacity runs out, no context is opened, so later Log calls in that scope report an
        // error and drop their message.
        if (!logAllocator.CanReserve())
        {
            Age.LogError("Can not Push Log Context");
            return;
        }
        int currentIndex = logAllocator.ReserveIndex();

        contexts[currentIndex] = context;

        Age.Assert(logs[currentIndex] != null);

        currentContextIndex = currentIndex;
        // Resets the count so the slot's old messages are overwritten and not appended after.
        logCount[currentContextIndex] = 0;
    }

    private void PopContext()
    {
        currentContextIndex = -1;
    }

    private void Log(AgeTechniqueLogType logType, string msg, params object[] args)
    {
        if (currentContextIndex < 0)
        {
            Age.LogError("Push an Command or Step to the technique logger before using command log");
            return;
        }

        msg = string.Format(msg, args);

        int newMessageIndex = logCount[currentContextIndex];
        // The list grows only when this frame holds more messages than any earlier use of the
        // slot.
        if (newMessageIndex >= logs[currentContextIndex].Count)
        {
            logs[currentContextIndex].Add(new LogMessage { Message = msg, Type = logType });
        }
        else
        {
            logs[currentContextIndex][newMessageIndex] = new LogMessage { Message = msg, Type = logType };
        }
        logCount[currentContextIndex]++;
    }

    private void DoBreak(string msg, params object[] args)
    {
        // The message goes through string.Format, so literal braces in it must be doubled.
        msg              = string.Format(msg, args);
        msg              = string.IsNullOrEmpty(msg) ? "Break" : msg;

        Age.LogError(msg);
        UnityEngine.Debug.Break();

        // The pause flag is cleared by StartFrame once play has resumed on a later frame.
        isBreak = true;
        breakFrame = Time.frameCount;
    }
}
