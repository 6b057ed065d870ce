/*
 * Runtime plugin that loads data files into Databases for one data type named by an XML attribute.
 * Setting that attribute resolves the name into DataType and, on failure, logs an error plus a
 * hint for each loaded assembly defining a type of that name. LoadPlugin rejects an unresolved
 * type, then resolves each FilePath as a file, sorted directory contents or directory plus
 * pattern, passing Overrides and ExtraTypes to every load and throwing on the first failure. After
 * all files succeed it clears Datatable.XmlSerialization. ModifiesGameplay is false only for a
 * fixed list of type names.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Runtime.Plugins
{
	public class DatabasePlugin : RuntimePlugin
	{
		#region XmlSerializable

		// State

		[XmlIgnore]
		public Type DataType { get; private set; }

		/// <summary>
		/// Serialized as an ExtraTypes element wrapping one ExtraType element per entry; passed
		/// unchanged to every database load.
		/// </summary>
		[XmlArray("ExtraTypes")]
		[XmlArrayItem("ExtraType", typeof(XmlExtraType))]
		public XmlExtraType[] ExtraTypes { get; set; }


		/// <summary>
		/// Repeated FilePath elements with no wrapper; each may be a file, a directory or a path
		/// ending in a search pattern.
		/// </summary>
		[XmlElement("FilePath")]
		public string[] FilePaths { get; set; }

		[XmlArray("Overrides")]
		[XmlArrayItem("Override", typeof(XmlAttributeOverride))]
		public XmlAttributeOverride[] Overrides { get; set; }

		[XmlAttribute("DataType")]
		public string XmlSerializableDataType
		{
			get
			{
				// An unresolved type reads back as an empty string, which LoadPlugin's first check
				// rejects.
				if (this.DataType == null)
					return string.Empty;

				// The assembly-qualified name lets the type resolve again from any assembly.
				return this.DataType.AssemblyQualifiedName;
			}

			set
			{
				// Exceptions from resolution, such as a null value, are swallowed and DataType
				// keeps its previous value.
				try
				{
					// Type.GetType finds a name without assembly only in the calling assembly or
					// mscorlib; on failure DataType stays null, and the loop below only logs
					// hints, never assigning the found type.
					this.DataType = Type.GetType(value);
					if (this.DataType == null)
					{
						Diagnostics.LogError("Data type '{0}' could not be resolved.", value);

						foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
						{
							var type = assembly.GetType(value);
							if (type != null)
							{
								Diagnostics.LogError("Data type '{0}' could not be resolved. However a matching data type was found in another assembly, try using the assembly qualified name: {1}.", value, type.AssemblyQualifiedName);
							}
						}
					}
				}
				catch
				{ }
			}
		}

		#endregion XmlSerializable

		[XmlIgnore]
		public override bool ModifiesGameplay
		{
			get
			{
				// ToString gives the namespace-qualified name, so entries without a namespace
				// match only types in the global namespace. Any type not in the list counts as
				// modifying gameplay.
				string dataTypeName = this.DataType.ToString();
				if (dataTypeName != "Cyrotor.Unity.Gui.GuiWindowsStackDefinition" &&
					dataTypeName != "Cyrotor.Unity.Gui.GuiTooltipDescription" &&
					dataTypeName != "Cyrotor.Unity.Gui.GuiElement" &&
					dataTypeName != "AllianceGuiElement" &&
					dataTypeName != "GuiSorter" &&
					dataTypeName != "GuiResourcePropertySet" &&
					dataTypeName != "GuiPlanetTypeBaseStats" &&
					dataTypeName != "GuiPlanetStatsModifier" &&
					dataTypeName != "EncounterPlayTrajectoryDefinitionCollection" &&
					dataTypeName != "GuiHighlightDefinition" &&
					dataTypeName != "PanelFeatureModuleEffectsDefinition" &&
					dataTypeName != "GuiCursor" &&
					dataTypeName != "MouseCursorRule" &&
					dataTypeName != "Cyrotor.Unity.View.Mapping.Xml.XmlMapping" &&
					dataTypeName != "Palette" &&
					dataTypeName != "PanelFeatureModuleEffectsDefinition" &&
					dataTypeName != "RemappingDefinition" &&
					dataTypeName != "PlanetRemappingDefinition" &&
					dataTypeName != "FleetNameMappingDefinition")
				{
					return true;
				}

				return false;
			}
		}

		// Operations

		/// <remarks>Loads the plugin from file.</remarks>
		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			// Covers both a missing attribute and a name that failed to resolve, since the getter
			// returns empty for a null DataType.
			if (string.IsNullOrEmpty(this.XmlSerializableDataType))
				throw new RuntimePluginLoadException("Data type is either null or empty.");

			if (this.DataType == null)
				throw new RuntimePluginLoadException("Type is null for data type '" + this.XmlSerializableDataType + "'.");

			Diagnostics.Log("Loading plugin files for database of type '{0}'...", this.DataType.ToString());

			for (int iFilePath = 0; iFilePath < this.FilePaths.Length; ++iFilePath)
			{

				string path = Cyrotor.Unity.Framework.Path.GetFullPath(this.FilePaths[iFilePath]);
				if (!string.IsNullOrEmpty(runtimeModule.DirectoryName))
				{
					path = System.IO.Path.Combine(runtimeModule.DirectoryName, this.FilePaths[iFilePath]);
				}

				if (System.IO.File.Exists(path))
				{
					if (!Databases.LoadDatabase(this.DataType, path, this.Overrides, this.ExtraTypes))
					{
						string error = string.Format("The database of type '{0}' has failed to load the file '{1}'.", this.DataType, path);
						throw new RuntimePluginLoadException(error);
					}
				}
				else if (System.IO.Directory.Exists(path))
				{
					// Unlike AIPlugin, a directory contributes all its files regardless of
					// extension, sorted by full path.
					string[] files = System.IO.Directory.GetFiles(path);
					Array.Sort(files);
					for (int iFile = 0; iFile < files.Length; ++iFile)
					{
						if (!Databases.LoadDatabase(this.DataType, files[iFile], this.Overrides, this.ExtraTypes))
						{
							string error = string.Format("The database of type '{0}' has failed to load the file '{1}'.", this.DataType, files[iFile]);
							throw new RuntimePluginLoadException(error);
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
							if (!Databases.LoadDatabase(this.DataType, files[iFile], this.Overrides, this.ExtraTypes))
							{
								string error = string.Format("The database of type '{0}' has failed to load the file '{1}'.", this.DataType, files[iFile]);
								throw new RuntimePluginLoadException(error);
							}
						}
					}
				}
			}

			// Reached only when every file loaded; a failed load throws before this clear.
			Cyrotor.Unity.Framework.Datatable.XmlSerialization.Clear();
		}
	}
} // namespace Cyrotor.Unity.Runtime.Plugins
