using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Generator
{
	/// <summary>
	/// A named setting of the generation, held as text and read as the type its user asks for.
	/// </summary>
	public class ConfigurationParameter
	{
		public string Name { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// The value read as T; a value that does not read as T gives defaultValue.
		/// </summary>
		public T GetValue<T>(T defaultValue = default(T))
		{
			try
			{
				return (T)Convert.ChangeType(this.Value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException || exception is ArgumentNullException)
			{
				return defaultValue;
			}
		}
	}

	/// <summary>
	/// What a galaxy is generated from: its settings, the factions, the empires to place and the
	/// weight tables the tasks draw from.
	/// </summary>
	public class ConfigurationData
	{
		public ConfigurationData()
		{
			this.Parameters = new Dictionary<string, ConfigurationParameter>();
			this.Factions = new Dictionary<string, FactionData>();
			this.Empires = new Dictionary<int, EmpireData>();
			this.WeightTables = new Dictionary<string, WeightTable>();
		}

		public Dictionary<string, ConfigurationParameter> Parameters { get; private set; }

		public Dictionary<string, FactionData> Factions { get; private set; }

		/// <summary>
		/// Keyed by empire Id.
		/// </summary>
		public Dictionary<int, EmpireData> Empires { get; private set; }

		public Dictionary<string, WeightTable> WeightTables { get; private set; }

		/// <summary>
		/// Empires that draw their faction draw each faction once until all have been drawn.
		/// </summary>
		public bool UniqueRandom { get; set; }

		/// <summary>
		/// The named parameter read as T, or defaultValue when there is none.
		/// </summary>
		public T GetParameterValue<T>(string name, T defaultValue = default(T))
		{
			ConfigurationParameter parameter;
			if (name != null && this.Parameters.TryGetValue(name, out parameter))
			{
				return parameter.GetValue<T>(defaultValue);
			}

			return defaultValue;
		}
	}

	/// <summary>
	/// Holds the configuration of the generation; whoever starts a generation sets Data.
	/// </summary>
	[DisallowMultipleComponent]
	public class ConfigurationManager : MonoBehaviour
	{
		/// <summary>
		/// The number of connected star systems the galaxy is to hold.
		/// </summary>
		public static readonly string NodeQuantityParameterName = "NodeQuantity";

		/// <summary>
		/// The number of systems placed apart from the lanes.
		/// </summary>
		public static readonly string IsolatedNodeQuantityParameterName = "IsolatedNodeQuantity";

		public ConfigurationData Data;

		public int EvaluateOverallNodeQuantity(bool includeIsolatedNodes)
		{
			int quantity = this.Data.GetParameterValue<int>(NodeQuantityParameterName);
			if (includeIsolatedNodes)
			{
				quantity += this.Data.GetParameterValue<int>(IsolatedNodeQuantityParameterName);
			}

			return quantity;
		}
	}
}
