/*
 * Builds debug geometry (lines, wire cubes, wire spheres, filled spheres) as Unity meshes rather
 * than gizmos. The Draw… methods only queue small command structs. Draw later replays them, and
 * each command asks the wire or filled pool for room, then writes vertices, colors and indices
 * straight into a GameObjectAndMeshHolder's arrays and advances its two cursors. A pool hands out
 * one current holder at a time and retires it to a used list once a request would fill it. Each
 * Draw recycles the previous frame's holders first, then replays the commands, then uploads the
 * arrays to the meshes and shows their GameObjects.
 */
namespace Cyrotor.Unity.Debug
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	// HOWTO Add new Debug command (example with DrawLine : lines use indices 2 by 2)
    // Create a structure containing data such as a command parameters that implements IDebugCommand 
    // {
    //   [Required because of how Unity handle DebugManager : DebugManager is a Monobehavior,
    //   that will restart from scratch each time a new scene starts : the array then used is outdated
    //    and code will crash. By associating the data in a command and having the data
    //    serialized too you can elegantly restore the deserialized version seemlessly whenever
    //    the Monobehavior was restarted].
    //   void DrawDebug(UnityEngineGeometryDebugManager debugManager)
    //   {
    //     // DrawDebug will be called when Unity requires the gameobjects to be updated
    //     // i.e. DrawDebug is used on the serialized data.
    //     // You should set up the caches and workional data BEFORE this function is called (in DrawLine for instance)
    //   }
    // }
    // In UnityEngineGeometryDebugManager.DrawLine :
    // {
    //   // That function  is used to register the data that we want to submit.
    //   debugCommands.Add(new DrawLineDebugCommand(from, to, color));
    // }
	public class UnityEngineGeometryDebugManager : I3DDebugService, IService
	{
		/// <summary>
		/// Both pools are mutable structs kept in fields, so their methods must be called on these
		/// fields. Calling them on a copy would update the copy's current holder and material, not
		/// these.
		/// </summary>
		public GameObjectAndMeshHolders WireGameObjectAndMeshHolders;
		public GameObjectAndMeshHolders FilledGameObjectAndMeshHolders;

		/// <summary>
		/// Vertical offset for the test pattern. TestUnitaire raises it by 0.01 per call and keeps
		/// it between 0 and 1.
		/// </summary>
		private float valueForTestUnitaire;
		/// <summary>
		/// Commands queued since the last Draw. Draw replays them in insertion order and then
		/// empties the list, so each request appears for one Draw only.
		/// </summary>
		private List<IDebugCommand> debugCommands;
		// Not Yet Serializable (no Queue serialization..[ no Stack or  ? ])
		private List<DrawSphereDebugCommand> drawSphereDebugCommands;

		public UnityEngineGeometryDebugManager(Material wireMaterial, Material filledMaterial, Transform parentTransform)
		{
			this.debugCommands = new List<IDebugCommand>();
			this.drawSphereDebugCommands = new List<DrawSphereDebugCommand>();

			// Each wire holder has room for 25000 vertices and 50000 line indices. Each filled
			// holder has room for 32000 vertices and 100002 triangle indices.
			this.WireGameObjectAndMeshHolders.Init(parentTransform, "Wire", 25000, 50000, wireMaterial, MeshTopology.Lines);
			this.FilledGameObjectAndMeshHolders.Init(parentTransform, "Filled", 32000, 100002, filledMaterial, MeshTopology.Triangles);
			this.valueForTestUnitaire = 0.0f;
		}

		/// <summary>
		/// Runs one frame of debug output: optional test pattern, recycle holders, replay queued
		/// commands, upload meshes. The test pattern is queued before the holders are recycled, so
		/// it shows up in this same call.
		/// </summary>
		public void Draw(bool testUnitaire)
		{
			if (testUnitaire)
			{
				this.TestUnitaire();
			}

			// Moves last frame's holders back to the unused pool, hides them and resets their
			// cursors. Without this, each frame would create new GameObjects instead of reusing
			// the old ones.
			this.WireGameObjectAndMeshHolders.Clear();
			this.FilledGameObjectAndMeshHolders.Clear();

			if (this.debugCommands.Count > 0)
			{
				foreach (IDebugCommand debugCommand in this.debugCommands)
				{
					debugCommand.DrawDebug(this);
				}

				this.debugCommands.Clear();
			}

			// Filled spheres are replayed after all other commands, into the filled pool, which
			// the other commands never use.
			if (this.drawSphereDebugCommands.Count > 0)
			{
				foreach (var debugCommand in this.drawSphereDebugCommands)
				{
					debugCommand.DrawDebug(this);
				}

				this.drawSphereDebugCommands.Clear();
			}

			// Close retires the current holder and zeroes its unused indices. It then copies every
			// used holder's arrays into its mesh and makes its GameObject visible.
			this.WireGameObjectAndMeshHolders.Close();
			this.FilledGameObjectAndMeshHolders.Close();
		}

		public void DrawIcon(Vector3 center, string name, bool allowScaling = true)
		{
			this.debugCommands.Add(new DrawIconDebugCommand(center, name, allowScaling));
		}

		public void DrawLine(Vector3 from, Vector3 to, Color color)
		{
			this.debugCommands.Add(new DrawLineDebugCommand(from, to, color));
		}

		/// <summary>
		/// Filled spheres use 5 steps each way: 30 vertices and 150 indices per sphere, as traced
		/// in DrawSphereDebugCommand.
		/// </summary>
		public void DrawSphere(Vector3 center, float radius, Color color)
		{
			// Not yet Serializable
			this.drawSphereDebugCommands.Add(new DrawSphereDebugCommand(center, radius, color, 5));
		}

		public void DrawWireCube(Vector3 center, Vector3 size, Color color)
		{
			this.debugCommands.Add(new DrawWireCubeDebugCommand(center, size, color));
		}

		public void DrawWireSphere(Vector3 center, float radius, Color color)
		{
			// With 10 steps, each wire sphere costs 110 vertices and 380 indices in the wire pool.
			this.debugCommands.Add(new DrawWireSphereDebugCommand(center, radius, color, 10));
		}

		/// <summary>
		/// Changes the material of every wire holder, pooled or in use, but only when it differs
		/// from the pool's current material.
		/// </summary>
		public void SetWireMaterialIFN(Material material)
		{
			if (material != this.WireGameObjectAndMeshHolders.Material)
			{
				this.WireGameObjectAndMeshHolders.SetMaterial(material);
			}
		}

		public void SetFilledMaterialIFN(Material material)
		{
			if (material != this.FilledGameObjectAndMeshHolders.Material)
			{
				this.FilledGameObjectAndMeshHolders.SetMaterial(material);
			}
		}

		/// <summary>
		/// Queues a fixed scene: a red unit line up the Y axis, a 10 by 10 grid of green spheres of
		/// radius 0.1 in the z = 0 plane, and a 10 by 10 grid of 2×1×1 green wire cubes at z = 2.
		/// Everything is shifted up by valueForTestUnitaire.
		/// </summary>
		private void TestUnitaire()
		{
			this.DrawLine(new Vector3(0, 0, 0), new Vector3(0, 1, 0), Color.red);

			int test_smallspherenbr = 10;
			// 20 units shared among 10 items gives 2.0 between neighbours, so each grid spans x
			// from 0 to 18.
			float test_stepbetweenball = 20.0f / test_smallspherenbr;
			float test_ballsize = 0.1f;
			for (int i = 0; i < test_smallspherenbr; i++)
			{
				for (int j = 0; j < test_smallspherenbr; j++)
				{
					this.DrawSphere(new Vector3(j * test_stepbetweenball, i * test_stepbetweenball + this.valueForTestUnitaire, 0.0f), test_ballsize, Color.green);
				}
			}

			int test_smallcubenbr = 10;
			var cubedim = new Vector3(2, 1, 1);
			float test_stepbetweencube = 20.0f / test_smallcubenbr;
			for (int i = 0; i < test_smallcubenbr; i++)
			{

				for (int j = 0; j < test_smallcubenbr; j++)
				{
					this.DrawWireCube(new Vector3(j * test_stepbetweencube, i * test_stepbetweencube + this.valueForTestUnitaire, 2.0f), cubedim, Color.green);
				}
			}
			// Adding 0.01 per call and subtracting 1 once past 1 makes the grids creep upward and
			// jump back about every 100 calls.
			this.valueForTestUnitaire += 0.01f;
			if (this.valueForTestUnitaire > 1)
			{
				this.valueForTestUnitaire--;
			}
		}

		/// <summary>
		/// Each command writes its own geometry into the manager's holders when Draw replays it.
		/// </summary>
		private interface IDebugCommand
		{
			void DrawDebug(UnityEngineGeometryDebugManager debugManager);
		}

		private struct DrawIconDebugCommand : IDebugCommand
		{
			public DrawIconDebugCommand(Vector3 center, string name, bool allowScaling)
			{
			}

			public void DrawDebug(UnityEngineGeometryDebugManager debugManager)
			{
			}
		}

		private struct DrawLineDebugCommand : IDebugCommand
		{
			private readonly Color color;
			private readonly Vector3 from;
			private readonly Vector3 to;

			public DrawLineDebugCommand(Vector3 from, Vector3 to, Color color)
			{
				this.from = from;
				this.to = to;
				this.color = color;
			}

			#region IDebugCommand Members

			public void DrawDebug(UnityEngineGeometryDebugManager debugManager)
			{
				// Takes room for 2 vertices and 2 indices from the wire pool. Indices are absolute
				// positions in the holder's vertex arrays, so they are offset by FirstVertexIndex.
				// Example: with FirstVertexIndex 10 the pair is 10, 11 and the vertex cursor moves
				// to 12.
				GameObjectAndMeshHolder holder = debugManager.WireGameObjectAndMeshHolders.GetOrCreateGameObjectAndMeshHolder(2, 2);

				int vertexIndex = holder.FirstVertexIndex;
				int indexIndex = holder.FirstIndexIndex;
				holder.Vertices[vertexIndex] = this.from;
				holder.Vertices[vertexIndex + 1] = this.to;
				holder.Colors[vertexIndex] = this.color;
				holder.Colors[vertexIndex + 1] = this.color;
				holder.Indices[indexIndex] = vertexIndex;
				holder.Indices[indexIndex + 1] = vertexIndex + 1;

				// Advancing both cursors reserves this space. Without it, the next command would
				// overwrite this line.
				holder.FirstVertexIndex += 2;
				holder.FirstIndexIndex += 2;
			}

			#endregion IDebugCommand Members
		}

		private struct DrawWireCubeDebugCommand : IDebugCommand
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly Vector3 size;

			public DrawWireCubeDebugCommand(Vector3 center, Vector3 size, Color color)
			{
				this.center = center;
				this.size = size;
				this.color = color;
			}

			#region IDebugCommand Members

			/// <summary>
			/// Writes the 8 corners of an axis-aligned box and its 12 edges, as 24 line indices,
			/// into the wire pool.
			/// </summary>
			public void DrawDebug(UnityEngineGeometryDebugManager debugManager)
			{
				int vertexNbr = 8;
				int indicesNbr = 3 * vertexNbr;

				// Create the vertices//

				GameObjectAndMeshHolder holder = debugManager.WireGameObjectAndMeshHolders.GetOrCreateGameObjectAndMeshHolder(vertexNbr, indicesNbr);
				int fvi = holder.FirstVertexIndex;

				int curVertexIndex = fvi;
				for (int ez = 0; ez < 2; ez++)
				{
					for (int ey = 0; ey < 2; ey++)
					{
						for (int ex = 0; ex < 2; ex++)
						{
							// The outer variable ez drives x and the inner ex drives z, so corner
							// k = ez*4 + ey*2 + ex. For example, k = 5 (ez 1, ey 0, ex 1) sits at
							// center + (size.x/2, -size.y/2, size.z/2).
							holder.Vertices[curVertexIndex] = this.center + new Vector3((ez - 0.5f) * this.size.x, (ey - 0.5f) * this.size.y, (ex - 0.5f) * this.size.z);
							holder.Normales[curVertexIndex] = Vector3.zero;
							holder.Colors[curVertexIndex] = this.color;
							holder.Uvs[curVertexIndex] = Vector2.zero;

							curVertexIndex++;
						}
					}
				}

				//    2----3
				//   .    .|
				//  6----7 |
				//  |    |.
				//  |    | 
				//  0----1  
				int fii = holder.FirstIndexIndex;
				int currentIndex = fii;
				for (int ez = 0; ez < 2; ez++)
				{
					for (int ey = 0; ey < 2; ey++)
					{
						for (int ex = 0; ex < 2; ex++)
						{
							// Each edge is emitted once, from the corner whose coordinate on that
							// axis is 0 toward the corner where it is 1. Each branch below
							// therefore fires for 4 corners: 3 axes × 4 = 12 pairs = 24 indices,
							// which matches indicesNbr.
							int curVertex = (ez * (2 * 2)) + ey * 2 + ex;
							if (ez == 0)
							{
								holder.Indices[currentIndex] = fvi + curVertex;
								holder.Indices[currentIndex + 1] = fvi + ((1 - ez) * 2 * 2) + (ey * 2) + ex;
								currentIndex = currentIndex + 2;
							}

							if (ey == 0)
							{
								holder.Indices[currentIndex] = fvi + curVertex;
								holder.Indices[currentIndex + 1] = fvi + (ez * 2 * 2) + ((1 - ey) * 2) + ex;
								currentIndex = currentIndex + 2;
							}

							if (ex == 0)
							{
								holder.Indices[currentIndex] = fvi + curVertex;
								holder.Indices[currentIndex + 1] = fvi + (ez * 2 * 2) + (ey * 2) + (1 - ex);
								currentIndex = currentIndex + 2;
							}
						}
					}
				}

				// Both cursors end exactly 8 and 24 past where they started.
				holder.FirstVertexIndex = curVertexIndex;
				holder.FirstIndexIndex = currentIndex;
			}

			#endregion IDebugCommand Members
		}

		/// <summary>
		/// Builds a latitude-longitude wire sphere from yStepCount meridians, each with xzStepCount
		/// + 1 points running pole to pole. It joins them with meridian segments and ring segments
		/// as line pairs.
		/// </summary>
		private struct DrawWireSphereDebugCommand : IDebugCommand
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly float radius;
			private readonly int stepCount;

			public DrawWireSphereDebugCommand(Vector3 center, float radius, Color color, int stepCount)
			{
				this.center = center;
				this.radius = radius;
				this.color = color;
				// At least 3 meridians keep each ring a closed polygon rather than a segment drawn
				// back and forth.
				this.stepCount = Math.Max(3, stepCount);
			}

			#region IDebugCommand Members

			public void DrawDebug(UnityEngineGeometryDebugManager debugManager)
			{
				// The Y rotation step count
				int yStepCount = this.stepCount;
				// The XZ rotation step count
				int xzStepCount = this.stepCount;
				// The cosine and sine of one step are computed once. They then rotate a 2D vector
				// step by step instead of calling Cos and Sin for every vertex.
				float angleYStep = (2.0f * Mathf.PI) / yStepCount; // 2Pi / yStepCount
				float cosYAngle = (float)Math.Cos(angleYStep); // cos (angleYStep)
				float sinYAngle = (float)Math.Sin(angleYStep); // sin (angleYStep)
				float angleXzStep = Mathf.PI / xzStepCount; // Pi / xzStepCount
				float cosXzAnglePerp = (float)Math.Cos(angleXzStep); // cos (angleXzStep)
				float sinXzAnglePerp = (float)Math.Sin(angleXzStep); // sin (angleXzStep)

				// With stepCount 10 there are 10 × 11 = 110 vertices. The indices are 10×10×2
				// meridian ones plus 9×10×2 ring ones, 200 + 180 = 380. Each meridian keeps its
				// own copy of both poles.
				int vertexNbr = yStepCount * (xzStepCount + 1); // (xzStepCount + 1) is here because of the last vertice
				int indicesNbr = (xzStepCount * yStepCount * 2) + (((xzStepCount - 1) * yStepCount * 2)); // (xzStepCount-1) is here because of the last vertice at the top and bottom of the sphere
				var holder = debugManager.WireGameObjectAndMeshHolders.GetOrCreateGameObjectAndMeshHolder(vertexNbr, indicesNbr);

				int fvi = holder.FirstVertexIndex;

				// Create the vertices//
				var yCoord = new Vector2(1.0f, 0.0f);
				int currentVertex = fvi;
				for (int i = 0; i < yStepCount; i++)
				{
					// Vertical rotation
					var xzCoord = new Vector2(0.0f, 1.0f);
					for (int j = 0; j <= xzStepCount; j++)
					{
						// xzCoord is (sin θ, cos θ), with θ measured from the +Y pole, and yCoord
						// is the meridian's direction in the XZ plane. Their product is therefore
						// a unit vector, which also serves as the normal.
						var dir = new Vector3(xzCoord.x * yCoord.x, xzCoord.y, xzCoord.x * yCoord.y);
						holder.Vertices[currentVertex] = this.center + (this.radius * dir);
						holder.Normales[currentVertex] = dir;
						holder.Colors[currentVertex] = this.color;
						holder.Uvs[currentVertex] = Vector2.zero;
						++currentVertex;

						// Horizontal rotation
						Vector2 previousCoord = xzCoord;
						// Starting from (0, 1), one step gives (sin a, cos a). After xzStepCount
						// steps θ reaches π, so the last point is the bottom pole.
						xzCoord.x = (previousCoord.x * cosXzAnglePerp) + (previousCoord.y * sinXzAnglePerp);
						xzCoord.y = -(previousCoord.x * sinXzAnglePerp) + (previousCoord.y * cosXzAnglePerp);
					}

					Vector2 tmpY = yCoord;
					// Rotates yCoord by 2π / yStepCount for the next meridian; from (1, 0) it goes
					// to (cos φ, -sin φ).
					yCoord.x = (tmpY.x * cosYAngle) + (tmpY.y * sinYAngle);
					yCoord.y = -(tmpY.x * sinYAngle) + (tmpY.y * cosYAngle);
				}

				//    2----3
				//   .    .|
				//  6----7 |
				//  |    |.
				//  |    | 
				//  0----1  
				int fii = holder.FirstIndexIndex;
				int currentIndex = fii;
				// Vertex (i, j) lives at fvi + i × (xzStepCount + 1) + j. Each meridian gets
				// xzStepCount segments, each joining j to j + 1.
				for (int i = 0; i < yStepCount; i++)
				{
					for (int j = 0; j < xzStepCount; j++)
					{
						// Vertical lines
						holder.Indices[currentIndex] = fvi + (i * (xzStepCount + 1)) + j;
						// The final vertice will be affected by the next
						holder.Indices[currentIndex + 1] = fvi + (i * (xzStepCount + 1)) + j + 1;
						currentIndex += 2;
					}
				}

				// We process from 1 to xzStepCount
				// because we don't want to create twice
				// the last/first vertex.
				for (int j = 1; j < xzStepCount; j++)
				{
					// Rings skip j = 0 and j = xzStepCount because those are the poles, where all
					// meridians meet. (i + 1) % yStepCount links the last meridian back to
					// meridian 0: with yStepCount 10, i = 9 links to 0.
					for (int i = 0; i < yStepCount; i++)
					{
						// Horizontal cross lines
						holder.Indices[currentIndex] = fvi + (i * (xzStepCount + 1)) + j;

						// That modulo is to finish the circle around the ball
						holder.Indices[currentIndex + 1] = fvi + ((i + 1) % yStepCount * (xzStepCount + 1)) + j;
						currentIndex += 2;
					}
				}

				// Moves both cursors past the written data so the next command starts after it.
				holder.FirstVertexIndex = currentVertex;
				holder.FirstIndexIndex = currentIndex;
			}

			#endregion IDebugCommand Members
		}

		/// <summary>
		/// Uses the same vertex layout as the wire sphere, but writes to the filled pool and joins
		/// the points into two triangles per grid cell. stepCount is used as given; DrawSphere
		/// passes 5.
		/// </summary>
		private struct DrawSphereDebugCommand
		{
			private readonly Vector3 center;
			private readonly Color color;
			private readonly float radius;
			private readonly int stepCount;

			public DrawSphereDebugCommand(Vector3 center, float radius, Color color, int stepCount)
			{
				this.center = center;
				this.radius = radius;
				this.color = color;
				this.stepCount = stepCount;
			}

			public void DrawDebug(UnityEngineGeometryDebugManager debugManager)
			{
				// The Y rotation step count
				int yStepCount = this.stepCount;
				// The XZ rotation step count
				int xzStepCount = this.stepCount;
				float angleYStep = (2.0f * Mathf.PI) / yStepCount; // 2Pi / yStepCount
				float cosYAngle = (float)Math.Cos(angleYStep); // cos (angleYStep)
				float sinYAngle = (float)Math.Sin(angleYStep); // sin (angleYStep)
				float angleXzStep = Mathf.PI / xzStepCount; // Pi / xzStepCount
				float cosXzAnglePerp = (float)Math.Cos(angleXzStep); // cos (angleXzStep)
				float sinXzAnglePerp = (float)Math.Sin(angleXzStep); // sin (angleXzStep)

				int vertexNbr = yStepCount * (xzStepCount + 1); // (xzStepCount + 1) is here because of the last vertice
				// With stepCount 5 this gives 5 × 6 = 30 vertices and 6 × 5 × 5 = 150 indices.
				int indicesNbr = 3 * 2 * xzStepCount * yStepCount; // there is 6 indices per quad, and we a quad of size 1 per step

				var holder = debugManager.FilledGameObjectAndMeshHolders.GetOrCreateGameObjectAndMeshHolder(vertexNbr, indicesNbr);

				int fvi = holder.FirstVertexIndex;

				// Create the vertices//
				var yCoord = new Vector2(1.0f, 0.0f);
				int currentVertex = fvi;
				for (int i = 0; i < yStepCount; i++)
				{
					// Vertical rotation
					var xzCoord = new Vector2(0.0f, 1.0f);
					for (int j = 0; j <= xzStepCount; j++)
					{
						var dir = new Vector3(xzCoord.x * yCoord.x, xzCoord.y, xzCoord.x * yCoord.y);
						holder.Vertices[currentVertex] = this.center + (this.radius * dir);
						holder.Normales[currentVertex] = dir;
						holder.Colors[currentVertex] = this.color;
						holder.Uvs[currentVertex] = Vector2.zero;
						++currentVertex;

						// Horizontal rotation
						Vector2 previousCoord = xzCoord;
						xzCoord.x = (previousCoord.x * cosXzAnglePerp) + (previousCoord.y * sinXzAnglePerp);
						xzCoord.y = -(previousCoord.x * sinXzAnglePerp) + (previousCoord.y * cosXzAnglePerp);
					}

					Vector2 tmpY = yCoord;
					yCoord.x = (tmpY.x * cosYAngle) + (tmpY.y * sinYAngle);
					yCoord.y = -(tmpY.x * sinYAngle) + (tmpY.y * cosYAngle);
				}

				//    2----3
				//   .    .|
				//  6----7 |
				//  |    |.
				//  |    | 
				//  0----1  
				int fii = holder.FirstIndexIndex;
				int currentIndex = fii;
				for (int i = 0; i < yStepCount; i++)
				{
					for (int j = 0; j < xzStepCount; j++)
					{
						// ip is the next meridian, with the last one wrapping back to 0 so the
						// surface closes.
						int ip = (i + 1) % yStepCount;

						// The cell between meridians i and ip and rows j and j + 1 is split into
						// triangles (i,j)(i,j+1)(ip,j) and (ip,j)(i,j+1)(ip,j+1). Both triangles
						// have the same winding.
						holder.Indices[currentIndex] = fvi + (i * (xzStepCount + 1)) + j;
						holder.Indices[currentIndex + 1] = fvi + (i * (xzStepCount + 1)) + j + 1;
						holder.Indices[currentIndex + 2] = fvi + (ip * (xzStepCount + 1)) + j;

						holder.Indices[currentIndex + 3] = fvi + (ip * (xzStepCount + 1)) + j;
						holder.Indices[currentIndex + 4] = fvi + (i * (xzStepCount + 1)) + j + 1;
						holder.Indices[currentIndex + 5] = fvi + (ip * (xzStepCount + 1)) + j + 1;

						currentIndex += (3 + 3);
					}
				}

				holder.FirstVertexIndex = currentVertex;
				holder.FirstIndexIndex = currentIndex;
			}
		}

		/// <summary>
		/// One pooled mesh and its GameObject, plus the CPU-side arrays that commands fill.
		/// FirstVertexIndex and FirstIndexIndex are write cursors: everything below them was
		/// written this frame, and each command must advance them after writing.
		/// </summary>
		public class GameObjectAndMeshHolder
		{
			public int FirstVertexIndex;
			public int FirstIndexIndex;
			public Vector3[] Vertices;
			public Vector3[] Normales;
			public Vector2[] Uvs;
			public Color[] Colors;
			public int[] Indices;

			private Mesh mesh;
			private MeshTopology topology;
			private Material meshMaterial;
			private WeakReference gameObjectWeakRef;
			private MeshRenderer meshRenderer;

			/// <summary>
			/// Allocates every array at full capacity up front and zeroes it. Then creates an
			/// inactive GameObject named gameObjectName under parentTransform, with a MeshFilter
			/// and a MeshRenderer showing the mesh.
			/// </summary>
			public GameObjectAndMeshHolder(Transform parentTransform, string gameObjectName, int vertexCapacity, int indexCapacity, MeshTopology topology, Material meshMaterial)
			{
				this.topology = topology;
				this.meshMaterial = meshMaterial;
				this.mesh = new Mesh();
				// MarkDynamic tells Unity the mesh buffers will be rewritten often;
				// ApplyToUnityMesh re-uploads them on every Draw.
				this.mesh.MarkDynamic();

				this.VertexCapacity = vertexCapacity;
				this.IndexCapacity = indexCapacity;

				this.Vertices = new Vector3[this.VertexCapacity];
				this.Normales = new Vector3[this.VertexCapacity];
				this.Uvs = new Vector2[this.VertexCapacity];
				this.Colors = new Color[this.VertexCapacity];

				this.Indices = new int[this.IndexCapacity];

				this.ClearVertices();
				this.ClearIndices();

				GameObject gameObject = new GameObject(gameObjectName);
				// Only a weak reference is kept, so SetActive checks that the GameObject still
				// exists before using it.
				this.gameObjectWeakRef = new WeakReference(gameObject);
				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				this.meshRenderer = gameObject.AddComponent<MeshRenderer>();
				gameObject.transform.parent = parentTransform;

				gameObject.SetActive(false);
				this.meshRenderer.material = this.meshMaterial;
				meshFilter.mesh = this.mesh;

				this.Close();
			}

			public int IndexCapacity { get; private set; }

			public int VertexCapacity { get; private set; }

			/// <summary>
			/// Resets only the cursors. The arrays keep last frame's data until overwritten, and
			/// Close zeroes the stale indices.
			/// </summary>
			public void Clear()
			{
				this.FirstIndexIndex = 0;
				this.FirstVertexIndex = 0;
			}

			/// <summary>
			/// Indices past the cursor are set to 0. Leftovers from a larger earlier frame then all
			/// point to vertex 0 and draw as degenerate primitives instead of old shapes.
			/// </summary>
			public void Close()
			{
				this.ClearRemainingIndices();
			}

			/// <summary>
			/// Uploads the arrays at full capacity each time, not just the written part; Close has
			/// already set the unused indices to 0.
			/// </summary>
			public void ApplyToUnityMesh()
			{
				this.mesh.vertices = this.Vertices;
				this.mesh.normals = this.Normales;
				this.mesh.uv = this.Uvs;
				this.mesh.colors = this.Colors;
				this.mesh.SetIndices(this.Indices, this.topology, 0);
			}

			public void SetActive(bool active)
			{
				GameObject gameObject = this.gameObjectWeakRef.Target as GameObject;

				// Unity's bool conversion is false both for null and for a destroyed GameObject.
				if (gameObject)
				{
					gameObject.SetActive(active);
				}
			}

			public void SetMaterial(Material material)
			{
				this.meshMaterial = material;
				this.meshRenderer.material = material;
			}

			private void ClearVertices()
			{
				for (int i = 0; i < this.VertexCapacity; i++)
				{
					this.Vertices[i] = Vector3.zero;
					this.Normales[i] = Vector3.zero;
					this.Uvs[i] = Vector2.zero;
					this.Colors[i] = Color.black;
				}
			}

			private void ClearIndices()
			{
				for (int i = 0; i < this.IndexCapacity; i++)
				{
					this.Indices[i] = 0;
				}
			}

			private void ClearRemainingIndices()
			{
				for (int i = this.FirstIndexIndex; i < this.IndexCapacity; i++)
				{
					this.Indices[i] = 0;
				}
			}
		}

		/// <summary>
		/// A pool of holders that share one material, topology and capacity. At most one holder is
		/// current, meaning being filled. Holders that are full or finished move to the used list,
		/// and Clear returns used holders to the unused list.
		/// </summary>
		public struct GameObjectAndMeshHolders
		{
			public Material Material;
			private Transform parentTransform;

			private List<GameObjectAndMeshHolder> notUsedGameObjectAndMeshHolders;
			private List<GameObjectAndMeshHolder> usedGameObjectAndMeshHolders;

			private GameObjectAndMeshHolder currentGameObjectAndMeshHolder;

			private int gameObjectAndMeshHolderVertexCapacity;
			private int gameObjectAndMeshHolderIndexCapacity;
			private MeshTopology meshTopology;
			private string gameObjectName;

			public void Init(Transform parentTransform, string gameObjectName, int vertexCapacity, int indexCapacity, Material material, MeshTopology meshTopology)
			{
				this.gameObjectName = gameObjectName;
				this.notUsedGameObjectAndMeshHolders = new List<GameObjectAndMeshHolder>();
				this.usedGameObjectAndMeshHolders = new List<GameObjectAndMeshHolder>();
				this.parentTransform = parentTransform;
				this.gameObjectAndMeshHolderVertexCapacity = vertexCapacity;
				this.gameObjectAndMeshHolderIndexCapacity = indexCapacity;
				this.meshTopology = meshTopology;
				this.Material = material;
			}

			/// <summary>
			/// The current holder is not handled here. Close sets it to null after filing it as
			/// used, so after a Draw it is already in the used list.
			/// </summary>
			public void Clear()
			{
				foreach (var gameObjectAndMeshHolder in this.usedGameObjectAndMeshHolders)
				{
					gameObjectAndMeshHolder.Clear();
					gameObjectAndMeshHolder.SetActive(false);
					this.notUsedGameObjectAndMeshHolders.Add(gameObjectAndMeshHolder);
				}

				this.usedGameObjectAndMeshHolders.Clear();
			}

			public void Close()
			{
				// The current holder must be retired first; otherwise its data would be neither
				// uploaded nor shown.
				if (this.currentGameObjectAndMeshHolder != null)
				{
					this.CloseCurrentGameObjectAndMeshHolder();
				}

				foreach (var holder in this.usedGameObjectAndMeshHolders)
				{
					holder.ApplyToUnityMesh();
				}

				foreach (var holder in this.usedGameObjectAndMeshHolders)
				{
					holder.SetActive(true);
				}
			}

			/// <summary>
			/// Updates holders in all three places so that any holder handed out later also carries
			/// the new material.
			/// </summary>
			public void SetMaterial(Material material)
			{
				if (material != this.Material)
				{
					this.Material = material;

					foreach (var holder in this.notUsedGameObjectAndMeshHolders)
					{
						holder.SetMaterial(material);
					}

					if (this.currentGameObjectAndMeshHolder != null)
					{
						this.currentGameObjectAndMeshHolder.SetMaterial(material);
					}

					foreach (var holder in this.usedGameObjectAndMeshHolders)
					{
						holder.SetMaterial(material);
					}
				}
			}

			/// <summary>
			/// Returns a holder with room for the request, moving to another holder when the
			/// current one would reach its capacity. Because the test is &gt;=, a request that
			/// would exactly fill the holder also moves on. For example, with FirstIndexIndex 49998
			/// and 2 indices needed in a 50000-index holder, another holder is taken.
			/// </summary>
			public GameObjectAndMeshHolder GetOrCreateGameObjectAndMeshHolder(int neededVertex, int neededIndex)
			{
				if (this.currentGameObjectAndMeshHolder != null)
				{
					if ((this.currentGameObjectAndMeshHolder.FirstIndexIndex + neededIndex >= this.currentGameObjectAndMeshHolder.IndexCapacity) ||
						(this.currentGameObjectAndMeshHolder.FirstVertexIndex + neededVertex >= this.currentGameObjectAndMeshHolder.VertexCapacity))
					{
						this.CloseCurrentGameObjectAndMeshHolder();
					}
				}

				if (this.currentGameObjectAndMeshHolder == null)
				{
					if (this.notUsedGameObjectAndMeshHolders.Count > 0)
					{

						// Reuses the holder at the end of the unused list first.
						this.currentGameObjectAndMeshHolder = this.notUsedGameObjectAndMeshHolders[this.notUsedGameObjectAndMeshHolders.Count - 1];
						this.notUsedGameObjectAndMeshHolders.RemoveRange(this.notUsedGameObjectAndMeshHolders.Count - 1, 1);
					}
					else
					{
						// No pooled holder is left, so a new GameObject is created. Holders are
						// never released, so the pool keeps as many as the busiest Draw needed.
						this.currentGameObjectAndMeshHolder = new GameObjectAndMeshHolder(this.parentTransform, this.gameObjectName, this.gameObjectAndMeshHolderVertexCapacity, this.gameObjectAndMeshHolderIndexCapacity, this.meshTopology, this.Material);
					}
				}

				return this.currentGameObjectAndMeshHolder;
			}

			/// <summary>
			/// Zeroes its trailing indices and files it as used, so the next Close uploads and
			/// shows it.
			/// </summary>
			private void CloseCurrentGameObjectAndMeshHolder()
			{
				this.currentGameObjectAndMeshHolder.Close();
				this.usedGameObjectAndMeshHolders.Add(this.currentGameObjectAndMeshHolder);
				this.currentGameObjectAndMeshHolder = null;
			}
		}
	}
}
