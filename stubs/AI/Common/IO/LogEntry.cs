// Stand-in for the AI module's log and performance records (namespace Cyrotor.AI.Common.IO), which its
// proxy hands to the game's diagnostics.
using System.Diagnostics;
using UnityEngine;

namespace Cyrotor.AI.Common.IO
{
    public class LogEntry
    {
        public LogEntry(LogType type, string message, StackFrame[] stackFrames, string threadName, int indentLevel)
        {
            this.Type = type;
            this.Message = message;
            this.StackFrames = stackFrames;
            this.ThreadName = threadName;
            this.IndentLevel = indentLevel;
        }

        public LogType Type { get; private set; }

        public string Message { get; private set; }

        public StackFrame[] StackFrames { get; private set; }

        public string ThreadName { get; private set; }

        public int IndentLevel { get; private set; }
    }

    /// <summary>
    /// The AI's peaks over a turn: messages on its blackboard, decisions, and the time (ms) of each
    /// of its passes.
    /// </summary>
    public class PrismPerformanceEntry
    {
        public int MaxBlackboardMessageCount { get; set; }

        public int MaxDecisionCount { get; set; }

        public long MaxSyncronizationTime { get; set; }

        public long MaxAnalysisTime { get; set; }

        public long MaxStrategicTime { get; set; }

        public long MaxDecisionTime { get; set; }

        public long MaxActuatorTime { get; set; }
    }
}
