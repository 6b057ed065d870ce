/*
 * Loads the localization strings for one language and answers lookups for keys that start with
 * '%'. BindServices waits for the Steam service and takes the Steam game language if Steam is
 * running, otherwise the default. It falls back to the default folder when the chosen folder is
 * missing, loads every XML file there into the shared database, and only then registers as
 * ILocalizationService. If a subclass turns on reporting, each missing key is recorded once and
 * written as indented JSON to the temp directory on quit.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using Cyrotor.Xml.Serialization;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Cyrotor.Unity.Localization
{
	public class LocalizationManager : Manager, ILocalizationService, IService
	{
		public const string MissingLocalizationKeysFileName = "MissingLocalizationKeys.json";

		private List<MissingLocalizationReportData> missingLocalizationList;

		public string LocalizationFolder = "Public/Localization";

		public string DefaultLanguage = "english";

		public string CurrentLanguage { get; private set; }

		public IDatabase<LocalizationDatatableElement> LocalizationDatabase { get; private set; }

		protected ISteamService SteamService { get; private set; }

		/// <summary>
		/// Returns false here. missingLocalizationList exists only when this is true, and every use
		/// checks this first.
		/// </summary>
		protected virtual bool MissingLocalizationReportingEnabled
		{
			get
			{
				return false;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			SetLastError(0, "Waiting for service dependencies...");
			yield return this.BindService<ISteamService>(delegate(ISteamService service)
			{
				SteamService = service;
			});
			string language = DefaultLanguage;
			if (SteamService != null && SteamService.IsSteamRunning && SteamService.SteamApps != null)
			{
				language = SteamService.SteamApps.GetCurrentGameLanguage();
				Diagnostics.Log("Current game language is '{0}'.", language);
			}
			string baseDirectory = Cyrotor.Unity.Framework.Path.GetFullPath(System.IO.Path.Combine(LocalizationFolder, language));
			// An empty language name or a missing folder starts the fallback. If the default
			// folder is also missing, or the language already was the default, an error is set and
			// the coroutine ends without registering the service.
			if (string.IsNullOrEmpty(language) || !Directory.Exists(baseDirectory))
			{
				if (language != DefaultLanguage)
				{
					Diagnostics.LogWarning("The localization database for culture '{0}' does not exist; switching to default language '{1}'...", language, DefaultLanguage);
					language = DefaultLanguage;
					baseDirectory = Cyrotor.Unity.Framework.Path.GetFullPath(System.IO.Path.Combine(LocalizationFolder, language));
					if (!Directory.Exists(baseDirectory))
					{
						SetLastError(1, "The localization database for culture '{0}' does not exist.", language);
						yield break;
					}
				}
				else
				{
					SetLastError(1, "The localization database for culture '{0}' does not exist.", language);
					yield break;
				}
			}
			CurrentLanguage = language;
			string[] files = Directory.GetFiles(baseDirectory, "*.xml");
			string[] array = files;
			foreach (string localizationFileName in array)
			{
				// Clears the database hash algorithm for each localization file and restores it
				// afterwards, so later database loads keep the earlier setting.
				System.Security.Cryptography.HashAlgorithm hashAlgorithm = Databases.HashAlgorithm;
				Databases.HashAlgorithm = null;
				Databases.LoadDatabase<LocalizationDatatableElement>(localizationFileName);
				Databases.HashAlgorithm = hashAlgorithm;
				// Yields between files so that loading is spread over several frames.
				yield return null;
			}
			LocalizationDatabase = Databases.GetDatabase<LocalizationDatatableElement>();
			if (MissingLocalizationReportingEnabled)
			{
				missingLocalizationList = new List<MissingLocalizationReportData>();
			}
			// Registered last, so callers never see the service before LocalizationDatabase is
			// set.
			Services.AddService<ILocalizationService>(this);
		}

		/// <summary>
		/// Keys that do not start with '%' are literal text and are returned as they are:
		/// Localize("Hello") returns "Hello". A '%' key with no entry, or any lookup before
		/// loading, returns the default: Localize("%Foo", "bar") gives "bar", and a null default
		/// becomes an empty string.
		/// </summary>
		public string Localize(string key, string defaultValue = null, object reportingContext = null)
		{
			if (defaultValue == null)
			{
				defaultValue = string.Empty;
			}
			if (string.IsNullOrEmpty(key))
			{
				return defaultValue;
			}
			if (key[0] != '%')
			{
				return key;
			}
			if (LocalizationDatabase == null)
			{
				return defaultValue;
			}
			LocalizationDatatableElement value;
			if (LocalizationDatabase.TryGetValue((StaticString)key, out value))
			{
				return (string)value.Value;
			}
			ReportMissingLocalization(key, reportingContext);
			return defaultValue;
		}

		/// <summary>
		/// The linear scan keeps one report per key, and the first context reported for it is kept.
		/// </summary>
		private void ReportMissingLocalization(string key, object reportingContext)
		{
			if (!MissingLocalizationReportingEnabled)
			{
				return;
			}
			int i = 0;
			for (int count = missingLocalizationList.Count; i < count; i++)
			{
				if (missingLocalizationList[i] != null && missingLocalizationList[i].LocalizationKey == key)
				{
					return;
				}
			}
			missingLocalizationList.Add(new MissingLocalizationReportData(key, reportingContext));
		}

		private void OnApplicationQuit()
		{
			if (MissingLocalizationReportingEnabled && missingLocalizationList != null && missingLocalizationList.Count > 0)
			{
				string path = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, "MissingLocalizationKeys.json");
				JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
				jsonSerializerSettings.Formatting = Formatting.Indented;
				File.WriteAllText(path, JsonConvert.SerializeObject(missingLocalizationList, jsonSerializerSettings));
			}
		}

		private class MissingLocalizationReportData
		{
			public string LocalizationKey { get; private set; }

			public string ContextDescription { get; private set; }

			public MissingLocalizationReportData(string localizationKey, object reportingContext)
			{
				LocalizationKey = localizationKey;
				if (reportingContext is string)
				{
					ContextDescription = (string)reportingContext;
				}
				else if (reportingContext is GameObject)
				{
					ContextDescription = GetContextDescription((GameObject)reportingContext);
				}
				else
				{
					// Skipping three frames drops this constructor, ReportMissingLocalization and
					// Localize, so the trace starts at the code that asked for the key.
					StackTrace stackTrace = new StackTrace(3, true);
					ContextDescription = stackTrace.ToString();
				}
			}

			private string GetContextDescription(GameObject gameObject)
			{
				if (gameObject != null)
				{
					return Cyrotor.Extensions.GameObjectExtension.GetPath(gameObject, string.Empty);
				}
				return string.Empty;
			}
		}
	}
}
