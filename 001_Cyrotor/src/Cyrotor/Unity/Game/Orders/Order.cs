namespace Cyrotor.Unity.Game.Orders
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Base of all orders. Subclasses that extend Pack and Unpack must read fields in exactly the
    /// order they write them.
    /// </summary>
    public abstract class Order
    {
        #region Public Enumerators

        /// <summary>
        /// Marks which side sets a property. Several marks per property are allowed.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
        protected class Flow : System.Attribute
        {
            #region Constructor and Destructor
            public Flow(Control control)
            {
                this.Control = control;
            }
            #endregion

            #region Public Properties
            public Control Control
            {
                get;
                set;
            }

            public bool IsOptional
            {
                get;
                set;
            }
            #endregion
        }

        protected enum Control
        {
            Internal,
            SetByClient,
            SetByServer,
            SetByServerPreprocessor,
            Mixed
        }

        #endregion

        #region Abstract Properties

        public abstract StaticString Path { get; }

        #endregion

        #region Constructor and Destructor

        public Order()
        {
        }

        ~Order()
        {
        }

        #endregion

        #region Public Properties

        [Order.Flow(Order.Control.Internal)]
        public ulong Serial { get; set; }

        [Order.Flow(Order.Control.Internal)]
        public ulong TicketNumber { get; set; }

        #endregion

        #region Public Methods

        public void Log()
        {
            Diagnostics.Log(Diagnostics.Flags.Order, this.ToString());
        }

        public virtual void Pack(BinaryWriter writer)
        {
            // Both fields go through network byte order, and Unpack reads them back in the same
            // order. The casts to long and back keep all 64 bits, so values above long.MaxValue
            // round-trip.
            writer.Write(IPAddress.HostToNetworkOrder((long)this.Serial));
            writer.Write(IPAddress.HostToNetworkOrder((long)this.TicketNumber));
        }

        public virtual void Unpack(BinaryReader reader)
        {
            this.Serial = (ulong)IPAddress.NetworkToHostOrder(reader.ReadInt64());
            this.TicketNumber = (ulong)IPAddress.NetworkToHostOrder(reader.ReadInt64());
        }

        #endregion

        #region Override Methods
        public override string ToString()
        {
            // The ticket is shown only when nonzero. X8 pads to at least eight hex digits, for
            // example Serial 255 prints "#000000FF".
            if (this.TicketNumber != (ulong)0)
            {
                return string.Format("[Order] {0}::{1}#{2:X8}, Ticket: {3:X8}", this.GetType().ToString(), this.Path, this.Serial, this.TicketNumber);
            }

            return string.Format("[Order] {0}::{1}#{2:X8}", this.GetType().ToString(), this.Path, this.Serial);
        }
        #endregion
    }
}
