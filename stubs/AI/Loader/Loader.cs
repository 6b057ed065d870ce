// Stand-in for the AI module's loader (namespace Cyrotor.AI.Loader): finds the modules of the AI plug-in
// assemblies. Isolated application domains do not exist on this runtime: a Domain loads the modules into
// the game's own domain, with no sandbox, and they stay loaded when it is unloaded.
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
            this.Name = name;
        }

        public string Name { get; private set; }

        public T[] LoadAssemblies<T>(string[] assembliesPaths) where T : class
        {
            return Helpers.LoadAssemblies<T>(assembliesPaths);
        }

        public void Unload()
        {
        }
    }

    public static class Helpers
    {
        /// <summary>
        /// One instance of every public, concrete T with a default constructor in the assemblies at
        /// the given paths, in the order of the paths. An assembly already loaded under the same name
        /// is taken as it is, so the game and the modules share one copy of the contract types.
        /// </summary>
        public static T[] LoadAssemblies<T>(string[] assembliesPaths) where T : class
        {
            List<T> instances = new List<T>();
            for (int index = 0; index < assembliesPaths.Length; index++)
            {
                string name = AssemblyName.GetAssemblyName(assembliesPaths[index]).Name;
                Assembly assembly = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), loaded => loaded.GetName().Name == name) ?? Assembly.LoadFrom(assembliesPaths[index]);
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
