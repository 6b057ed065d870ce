/*
 * Exception for failures while loading a runtime module; because it derives from
 * RuntimeModuleException, one handler for that type catches it too.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleLoadException : RuntimeModuleException
    {
        public RuntimeModuleLoadException(string message)
            : base(message)
        {
        }

        public RuntimeModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
