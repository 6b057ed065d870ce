/*
 * Runtime plugin that imports registry files into the static Runtime.Registry, which Runtime.Load
 * clears before modules load. Paths resolve as a file, every file of a directory in sorted order,
 * or a directory plus file pattern; a missing target is skipped. Null or empty FilePaths do
 * nothing, and ModifiesGameplay is always true.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Runtime.Plugins
{
	public class RegistryPlugin : RuntimePlugin
	{
		#region XmlSerialized

		[XmlElement("FilePath")]
		public string[] FilePaths { get; set; }

		#endregion XmlSerialized

		[XmlIgnore]
		public override bool ModifiesGameplay { get { return true; } }

		// Operations

		/// <remarks>Loads the plugin from file.</remarks>
		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			if (this.FilePaths == null || this.FilePaths.Length == 0)
				return;

			Diagnostics.Log("Loading runtime registry files...");

			for (int iFilePath = 0; iFilePath < this.FilePaths.Length; ++iFilePath)
			{
				// The framework full path is used only when the module has no directory; otherwise
				// the entry is combined with the module directory.
				string path = Cyrotor.Unity.Framework.Path.GetFullPath(this.FilePaths[iFilePath]);
				if (!string.IsNullOrEmpty(runtimeModule.DirectoryName))
				{
					path = System.IO.Path.Combine(runtimeModule.DirectoryName, this.FilePaths[iFilePath]);
				}

				if (System.IO.File.Exists(path))
				{
					Runtime.Registry.Import(path);
				}
				else if (System.IO.Directory.Exists(path))
				{
					string[] files = System.IO.Directory.GetFiles(path);
					// Sorting by full path gives a stable import order regardless of how the file
					// system lists entries.
					Array.Sort(files);
					for (int iFile = 0; iFile < files.Length; ++iFile)
					{
						Runtime.Registry.Import(files[iFile]);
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
							Runtime.Registry.Import(files[iFile]);
						}
					}
				}
			}
		}
	}
} // namespace Cyrotor.Unity.Runtime.Plugins
