/*
 * Creates one EmpireItem for each empire in the configuration data. An empire that names a known
 * faction keeps it; the rest draw a faction from a weighted random selector seeded by the
 * Context's Randomizer. Each item is tagged with its faction and traits, put in the object's Bag,
 * parented under the galaxy and registered in the Context. Configuration and Context must be ready
 * before Execute runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Generator.Items;
using UnityEngine;

namespace Generator
{
	[XmlType("Empire")]
	public class EmpireData
	{
		[XmlAttribute("Id")]
		public int Id { get; set; }
		[XmlAttribute("FactionName")]
		public string FactionName { get; set; }

		[XmlIgnore]
		public FactionData Faction { get; set; }
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(Context))]
	public class EmpiresManager: MonoBehaviour
	{
		/// <summary>
		/// When null, every configured faction gets weight 1. Otherwise it names an entry in
		/// configData.WeightTables.
		/// </summary>
		public string FactionWeightTableName = null;

		public Transform EmpiresTransform { get { return GetComponent<Context>().Galaxy != null ? GetComponent<Context>().Galaxy.transform : null; } }

		public void Execute()
		{
			if (gameObject.GetComponent<Bag>() == null)
			{
				gameObject.AddComponent<Bag>();
			}
			Bag bag = this.GetComponent<Bag>();
			DebugTrace.Assert(gameObject.GetComponent<ConfigurationManager>() != null);
			ConfigurationData configData = this.GetComponent<ConfigurationManager>().Data;
			DebugTrace.Assert(configData != null);

			CoreUtils.WeightedRandomSelector selector = new CoreUtils.WeightedRandomSelector();
			selector.Random = this.GetComponent<Context>().Random;
			selector.Weights = new List<float>();

			List<string> factionNames = new List<string>();
			if (factionNames.Count == 0)
			{
				if (FactionWeightTableName == null)
				{
					// Search within existing factions
					factionNames.AddRange(configData.Factions.Keys);
					factionNames.ForEach(n => selector.Weights.Add(1f));
				}
				else if (configData.WeightTables.ContainsKey(FactionWeightTableName))
				{
					factionNames.Clear();
					selector.Weights.Clear();
					// Entry tags that are not known factions are logged and skipped. This keeps
					// factionNames and selector.Weights the same length and order.
					configData.WeightTables[FactionWeightTableName].Entries.ForEach(e =>
					{
						if (configData.Factions.ContainsKey(e.Tag))
						{
							selector.Weights.Add(e.Weight);
							factionNames.Add(e.Tag);
						}
						else
						{
							DebugTrace.Log(string.Format("[Warning] faction {0} is not an existing faction", e.Tag));
						}
					});
				}
			}

			DebugTrace.Assert(factionNames.Count > 0 && selector.Weights.Count > 0);
			DebugTrace.Log(string.Format("EmpiresManager : {0} factions and {1} weights", factionNames.Count, selector.Weights.Count));
			for (int j = 0; j < factionNames.Count; ++j)
			{
				DebugTrace.Log(string.Format("{0} : {1}", factionNames[j], selector.Weights[j]));
			}
			// Snapshot of the full weights, restored when the candidate list runs out.
			List<float> factionWeights = new List<float>(selector.Weights);

			int createdEmpiresCount = 0;
			int nonRandomEmpiresCount = 0;
			List<string> candidateFactionNames = new List<string>(factionNames);
			foreach (var empireData in configData.Empires.Values)
			{
				// Empires already naming a known faction use that named faction and draw
				// nothing from the selector.
				if (empireData.FactionName != null && configData.Factions.ContainsKey(empireData.FactionName))
				{
					CreateEmpireItem(bag, empireData, configData.Factions[empireData.FactionName]);
					createdEmpiresCount++;
					nonRandomEmpiresCount++;
				}
				else
				{
					// The index is used in candidateFactionNames, so Weights must stay parallel to
					// that list.
					int factionIndex = selector.GetRandomIndex();
					string factionName = candidateFactionNames[factionIndex];
					// In the unique random case : remove this faction (we don't want twice or more the same) from candidates
					if (configData.UniqueRandom && candidateFactionNames.Count > 0)
					{
						candidateFactionNames.RemoveAt(factionIndex);
						selector.Weights.RemoveAt(factionIndex);
					}

					// Fill backup when all candidates are used (most likely when unique random to true)
					// This won't happen unless number of factions is inferior to planets or drone number is inferior to planets
					if (candidateFactionNames.Count == 0)
					{
						candidateFactionNames = new List<string>(factionNames);
						selector.Weights.Clear();
						selector.Weights.AddRange(factionWeights);
					}

					// Clones its faction
					CreateEmpireItem(bag, empireData, configData.Factions[factionName]);
					createdEmpiresCount++;
				}
			}
			DebugTrace.Log(string.Format("Created {0} empires", createdEmpiresCount));

			// Delete unexisting empires
			if (configData.Empires.Values.Count > createdEmpiresCount)
			{
				// Find instancied empire items
				List<EmpireItem> instancedEmpireItems = new List<EmpireItem>(GetComponent<Context>().GetItems<EmpireItem>());
				List<int> toDelete = new List<int>();
				// Iterate configData empires 
				foreach (EmpireData eData in configData.Empires.Values)
				{
					if (!instancedEmpireItems.Exists(e => e.Empire == eData))
					{
						toDelete.Add(eData.Id);
					}
				}
				// Delete them from config
				toDelete.ForEach(d => configData.Empires.Remove(d));

			}
		}

		/// <summary>
		/// Each item gets a new GUID from the Context and an EmpireId score equal to the config Id.
		/// Minor factions also get a difficulty tag.
		/// </summary>
		protected void CreateEmpireItem(Bag bag, EmpireData empire, FactionData faction)
		{
			GameObject empireGO = new GameObject();
			empireGO.name = "Empire" + empire.Id;
			empireGO.AddComponent<EmpireItem>();
			EmpireItem empireItem = empireGO.GetComponent<EmpireItem>();
			empireItem.Id = GetComponent<Context>().GetGUID;
			empireItem.Empire = empire;
			// This writes into the shared EmpireData, replacing its FactionName with the faction's
			// own name.
			empireItem.Empire.Faction = faction;
			empireItem.Empire.FactionName = faction.Name;
			empireItem.tags.Add(faction.Name);
			DebugTrace.Log(string.Format("Creating empire : {0}({1})", empire.FactionName, empire.Id));
			foreach (string factionTag in faction.Traits)
			{
				empireItem.tags.Add(factionTag);
			}

			empireItem.SetScore("EmpireId", empire.Id);
			if (empireItem.Empire.Faction.Traits.Contains(Tags.IsMinorFaction))
			{
				AssignMinorFactionDifficultyLevel(empireItem);
			}


			bag.Contents.Add(empireItem);

			// Setup hierarchy
			if (EmpiresTransform != null)
				empireGO.transform.SetParent(EmpiresTransform);
			else
				empireGO.transform.SetParent(transform);

			GetComponent<Context>().Add(empireItem);
		}

		/// <summary>
		/// Parameters are checked in the order Easy, Normal, Hard, and the first above 0.5 wins. If
		/// none is set, no tag is added.
		/// </summary>
		protected void AssignMinorFactionDifficultyLevel(EmpireItem eItem)
		{
            if (GetComponent<ConfigurationManager>().Data.GetParameterValue<float>("MinorDifficultyEasy", 0f) > 0.5)
			{
				eItem.SetTag("MinorDifficultyEasy");
			}
            else if (GetComponent<ConfigurationManager>().Data.GetParameterValue<float>("MinorDifficultyNormal", 0f) > 0.5)
			{
				eItem.SetTag("MinorDifficultyNormal");
			}
            else if (GetComponent<ConfigurationManager>().Data.GetParameterValue<float>("MinorDifficultyHard", 0f) > 0.5)
			{
				eItem.SetTag("MinorDifficultyHard");
			}
		}
	}
}
