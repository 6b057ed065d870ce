/*
 * Exception thrown by Runtime when its configuration is null or empty or names a missing module;
 * its three constructors forward to the matching Exception constructors.
 */
using System;

namespace Cyrotor.Unity.Runtime
{
    public class RuntimeException : Exception
    {
        #region Constructors

        public RuntimeException()
		{ }

		public RuntimeException(string message)
			: base(message)
		{ }

		public RuntimeException(string message, System.Exception innerException)
			: base(message, innerException)
		{ }

        #endregion Constructors
    }
} // namespace Cyrotor.Unity.Runtime
