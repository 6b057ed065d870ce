using System.Linq;
using System.Reflection;
using UnitTestMethodAttribute = Cyrotor.Test.UnitTestMethodAttribute;
using Xunit;

namespace Cyrotor.Tests
{
	// The pathfinding's open set: the framework's own in-game tests of the binary heap, run as its
	// test runner runs them (a failed check throws AssertFailedException).
	public class BinaryHeapTests
	{
		[Fact]
		public void TheHeapPassesTheFrameworksOwnHeapTests()
		{
			var tests = typeof(Cyrotor.Collections.BinaryHeap<>).Assembly.GetType("Cyrotor.Collections.Tests.BinaryHeap", true)
				.GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(m => m.GetCustomAttributes(typeof(UnitTestMethodAttribute), false).Length > 0).ToList();

			Assert.NotEmpty(tests);
			foreach (var test in tests)
			{
				test.Invoke(null, null);
			}
		}
	}
}
