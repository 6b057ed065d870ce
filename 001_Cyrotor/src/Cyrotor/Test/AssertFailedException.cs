using System;

namespace Cyrotor.Test
{
    /// <summary>
    /// Represents the exception thrown to fail an assert.
    /// </summary>
    public class AssertFailedException : Exception
    {
        /// <summary>
        /// AssertMessage holds the same text as Message. ToString prints only that text, without
        /// the type's stack trace.
        /// </summary>
        public AssertFailedException(string assertMessage)
            : base(assertMessage)
        {
            this.AssertMessage = assertMessage;
        }

        #region Properties

        /// <summary>
        /// Gets the message passed to the failed assert by the code which represents an AssertFailedException.
        /// </summary>
        /// <value>The assert message.</value>
        public string AssertMessage { get; private set; }
        #endregion
        /// <summary>
        /// Creates and returns a string representation of the current <code>AssertFailedException</code>.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Cyrotor.Test.AssertFailedException thrown with message: {0}", this.AssertMessage);
        }
    }
}
