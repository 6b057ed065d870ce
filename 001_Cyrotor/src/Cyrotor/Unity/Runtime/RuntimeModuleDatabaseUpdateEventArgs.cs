/*
 * Event data holding a RuntimeModuleDatabaseUpdateAction and the RuntimeModule it applies to, both
 * set once in the constructor.
 */
namespace Cyrotor.Unity.Runtime
{
    using System;

    public class RuntimeModuleDatabaseUpdateEventArgs : EventArgs
    {
        public RuntimeModuleDatabaseUpdateEventArgs(RuntimeModuleDatabaseUpdateAction action, RuntimeModule runtimeModule)
        {
            this.Action = action;
            this.RuntimeModule = runtimeModule;
        }

        public RuntimeModuleDatabaseUpdateAction Action { get; private set; }

        public RuntimeModule RuntimeModule { get; private set; }
    }
}
