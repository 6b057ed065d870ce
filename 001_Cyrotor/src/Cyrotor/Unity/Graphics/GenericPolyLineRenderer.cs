/*
 * Draws a polyline of generic apexes on the GPU and animates it between two shapes. Each pair
 * entry holds a Low and a High apex: ApplyPoints writes the caller's points into one side, and
 * Update drives a weight sent to the material, so successive point sets alternate between Low and
 * High. The pairs live in a GPU buffer bound to a material property block, and Update rebuilds a
 * command buffer holding one procedural point draw. Init or EnsureMinCapacity must run before
 * ApplyPoints or Update, because they create the property block, command buffer and arrays the
 * other methods use.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace Cyrotor.Unity.Graphics
{
	using Time = UnityEngine.Time;
	[Serializable]
	public abstract class GenericPolyLineRenderer<TApex> where TApex : struct
	{
		private static readonly string BufferMaterialPropertyName = "_FunctionData";
		private static readonly string PointCountMaterialPropertyName = "_FunctionPointCount";
		private static readonly string PointWeightMaterialPropertyName = "_FunctionPointWeight";
		private static readonly string ThicknessMaterialPropertyName = "_Thickness";
		private static readonly string ColorMaterialPropertyName = "_Color";
		private static readonly string DataScaleOffsetMaterialPropertyName = "_DataScaleOffset";

		private static int bufferMaterialPropertyId = -1;
		private static int pointCountMaterialPropertyId = -1;
		private static int pointWeightMaterialPropertyId = -1;
		private static int thicknessMaterialPropertyId = -1;
		private static int colorMaterialPropertyId = -1;
		private static int dataScaleOffsetMaterialPropertyId = -1;

		/// <summary>
		/// Sequential layout with 4-byte packing keeps Low directly followed by High, which is the
		/// element layout uploaded into the GPU buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=4)]
		public struct ApexPairStruct<TApex_> where TApex_ : struct
		{
			public TApex_ Low;
			public TApex_ High;
		}

		/// <summary>
		/// Not serialized, so after Unity deserializes this object it reads false and the next Init
		/// rebuilds the property block, command buffer and GPU buffer.
		/// </summary>
		[NonSerialized]
		private bool init;

		[SerializeField]
		private int baseApexCount = 256;
		[SerializeField]
		private int indexPerPoint = 1;
		[SerializeField]
		private int passIndex;
		[SerializeField]
		private bool verbose;

		[SerializeField]
		private float thickness = 0.1f;
		[SerializeField]
		private Color color = Color.white;
		[SerializeField]
		private Material material;
		[SerializeField]
		private Vector2 dataScale = Vector2.one;
		[SerializeField]
		private Vector2 dataOffset = Vector2.zero;

		[SerializeField, Range(0, 1)]
		private float functionWeight = 0.0f;
		[SerializeField]
		private TApex[] points;

		private CommandBuffer commandBuffer;
		private MaterialPropertyBlock materialPropertyBlock;
		private HxFxRWBuffer<ApexPairStruct<TApex>> computeBuffer;
		private ApexPairStruct<TApex>[] apexPairData;
		private bool computeBufferDataDirty;
		/// <summary>
		/// Number of pairs set by the last ApplyPoints; Update draws only when it exceeds one.
		/// </summary>
		private int definedPointCount = 0;
		// When computeBuffer is to be released but has already been set to material, we store it temporarily in this var to release it later
		private HxFxRWBuffer<ApexPairStruct<TApex>> computeBufferToRelease = null;

		private float startTransitionTime;
		private float transitionTime;

		private bool playAnim;
		/// <summary>
		/// Chooses which side of each pair the next ApplyPoints fills; it is flipped before
		/// writing, so true means Low gets the new points and the weight runs from 1 down to 0.
		/// </summary>
		private bool layerXY = true;

		protected GenericPolyLineRenderer()
		{
		}

		public TApex[]  Points { get { return points; } }

		public CommandBuffer    CommandBuffer { get { return commandBuffer; } }
		
		public MaterialPropertyBlock    MaterialPropertyBlock { get { return materialPropertyBlock; } }

		public int  BaseApexCount
		{
			get
			{
				return baseApexCount;
			}
			set
			{
				baseApexCount = value;
			}
		}

		public int  MaterialPassIndex
		{
			get
			{
				return passIndex;
			}
			set
			{
				passIndex = value;
			}
		}

		public int  IndexPerPoint
		{
			get
			{
				return indexPerPoint;
			}
			set
			{
				indexPerPoint = value;
			}
		}

		public float Thickness
		{
			get
			{
				return thickness;
			}
			set
			{
				thickness = value;
			}
		}

		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public Vector2 DataScale
		{
			get
			{
				return dataScale;
			}
			set
			{
				dataScale = value;
			}
		}

		public Vector2 DataOffset
		{
			get
			{
				return dataOffset;
			}
			set
			{
				dataOffset = value;
			}
		}

		public bool Verbose
		{
			get
			{
				return verbose;
			}
			set
			{
				verbose = value;
			}
		}

		public Material Material
		{
			get
			{
				return material;
			}
			set
			{
				material = value;
			}
		}

		public float FunctionWeight
		{
			get
			{
				return functionWeight;
			}
			set
			{
				functionWeight = value;
			}
		}

		/// <summary>
		/// Starts a timed transition to the first pointCount entries of Points, which the caller
		/// fills beforehand; pointCount must not exceed the capacity set by Init or
		/// EnsureMinCapacity.
		/// </summary>
		public void ApplyPoints(int pointCount, float duration)
		{
			float now = Time.time;
			// A transition is still running, so its current blend is frozen into the side that is
			// about to become the start, and the new transition begins from the shape shown now
			// instead of jumping.
			if(now < startTransitionTime + transitionTime)
			{
				float lerpFactor = (now - startTransitionTime) / transitionTime;
				// Rebuilds the weight Update is sending; for example, layerXY true with 30% of the
				// duration elapsed gives 0.7.
				lerpFactor = layerXY ? 1.0f - lerpFactor : lerpFactor;
				for(int i = 0 ; i < pointCount ; ++i)
				{
					var pair = this.apexPairData[i];
					var apex = Lerp(pair.Low, pair.High, lerpFactor);
					if(layerXY)
						pair.Low = apex;
					else
						pair.High = apex;
					this.apexPairData[i] = pair;
				}
			}

			// capture start data
			layerXY = !layerXY;
			// After the flip, true puts the new target in Low and false puts it in High, leaving
			// the other side as the start.
			if(layerXY)
			{
				for(int i = 0 ; i < pointCount ; ++i)
				{
					this.apexPairData[i].Low = points[i];
				}
			}
			else
			{
				for(int i = 0 ; i < pointCount ; ++i)
				{
					this.apexPairData[i].High = points[i];
				}
			}

			this.transitionTime = duration;
			this.startTransitionTime = Time.time;
			this.definedPointCount = pointCount;
			this.computeBufferDataDirty = true;
			this.playAnim = true;
		}

		public abstract TApex  Lerp(TApex first, TApex second, float lerpFactor);

		/// <summary>
		/// Doubles the capacity until it reaches size; for example, 256 with a request of 600 goes
		/// to 512 and then 1024. A request at or below the capacity leaves the arrays and GPU
		/// buffer unchanged.
		/// </summary>
		public void EnsureMinCapacity(int size)
		{
			if(!init)
				Init();

			int current = apexPairData.Length;
			int newSize = current;
			while(newSize < size)
				newSize *= 2;

			if(newSize > current)
				Grow(newSize);
		}

		public virtual void    Update(Matrix4x4 localToWorldMatrix, float time)
		{
			// A buffer swapped out by Grow was still bound to the material, so it is released
			// here, one Update later.
			if(this.computeBufferToRelease != null)
			{
				this.computeBufferToRelease.Release();
				this.computeBufferToRelease = null;
			}

			if(computeBufferDataDirty)
			{
				computeBuffer.SetData(apexPairData);
			}

			// The command buffer is rebuilt on each call, so it holds at most this frame's single
			// draw; with fewer than two points it stays empty.
			commandBuffer.Clear();

			if(definedPointCount > 1)
			{
				int indexPerPoint = this.indexPerPoint > 1 ? this.indexPerPoint : 1;
				// Uses points topology with one vertex per index, minus one; for example, 10
				// points with IndexPerPoint 2 give 19 vertices. An IndexPerPoint below 1 counts as
				// 1.
				int vertexCount = definedPointCount * indexPerPoint - 1;

				materialPropertyBlock.SetFloat(pointCountMaterialPropertyId, definedPointCount);

				if(playAnim)
				{
					float now = Time.time;
					if(now < startTransitionTime + transitionTime)
					{
						float lerpFactor = (now - startTransitionTime) / transitionTime;
						functionWeight = layerXY ? 1.0f - lerpFactor : lerpFactor;
					}
					else
					{
						// Once the duration has elapsed, the weight snaps to the target side (0
						// for Low, 1 for High), and animation stops until the next ApplyPoints.
						functionWeight = layerXY ? 0 : 1;
						playAnim = false;
					}
				}

				Vector4 dataScaleOffset = new Vector4(this.dataScale.x, this.dataScale.y, this.dataOffset.x, this.dataOffset.y);

				materialPropertyBlock.SetFloat(pointWeightMaterialPropertyId, functionWeight);
				materialPropertyBlock.SetFloat(thicknessMaterialPropertyId, thickness);
				materialPropertyBlock.SetColor(colorMaterialPropertyId, color);
				materialPropertyBlock.SetVector(dataScaleOffsetMaterialPropertyId, dataScaleOffset);
				commandBuffer.DrawProcedural(
					localToWorldMatrix, 
					material, 
					passIndex, 
					MeshTopology.Points, 
					vertexCount, 
					1, 
					materialPropertyBlock);
			}
		}

		/// <summary>
		/// The property block and command buffer must exist before Grow, which clears the command
		/// buffer and binds into the property block. Later calls only rename the command buffer,
		/// whose name is the type followed by name.
		/// </summary>
		public void    Init(string name = "")
		{
			if(!init)
			{
				InitMaterialPropertyId();

				materialPropertyBlock = new MaterialPropertyBlock();
				commandBuffer = new CommandBuffer();
				commandBuffer.name = string.Format("{1} {0}", name, GetType());

				Grow(baseApexCount);

				init = true;
			}
			else
			{
				commandBuffer.name = string.Format("{1} {0}", name, GetType());
			}
		}

		/// <summary>
		/// Releases both GPU buffers and marks the renderer uninitialised; the arrays are kept, so
		/// a later Init reuses their contents when baseApexCount does not exceed their length.
		/// </summary>
		public void    Clear()
		{
			if(verbose) Diagnostics.Log("{0}.Clear", GetType());

			if(computeBuffer != null)
			{
				computeBuffer.Release();
				computeBuffer = null;
			}
			if(computeBufferToRelease != null)
			{
				computeBufferToRelease.Release();
				computeBufferToRelease = null;
			}
			init = false;
		}
		
		/// <summary>
		/// Runs once per closed generic type, since each TApex gets its own copies of these static
		/// fields; the first ID serves as the resolved flag.
		/// </summary>
		private static void InitMaterialPropertyId()
		{
			if(bufferMaterialPropertyId == -1)
			{
				bufferMaterialPropertyId = Shader.PropertyToID(BufferMaterialPropertyName);
				pointCountMaterialPropertyId = Shader.PropertyToID(PointCountMaterialPropertyName);
				pointWeightMaterialPropertyId = Shader.PropertyToID(PointWeightMaterialPropertyName);
				thicknessMaterialPropertyId = Shader.PropertyToID(ThicknessMaterialPropertyName);
				colorMaterialPropertyId = Shader.PropertyToID(ColorMaterialPropertyName);
				dataScaleOffsetMaterialPropertyId = Shader.PropertyToID(DataScaleOffsetMaterialPropertyName);
			}
		}

		/// <summary>
		/// Never shrinks: each array is reallocated only when newSize exceeds its length, and the
		/// old entries are copied over. The GPU buffer is recreated on every call, sized to the
		/// pair array.
		/// </summary>
		private void    Grow(int newSize)
		{
			int size = apexPairData != null ? apexPairData.Length : 0;

			if(verbose) Diagnostics.Log("{2}.Grow {0} -> {1}", size, newSize, GetType());

			ApexPairStruct<TApex>[] newDatas = apexPairData;
			if(newSize > size)
			{
				newDatas = new ApexPairStruct<TApex>[newSize];
				int minSize = (size < newSize) ? size : newSize;
				for(int i = 0 ; i < minSize ; ++i)
				{
					newDatas[i] = apexPairData[i];
				}
			}

			TApex[] newPoints = points;
			int pointSize = points != null ? points.Length : 0;
			if(newSize > pointSize)
			{
				newPoints = new TApex[newSize];
				int minSize = (pointSize < newSize) ? pointSize : newSize;
				for(int i = 0 ; i < minSize ; ++i)
				{
					newPoints[i] = points[i];
				}
			}

			// Notes on release/create of DataBuffer and MaterialProperty
			// it is not necessary to remove a data from the material property 
			// if it is to be replaced
			// furthermore it could lead to a memory leak
			//
			if(computeBuffer != null)
			{
				// Only one retired buffer is held, so one still pending from an earlier Grow since
				// the last Update is released immediately.
				if(this.computeBufferToRelease != null)
				{
					this.computeBufferToRelease.Release();
					this.computeBufferToRelease = null;
				}
				this.computeBufferToRelease = computeBuffer;
				computeBuffer = null;
			}

			computeBuffer = new HxFxRWBuffer<ApexPairStruct<TApex>>(
				"PolylineBuffer", 
				newDatas.Length, 
				default(ApexPairStruct<TApex>), 
				HxFxRwBufferOption.CPUWritable | HxFxRwBufferOption.MaterialParameters | HxFxRwBufferOption.UseIntTextureToHoldContent);

			computeBuffer.Create(true);
			this.apexPairData = newDatas;
			this.points = newPoints;

			commandBuffer.Clear();
			computeBuffer.AddToMaterialPropertyBlock(BufferMaterialPropertyName, materialPropertyBlock);
			// Marked dirty so the next Update uploads the copied pairs into the new buffer.
			this.computeBufferDataDirty = true;
		}
	}
}
