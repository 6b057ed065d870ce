namespace Cyrotor.Unity.Runtime
{
    using System;
    using System.Collections;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The loaded runtime: its modules, its state machine, and the changes it goes through.
    /// </summary>
    public interface IRuntimeService : IService
    {
        event EventHandler<RuntimeChangeEventArgs> RuntimeChange;

        event EventHandler<RuntimeModuleDatabaseUpdateEventArgs> RuntimeModuleDatabaseUpdate;

        Runtime Runtime { get; }

        StaticString VanillaModuleName { get; }

        string GetModConfigurationUrl(RuntimeModuleConfiguration[] configuration);

        RuntimeModuleConfiguration[] ParseModConfigurationUrl(string url);

        IEnumerator ReloadDatabase(Type dataType);

        void ReloadRuntime(RuntimeModuleConfiguration[] configuration);
    }
}
