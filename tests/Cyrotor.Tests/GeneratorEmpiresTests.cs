/*
 * Checks that the empires manager, run once over a seeded context and a configuration of three
 * factions and five empires, makes one empire item per empire and, with UniqueRandom set, deals
 * the three factions to the first three empires without repeats. An empire that arrives with a
 * faction keeps it. The context, configuration and manager are components of one generator object,
 * which is destroyed at the end.
 */
using System.Linq;
using Generator;
using Generator.Items;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The galaxy generator's empires manager, which gives each configured empire its faction.
	[Collection("Unity frame loop")]
	public class GeneratorEmpiresTests
	{
		[Fact]
		public void EmpiresDrawingTheirFactionUnderUniqueRandomGetEachFactionOnceUntilAllAreDrawn()
		{
			var generator = new GameObject("Generator");
			var context = generator.AddComponent<Context>();
			// The seed is set before InitRandom, so the faction draw repeats from run to run.
			context.Seed = 7;
			context.InitRandom();
			var data = new ConfigurationData { UniqueRandom = true };
			foreach (string name in new[] { "FactionA", "FactionB", "FactionC" })
			{
				data.Factions.Add(name, new FactionData { Name = name });
			}

			for (int id = 0; id < 5; id++)
			{
				data.Empires.Add(id, new EmpireData { Id = id });
			}

			// Empire 4 is preset with FactionB by both name and data, and the assertions expect
			// the manager to leave it unchanged.
			data.Empires[4].FactionName = "FactionB";
			data.Empires[4].Faction = data.Factions["FactionB"];
			generator.AddComponent<ConfigurationManager>().Data = data;

			generator.AddComponent<EmpiresManager>().Execute();

			var empires = context.GetItems<EmpireItem>().OrderBy(e => e.Empire.Id).ToList();
			Assert.Equal(5, empires.Count);
			Assert.Equal(3, empires.Take(3).Select(e => e.Empire.FactionName).Distinct().Count());
			Assert.Equal("FactionB", empires[4].Empire.FactionName);
			// Each item's first tag is expected to be its empire's faction name.
			Assert.All(empires, e => Assert.Equal(e.Empire.FactionName, e.tags[0]));
			// Object.Destroy takes effect only at the end of a frame, so one frame is run to
			// remove the generator before the next test in the collection.
			Object.Destroy(generator);
			PlayerLoop.RunFrame();
		}
	}
}
