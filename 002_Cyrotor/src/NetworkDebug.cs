/*
 * Holds network debugging settings in a lazily created singleton, filled first with hard-coded
 * defaults and then from JSON files. Reload resets the defaults. If the game directory holds
 * netd.json, Reload overlays it using Json.NET's PopulateObject, then overlays each file listed
 * under its Include key, so later files win key by key. The nested LogDebugClientConfig carries
 * the remote log client settings that LogDebugClientSpawner reads.
 */
using System;
using System.IO;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine.UI;
using Cyrotor.Unity.Event;

using Newtonsoft.Json;
using UnityEngine.Events;

using Application = Cyrotor.Unity.Framework.Application;

public class NetworkDebug
{
	public class LogDebugClientConfig
	{
		/// <summary>
		/// The constructor never sets Enabled, so it stays false until a config file sets it. A
		/// Port of 0 or an empty Host also makes the settings invalid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.Enabled && !string.IsNullOrEmpty(this.Host) && this.Port > 0;
			}
		}

		[JsonProperty("Enabled")]
		public bool Enabled
		{
			get;
			private set;
		}

		[JsonProperty("Host")]
		public string Host
		{
			get;
			private set;
		}

		[JsonProperty("Port")]
		public ushort Port
		{
			get;
			private set;
		}

		[JsonProperty("Anonymous")]
		public bool Anonymous
		{
			get;
			private set;
		}

		[JsonProperty("AllowErrors")]
		public bool AllowErrors
		{
			get;
			private set;
		}

		[JsonProperty("AllowWarnings")]
		public bool AllowWarnings
		{
			get;
			private set;
		}

		[JsonProperty("AllowLogs")]
		public bool AllowLogs
		{
			get;
			private set;
		}

		[JsonProperty("StackLevel")]
		public string StackLevel
		{
			get;
			private set;
		}

		[JsonProperty("Flags")]
		public string[] Flags
		{
			get;
			private set;
		}

		public LogDebugClientConfig(string host, ushort port, bool anonymous)
		{
			this.Host = host;
			this.Port = port;
			this.Anonymous = anonymous;
		}
	}

	private static NetworkDebug instance = null;

	public static NetworkDebug Instance
	{
		get
		{
			if (NetworkDebug.instance != null)
			{
				return NetworkDebug.instance;
			}
			// Created on first access. The constructor already runs Reload, so the first caller
			// gets loaded values.
			return NetworkDebug.instance = new NetworkDebug();
		}
	}

	[JsonProperty("DumpingMethod")]
	public DumpingMethod DumpingMethod
	{
		get;
		private set;
	}

	[JsonProperty("DumpOrdersContent")]
	public bool DumpOrdersContent
	{
		get;
		private set;
	}

	[JsonProperty("InjectTestDesync")]
	public bool InjectTestDesync
	{
		get;
		private set;
	}

	[JsonProperty("OpenDesyncReport")]
	public bool OpenDesyncReport
	{
		get;
		private set;
	}

	[JsonProperty("ForceDownloadDumps")]
	public bool ForceDownloadDumps
	{
		get;
		private set;
	}

    [JsonProperty("MergeToolPath")]
	public string MergeToolPath
	{
		get;
		private set;
	}

    [JsonProperty("MergeArgsFormat")]
	public string MergeArgsFormat
	{
		get;
		private set;
	}

	[JsonProperty("LogDebugClient")]
	public LogDebugClientConfig LogDebugClient
	{
		get;
		private set;
	}
	[JsonProperty("CustomSessionName")]
	public string CustomSessionName
	{
		get;
		private set;
	}

	[JsonProperty("Include")]
	private string[] Includes
	{
		get;
		set;
	}

	private NetworkDebug()
	{
		this.Reload();
	}

	public void Reload()
	{
		this.LoadDefaultValues();
		this.LoadConfigFilesIFP();
	}

	private void LoadDefaultValues()
	{
		this.DumpingMethod = DumpingMethod.ModalForAI;
		this.DumpOrdersContent = false;
		this.InjectTestDesync = false;
		this.OpenDesyncReport = false;
		this.ForceDownloadDumps = false;
		this.MergeToolPath = string.Empty;
		this.MergeArgsFormat = string.Empty;
		this.CustomSessionName = string.Empty;
		// PopulateObject fills this existing object rather than replacing it, so a file that sets
		// only "Enabled" keeps these host and port defaults.
		this.LogDebugClient = new NetworkDebug.LogDebugClientConfig("127.0.0.1", 1000, false);
	}

	private bool LoadConfigFilesIFP()
	{
		if (!Directory.Exists(Application.GameDirectory))
		{
			return false;
		}
		// Returns false, leaving only the defaults, when the game directory or netd.json is
		// missing. Includes are read only after netd.json has loaded.
		string configFilePath = System.IO.Path.Combine(Application.GameDirectory, "netd.json");
		if (!File.Exists(configFilePath))
		{
			return false;
		}
		this.LoadConfigFile(configFilePath);
		if (this.Includes != null && this.Includes.Length > 0)
		{
			// Relative include paths are resolved against the game directory, so "extra.json"
			// becomes GameDirectory/extra.json. The loop rereads Includes on each pass, so an
			// included file that sets Include changes the rest of the list.
			for (int i = 0; i < this.Includes.Length; i++)
			{
				if (System.IO.Path.IsPathRooted(this.Includes[i]))
				{
					this.LoadConfigFile(this.Includes[i]);
				}
				else
				{
					this.LoadConfigFile(System.IO.Path.Combine(Application.GameDirectory, this.Includes[i]));
				}
			}
		}
		return true;
	}

	private bool LoadConfigFile(string path)
	{
		using (StreamReader streamReader = new StreamReader(path))
		{
			string value = streamReader.ReadToEnd();
			// An empty file returns false without changing any setting. A path that does not exist
			// makes StreamReader throw.
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			JsonConvert.PopulateObject(value, this);
		}
		return true;
	}
}
