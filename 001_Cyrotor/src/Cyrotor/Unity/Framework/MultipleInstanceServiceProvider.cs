/*
 * Forwards per-context graphics service lookups, additions and removals to
 * Cyrotor.Unity.Graphics.Services, keeping these entry points compiling while the Obsolete
 * attributes steer callers to the static methods there.
 */
using System;

namespace Cyrotor.Unity.Framework
{
    /// Obsolete: Use instead the static class methods
    /// Cyrotor.Unity.Graphics.Services.GetService
    /// Cyrotor.Unity.Graphics.Services.AddService
    /// Cyrotor.Unity.Graphics.Services.RemoveService

    public static class MultipleInstanceServiceProvider
    {
        [Obsolete("Use Cyrotor.Unity.Graphics.Services.GetService instead")]
        public static T GetService<T>(int context) where T : class, Cyrotor.Unity.Graphics.IGraphicsService
        {
            // The integer context is passed through unchanged to select among the registered
            // instances.
            return Cyrotor.Unity.Graphics.Services.GetService<T>(context);
        }

        [Obsolete("Use Cyrotor.Unity.Graphics.Services.AddService instead")]
        public static void AddService<T>(int context, T service) where T : class, Cyrotor.Unity.Graphics.IGraphicsService
        {
            Cyrotor.Unity.Graphics.Services.AddService<T>(context, service);
        }

        [Obsolete("Use Cyrotor.Unity.Graphics.Services.RemoveService instead")]
        public static void RemoveService<T>(int context) where T : class, Cyrotor.Unity.Graphics.IGraphicsService
        {
            Cyrotor.Unity.Graphics.Services.RemoveService<T>(context);
        }
    }
}
