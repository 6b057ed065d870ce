/*
 * Base for orders: commands that carry a Serial and a TicketNumber, a Path supplied by each
 * subclass, and a fixed binary header. Pack and Unpack write and read the two numbers with a
 * network byte-order swap, and subclasses that override them must keep the same field order on
 * both sides. The nested Flow attribute and Control flags let properties be annotated, and this
 * class marks its two header properties as Internal. ToString and Log give a compact text form for
 * diagnostics.
 */
namespace Cyrotor.Unity.Game.Orders
{
    using System;
    using System.IO;
    using System.Net;

    public abstract class Order
    {
        #region Public Enumerators

        /// <summary>
        /// Can be applied several times to the same property, and each instance carries one Control
        /// value and an IsOptional marker.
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

        /// <summary>
        /// Flags: a property may combine several marks, as in Mandatory | RepeatAllowed.
        /// </summary>
        [Flags]
        protected enum Control : ulong
        {
            /// <summary>
            /// Each member other than None is a single distinct bit, from bit 0 to bit 51, so every
            /// combination fits in the ulong.
            /// </summary>
            None = 0,
            Internal = 1UL << 0,
            SetByClient = 1UL << 1,
            SetByServer = 1UL << 2,
            SetByServerPreprocessor = 1UL << 3,
            Mixed = 1UL << 4,
            Server = 1UL << 5,
            Mandatory = 1UL << 6,
            RepeatAllowed = 1UL << 7,
            RequiredRead = 1UL << 8,
            Both = 1UL << 9,
            Serialization = 1UL << 10,
            Local = 1UL << 11,
            Serialize = 1UL << 12,
            Information = 1UL << 13,
            ClientReadOnly = 1UL << 14,
            CatastrophicSession = 1UL << 15,
            Determinist = 1UL << 16,
            CleanRead = 1UL << 17,
            Input = 1UL << 18,
            HandleWithoutSyncing = 1UL << 19,
            AllPlayers = 1UL << 20,
            Write = 1UL << 21,
            Optional = 1UL << 22,
            Repercussion = 1UL << 23,
            Client = 1UL << 24,
            Gateway = 1UL << 25,
            ServerAndClientToServer = 1UL << 26,
            ServerReadWrite = 1UL << 27,
            OnlyDistributed = 1UL << 28,
            Default = 1UL << 29,
            ServerToAllPlayers = 1UL << 30,
            Required = 1UL << 31,
            DataBase = 1UL << 32,
            ServerOnly = 1UL << 33,
            Output = 1UL << 34,
            Manual = 1UL << 35,
            Appendix = 1UL << 36,
            Return = 1UL << 37,
            Player = 1UL << 38,
            Persistent = 1UL << 39,
            KnowledgePublic = 1UL << 40,
            Execute = 1UL << 41,
            UpdateAndHandle = 1UL << 42,
            Hidden = 1UL << 43,
            ClientReadWrite = 1UL << 44,
            Update = 1UL << 45,
            ServerOpponentOnly = 1UL << 46,
            MandatoryRepercussion = 1UL << 47,
            InputOutput = 1UL << 48,
            HostHasControl = 1UL << 49,
            Handle = 1UL << 50,
            Custom = 1UL << 51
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
            // The cast to long keeps the unsigned value's bit pattern. On a little-endian host,
            // HostToNetworkOrder plus BinaryWriter put the bytes out big-endian, so Serial 1
            // becomes 00 00 00 00 00 00 00 01.
            writer.Write(IPAddress.HostToNetworkOrder((long)this.Serial));
            writer.Write(IPAddress.HostToNetworkOrder((long)this.TicketNumber));
        }

        /// <summary>
        /// Reverses Pack: the same two fields, in the same order, with the same byte swap.
        /// </summary>
        public virtual void Unpack(BinaryReader reader)
        {
            this.Serial = (ulong)IPAddress.NetworkToHostOrder(reader.ReadInt64());
            this.TicketNumber = (ulong)IPAddress.NetworkToHostOrder(reader.ReadInt64());
        }

        #endregion

        #region Override Methods
        public override string ToString()
        {
            // A ticket number of zero is left out of the text.
            if (this.TicketNumber != 0)
            {
                // X8 pads to at least eight hex digits, so Serial 255 prints as 000000FF; larger
                // values print in full.
                return string.Format("[Order] {0}::{1}#{2:X8}, Ticket: {3:X8}", this.GetType().ToString(), this.Path, this.Serial, this.TicketNumber);
            }

            return string.Format("[Order] {0}::{1}#{2:X8}", this.GetType().ToString(), this.Path, this.Serial);
        }
        #endregion
    }
}
