/*
 * Builds the galaxy generator by hand in the scene and runs frames until generation has started
 * and stopped. It then checks the result and turns it into a text description. The same seed must
 * give the same description and another seed a different one, so unseeded randomness or dependence
 * on order shows up as a mismatch. Each run destroys what it built and runs one frame, so its
 * objects are gone before the next run builds its own.
 */
using System.Collections.Generic;
using System.Linq;
using Generator;
using Generator.Definitions;
using Generator.Items;
using Generator.Shapes;
using Generator.Tasks;
using GeneratorTags = Generator.Tags;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The galaxy generator joined as its prefab holds it: the generation manager and its managers,
	// a galaxy shape, the home systems task; the frame loop runs the generation.
	[Collection("Unity frame loop")]
	public class GalaxyGenerationTests
	{
		/// <summary>
		/// Passed as the node quantity parameter and expected back as the count of systems.
		/// </summary>
		private const int AskedSystems = 40;

		private static readonly string[] MajorFactions = { "FactionMajorA", "FactionMajorB" };

		private static readonly string[] MinorFactions = { "FactionMinorA", "FactionMinorB", "FactionMinorC" };

		/// <summary>
		/// Empires get ids 0 to 4 in order, majors first, and each faction carries the major or
		/// minor trait according to the list that holds it.
		/// </summary>
		private static ConfigurationData Settings()
		{
			var data = new ConfigurationData();
			data.Parameters.Add(ConfigurationManager.NodeQuantityParameterName, new ConfigurationParameter { Name = ConfigurationManager.NodeQuantityParameterName, Value = AskedSystems.ToString() });
			data.Parameters.Add("LinkDistanceToNearestMajor", new ConfigurationParameter { Name = "LinkDistanceToNearestMajor", Value = "1" });
			int id = 0;
			foreach (string name in MajorFactions.Concat(MinorFactions))
			{
				var faction = new FactionData { Name = name };
				faction.Traits.Add(MajorFactions.Contains(name) ? GeneratorTags.IsMajorFaction : GeneratorTags.IsMinorFaction);
				data.Factions.Add(name, faction);
				data.Empires.Add(id, new EmpireData { Id = id, FactionName = name, Faction = faction });
				id++;
			}

			return data;
		}

		// Generates a galaxy and describes it: each system with its position and tags, each lane,
		// each empire with its home system.
		private static (int systems, int empires, string description) Generate(int seed)
		{
			var galaxy = new GameObject("Galaxy");
			galaxy.AddComponent<Generator.Galaxy>();
			var disk = new GameObject("Disk");
			disk.transform.SetParent(galaxy.transform);
			disk.AddComponent<MeshCollider>();
			// A disk of radius 150, tagged as the generation shape, with a MeshCollider added
			// beside it.
			disk.AddComponent<DiskShape>().Radius = 150f;
			disk.GetComponent<DiskShape>().SetTag(GeneratorTags.GenerationShape);
			var nodePrefab = new GameObject("Node");
			nodePrefab.AddComponent<Node>();
			var linkPrefab = new GameObject("Link");
			linkPrefab.AddComponent<Generator.Items.Link>();

			var generator = new GameObject("Generator");
			// Context, GridGeometryManager and ConnectivityManager are read with GetComponent
			// without being added, so they must come with GenerationManager; otherwise Unity's
			// GetComponent gives null and the assignment throws.
			var manager = generator.AddComponent<GenerationManager>();
			// No pauses between tasks or after them, so generation takes only the frames its work
			// needs.
			manager.InterTaskLapse = 0f;
			manager.TasksCompletePause = 0f;
			generator.GetComponent<Context>().Seed = seed;
			generator.GetComponent<Context>().Galaxy = galaxy;
			generator.GetComponent<GridGeometryManager>().NodePrefab = nodePrefab;
			generator.GetComponent<GridGeometryManager>().LinkPrefab = linkPrefab;
			// A single plan with one major spawn block and one block that takes the shape named
			// Disk.
			var plan = new GalaxyShapeMergePlans.MergePlan
			{
				Name = "OneBlock",
				MajorSpawnBlocks = 1,
				Blocks = new List<GalaxyShapeMergePlans.Block> { new GalaxyShapeMergePlans.Block { TakenShapes = new List<string> { "Disk" } } },
			};
			generator.GetComponent<ConnectivityManager>().MergePlans = new GalaxyShapeMergePlans { ShapeName = "Disk", Plans = new List<GalaxyShapeMergePlans.MergePlan> { plan } };
			generator.AddComponent<ConfigurationManager>().Data = Settings();
			var task = new GameObject("DistributeHomeSystems");
			task.transform.SetParent(generator.transform);
			task.AddComponent<DistributeHomeSystems_Standard>();

			bool started = false;
			int frames = 0;
			// started latches once IsRunning has been seen. Because && binds before ||, the wait
			// ends once the manager has run and stopped, and frames counts only frames where that
			// is not yet so, up to 10000.
			PlayerLoop.Run(() => (started |= manager.IsRunning) && !manager.IsRunning || ++frames > 10000);
			// Tells a finished generation apart from a wait that ran out at its cap.
			Assert.True(started && !manager.IsRunning, "the generation did not end");

			var context = generator.GetComponent<Context>();
			// Nodes and empires are sorted by id, so the description does not depend on the order
			// in which GetItems returns them.
			var nodes = context.GetItems<Node>().OrderBy(n => n.Id).ToList();
			var empires = context.GetItems<EmpireItem>().OrderBy(e => e.Empire.Id).ToList();
			Assert.All(empires, e => Assert.True(e.StartingNode.HasTag(GeneratorTags.HomeSystem)));
			// There are as many distinct starting nodes as empires, so no two empires share a home
			// system.
			Assert.Equal(empires.Count, empires.Select(e => e.StartingNode).Distinct().Count());
			// Breadth-first walk from the first node: reached.Add is false for a node already
			// seen, so each node is queued once, and reaching every node shows the lanes join all
			// systems.
			var reached = new HashSet<int> { nodes[0].Id };
			for (var front = new Queue<Node>(nodes.Take(1)); front.Count > 0;)
			{
				foreach (Node neighbour in front.Dequeue().GetNeighbours().Where(n => reached.Add(n.Id)))
				{
					front.Enqueue(neighbour);
				}
			}

			Assert.Equal(nodes.Count, reached.Count);
			// One line per node (id, position, sorted tags), then each lane as tail-tip in sorted
			// order, then each empire's faction and home node id.
			var description = string.Join("\n", nodes.Select(n => $"{n.Id} {n.GalacticPosition} {string.Join(",", n.tags.OrderBy(t => t))}")
				.Concat(context.GetItems<Generator.Items.Link>().Select(l => $"{l.Tail.Id}-{l.Tip.Id}").OrderBy(l => l))
				.Concat(empires.Select(e => $"{e.Empire.FactionName} {e.StartingNode.Id}")));

			// UnityEngine.Object.Destroy takes effect at the end of the frame, so the frame run
			// here removes the objects before the next generation.
			Object.Destroy(generator);
			Object.Destroy(galaxy);
			Object.Destroy(nodePrefab);
			Object.Destroy(linkPrefab);
			PlayerLoop.RunFrame();
			return (nodes.Count, empires.Count, description);
		}

		[Fact]
		public void AGalaxyGeneratedTwiceFromOneSeedIsTheSameAndHoldsTheAskedSystemsAndEmpires()
		{
			// Two runs from seed 1234 must match exactly, and a run from 4321 must differ, which
			// shows the description depends on the seed.
			var first = Generate(1234);
			var second = Generate(1234);
			var other = Generate(4321);

			Assert.Equal(AskedSystems, first.systems);
			Assert.Equal(MajorFactions.Length + MinorFactions.Length, first.empires);
			Assert.Equal(first.description, second.description);
			Assert.NotEqual(first.description, other.description);
		}
	}
}
