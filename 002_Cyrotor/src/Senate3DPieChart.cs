/*
 * Draws an animated 3D pie chart whose sector angles come from percentages, and reports which
 * sector the mouse is over. Each sector's animated values live in GPU color slots from a color
 * evolution service; the chart addresses them by slot index, packed into Color32 values. Sector
 * geometry and slot data sit in two parallel lists that always share indices. Every edit
 * recomputes the angles and marks the renderer dirty, and the next Render pushes the data to
 * either a multi-pass ShaderModel3 renderer or a single-draw ShaderModel4 renderer. A display
 * method supplies the viewport, camera and mouse position. OnEnable must run before Update, which
 * then animates, rotates, picks the hovered sector and draws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;

public class Senate3DPieChart : MonoBehaviour
{
	/// <summary>
	/// Layer is used twice: OnEnable turns it into the camera's culling mask, and every DrawMesh
	/// call draws on it. A null RenderCamera is filled in from the display method.
	/// </summary>
	[Serializable]
	public struct RenderingParameters
	{
		public int Layer;
		public Camera RenderCamera;
	}

	/// <summary>
	/// Per-sector geometry handed to the renderers. The ShaderModel4 path copies these structs
	/// straight into a ComputeBuffer, so the field order and layout are part of what the shader
	/// reads. Each Color32 field packs two 16-bit slot indices made by EncodeIndex.
	/// </summary>
	[Serializable]
	public struct PieSectorData
	{
		public float Radius;
		public float StartAngle;
		public float EndAngle;
		public float Elevation;
		public Color32 EncodedColorIndexes;
		public Color32 EncodedElevationIndexes;
		public Color32 EncodedAngleIndexes;
		public Color32 EncodedIconColorIndexes;
		public Color32 EncodedRadiusWidthIndexes;

		/// <summary>
		/// The angles start at zero because AddSector and InsertSector call UpdateSectorAngle right
		/// after building this. The first index of the fill-color pair is always 0.
		/// </summary>
		public PieSectorData(PieSectorInfo info, Senate3DPieChart pieChart)
		{
			this.Radius = pieChart.PieChartParams.DefaultRadius;
			this.StartAngle = 0.0f;
			this.EndAngle = 0.0f;
			this.Elevation = 0.0f;
			this.EncodedColorIndexes = Senate3DPieChart.EncodeIndex(0, info.FillColorSlot);
			this.EncodedElevationIndexes = Senate3DPieChart.EncodeIndex(info.ElevationSlot, info.LayerElevationMultiplierSlot);
			this.EncodedAngleIndexes = Senate3DPieChart.EncodeIndex(info.StartAngleSlot, info.EndAngleSlot);
			this.EncodedIconColorIndexes = Senate3DPieChart.EncodeIndex(info.IconColorSlot, 0);
			this.EncodedRadiusWidthIndexes = Senate3DPieChart.EncodeIndex(info.RadiusSlot, info.WidthSlot);
		}
	}

	/// <summary>
	/// CPU-side state for one sector: its display inputs plus the color-slot indices that hold its
	/// animated values. Every slot index is -1 when the service was not loaded at construction.
	/// </summary>
	[Serializable]
	public struct PieSectorInfo
	{
		public Texture2D Icon;
		public Color BaseColor;
		public IGPUAnimation Animation;
		public float Percentage;

		public int FillColorSlot;
		public int ElevationSlot;
		public int LayerElevationMultiplierSlot;
		public int StartAngleSlot;
		public int EndAngleSlot;
		public int IconColorSlot;
		public int RadiusSlot;
		public int WidthSlot;

		/// <summary>
		/// These are 0..1 values that get written into slots scaled by 255 and truncated. For
		/// example, 0.5 becomes (byte)127.5 = 127.
		/// </summary>
		public float ElevationValue01;
		public float LayerElevationMultiplier01;
		public float Hover01;

		public PieSectorInfo(Texture2D icon, float percentage, Color baseColor, Senate3DPieChart pieChart)
		{
			var zero = new Color32(0, 0, 0, 0);
			this.Icon = icon;
			this.BaseColor = baseColor;
			this.ElevationValue01 = 0.5f;
			this.LayerElevationMultiplier01 = 0.0f;
			this.Hover01 = 0.0f;
			this.Animation = null;
			this.Percentage = percentage;

			// Reading ColorEvolutionService fetches the service again if it is missing or not
			// loaded, so this test can trigger a lookup.
			if (pieChart.ColorEvolutionService.Loaded)
			{
				this.FillColorSlot = pieChart.ColorEvolutionService.RegisterColorSlot(this.BaseColor);
				// The elevation goes in the red channel. With the default of 0.5 the slot starts
				// at 127.
				this.ElevationSlot = pieChart.ColorEvolutionService.RegisterColorSlot(new Color32((byte)(255.0f * this.ElevationValue01), 0, 0, 0));
				// Red holds the layer elevation multiplier and green holds the hover amount, which
				// ChangeHoverIndex later animates together.
				this.LayerElevationMultiplierSlot = pieChart.ColorEvolutionService.RegisterColorSlot(new Color32((byte)(255.0f * this.LayerElevationMultiplier01), (byte)(255.0f * this.Hover01), 0, 0));
				this.StartAngleSlot = pieChart.ColorEvolutionService.RegisterColorSlot(zero);
				this.EndAngleSlot = pieChart.ColorEvolutionService.RegisterColorSlot(zero);
				this.IconColorSlot = pieChart.ColorEvolutionService.RegisterColorSlot(pieChart.PieChartParams.IconColor);
				this.RadiusSlot = pieChart.ColorEvolutionService.RegisterColorSlot(zero);
				this.WidthSlot = pieChart.ColorEvolutionService.RegisterColorSlot(zero);
			}
			else
			{
				// -1 marks "no slot". Passed through EncodeIndex, -1 becomes the bytes 255 and
				// 255, because its low 16 bits are all ones.
				this.FillColorSlot = -1;
				this.ElevationSlot = -1;
				this.LayerElevationMultiplierSlot = -1;
				this.StartAngleSlot = -1;
				this.EndAngleSlot = -1;
				this.IconColorSlot = -1;
				this.RadiusSlot = -1;
				this.WidthSlot = -1;
			}
		}

		/// <summary>
		/// Every ShaderModel3 pass skips sectors with zero or negative percentage.
		/// UpdateSectorAngle still gives them a zero-width position.
		/// </summary>
		public bool ShouldBeDrawn { get { return this.Percentage > 0.0f; } }

		/// <summary>
		/// Because this is a struct method, only the value it is called on is reset to -1.
		/// RemoveSector and Clear call it on copies whose list entries are removed right
		/// afterwards.
		/// </summary>
		public void FreeSlots(Senate3DPieChart pieChart)
		{
			// When the service is unavailable, nothing is returned to it and the indices are only
			// marked -1.
			if (pieChart.IsColorEvolutionServiceAvailable)
			{
				pieChart.ColorEvolutionService.FreeColorSlot(this.FillColorSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.ElevationSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.LayerElevationMultiplierSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.StartAngleSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.EndAngleSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.IconColorSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.RadiusSlot);
				pieChart.ColorEvolutionService.FreeColorSlot(this.WidthSlot);
			}

			this.FillColorSlot = -1;
			this.ElevationSlot = -1;
			this.LayerElevationMultiplierSlot = -1;
			this.StartAngleSlot = -1;
			this.EndAngleSlot = -1;
			this.IconColorSlot = -1;
			this.RadiusSlot = -1;
			this.WidthSlot = -1;
		}
	}

	[Serializable]
	public struct PieChartParameters
	{
		/// <summary>
		/// SectorColor1 and SectorColor2 alternate by sector index when UsePerSectorColors is off
		/// (see AddSector).
		/// </summary>
		public Color SectorColor1;
		public Color SectorColor2;
		public Color UpperLayerColor;
		public Color StrokeColor;
		public Color IconColor;

		/// <summary>
		/// The ShaderModel3 Render reads indices 0 to 3: [0] is the upper layer, [1] the blur, [2]
		/// the stroke and [3] the icons. The array needs at least four entries.
		/// </summary>
		public float[] Origins;
		public float RotationSpeed;
		public float RotationSlope;
		public float StartAngleSpeed;
		public float EndAngleSpeed;
		public float UnfoldSpeed;
		public float RadiusSpeed;
		public float IconFadeSpeed;
		public float ColorFadeSpeed;
		public float GlobalDelay;
		public float HoverUnfoldDelay;
		public float AppearUnfoldDelay;
		public float AppearRadiusDelay;

		/// <summary>
		/// SectorSpacing is in radians and is trimmed from both ends of every sector, leaving a gap
		/// of twice this value between neighbours.
		/// </summary>
		[Space(3.0f)]
		public float SectorSpacing;
		public float DefaultRadius;
		public float Width;
		public float IconSize;

		/// <summary>
		/// These min/max pairs go to the shader as _PieElevationRanges and _PieRadiusWidthRanges,
		/// alongside the 0..255 values held in the slots.
		/// </summary>
		public float MinElevation;
		public float MaxElevation;
		public float MinLayerElevationMultiplier;
		/// <summary>
		/// It is normalised as (Default - Min) / (Max - Min). For example, min 0, max 2 and default
		/// 1 give 0.5, which is stored as 127. Equal Min and Max would divide by zero.
		/// </summary>
		public float DefaultLayerElevationMultiplier;
		public float MaxLayerElevationMultiplier;
		public float MinWidth;
		public float MaxWidth;
		public float MinRadius;
		public float MaxRadius;
	}

	/// <summary>
	/// Read once, in OnEnable, to choose the renderer. Changing it later has no effect on an
	/// existing renderer.
	/// </summary>
	public enum DebugRendererType
	{
		ShaderModel3,
		ShaderModel4
	}

	/// <summary>
	/// Read once, the first time CheckDisplayMethod runs.
	/// </summary>
	public enum DisplayMethod
	{
		UseAge,
		Standalone
	}

	public enum BackgroundTextureMode
	{
		/// <summary>
		/// NoBackground makes RenderBackground return before anything is blitted.
		/// </summary>
		UseCustomTexture = 0,
		NoBackground
	}

	public delegate void PieChartCallback(Senate3DPieChart pieChart);

	/// <summary>
	/// Contract: PieChart is set before Init, RefreshData runs whenever the chart is dirty and
	/// before Render, and OnDestroy releases GPU resources.
	/// </summary>
	public interface IPieChartRenderer
	{
		Senate3DPieChart PieChart { set; get; }

		void Init();
		void OnDestroy();
		void Render();
		void RefreshData();
	}

	/// <summary>
	/// Hides where the viewport rectangle, camera, visibility and mouse position come from.
	/// PieChart must be assigned before Init.
	/// </summary>
	private interface IDisplayMethod
	{
		Senate3DPieChart PieChart { set; get; }
		bool IsVisible { get; }

		void Init();
		void ComputePosition(out Rect viewportRect);
		void ForceViewportUpdate();
		Camera FindCamera();
		Vector3 GetMousePosition();
	}

	/// <summary>
	/// Takes everything from the nearest AgePrimitiveViewport in the parents and its AgeTransform.
	/// </summary>
	private class AgeDisplayMethod : IDisplayMethod
	{
		private AgeManager ageManager;

		public AgeTransform ParentTransform { set; get; }
		public AgePrimitiveViewport ParentViewport { set; get; }
		/// <summary>
		/// Looked up lazily in the parents on first use, then cached.
		/// </summary>
		public AgeManager AgeManager
		{
			get
			{
				if (this.ageManager == null)
					this.ageManager = this.PieChart.GetComponentInParent<AgeManager>();
				return this.ageManager;
			}
		}
		public Senate3DPieChart PieChart { set; get; }
		/// <summary>
		/// Initialises itself when needed, so it works even if Init was never called.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				if (this.ParentTransform == null)
					this.Init();
				return this.ParentTransform.IsVisibleInHierarchy();
			}
		}

		/// <summary>
		/// Needs an AgePrimitiveViewport in the parents that also carries an AgeTransform.
		/// </summary>
		public void Init()
		{
			this.ParentViewport = this.PieChart.GetComponentInParent<AgePrimitiveViewport>();
			this.ParentTransform = this.ParentViewport.GetComponent<AgeTransform>();
		}

		public void ComputePosition(out Rect viewportRect)
		{
			viewportRect = this.ParentTransform.GetGlobalPosition();
		}

		public void ForceViewportUpdate()
		{
			this.ParentViewport.OnPositionRecomputed(true);
		}

		public Camera FindCamera()
		{
			return this.ParentViewport.GetComponent<Camera>();
		}

		public Vector3 GetMousePosition()
		{
			return this.AgeManager.Cursor;
		}
	}

	/// <summary>
	/// Always visible after Init. The viewport comes from a parent Senate3DPieChartDisplay, the
	/// camera from a parent Camera and the mouse from Input.
	/// </summary>
	private class StandaloneDisplayMethod : IDisplayMethod
	{
		private Senate3DPieChartDisplay displayComponent;

		public Senate3DPieChart PieChart { set; get; }
		public Senate3DPieChartDisplay DisplayComponent
		{
			get
			{
				if (this.displayComponent == null)
					this.displayComponent = this.PieChart.GetComponentInParent<Senate3DPieChartDisplay>();
				return this.displayComponent;
			}
		}
		public bool IsVisible { set; get; }

		public void Init()
		{
			this.IsVisible = true;
		}

		public void ComputePosition(out Rect viewportRect)
		{
			viewportRect = this.DisplayComponent.ViewportRect;
		}

		public void ForceViewportUpdate()
		{
			// Nothing here
		}

		public Camera FindCamera()
		{
			return this.PieChart.GetComponentInParent<Camera>();
		}

		public Vector3 GetMousePosition()
		{
			return Input.mousePosition;
		}
	}

	/// <summary>
	/// Draws each sector in five passes with Graphics.DrawMesh. Sector i always uses the
	/// MaterialPropertyBlock at pool index i, which holds its per-sector shader values.
	/// </summary>
	public class SM3PieChartRenderer : IPieChartRenderer
	{
		/// <summary>
		/// These are section counts for PieSectorMesh. Three sections give 6 vertices and 4
		/// triangles; eight sections give 16 vertices and 14 triangles.
		/// </summary>
		private const int SmallPiesectorVertexCount = 3;
		private const int LargePiesectorVertexCount = 8;

		private List<MaterialPropertyBlock> propertyBlockPool;
		private Mesh smallPieSectorMesh;
		private Mesh largePieSectorMesh;
		private Mesh quadMesh;

		public Senate3DPieChart PieChart { set; get; }

		public static Mesh LargeSectorMesh()
		{
			var ret = PieSectorMesh(LargePiesectorVertexCount);
			ret.name = "Cyrotor.Senate3DPieChart.Large";
			return ret;
		}

		public static Mesh SmallPieSectorMesh()
		{
			var ret = PieSectorMesh(SmallPiesectorVertexCount);
			ret.name = "Cyrotor.Senate3DPieChart.Small";
			return ret;
		}

		/// <summary>
		/// Builds the two sector meshes once. The icon quad is built lazily in RenderIcon.
		/// </summary>
		public void Init()
		{
			if (this.smallPieSectorMesh == null)
				this.smallPieSectorMesh = Senate3DPieChart.SM3PieChartRenderer.SmallPieSectorMesh();
			if (this.largePieSectorMesh == null)
				this.largePieSectorMesh = Senate3DPieChart.SM3PieChartRenderer.LargeSectorMesh();
		}

		public void OnDestroy()
		{
		}

		/// <summary>
		/// The pool only grows. It keeps at least one block per sector so the index-matched lookups
		/// in RefreshData and Render stay in range.
		/// </summary>
		public void CheckPropertyBlockPool()
		{
			if (this.propertyBlockPool == null)
				this.propertyBlockPool = new List<MaterialPropertyBlock>();

			if (this.propertyBlockPool.Count < this.PieChart.sectorsData.Count)
			{
				var toAdd = (this.PieChart.sectorsData.Count - this.propertyBlockPool.Count);
				for (int i = 0; i < toAdd; ++i)
					this.propertyBlockPool.Add(new MaterialPropertyBlock());
			}
		}

		/// <summary>
		/// Writes every sector's shader inputs into its pooled block. RenderSector later adds the
		/// per-pass color, layer elevation and override flag.
		/// </summary>
		public void RefreshData()
		{
			this.CheckPropertyBlockPool();

			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				var sector = this.PieChart.sectorsData[i];
				var sectorInfo = this.PieChart.sectorsInfo[i];
				var properties = this.propertyBlockPool[i];

				// This uses the same π/2 threshold as RenderSector, so _PolygonVertexCount matches
				// the mesh that gets drawn. For example, a span of 2.0 rad exceeds 1.5708 and
				// gives 8.
				var vertexCount = (sector.EndAngle - sector.StartAngle) > (float)(Math.PI / 2) ? LargePiesectorVertexCount : SmallPiesectorVertexCount;

				Rect vp;
				this.PieChart.ComputeViewport(out vp);
				var vec = new Vector4(vp.x, vp.y, vp.width, vp.height);
				if (sectorInfo.Icon != null)
					properties.SetTexture("_PieIconTex", sectorInfo.Icon);

				// Common values
				properties.SetFloat("_PieWidth", this.PieChart.PieChartParams.Width);
				properties.SetFloat("_PieRadius", sector.Radius);
				properties.SetFloat("_PieStartAngle", sector.StartAngle);
				properties.SetFloat("_PieEndAngle", sector.EndAngle);
				properties.SetFloat("_PieElevation", sector.Elevation);
				properties.SetFloat("_PolygonVertexCount", vertexCount);
				properties.SetVector("_PieViewport", vec);
				properties.SetColor("_PieColors", sector.EncodedColorIndexes);
				properties.SetColor("_PieAngleIndexes", sector.EncodedAngleIndexes);
				properties.SetColor("_PieIconColorIndexes", sector.EncodedIconColorIndexes);
				properties.SetColor("_PieElevationIndexes", sector.EncodedElevationIndexes);
				properties.SetColor("_PieRadiusWidthIndexes", sector.EncodedRadiusWidthIndexes);
				// _FullFrameSize carries the screen size in z and w; x and y are zero.
				properties.SetVector("_FullFrameSize", new Vector4(0, 0, Screen.width, Screen.height));
				properties.SetVector("_PieElevationRanges", new Vector4(this.PieChart.PieChartParams.MinElevation, this.PieChart.PieChartParams.MaxElevation, this.PieChart.PieChartParams.MinLayerElevationMultiplier, this.PieChart.PieChartParams.MaxLayerElevationMultiplier));
				properties.SetVector("_PieRadiusWidthRanges", new Vector4(this.PieChart.PieChartParams.MinRadius, this.PieChart.PieChartParams.MaxRadius, this.PieChart.PieChartParams.MinWidth, this.PieChart.PieChartParams.MaxWidth));
			}
		}

		/// <summary>
		/// Each pass is issued for every sector before the next begins: blur at Origins[1] in the
		/// base color, then fill at elevation 0, then the upper layer at Origins[0] with
		/// UpperLayerColor forced by the override flag, then the stroke at Origins[2], then the
		/// icons at Origins[3].
		/// </summary>
		public void Render()
		{
			this.CheckPropertyBlockPool();
			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				if (!this.PieChart.sectorsInfo[i].ShouldBeDrawn)
					continue;
				var layerElevation = this.PieChart.PieChartParams.Origins[1];
				var color = this.PieChart.sectorsInfo[i].BaseColor;

				this.RenderSector(this.PieChart.BlurMat, this.PieChart.sectorsData[i], color, false, this.propertyBlockPool[i], layerElevation);
			}

			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				if (!this.PieChart.sectorsInfo[i].ShouldBeDrawn)
					continue;
				var layerElevation = 0.0f;
				var color = this.PieChart.sectorsInfo[i].BaseColor;

				this.RenderSector(this.PieChart.FillMat, this.PieChart.sectorsData[i], color, false, this.propertyBlockPool[i], layerElevation);
			}

			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				if (!this.PieChart.sectorsInfo[i].ShouldBeDrawn)
					continue;
				var layerElevation = this.PieChart.PieChartParams.Origins[0];
				var color = this.PieChart.PieChartParams.UpperLayerColor;

				this.RenderSector(this.PieChart.FillMat, this.PieChart.sectorsData[i], color, true, this.propertyBlockPool[i], layerElevation);
			}

			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				if (!this.PieChart.sectorsInfo[i].ShouldBeDrawn)
					continue;
				var layerElevation = this.PieChart.PieChartParams.Origins[2];
				var color = this.PieChart.PieChartParams.StrokeColor;

				this.RenderSector(this.PieChart.StrokeMat, this.PieChart.sectorsData[i], color, true, this.propertyBlockPool[i], layerElevation);
			}

			for (int i = 0; i < this.PieChart.sectorsData.Count; ++i)
			{
				if (!this.PieChart.sectorsInfo[i].ShouldBeDrawn)
					continue;
				var layerElevation = this.PieChart.PieChartParams.Origins[3];

				this.RenderIcon(this.PieChart.IconMat, this.PieChart.sectorsData[i], this.propertyBlockPool[i], layerElevation);
			}
		}

		/// <summary>
		/// Every vertex sits at Vector3.right, so the mesh has no shape of its own. Only the uv
		/// values tell vertices apart: u is 0 or 1 across the strip and v runs from 0 to 1 along
		/// it.
		/// </summary>
		private static Mesh PieSectorMesh(int sectionCount)
		{
			// The minimum of 2 keeps normalizeFactor from dividing by zero and ensures at least
			// one section.
			sectionCount = Mathf.Max(2, sectionCount);
			int vertexCount = 2 * sectionCount;
			int triangleCount = 2 * (sectionCount - 1);

			var vertices = new Vector3[vertexCount];
			var uv = new Vector2[vertexCount];
			var indices = new int[3 * triangleCount];
			float normalizeFactor = 1.0f / (sectionCount - 1);

			// For three sections, v takes the values 0, 0.5 and 1 on each pair of vertices.
			for (int i = 0; i < sectionCount; ++i)
			{
				vertices[2 * i] = Vector3.right;
				vertices[2 * i + 1] = Vector3.right;
				uv[2 * i] = new Vector2(0.0f, i * normalizeFactor);
				uv[2 * i + 1] = new Vector2(1.0f, i * normalizeFactor);
			}

			// Each section joins vertex pair i to pair i+1 with the triangles (2i, 2i+1, 2i+3) and
			// (2i, 2i+3, 2i+2).
			for (int i = 0; i < sectionCount - 1; ++i)
			{
				indices[6 * i] = 2 * i;
				indices[6 * i + 1] = 2 * i + 1;
				indices[6 * i + 2] = 2 * i + 3;

				indices[6 * i + 3] = 2 * i;
				indices[6 * i + 4] = 2 * i + 3;
				indices[6 * i + 5] = 2 * i + 2;
			}

			var mesh = new Mesh
			{
				vertices = vertices,
				uv = uv,
				triangles = indices
			};

			return mesh;
		}

		/// <summary>
		/// A unit quad centred on the origin, with uv corners matching its positions, drawn as two
		/// triangles.
		/// </summary>
		private static Mesh CreateQuadMesh()
		{
			var indexBuffer = new int[6];
			var vertices = new Vector3[4];
			var uv = new Vector2[4];

			vertices[0] = new Vector3(-0.5f, -0.5f, 0.0f);
			vertices[1] = new Vector3(-0.5f, +0.5f, 0.0f);
			vertices[2] = new Vector3(+0.5f, -0.5f, 0.0f);
			vertices[3] = new Vector3(+0.5f, +0.5f, 0.0f);

			uv[0] = new Vector2(0.0f, 0.0f);
			uv[1] = new Vector2(0.0f, 1.0f);
			uv[2] = new Vector2(1.0f, 0.0f);
			uv[3] = new Vector2(1.0f, 1.0f);

			indexBuffer[0] = 0;
			indexBuffer[1] = 1;
			indexBuffer[2] = 3;
			indexBuffer[3] = 0;
			indexBuffer[4] = 3;
			indexBuffer[5] = 2;

			var mesh = new Mesh
			{
				vertices = vertices,
				triangles = indexBuffer,
				uv = uv
			};

			return mesh;
		}

		/// <summary>
		/// The color, layer elevation and override flag are written into the sector's block just
		/// before each draw, so every pass reuses one block with different values.
		/// </summary>
		private void RenderSector(Material mat, PieSectorData sector, Color color, bool overrideColor, MaterialPropertyBlock properties, float layerElevation)
		{
			var t = this.PieChart.transform;
			var mesh = this.smallPieSectorMesh;
			// Spans wider than π/2 use the 8-section mesh, and smaller ones the 3-section mesh.
			if (sector.EndAngle - sector.StartAngle > (float)(Math.PI / 2))
				mesh = this.largePieSectorMesh;

			properties.SetColor("_Color", color);
			properties.SetFloat("_PieLayerElevation", layerElevation);
			properties.SetFloat("_PieOverrideColor", overrideColor ? 1.0f : 0.0f);
			Graphics.DrawMesh(mesh, t.localToWorldMatrix, mat, this.PieChart.RenderingParams.Layer, this.PieChart.RenderingParams.RenderCamera, 0, properties);
		}

		private void RenderIcon(Material mat, PieSectorData sector, MaterialPropertyBlock properties, float layerElevation)
		{
			if (this.quadMesh == null)
				this.quadMesh = Senate3DPieChart.SM3PieChartRenderer.CreateQuadMesh();
			// Icons are not drawn for sectors narrower than 0.3 rad, using the absolute span.
			if (Mathf.Abs(sector.EndAngle - sector.StartAngle) < 0.3f)
				return;

			var t = this.PieChart.transform;
			properties.SetFloat("_PieLayerElevation", layerElevation);
			Graphics.DrawMesh(this.quadMesh, t.localToWorldMatrix, mat, this.PieChart.RenderingParams.Layer, this.PieChart.RenderingParams.RenderCamera, 0, properties);
		}
	}

	/// <summary>
	/// Draws the whole chart in one DrawMesh call, using a point-topology mesh with one vertex per
	/// sector. The per-sector data reaches TestMat through the _PieBuffer compute buffer.
	/// </summary>
	public class SM4PieChartRenderer : IPieChartRenderer
	{
		private ComputeBuffer sectorBuffer;
		private Mesh pieChartMesh;

		public Senate3DPieChart PieChart { set; get; }

		/// <summary>
		/// Releasing and nulling the buffer makes a later UpdateSectorBuffer create a new one.
		/// </summary>
		public void OnDestroy()
		{
			if (this.sectorBuffer != null)
				this.sectorBuffer.Release();
			this.sectorBuffer = null;
		}

		public void Init()
		{
		}

		public void Render()
		{
			Graphics.DrawMesh(this.pieChartMesh, this.PieChart.transform.localToWorldMatrix, this.PieChart.TestMat, this.PieChart.RenderingParams.Layer, this.PieChart.RenderingParams.RenderCamera);
		}

		/// <summary>
		/// The buffer must be rebuilt before the mesh and before the binding, since SetBuffer binds
		/// whatever sectorBuffer holds at that moment.
		/// </summary>
		public void RefreshData()
		{
			this.UpdateSectorBuffer();
			this.UpdateMesh();

			this.PieChart.TestMat.SetBuffer("_PieBuffer", this.sectorBuffer);
		}

		/// <summary>
		/// The buffer is recreated only when the sector count changes; otherwise only its contents
		/// are replaced. With zero sectors it stays null and SetData is skipped.
		/// </summary>
		private void UpdateSectorBuffer()
		{
			if (this.sectorBuffer == null || this.sectorBuffer.count != this.PieChart.sectorsData.Count)
			{
				if (this.sectorBuffer != null)
				{
					this.sectorBuffer.Release();
					this.sectorBuffer = null;
				}
				if (this.PieChart.SectorCount == 0)
					return;
				// The stride is the managed size of PieSectorData: four floats plus five Color32
				// values, that is 16 + 20 = 36 bytes.
				var stride = Marshal.SizeOf(typeof(Senate3DPieChart.PieSectorData));
				this.sectorBuffer = new ComputeBuffer(this.PieChart.sectorsData.Count, stride, ComputeBufferType.Default);
			}
			this.sectorBuffer.SetData(this.PieChart.sectorsData.ToArray());
		}

		/// <summary>
		/// The mesh is reused and cleared rather than recreated. Point i carries index i,
		/// presumably so the shader can find sector i in the buffer.
		/// </summary>
		private void UpdateMesh()
		{
			if (this.pieChartMesh == null)
			{
				this.pieChartMesh = new Mesh();
				this.pieChartMesh.name = "Cyrotor.Senate3DPieChart.SM4.Sector";
			}
			else
				this.pieChartMesh.Clear();

			var vertices = new Vector3[this.PieChart.SectorCount];
			var indices = new int[this.PieChart.SectorCount];
			for (int i = 0; i < vertices.Length; ++i)
			{
				vertices[i] = Vector3.zero;
				indices[i] = i;
			}

			this.pieChartMesh.vertices = vertices;
			this.pieChartMesh.SetIndices(indices, MeshTopology.Points, 0);
		}
	}

	public DebugRendererType RendererType;
	public DisplayMethod Display;
	public BackgroundTextureMode Background;

	/// <summary>
	/// Copied to the animator only when OnEnable first creates it.
	/// </summary>
	public int RendererContextIndex = 0;
	public bool EnableRotation = false;
	public bool EnableHover = true;
	public bool EnableStartAnimation = true;
	public bool UsePerSectorColors = true;
	public Texture BackgroundTexture;
	public Transform[] LayerOrigins;

	public RenderingParameters RenderingParams;
	public PieChartParameters PieChartParams;

	public Material BackgroundMat;
	public Material FillMat;
	public Material BlurMat;
	public Material StrokeMat;
	public Material IconMat;
	public Material TestMat;

	/// <summary>
	/// Each callback receives this chart. The Will and Did hover callbacks fire only when the hover
	/// index actually changes.
	/// </summary>
	public PieChartCallback OnMouseEnter;
	public PieChartCallback OnMouseLeave;
	public PieChartCallback OnMouseClick;
	public PieChartCallback OnWillChangeHoverSector;
	public PieChartCallback OnDidChangeHoverSector;

	/// <summary>
	/// These lists are parallel: entry i of each describes the same sector. Every add, insert,
	/// remove and clear updates both.
	/// </summary>
	private List<PieSectorData> sectorsData;
	private List<PieSectorInfo> sectorsInfo;

	/// <summary>
	/// Starts true so that the first Render pushes data to the renderer.
	/// </summary>
	private bool rendererIsDirty = true;

	private IPieChartRenderer pieRenderer;
	private IDisplayMethod displayMethod;
	/// <summary>
	/// A private copy of BackgroundMat, so setting viewport and screen vectors does not change the
	/// shared material.
	/// </summary>
	private Material backgroundMatCopy;

	/// <summary>
	/// -1 means no sector is hovered. Any other value must be a valid index into both lists.
	/// </summary>
	private int currentHoverSector = -1;
	private IGPUColorEvolutionService colorEvolutionService;

	/// <summary>
	/// Refreshed each Update before hover picking and drawing. Both MouseHoverSector and the
	/// background read it.
	/// </summary>
	private Rect viewportRect;

	public GPUAnimator Animator { get; set; }
	/// <summary>
	/// Assigning this goes through ChangeHoverIndex, so it plays the hover animations and fires the
	/// callbacks.
	/// </summary>
	public int HoverSectorIndex
	{
		get { return this.currentHoverSector; }
		set { this.ChangeHoverIndex(value); }
	}
	/// <summary>
	/// Only the mouse enter and leave callbacks change this. While it is false, hover picking is
	/// skipped and rotation may run.
	/// </summary>
	public bool IsMouseOverViewport { get; private set; }
	/// <summary>
	/// Reading this creates empty storage if needed, so it is valid before any sector exists.
	/// </summary>
	public int SectorCount
	{
		get
		{
			this.CheckSectorStorage();
			return this.sectorsData.Count;
		}
	}
	public IGPUColorEvolutionService ColorEvolutionService
	{
		get
		{
			if (this.colorEvolutionService == null || !this.colorEvolutionService.Loaded)
				this.GetColorEvolutionService();
			return this.colorEvolutionService;
		}
	}
	/// <summary>
	/// Unlike ColorEvolutionService, this only checks and never fetches.
	/// </summary>
	public bool IsColorEvolutionServiceAvailable
	{
		get { return this.colorEvolutionService != null && this.colorEvolutionService.Loaded; }
	}
	/// <summary>
	/// This goes through ColorEvolutionService, so it may trigger a service lookup.
	/// </summary>
	public bool CanAddSector
	{
		get { return this.ColorEvolutionService != null && this.ColorEvolutionService.Loaded; }
	}
	public bool IsVisible
	{
		get
		{
			this.CheckDisplayMethod();
			return this.displayMethod.IsVisible;
		}
	}

	private float currentRotationAngle;

	/// <summary>
	/// Order matters: the animator, renderer and display method must exist before CheckRenderCamera
	/// asks the display method for a camera.
	/// </summary>
	public void OnEnable()
	{
		if (this.Animator == null)
		{
			this.Animator = new GPUAnimator();
			this.Animator.RendererContextIndex = this.RendererContextIndex;
		}

		if (this.pieRenderer == null)
		{
			switch (this.RendererType)
			{
				case DebugRendererType.ShaderModel3:
					this.pieRenderer = new SM3PieChartRenderer();
					break;

				case DebugRendererType.ShaderModel4:
					this.pieRenderer = new SM4PieChartRenderer();
					break;

				default:
					Debug.LogError("Unsupported renderer type");
					break;
			}
			this.pieRenderer.PieChart = this;
			this.pieRenderer.Init();
		}
		this.CheckDisplayMethod();

		this.CheckRenderCamera();
		// The camera is limited to the chart's single layer. For example, Layer 8 gives a mask of
		// 256.
		this.RenderingParams.RenderCamera.cullingMask = 1 << this.RenderingParams.Layer;
		if (!this.EnableHover)
			this.ChangeHoverIndex(-1);
	}

	/// <summary>
	/// Clear frees every slot, stops the animations and drops the service reference, so the next
	/// access fetches the service again.
	/// </summary>
	public void OnDisable()
	{
		this.Clear();
	}

	public void ForceViewportUpdate()
	{
		this.displayMethod.ForceViewportUpdate();
	}

	public virtual void OnDestroy()
	{
		this.pieRenderer.OnDestroy();
		this.pieRenderer = null;
	}

	/// <summary>
	/// The animator advances before rendering so slot values are current. ComputePosition runs
	/// before UpdateMouseHover because picking reads viewportRect.
	/// </summary>
	public void Update()
	{
		if (!this.IsVisible)
			return;

		float deltaTime = Time.deltaTime;
		this.Animator.Update(deltaTime);

		this.Rotate();

		this.displayMethod.ComputePosition(out this.viewportRect);
		this.UpdateMouseHover();

		this.Render();
	}

	/// <summary>
	/// When the mouse is outside the viewport the current hover is kept, which makes
	/// ChangeHoverIndex a no-op. The click callback fires on any left-button press while hover is
	/// enabled, wherever the mouse is.
	/// </summary>
	public void UpdateMouseHover()
	{
		if (!this.EnableHover)
			return;

		var hoverSector = currentHoverSector;
		if (this.IsMouseOverViewport)
		{
			hoverSector = this.MouseHoverSector();
		}
		this.ChangeHoverIndex(hoverSector);

		if (Input.GetMouseButtonDown(0))
		{
			if (this.OnMouseClick != null)
				this.OnMouseClick(this);
		}
	}

	/// <summary>
	/// The old sector folds back (multiplier first, then elevation after HoverUnfoldDelay), while
	/// the new one unfolds in the reverse order. Infos are structs, so each edited copy is written
	/// back into the list.
	/// </summary>
	public void ChangeHoverIndex(int newIdx)
	{
		this.CheckSectorStorage();
		if (this.currentHoverSector == newIdx)
			return;

		if (this.OnWillChangeHoverSector != null)
			this.OnWillChangeHoverSector(this);

		if (this.currentHoverSector >= 0)
		{
			var oldInfo = this.sectorsInfo[this.currentHoverSector];
			oldInfo.ElevationValue01 = 0.5f;
			// This returns the multiplier to its normalised default. For example, min 0, max 2 and
			// default 1 give 0.5.
			oldInfo.LayerElevationMultiplier01 = (this.PieChartParams.DefaultLayerElevationMultiplier - this.PieChartParams.MinLayerElevationMultiplier) / (this.PieChartParams.MaxLayerElevationMultiplier - this.PieChartParams.MinLayerElevationMultiplier);
			oldInfo.Hover01 = 0.0f;

			var oldAnimation = GPUAnimationBuilder.New()
						.SetColor(oldInfo.LayerElevationMultiplierSlot, new Color32(
							(byte)(255.0f * oldInfo.LayerElevationMultiplier01),
							(byte)(255.0f * oldInfo.Hover01),
							0,
							0),
							this.PieChartParams.UnfoldSpeed)
						.Delay(this.PieChartParams.HoverUnfoldDelay)
						.SetColor(
							oldInfo.ElevationSlot,
							new Color32((byte)(255.0f * oldInfo.ElevationValue01), 0, 0, 0),
							this.PieChartParams.UnfoldSpeed)
						.Animation;

			// Any animation still running on this sector is stopped first, so two animations never
			// drive the same slots.
			if (oldInfo.Animation != null)
				oldInfo.Animation.Stop();
			oldInfo.Animation = oldAnimation;
			this.sectorsInfo[this.currentHoverSector] = oldInfo;

			this.Animator.Play(oldAnimation);
		}

		// A non-negative newIdx must be a valid index, since it is used directly on the list.
		if (newIdx >= 0)
		{
			var newInfo = this.sectorsInfo[newIdx];
			newInfo.ElevationValue01 = 1.0f;
			newInfo.LayerElevationMultiplier01 = 1.0f;
			newInfo.Hover01 = 1.0f;

			var newAnimation = GPUAnimationBuilder.New()
						.SetColor(
							newInfo.ElevationSlot,
							new Color32((byte)(255.0f * newInfo.ElevationValue01), 0, 0, 0),
							this.PieChartParams.UnfoldSpeed)
						.Delay(this.PieChartParams.HoverUnfoldDelay)
						.SetColor(
							newInfo.LayerElevationMultiplierSlot,
							new Color32(
							(byte)(255.0f * newInfo.LayerElevationMultiplier01),
							(byte)(255.0f * newInfo.Hover01),
							0,
							0),
							this.PieChartParams.UnfoldSpeed)
						.Animation;
			if (newInfo.Animation != null)
				newInfo.Animation.Stop();
			newInfo.Animation = newAnimation;
			this.sectorsInfo[newIdx] = newInfo;

			this.Animator.Play(newAnimation);
		}

		this.currentHoverSector = newIdx;

		if (this.OnDidChangeHoverSector != null)
			this.OnDidChangeHoverSector(this);
	}

	public void ComputeViewport(out Rect viewport)
	{
		this.displayMethod.ComputePosition(out viewport);
	}

	/// <summary>
	/// The data is refreshed only when something changed since the last refresh. The background is
	/// issued before the sectors.
	/// </summary>
	public void Render()
	{
		this.CheckSectorStorage();
		if (this.rendererIsDirty)
			this.RefreshRenderer();

		this.RenderBackground();
		this.pieRenderer.Render();
	}

	/// <summary>
	/// With UsePerSectorColors off, the color alternates by the new sector's index: 0 gives
	/// SectorColor1, 1 gives SectorColor2, and so on. Only the new last sector's angles are
	/// recomputed.
	/// </summary>
	public void AddSector(float percentage, Texture2D icon = null, Color baseColor = default(Color))
	{
		this.CheckSectorStorage();
		var realColor = baseColor;
		if (!this.UsePerSectorColors)
			realColor = (this.sectorsData.Count % 2 == 0 ? this.PieChartParams.SectorColor1 : this.PieChartParams.SectorColor2);

		var info = new PieSectorInfo(icon, percentage, realColor, this);
		this.sectorsInfo.Add(info);
		this.sectorsData.Add(new PieSectorData(info, this));

		this.UpdateSectorAngle(this.sectorsData.Count - 1);
	}

	/// <summary>
	/// The hover index follows the shift caused by removal. For example, with hover on 3, removing
	/// 1 moves it to 2. Removing the last sector makes idx equal Count, so UpdateSectorAngle
	/// returns at once.
	/// </summary>
	public void RemoveSector(int idx)
	{
		this.CheckSectorStorage();
		this.GetSectorInfo(idx).FreeSlots(this);
		this.sectorsData.RemoveAt(idx);
		this.sectorsInfo.RemoveAt(idx);
		if (idx == this.currentHoverSector)
			this.currentHoverSector = -1;
		else if (idx < this.currentHoverSector)
			--this.currentHoverSector;

		this.UpdateSectorAngle(idx);
	}

	/// <summary>
	/// The base color is used as given, whatever UsePerSectorColors says. Angles are recomputed
	/// from idx onward because every later sector moves.
	/// </summary>
	public void InsertSector(int idx, float percentage, Texture2D icon = null, Color baseColor = default(Color), Color blurColor = default(Color), Color hoverBaseColor = default(Color), Color hoverBlurColor = default(Color))
	{
		this.CheckSectorStorage();
		var info = new PieSectorInfo(icon, percentage, baseColor, this);
		this.sectorsInfo.Insert(idx, info);
		this.sectorsData.Insert(idx, new PieSectorData(info, this));

		this.UpdateSectorAngle(idx);
	}

	/// <summary>
	/// Slots are freed before the lists are cleared, while their indices can still be read.
	/// </summary>
	public void Clear()
	{
		this.CheckSectorStorage();
		for (int i = 0; i < this.sectorsInfo.Count; ++i)
		{
			this.sectorsInfo[i].FreeSlots(this);
		}

		this.Animator.StopAll();
		this.sectorsData.Clear();
		this.sectorsInfo.Clear();
		this.currentHoverSector = -1;
		this.colorEvolutionService = null;
	}

	/// <summary>
	/// StartAngle and EndAngle from the passed data are overwritten, because UpdateSectorAngle
	/// recomputes them from the percentages.
	/// </summary>
	public void SetSectorData(int idx, PieSectorData data)
	{
		this.CheckSectorStorage();
		this.sectorsData[idx] = data;
		this.UpdateSectorAngle(idx);
	}

	public void SetSectorInfo(int idx, PieSectorInfo info)
	{
		this.CheckSectorStorage();
		this.sectorsInfo[idx] = info;
		this.UpdateSectorAngle(idx);
	}

	public PieSectorData GetSectorData(int atIdx)
	{
		this.CheckSectorStorage();
		return this.sectorsData[atIdx];
	}

	public PieSectorInfo GetSectorInfo(int atIdx)
	{
		this.CheckSectorStorage();
		return this.sectorsInfo[atIdx];
	}

	/// <summary>
	/// Percentages are fractions of a full circle, laid out cumulatively. With spacing 0.02 and
	/// percentages 0.25 and 0.5: sector 0 spans 0.02 to 1.5508, and sector 1 spans 1.5908 to 1.5708
	/// + 3.1416 - 0.02 = 4.6924.
	/// </summary>
	public void UpdateSectorAngle(int startIndex = 0)
	{
		if (this.sectorsData == null || this.sectorsData.Count == 0 || startIndex < 0 || startIndex >= this.sectorsData.Count)
			return;

		this.CheckSectorStorage();
		// When starting mid-list, the running boundary is rebuilt from the previous sector's
		// EndAngle plus the spacing. This matches the cumulative boundary only if that sector was
		// not collapsed.
		var previousEndAngle = (startIndex <= 0 ? 0.0f : (this.sectorsData[startIndex - 1].EndAngle + this.PieChartParams.SectorSpacing));

		for (int i = startIndex; i < this.sectorsData.Count; ++i)
		{
			var sectorSpan = (float)(2 * Math.PI) * this.sectorsInfo[i].Percentage;
			var pieSector = this.sectorsData[i];
			// Sectors no wider than the two gaps collapse to zero width at previousEndAngle +
			// spacing, but still advance the boundary by their span.
			if (sectorSpan <= 2.0f * this.PieChartParams.SectorSpacing)
			{
				pieSector.StartAngle = (previousEndAngle + this.PieChartParams.SectorSpacing);
				pieSector.EndAngle = pieSector.StartAngle;
			}
			else
			{
				pieSector.StartAngle = (previousEndAngle + this.PieChartParams.SectorSpacing);
				pieSector.EndAngle = (previousEndAngle + sectorSpan - this.PieChartParams.SectorSpacing);
			}
			this.sectorsData[i] = pieSector;
			previousEndAngle += sectorSpan;
		}

		this.rendererIsDirty = true;
	}

	/// <summary>
	/// Plays the intro for each sector. Angles, icon alpha and radius are snapped to start values,
	/// then animated to their targets, staggered by sector index.
	/// </summary>
	public void PlayStartAnim()
	{
		if (!this.EnableStartAnimation)
			return;

		var zero = new Color32(0, 0, 0, 0);

		for (int i = 0; i < this.SectorCount; ++i)
		{
			var info = this.sectorsInfo[i];
			var sector = this.sectorsData[i];

			// Angles are stored as a fraction of 2π in one byte. For example, 1.5508 gives 255 ×
			// 1.5508 / 6.2832 = 62.9, stored as 62.
			byte startAngle = (byte)(255.0f * sector.StartAngle / (float)(2 * Math.PI));
			byte endAngle = (byte)(255.0f * sector.EndAngle / (float)(2 * Math.PI));
			var zeroIcon = (Color32)this.PieChartParams.IconColor;
			var iconColor = (Color32)this.PieChartParams.IconColor;
			// The icon starts fully transparent and fades to IconColor.
			zeroIcon.a = 0;

			var startAngleAnimation = GPUAnimationBuilder
				.New()
				.Delay(this.PieChartParams.GlobalDelay)
				.SetColor(info.StartAngleSlot, zero, 1.0f)
				.SetColor(info.EndAngleSlot, zero, 1.0f)
				.SetColor(info.IconColorSlot, zeroIcon, 1.0f)
				.Delay(0.02f)
				.SetColor(
					info.StartAngleSlot,
					new Color32(
						startAngle,
						0,
						0,
						0),
					this.PieChartParams.StartAngleSpeed);

			// The end-angle sweep waits an extra 0.01 + 0.05 × i seconds, so sector 3 lags by 0.16
			// s.
			this.Animator.Play(startAngleAnimation
				.Delay(0.01f + 0.05f * i)
				.SetColor(
					info.EndAngleSlot,
					new Color32(
						endAngle,
						0,
						0,
						0),
					this.PieChartParams.EndAngleSpeed)
				.Delay(0.2f)
				.SetColor(
					info.IconColorSlot,
					iconColor,
					this.PieChartParams.IconFadeSpeed)
				.Animation);

			// The starting radius grows with the index. With 4 sectors, i = 2 gives 127.5, stored
			// as 127. All sectors then animate to 128 after a random delay of 0.1 to 0.5 s.
			byte minRadius = (byte)(Mathf.Lerp(0, 255.0f, (i * 1.0f / this.SectorCount)));
			byte defaultRadius = 128;
			// This has the same normalised default multiplier as in ChangeHoverIndex, scaled to a
			// byte.
			byte minLayerElevationMul = (byte)(255.0f * (this.PieChartParams.DefaultLayerElevationMultiplier - this.PieChartParams.MinLayerElevationMultiplier) / (this.PieChartParams.MaxLayerElevationMultiplier - this.PieChartParams.MinLayerElevationMultiplier));
			var radiusAnimation = GPUAnimationBuilder
				.New()
				.Delay(this.PieChartParams.GlobalDelay)
				.SetColor(info.RadiusSlot, new Color32(minRadius, 0, 0, 0), 1.0f)
				.SetColor(info.LayerElevationMultiplierSlot, new Color32(0, 0, 0, 0), 1.0f) // Setting layer elevation to 0
				.Delay(this.PieChartParams.AppearRadiusDelay + UnityEngine.Random.Range(0.1f, 0.5f));

			this.Animator.Play(radiusAnimation.SetColor(info.RadiusSlot, new Color32(defaultRadius, 0, 0, 0), this.PieChartParams.RadiusSpeed)
				.Delay(this.PieChartParams.AppearUnfoldDelay)
				.SetColor(info.LayerElevationMultiplierSlot, new Color32(minLayerElevationMul, 0, 0, 0), this.PieChartParams.UnfoldSpeed)
				.Animation);
		}
	}

	public void RefreshRenderer()
	{
		this.pieRenderer.RefreshData();
		this.rendererIsDirty = false;
	}

	/// <summary>
	/// This reads the cached service field, not the property, so it relies on the service having
	/// been fetched already. Each fill slot fades to its base color over 0.5.
	/// </summary>
	public void RefreshColors()
	{
		for (int i = 0; i < SectorCount; ++i)
		{
			var info = this.sectorsInfo[i];
			this.colorEvolutionService.ChangeColorSlot(info.FillColorSlot, info.BaseColor, 0.5f);
		}
	}

	private static float To01(float value, float minValue, float maxValue)
	{
		return (value - minValue) / (maxValue - minValue);
	}

	private void GetColorEvolutionService()
	{
		this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
	}

	private void CheckRenderCamera()
	{
		if (this.RenderingParams.RenderCamera == null)
		{
			this.CheckDisplayMethod();
			this.RenderingParams.RenderCamera = this.displayMethod.FindCamera();
		}
	}

	/// <summary>
	/// Packs the low 16 bits of each index into two bytes, low byte first. For example, 300 becomes
	/// (44, 1), and -1 becomes (255, 255).
	/// </summary>
	private static Color32 EncodeIndex(int idx1, int idx2)
	{
		return new Color32(
			(byte)(idx1 & 0xff),
			(byte)((idx1 & 0xff00) >> 8),
			(byte)(idx2 & 0xff),
			(byte)((idx2 & 0xff00) >> 8)
		);
	}

	private void CheckSectorStorage()
	{
		if (this.sectorsData == null)
			this.sectorsData = new List<PieSectorData>();
		if (this.sectorsInfo == null)
			this.sectorsInfo = new List<PieSectorInfo>();
	}

	/// <summary>
	/// The display method is created once, from Display, and kept from then on.
	/// </summary>
	private void CheckDisplayMethod()
	{
		if (this.displayMethod == null)
		{
			switch (this.Display)
			{
				case DisplayMethod.UseAge:
					this.displayMethod = new AgeDisplayMethod();
					break;

				case DisplayMethod.Standalone:
					this.displayMethod = new StandaloneDisplayMethod();
					break;
			}
			this.displayMethod.PieChart = this;
			this.displayMethod.Init();
		}
	}

	/// <summary>
	/// The background texture is blitted through the material copy into the camera's target
	/// texture. When the mode is NoBackground or there is no texture, nothing is drawn.
	/// </summary>
	private void RenderBackground()
	{
		this.CheckRenderCamera();
		if (this.Background == BackgroundTextureMode.NoBackground)
			return;

		if (this.BackgroundTexture != null)
		{
			this.SetBackgroundProperties();
			Graphics.Blit(this.BackgroundTexture, this.RenderingParams.RenderCamera.targetTexture, this.backgroundMatCopy);
		}
	}

	private void SetBackgroundProperties()
	{
		var screenSize = new Vector4(0.0f, 0.0f, Screen.width, Screen.height);
		if (this.backgroundMatCopy == null)
			this.backgroundMatCopy = new Material(this.BackgroundMat);

		this.backgroundMatCopy.SetVector("_Viewport", new Vector4(this.viewportRect.x, this.viewportRect.y, this.viewportRect.width, this.viewportRect.height));
		this.backgroundMatCopy.SetVector("_Screen", screenSize);
	}

	/// <summary>
	/// Tilts the chart's forward vector away from +Z by RotationSlope and turns it around Z at
	/// RotationSpeed. Rotation pauses while the mouse is over the viewport. With a slope of 0,
	/// forward stays Vector3.forward.
	/// </summary>
	private void Rotate()
	{
		if (!this.EnableRotation || this.IsMouseOverViewport)
			return;
		var cyrotor = this.PieChartParams.RotationSlope;
		var rotAngle = this.currentRotationAngle;
		var p = Mathf.Cos(rotAngle);
		var q = Mathf.Sin(rotAngle);
		var c = Mathf.Cos(cyrotor);
		var s = Mathf.Sin(cyrotor);

		var newf = s * (new Vector3(p, q, 0.0f)) + c * (Vector3.forward);
		this.transform.rotation = Quaternion.LookRotation(newf);

		this.currentRotationAngle += Time.deltaTime * this.PieChartParams.RotationSpeed;
	}

	/// <summary>
	/// Takes the mouse relative to the viewport, flips y against the viewport height, and casts a
	/// ray onto the chart's plane. It then converts the hit to polar coordinates and returns the
	/// first sector that contains it, or -1.
	/// </summary>
	private int MouseHoverSector()
	{
		var mousePosition = this.displayMethod.GetMousePosition();
		var basePosition = new Vector3(this.viewportRect.x, this.viewportRect.y, mousePosition.z);

		var pieChartNormal = this.transform.forward;
		var planePosition = mousePosition - basePosition;
		planePosition.y = this.viewportRect.height - planePosition.y;
		var worldRay = this.RenderingParams.RenderCamera.ScreenPointToRay(planePosition);
		// k is the ray parameter at which the ray meets the plane through the chart position, with
		// normal transform.forward.
		var k = Vector3.Dot(this.transform.position - worldRay.origin, pieChartNormal) / Vector3.Dot(worldRay.direction, pieChartNormal);
		var mouseWorldPosition = worldRay.origin + k * worldRay.direction;

		var localMousePoint = this.transform.InverseTransformPoint(mouseWorldPosition);

		var angle = Mathf.Atan2(localMousePoint.y, localMousePoint.x);
		var radius = localMousePoint.magnitude;
		// This wraps the angle into 0 to 2π to match the sector angles. For example, local (0, -1)
		// gives -π/2, which becomes 3π/2.
		angle += (angle < 0.0f ? 2.0f * (float)Math.PI : 0.0f);

		for (int i = 0; i < this.sectorsData.Count; ++i)
		{
			var sector = this.sectorsData[i];
			// Only the outer edge is tested: points closer in than sector.Radius pass, and the
			// angle check is strict at both ends.
			var relWidth = radius - sector.Radius;
			if (relWidth > this.PieChartParams.Width)
				continue;

			if (angle > sector.StartAngle && angle < sector.EndAngle)
				return i;
		}

		return -1;
	}

	private void OnMouseEnterCb(UnityEngine.Object value)
	{
		this.IsMouseOverViewport = true;

		if (this.OnMouseEnter != null)
			this.OnMouseEnter(this);
	}

	/// <summary>
	/// Leaving the viewport clears the hover, which plays the fold-back animation before the leave
	/// callback fires.
	/// </summary>
	private void OnMouseLeaveCb(UnityEngine.Object value)
	{
		this.IsMouseOverViewport = false;
		this.ChangeHoverIndex(-1);

		if (this.OnMouseLeave != null)
			this.OnMouseLeave(this);
	}
}
