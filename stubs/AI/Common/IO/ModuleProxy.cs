// Stand-in for the AI module's communication interface (namespace Cyrotor.AI.Common.IO): the proxy hands
// the game's messages to its module and raises the module's messages, logs and performance entries.
using System;

namespace Cyrotor.AI.Common.IO
{
    public class ModuleProxy : IDisposable
    {
        private Module module;

        public ModuleProxy(Module module)
        {
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }

            this.module = module;
        }

        public delegate void MessageLoggedEventHandler(LogEntry logEntry);

        public delegate void MessagePrismEventHandler(PrismPerformanceEntry prismPerformanceEntry);

        public delegate void MessageReceivedEventHandler(ModuleProxy sender, Message message);

        public event MessageLoggedEventHandler DiagnosticsMessageLogged;

        public event MessagePrismEventHandler PrismMessageSended;

        public event MessageReceivedEventHandler MessageReceived;

        public string Name
        {
            get { return this.module != null ? this.module.Name : string.Empty; }
        }

        public bool AcceptSaveRequest
        {
            get { return this.module != null && this.module.AcceptSaveRequest; }
        }

        public bool IsReleased { get; private set; }

        public void InitializeCommunicationInterface()
        {
            this.module.Proxy = this;
        }

        public void Initialize()
        {
            this.IsReleased = false;
            this.module.Initialize();
        }

        public void Release()
        {
            this.module.Release();
            this.IsReleased = true;
        }

        public void Dispose()
        {
            if (this.module != null)
            {
                this.module.Proxy = null;
                this.module = null;
            }
        }

        public void PostToAI(Message message)
        {
            message.State = MessageState.Posted;
            this.module.OnMessagePosted(message);
        }

        public void OnMessageProcessed(Message message)
        {
            if (this.module != null)
            {
                this.module.OnMessageProcessed(message);
            }
        }

        public void OnMessageDone(Message message)
        {
            if (this.module != null)
            {
                this.module.OnMessageDone(message);
            }
        }

        internal void Send(Message message)
        {
            message.State = MessageState.Posted;
            MessageReceivedEventHandler handler = this.MessageReceived;
            if (handler != null)
            {
                handler(this, message);
            }
        }

        internal void Log(LogEntry logEntry)
        {
            MessageLoggedEventHandler handler = this.DiagnosticsMessageLogged;
            if (handler != null)
            {
                handler(logEntry);
            }
        }

        internal void SendPerformance(PrismPerformanceEntry entry)
        {
            MessagePrismEventHandler handler = this.PrismMessageSended;
            if (handler != null)
            {
                handler(entry);
            }
        }
    }
}
