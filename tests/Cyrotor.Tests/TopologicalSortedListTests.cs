/*
 * Sorts passes that each name the passes they must follow, using a mapper that gives a pass's name
 * as its index and its After list as its dependencies, then checks that a cycle makes the sort
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Utilities;
using Xunit;

namespace Cyrotor.Tests
{
	// The order in which an empire runs its registered passes: each after the passes it names.
	public class TopologicalSortedListTests
	{
		private class Mapper : TopologicalMapper<(string Name, string[] After), string>
		{
			public override IEnumerable<string> GetDependencies((string Name, string[] After) pass) => pass.After;

			public override string GetIndex((string Name, string[] After) pass) => pass.Name;
		}

		[Fact]
		public void PassesComeAfterTheirDependenciesAndOtherwiseKeepTheirOrder()
		{
			var list = new TopologicalSortedList<(string Name, string[] After), string>
			{
				("Fleets", new[] { "Systems", "Unknown" }),
				("Agencies", new string[0]),
				("Systems", new[] { "Agencies" }),
				("Score", new string[0]),
			};

			list.Sort<Mapper>();

			// Unknown names no pass and is ignored, and Score, which has no dependencies, keeps
			// its place at the end.
			Assert.Equal(new[] { "Agencies", "Systems", "Fleets", "Score" }, list.Select(p => p.Name));

			// After the old Agencies is removed, Agencies follows Fleets, Fleets follows Systems
			// and Systems follows Agencies, which forms a cycle.
			list.Add(("Agencies", new[] { "Fleets" }));
			list.RemoveAt(0);
			Assert.Throws<InvalidOperationException>(() => list.Sort<Mapper>());
		}
	}
}
