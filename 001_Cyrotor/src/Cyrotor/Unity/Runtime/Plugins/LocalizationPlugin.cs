/*
 * Runtime plugin that loads localization XML files for the current language of
 * ILocalizationService. For each configured directory under the module directory it uses the
 * subfolder named after the current language, else the DefaultLanguage subfolder with a warning,
 * or skips the directory with an error when neither exists. Each *.xml file loads as
 * LocalizationDatatableElement data with Databases.HashAlgorithm set to null, restored afterwards.
 * ModifiesGameplay is always false.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

namespace Cyrotor.Unity.Runtime.Plugins
{
	public class LocalizationPlugin : RuntimePlugin
	{
		#region XmlSerialized

		// State

		[XmlElement("Directory")]
		public string[] Directories { get; set; }

		#endregion XmlSerialized

		/// <summary>
		/// Applies when the XML has no DefaultLanguage attribute.
		/// </summary>
		public LocalizationPlugin()
		{
			this.DefaultLanguage = "english";
		}

		[XmlIgnore]
		public StaticString DefaultLanguage { get; private set; }

		/// <summary>
		/// DefaultValue only tells XmlSerializer to omit the attribute when it equals "english";
		/// the constructor supplies the actual value.
		/// </summary>
		[System.ComponentModel.DefaultValue("english")]
		[XmlAttribute("DefaultLanguage")]
		public string XmlSerializableDefaultLanguage
		{
			get
			{
				return this.DefaultLanguage;
			}

			set
			{
				this.DefaultLanguage = value;
			}
		}

		#region IRuntimePlugin Members

		[XmlIgnore]
		public override bool ModifiesGameplay { get { return false; } }

		#endregion IRuntimePlugin Members

		// Operations

		/// <remarks>Loads the plugin from file.</remarks>
		public override void LoadPlugin(RuntimeModule runtimeModule)
		{
			// Nothing configured: no service lookup and no log.
			if (this.Directories == null || this.Directories.Length == 0)
				return;

			ILocalizationService localizationService = Services.GetService<ILocalizationService>();
			if (localizationService != null)
			{
				// Without a current language no folder can be picked, so nothing loads.
				if (string.IsNullOrEmpty(localizationService.CurrentLanguage))
					return;

				Diagnostics.Log("Loading localization files for runtime module '{0}'...", runtimeModule.Name);

				for (int iDirectoryPath = 0; iDirectoryPath < this.Directories.Length; ++iDirectoryPath)
				{
					// Unlike the other plugins, the entry is always combined with the module
					// directory, with no framework full-path step.
					string localizationDirectory = System.IO.Path.Combine(runtimeModule.DirectoryName, this.Directories[iDirectoryPath]);

					if (System.IO.Directory.Exists(localizationDirectory))
					{
						string languageDirectory = System.IO.Path.Combine(localizationDirectory, localizationService.CurrentLanguage);
						if (!System.IO.Directory.Exists(languageDirectory))
						{
							languageDirectory = System.IO.Path.Combine(localizationDirectory, (string)this.DefaultLanguage);
							if (System.IO.Directory.Exists(languageDirectory))
							{
								Diagnostics.LogWarning("Localization files for runtime module '{0}' do not support language '{1}'. Fallback is '{2}'", runtimeModule.Name, localizationService.CurrentLanguage, this.DefaultLanguage);
							}
							else
							{
								Diagnostics.LogError("Localization files for runtime module '{0}' do not support language '{1}' or fallback '{2}'", runtimeModule.Name, localizationService.CurrentLanguage, this.DefaultLanguage);

								continue;
							}
						}

						// Only top-level *.xml files of the chosen language folder are read.
						string[] files = System.IO.Directory.GetFiles(languageDirectory, "*.xml");

						foreach (string file in files)
						{
							var hashAlgorithm = Databases.HashAlgorithm;

							Databases.HashAlgorithm = null;

							// A file that fails to load is ignored; since the catch swallows the
							// error, the saved hash algorithm is restored after every file.
							try
							{
								Databases.LoadDatabase<LocalizationDatatableElement>(file);
							}
							catch
							{

							}

							Databases.HashAlgorithm = hashAlgorithm;
						}
					}
				}
			}
		}
	}
} // namespace Cyrotor.Unity.Runtime.Plugins
