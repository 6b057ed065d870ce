/*
 * Runtime plugin that registers AI assemblies with the IAILoaderService from Services, passing its
 * Configuration value with each path. Each configured path is resolved against the module
 * directory and treated as a single file, a directory whose *.dll files are registered in sorted
 * order, or a directory plus file pattern. The first file the loader rejects throws
 * RuntimePluginLoadException and stops the remaining paths. ModifiesGameplay is always true.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime.Plugins
{
    public class AIPlugin : RuntimePlugin
    {
		// State

		#region XmlSerialized

		[XmlAttribute("Configuration")]
		[System.ComponentModel.DefaultValue(Configuration.Release)]
		public Configuration Configuration { get; set; }

		/// <summary>
		/// Each path is a repeated AssemblyPath element directly under the plugin element, with no
		/// wrapping array element.
		/// </summary>
		[XmlElement("AssemblyPath")]
		public string[] AssembliesPaths { get; set; }

		#endregion XmlSerialized

		// Properties

		#region IRuntimePlugin Members

		[XmlIgnore]
		public override bool ModifiesGameplay { get { return true; } }

		#endregion IRuntimePlugin Members

		// Operations

		/// <remarks>Loads the plugin from file.</remarks>
		public override void LoadPlugin(RuntimeModule runtimeModule)
        {
			Diagnostics.Log("Loading plugin files for AI ...");

			IAILoaderService aiLoader = Services.GetService<IAILoaderService>();
			for (int iAssemblyPath = 0; iAssemblyPath < this.AssembliesPaths.Length; ++iAssemblyPath)
			{
				// The framework full path is kept only when the module has no directory; otherwise
				// the raw entry is combined with the module directory.
				string path = Cyrotor.Unity.Framework.Path.GetFullPath(this.AssembliesPaths[iAssemblyPath]);
				if (string.IsNullOrEmpty(runtimeModule.DirectoryName) == false)
				{
					path = System.IO.Path.Combine(runtimeModule.DirectoryName, this.AssembliesPaths[iAssemblyPath]);
				}

				if (System.IO.File.Exists(path))
				{
					if (!aiLoader.RegisterAIAssemblyPath(this.Configuration, path))
					{
						throw new RuntimePluginLoadException(string.Format("The AI plugin has failed to load the file '{0}'.", path));
					}
				}
				else if (System.IO.Directory.Exists(path))
				{
					string[] files = System.IO.Directory.GetFiles(path, "*.dll");
					// Sorting gives a stable registration order regardless of how the file system
					// lists entries.
					Array.Sort(files);
					for (int iFile = 0; iFile < files.Length; ++iFile)
					{
						if (!aiLoader.RegisterAIAssemblyPath(this.Configuration, files[iFile]))
						{
							throw new RuntimePluginLoadException(string.Format("The AI plugin has failed to load the file '{0}'.", files[iFile]));
						}
					}
				}
				else
				{
					string directory = System.IO.Path.GetDirectoryName(path);
					string pattern = System.IO.Path.GetFileName(path);
					if (System.IO.Directory.Exists(directory))
					{
						string[] files = System.IO.Directory.GetFiles(directory, pattern);
						Array.Sort(files);
						for (int iFile = 0; iFile < files.Length; ++iFile)
						{
							if (!aiLoader.RegisterAIAssemblyPath(this.Configuration, files[iFile]))
							{
								throw new RuntimePluginLoadException(string.Format("The AI plugin has failed to load the file '{0}'.", files[iFile]));
							}
						}
					}
				}
			}
        }
    }
} // namespace Cyrotor.Unity.Runtime.Plugins
