using System.Collections.Generic;
using Cyrotor.Path;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// Applies (or removes) one modifier provider along its path: each object that the path reaches
	/// gets the provider on its target property; an object from which the path goes down to the
	/// children keeps the provider as a descendant one, and an object from which it climbs keeps it
	/// as an ascendant one, so that children and parents joined later are reached too. A root
	/// reached by a "..." step keeps it as ascendant as well, for the parent it may get later.
	/// Contexts are pooled: GetPathContext, Reset, Traverse, ReleasePathContext.
	/// </summary>
	public class SimulationPathContext : PathNavigator<SimulationObject>
	{
		private static readonly Stack<SimulationPathContext> pool = new Stack<SimulationPathContext>();

		private readonly Step step;

		private SimulationPathContext(Step step)
			: base(null, step.BeforeMoveToChildren, step.BeforeMoveToParent, PathNavigatorSemantic.WriteModifier)
		{
			this.step = step;
		}

		public static SimulationPathContext GetPathContext()
		{
			lock (pool)
			{
				return pool.Count > 0 ? pool.Pop() : new SimulationPathContext(new Step());
			}
		}

		public static void ReleasePathContext(SimulationPathContext context)
		{
			if (context == null)
			{
				return;
			}
			context.step.Provider = null;
			lock (pool)
			{
				pool.Push(context);
			}
		}

		public void Reset(SimulationModifierProvider provider, int pathIndex, bool removing)
		{
			this.step.Provider = provider;
			this.step.PathIndex = pathIndex;
			this.step.Removing = removing;
		}

		public void Traverse(SimulationObject start)
		{
			SimulationModifierProvider provider = this.step.Provider;
			if (start == null || provider == null || provider.InternalModifierDescriptor == null)
			{
				return;
			}
			SimulationPath path = provider.InternalModifierDescriptor.InternalPath;
			if (this.step.PathIndex >= path.Length)
			{
				return;
			}
			this.Traverse(start, path, this.step.PathIndex);
		}

		protected override Result Found(SimulationObject current, int pathIndex, bool breakOnFirstHit, ref int count, out SimulationObject result)
		{
			result = current;
			count++;
			SimulationModifierProvider provider = this.step.Provider;
			current.Unsafe_ApplyModifierProvider(provider, pathIndex, this.step.Removing);
			if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(Path<SimulationObject>.RootHandle))
			{
				current.Unsafe_ApplyAscendantProvider(provider, pathIndex, this.step.Removing);
			}
			return Result.Continue;
		}

		/// <summary>
		/// The state of one traversal, which the navigator's callbacks read.
		/// </summary>
		private class Step
		{
			public SimulationModifierProvider Provider;

			public int PathIndex;

			public bool Removing;

			public void BeforeMoveToChildren(SimulationObject current, int pathIndex)
			{
				current.Unsafe_ApplyDescendantProvider(this.Provider, pathIndex, this.Removing);
			}

			public void BeforeMoveToParent(SimulationObject current, int pathIndex)
			{
				current.Unsafe_ApplyAscendantProvider(this.Provider, pathIndex, this.Removing);
			}
		}
	}
}
