// Stand-in for the AI module's loader (namespace Cyrotor.AI.Loader): finds the modules of the AI plug-in
// assemblies. Isolated application domains do not exist on this runtime, so a Domain cannot be made and
// the game loads the modules into its own (its fallback).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;

namespace Cyrotor.AI.Loader
{
    public class Domain
    {
        public Domain(string name, IPermission[] permissions)
        {
            throw new PlatformNotSupportedException("Isolated application domains are not supported on this runtime; AI '" + name + "' is loaded in the game's domain.");
        }

        public T[] LoadAssemblies<T>(string[] assembliesPaths) where T : class
        {
            throw new PlatformNotSupportedException("Isolated application domains are not supported on this runtime.");
        }

        public void Unload()
        {
        }
    }

    public static class Helpers
    {
        /// <summary>
        /// One instance of every public, concrete T with a default constructor in the assemblies at
        /// the given paths, in the order of the paths.
        /// </summary>
        public static T[] LoadAssemblies<T>(string[] assembliesPaths) where T : class
        {
            List<T> instances = new List<T>();
            for (int index = 0; index < assembliesPaths.Length; index++)
            {
                Assembly assembly = Assembly.LoadFrom(assembliesPaths[index]);
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        instances.Add((T)Activator.CreateInstance(type));
                    }
                }
            }

            return instances.ToArray();
        }
    }
}
