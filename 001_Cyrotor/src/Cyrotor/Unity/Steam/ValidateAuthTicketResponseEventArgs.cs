/*
 * Wraps a Steamworks ValidateAuthTicketResponse message in EventArgs for delivery through a
 * standard EventHandler; the message is set only by the constructor.
 */
using System;

using Cyrotor.Interop.Steamworks;


namespace Cyrotor.Unity.Steam
{
    public class ValidateAuthTicketResponseEventArgs : EventArgs
    {
        #region Constructors

        public ValidateAuthTicketResponseEventArgs(ValidateAuthTicketResponse message)
        {
            this.Message = message;
        }

        #endregion

        #region Public properties

        public ValidateAuthTicketResponse Message { get; private set; }

        #endregion
    }
}
