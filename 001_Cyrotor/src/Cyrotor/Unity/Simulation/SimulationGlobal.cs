using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// The simulation objects that have no parent (the roots) of the current context. A game pushes
	/// its own context while it runs and releases it at its end; the roots registered while a game is
	/// in progress are disposed with it. A saved game holds it as an element of its own, empty: the
	/// roots are the simulation objects of the game's entities, which each entity rebuilds as it loads.
	/// </summary>
	public class SimulationGlobal : Cyrotor.Serialization.ISerializable
	{
		private static readonly Stack<SimulationGlobal> contexts = new Stack<SimulationGlobal>();

		private static readonly List<SimulationObject> gameRoots = new List<SimulationObject>();

		private readonly List<SimulationObject> roots = new List<SimulationObject>();

		static SimulationGlobal()
		{
			Instance = new SimulationGlobal();
		}

		public static SimulationGlobal Instance { get; private set; }

		public static bool IsGameInProgress { get; set; }

		public static void DisposeGameRoots()
		{
			lock (SimulationObject.SyncObject)
			{
				SimulationObject[] disposed = gameRoots.ToArray();
				gameRoots.Clear();
				for (int i = 0; i < disposed.Length; i++)
				{
					disposed[i].Dispose();
				}
			}
		}

		public static void PushContext()
		{
			lock (SimulationObject.SyncObject)
			{
				contexts.Push(Instance);
				Instance = new SimulationGlobal();
			}
		}

		public static void ReleaseContext()
		{
			lock (SimulationObject.SyncObject)
			{
				if (contexts.Count > 0)
				{
					Instance = contexts.Pop();
				}
			}
		}

		public void AddRoot(SimulationObject simulationObject)
		{
			lock (SimulationObject.SyncObject)
			{
				this.Unsafe_AddRoot(simulationObject);
			}
		}

		public void RemoveRoot(SimulationObject simulationObject)
		{
			lock (SimulationObject.SyncObject)
			{
				this.Unsafe_RemoveRoot(simulationObject);
			}
		}

		internal void Unsafe_AddRoot(SimulationObject simulationObject)
		{
			if (simulationObject.InternalIsRoot)
			{
				return;
			}
			simulationObject.InternalIsRoot = true;
			this.roots.Add(simulationObject);
			if (IsGameInProgress)
			{
				gameRoots.Add(simulationObject);
			}
		}

		public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
		}

		public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
		{
		}

		internal void Unsafe_RemoveRoot(SimulationObject simulationObject)
		{
			if (!simulationObject.InternalIsRoot)
			{
				return;
			}
			simulationObject.InternalIsRoot = false;
			this.roots.Remove(simulationObject);
			gameRoots.Remove(simulationObject);
		}
	}
}
