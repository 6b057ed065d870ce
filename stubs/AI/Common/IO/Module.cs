// Stand-in for the AI module's entry point (namespace Cyrotor.AI.Common.IO): a Module is what an AI
// plug-in assembly exposes; the game talks to it through a ModuleProxy.
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Cyrotor.AI.Common.IO
{
    public abstract class Module
    {
        public virtual string Name
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// A module that accepts save requests answers a SaveContentRequestMessage with its files.
        /// </summary>
        public virtual bool AcceptSaveRequest
        {
            get { return false; }
        }

        internal ModuleProxy Proxy { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// A message the game posted to the AI. By default it is processed with nothing to add; the
        /// game then marks it done and the module releases it.
        /// </summary>
        protected internal virtual void OnMessagePosted(Message message)
        {
            message.Process();
            message.Processed();
        }

        /// <summary>
        /// The game has processed a message the module sent: the module is finished with it.
        /// </summary>
        protected internal virtual void OnMessageProcessed(Message message)
        {
            message.State = MessageState.Released;
        }

        protected internal virtual void OnMessageDone(Message message)
        {
            message.State = MessageState.Released;
        }

        protected void SendToGame(Message message)
        {
            if (this.Proxy != null)
            {
                this.Proxy.Send(message);
            }
        }

        protected void Log(LogType type, string text)
        {
            if (this.Proxy != null)
            {
                this.Proxy.Log(new LogEntry(type, text, new StackTrace(1).GetFrames(), Thread.CurrentThread.Name, 0));
            }
        }

        protected void SendPerformance(PrismPerformanceEntry entry)
        {
            if (this.Proxy != null)
            {
                this.Proxy.SendPerformance(entry);
            }
        }
    }
}
