/*
 * Queues debug shapes as small structs holding their arguments. When DrawGizmos runs, it draws
 * them through Unity's Gizmos API and then empties the queue, so each request shows for one
 * DrawGizmos call. Because it relies on Gizmos, DrawGizmos only has an effect where Unity allows
 * gizmo drawing, such as OnDrawGizmos.
 */
namespace Cyrotor.Unity.Debug
{
	using System.Collections.Generic;
	using System.Linq;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	// HOWTO add new debug command :
	// 1) create a data structure in which you can keep DrawDebug arguments, that implements IDebugDisplayer with the DrawDebug function using those arguments
	// 2) in the debug manager add a function that create the structure and register it (in debugDisplayers)
	public class UnityEngineGizmoDebugManager : I3DDebugService, IService
	{
		/// <summary>
		/// Requests made since the last DrawGizmos, replayed in the order they were made.
		/// </summary>
		private List<IDebugDisplayer> debugDisplayers = new List<IDebugDisplayer>();

		public void DrawGizmos()
		{
			foreach (IDebugDisplayer debugDisplayer in this.debugDisplayers)
			{
				debugDisplayer.DrawDebug();
			}

			// The queue is cleared after drawing, so a shape must be requested again before every
			// gizmo pass to stay visible.
			this.debugDisplayers.Clear();
		}

		public void DrawIcon(Vector3 center, string name, bool allowScaling = true)
		{
			this.debugDisplayers.Add(new DrawIconDisplayer(center, name, allowScaling));
		}

		public void DrawLine(Vector3 from, Vector3 to, Color color)
		{
			this.debugDisplayers.Add(new DrawLineDisplayer(from, to, color));
		}

		public void DrawSphere(Vector3 center, float radius, Color color)
		{
			this.debugDisplayers.Add(new DrawSphereDisplayer(center, radius, color));
		}

		public void DrawWireCube(Vector3 center, Vector3 size, Color color)
		{
			this.debugDisplayers.Add(new DrawWireCubeDisplayer(center, size, color));
		}

		public void DrawWireSphere(Vector3 center, float radius, Color color)
		{
			this.debugDisplayers.Add(new DrawWireSphereDisplayer(center, radius, color));
		}

		private struct DrawIconDisplayer : IDebugDisplayer
		{
			private readonly bool allowScaling;
			private readonly Vector3 center;
			private readonly string name;

			public DrawIconDisplayer(Vector3 center, string name, bool allowScaling)
			{
				this.center = center;
				this.name = name;
				this.allowScaling = allowScaling;
			}

			public void DrawDebug()
			{
				// Unlike the other displayers, this one leaves Gizmos.color unchanged.
				Gizmos.DrawIcon(this.center, this.name, this.allowScaling);
			}
		}

		private struct DrawLineDisplayer : IDebugDisplayer
		{
			private readonly Color color;
			private readonly Vector3 from;
			private readonly Vector3 to;

			public DrawLineDisplayer(Vector3 from, Vector3 to, Color color)
			{
				this.from = from;
				this.to = to;
				this.color = color;
			}

			public void DrawDebug()
			{
				// Saves and restores Gizmos.color so this shape's color does not carry over to
				// later gizmo drawing; the other colored displayers do the same.
				Color gizmosColor = Gizmos.color;
				Gizmos.color = this.color;
				Gizmos.DrawLine(this.from, this.to);
				Gizmos.color = gizmosColor;
			}
		}

		private struct DrawSphereDisplayer : IDebugDisplayer
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly float radius;

			public DrawSphereDisplayer(Vector3 center, float radius, Color color)
			{
				this.center = center;
				this.radius = radius;
				this.color = color;
			}

			public void DrawDebug()
			{
				Color gizmosColor = Gizmos.color;
				Gizmos.color = this.color;
				Gizmos.DrawSphere(this.center, this.radius);
				Gizmos.color = gizmosColor;
			}
		}

		private struct DrawWireCubeDisplayer : IDebugDisplayer
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly Vector3 size;

			public DrawWireCubeDisplayer(Vector3 center, Vector3 size, Color color)
			{
				this.center = center;
				this.size = size;
				this.color = color;
			}

			public void DrawDebug()
			{
				Color gizmosColor = Gizmos.color;
				Gizmos.color = this.color;
				Gizmos.DrawWireCube(this.center, this.size);
				Gizmos.color = gizmosColor;
			}
		}

		private struct DrawWireSphereDisplayer : IDebugDisplayer
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly float radius;

			public DrawWireSphereDisplayer(Vector3 center, float radius, Color color)
			{
				this.center = center;
				this.radius = radius;
				this.color = color;
			}

			public void DrawDebug()
			{
				Color gizmosColor = Gizmos.color;
				Gizmos.color = this.color;
				Gizmos.DrawWireSphere(this.center, this.radius);
				Gizmos.color = gizmosColor;
			}
		}
	}
}
