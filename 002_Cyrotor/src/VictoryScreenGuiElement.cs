/*
 * XML-deserialized window element whose GameStatistics property turns the serialized statistic
 * names into GameStatisticDefinition entries from the database on first use and caches the result.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class VictoryScreenGuiElement : WindowGuiElement
{
	private GameStatisticDefinition[] gameStatisticsDefinitions;

	[System.Xml.Serialization.XmlIgnore]
	public GameStatisticDefinition[] GameStatistics
	{
		get
		{
			// While the database is unavailable, this returns null and retries on the next read;
			// once built, the array is kept even if the database changes later.
			if (this.gameStatisticsDefinitions == null)
			{
				IDatabase<GameStatisticDefinition> database = Databases.GetDatabase<GameStatisticDefinition>(false);
				if (database != null)
				{
					List<GameStatisticDefinition> statisticDefinitions = new List<GameStatisticDefinition>();
					for (int i = 0; i < this.XmlSerializableGameStatisticsDefinition.Length; i++)
					{
						GameStatisticDefinition item;
						// Unknown names are skipped with a warning, so the result can be shorter
						// than the name list.
						if (database.TryGetValue((StaticString)this.XmlSerializableGameStatisticsDefinition[i], out item))
						{
							statisticDefinitions.Add(item);
						}
						else
						{
							Gui.LogWarning("Could not find '{0}' statistic for VictoryScreen.", new object[]
							{
								this.XmlSerializableGameStatisticsDefinition[i]
							});
						}
					}
					this.gameStatisticsDefinitions = statisticDefinitions.ToArray();
				}
			}
			return this.gameStatisticsDefinitions;
		}
	}

	[System.Xml.Serialization.XmlArrayItem("GameStatisticReference", typeof(string))]
	[System.Xml.Serialization.XmlArray("GameStatistics")]
	public string[] XmlSerializableGameStatisticsDefinition { get; set; }
}
