/*
 * Exception for failures while loading a runtime plugin; both constructors pass the message, and
 * optionally an inner exception, to RuntimeException.
 */
namespace Cyrotor.Unity.Runtime.Plugins
{
    using System;

    public class RuntimePluginLoadException : RuntimeException
    {
        public RuntimePluginLoadException(string message)
            : base(message)
        {
        }

        public RuntimePluginLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
