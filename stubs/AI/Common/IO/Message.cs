// Stand-in for the AI module's message base (namespace Cyrotor.AI.Common.IO): a message passes between
// the game and the AI through a ModuleProxy and carries its state along.
namespace Cyrotor.AI.Common.IO
{
    /// <summary>
    /// Created, then Posted to its receiver, which Processes it; the sender is told and the message
    /// is Released. A message the AI answered for the game is marked Done by the game first.
    /// </summary>
    public enum MessageState
    {
        Created,
        Posted,
        Processing,
        Processed,
        Done,
        Released,
    }

    public abstract class Message
    {
        private volatile MessageState state;

        public MessageState State
        {
            get { return this.state; }
            internal set { this.state = value; }
        }

        public void Process()
        {
            this.State = MessageState.Processing;
        }

        public void Processed()
        {
            this.State = MessageState.Processed;
        }

        public void Done()
        {
            this.State = MessageState.Done;
        }

        public virtual void Reset()
        {
            this.State = MessageState.Created;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.GetType().Name, this.State);
        }
    }

    /// <summary>
    /// The AI asks for data of the game's state; the game fills the message in.
    /// </summary>
    public abstract class GameStateSyncMessage : Message
    {
    }
}
