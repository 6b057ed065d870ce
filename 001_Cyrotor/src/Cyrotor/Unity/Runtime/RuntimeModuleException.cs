/*
 * Base exception for runtime module errors, deriving from RuntimeException, with a message-only
 * constructor and one that also takes an inner exception.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleException : RuntimeException
    {
        public RuntimeModuleException(string message)
            : base(message)
        {
        }

        public RuntimeModuleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
