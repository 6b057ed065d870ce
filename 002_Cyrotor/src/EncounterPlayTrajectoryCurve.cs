using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

// Token: 0x02003F75 RID: 16245
public class EncounterPlayTrajectoryCurve : GuiBehaviour
{
	// Token: 0x17001AD5 RID: 6869
	// (get) Token: 0x0600F6C3 RID: 63171 RVA: 0x004CE828 File Offset: 0x004CCA28
	// (set) Token: 0x0600F6C4 RID: 63172 RVA: 0x004CE830 File Offset: 0x004CCA30
	public bool Mirrored { get; private set; }

	// Token: 0x17001AD6 RID: 6870
	// (get) Token: 0x0600F6C5 RID: 63173 RVA: 0x004CE839 File Offset: 0x004CCA39
	// (set) Token: 0x0600F6C6 RID: 63174 RVA: 0x004CE841 File Offset: 0x004CCA41
	public float Width
	{
		get
		{
			return this.width;
		}
		set
		{
			// Render data is pushed to the lines only when the value actually changes.
			if (this.width != value)
			{
				this.width = value;
				this.UpdateRenderData();
			}
		}
	}

	// Token: 0x17001AD7 RID: 6871
	// (get) Token: 0x0600F6C7 RID: 63175 RVA: 0x004CE85C File Offset: 0x004CCA5C
	// (set) Token: 0x0600F6C8 RID: 63176 RVA: 0x004CE864 File Offset: 0x004CCA64
	public int TrajectoryIndex { get; set; }

	// Token: 0x17001AD8 RID: 6872
	// (get) Token: 0x0600F6C9 RID: 63177 RVA: 0x004CE86D File Offset: 0x004CCA6D
	// (set) Token: 0x0600F6CA RID: 63178 RVA: 0x004CE888 File Offset: 0x004CCA88
	public Color32 CurveColor
	{
		get
		{
			return this.curveColor;
		}
		set
		{
			if (this.curveColor != value)
			{
				this.curveColor = value;
				// The incoming alpha is always replaced, so the curve alpha stays tied to Opacity.
				this.curveColor.a = this.Opacity;
				this.UpdateRenderData();
			}
		}
	}

	// Token: 0x17001AD9 RID: 6873
	// (get) Token: 0x0600F6CB RID: 63179 RVA: 0x004CE8B4 File Offset: 0x004CCAB4
	// (set) Token: 0x0600F6CC RID: 63180 RVA: 0x004CE8CF File Offset: 0x004CCACF
	public Color32 TipColor
	{
		get
		{
			return this.tipColor;
		}
		set
		{
			if (this.tipColor != value)
			{
				this.tipColor = value;
				this.UpdateRenderData();
			}
		}
	}

	// Token: 0x17001ADA RID: 6874
	// (get) Token: 0x0600F6CD RID: 63181 RVA: 0x004CE8EB File Offset: 0x004CCAEB
	// (set) Token: 0x0600F6CE RID: 63182 RVA: 0x004CE8F3 File Offset: 0x004CCAF3
	public float Opacity
	{
		get
		{
			return this.opacity;
		}
		set
		{
			if (this.opacity != value)
			{
				this.opacity = value;
				this.curveColor.a = this.opacity;
				this.UpdateRenderData();
			}
		}
	}

	// Token: 0x17001ADB RID: 6875
	// (get) Token: 0x0600F6CF RID: 63183 RVA: 0x004CE920 File Offset: 0x004CCB20
	public GuiCurvedLineRenderer Renderer
	{
		get
		{
			// This is null until Register is called, and every line operation is skipped or
			// refused while it is null.
			if (this.container == null)
			{
				return null;
			}
			return this.container.CurvedLineRenderer;
		}
	}

	// Token: 0x17001ADC RID: 6876
	// (get) Token: 0x0600F6D0 RID: 63184 RVA: 0x004CE93C File Offset: 0x004CCB3C
	public Vector2 Scale
	{
		get
		{
			if (this.container == null)
			{
				return Vector2.one;
			}
			return this.container.ContainerRect.size;
		}
	}

	// Token: 0x17001ADD RID: 6877
	// (get) Token: 0x0600F6D1 RID: 63185 RVA: 0x004CE962 File Offset: 0x004CCB62
	public AgePrimitiveImage StartPointImage
	{
		get
		{
			if (this.startPointImage == null && this.StartPoint != null)
			{
				// The child image is looked up once and then cached.
				this.startPointImage = this.StartPoint.GetComponentInChildren<AgePrimitiveImage>();
			}
			return this.startPointImage;
		}
	}

	// Token: 0x17001ADE RID: 6878
	// (get) Token: 0x0600F6D2 RID: 63186 RVA: 0x004CE99C File Offset: 0x004CCB9C
	public AgePrimitiveImage EndArrowImage
	{
		get
		{
			if (this.endArrowImage == null && this.EndArrow != null)
			{
				this.endArrowImage = this.EndArrow.GetComponentInChildren<AgePrimitiveImage>();
			}
			return this.endArrowImage;
		}
	}

	// Token: 0x0600F6D3 RID: 63187 RVA: 0x004CE9D6 File Offset: 0x004CCBD6
	public void Register(EncounterPlayTrajectoryContainer container)
	{
		this.container = container;
	}

	// Token: 0x0600F6D4 RID: 63188 RVA: 0x004CE9E0 File Offset: 0x004CCBE0
	public void Unregister()
	{
		if (this.Renderer != null)
		{
			for (int i = 0; i < this.curvedLinesToRender.Count; i++)
			{
				this.Renderer.ReleaseLine(this.curvedLinesToRender[i]);
			}
		}
	}

	// Token: 0x0600F6D5 RID: 63189 RVA: 0x004CEA28 File Offset: 0x004CCC28
	public void Bind(Color color, int trajectoryIndex, bool isValid, bool hasBonus = false)
	{
		this.TrajectoryIndex = trajectoryIndex;
		this.CurveColor = color;
		// The tip alpha carries TipAdditivity, not Opacity.
		this.TipColor = new Color(color.r, color.g, color.b, this.TipAdditivity);
		if (this.StartPointImage != null)
		{
			this.StartPointImage.TintColor = this.TipColor;
		}
		if (this.EndArrowImage != null)
		{
			this.EndArrowImage.TintColor = this.TipColor;
		}
		if (this.BonusStar != null)
		{
			this.BonusStar.Visible = false;
		}
		base.AgeTransform.Enable = isValid;
		// Invalid trajectories stay drawn, faded to the transform's disable factor.
		this.Opacity = ((!isValid) ? base.AgeTransform.FadeOnDisableFactor : 1f);
	}

	// Token: 0x0600F6D6 RID: 63190 RVA: 0x004CEB00 File Offset: 0x004CCD00
	public void Build(EncounterPlayTrajectoryDefinition trajectoryDefinition, bool mirrored)
	{
		if (this.Renderer == null)
		{
			Diagnostics.LogError("Can not build trajectory without any renderer");
			return;
		}
		this.Mirrored = mirrored;
		Matrix4x4 flipMatrix;
		Matrix4x4 modelMatrix = this.ComputeModelMatrix(out flipMatrix);
		// Points form a chain of cubic segments that share endpoints: one start point, then three
		// per segment (handle, handle, end). 4 points give 1 segment and 7 give 2. Leftover points
		// are ignored, and an empty list gives (−1)/3 = 0 segments.
		int segmentCount = (trajectoryDefinition.Points.Count - 1) / 3;
		for (int i = 0; i < segmentCount; i++)
		{
			// Lines are kept and reused across rebuilds, so one is created only when the list is
			// shorter than the segment count.
			if (i >= this.curvedLinesToRender.Count)
			{
				this.curvedLinesToRender.Add(this.Renderer.CreateLine(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, this.Width, this.CurveColor, new Color(0f, 0f, 0f, this.CurveAdditivity), this.materialType));
			}
			// Endpoints use w = 1 so the translations apply. Handles use w = 0 so only scale and
			// flip apply, because handles are offsets from their endpoint.
			this.curvedLinesToRender[i].Position0 = (modelMatrix * trajectoryDefinition.Points[3 * i].XY01()).XY();
			this.curvedLinesToRender[i].Handle0 = (modelMatrix * trajectoryDefinition.Points[3 * i + 1].XY00()).XY();
			this.curvedLinesToRender[i].Handle1 = (modelMatrix * trajectoryDefinition.Points[3 * i + 2].XY00()).XY();
			this.curvedLinesToRender[i].Position1 = (modelMatrix * trajectoryDefinition.Points[3 * i + 3].XY01()).XY();
			if (!this.curvedLinesToRender[i].Visible)
			{
				this.Renderer.ShowLine(this.curvedLinesToRender[i]);
			}
		}
		// Surplus lines are released from the end backwards so each RemoveAt leaves the lower
		// indices valid.
		for (int j = this.curvedLinesToRender.Count - 1; j >= segmentCount; j--)
		{
			this.Renderer.ReleaseLine(this.curvedLinesToRender[j]);
			this.curvedLinesToRender.RemoveAt(j);
		}
		// The normalized tip and curve queries below read this definition, so it must be stored
		// before they run.
		this.curveDefinition = trajectoryDefinition;
		// The flotilla height offset is added in normalized space, because the tip info comes from
		// the untransformed definition.
		Vector2 flotillaOffset = new Vector2(0f, EncounterPlayScreen3D.FlotillaPositions[this.TrajectoryIndex]);
		Vector2 scale = this.Scale;
		if (this.StartPoint != null)
		{
			Vector2 startPosition;
			Vector2 startDirection;
			this.GetNormalizedStartTipInfo(out startPosition, out startDirection);
			// Markers use only the flip matrix and the container size, so they land in
			// container-local pixels without the rect offset the model matrix adds.
			startPosition = (flipMatrix * (startPosition + flotillaOffset).XY01()).XY();
			startDirection = (flipMatrix * startDirection.XY00()).XY();
			// Subtracting half the marker size centers the marker on the curve point.
			this.StartPoint.X = startPosition.x * scale.x - 0.5f * this.StartPoint.Width;
			this.StartPoint.Y = startPosition.y * scale.y - 0.5f * this.StartPoint.Height;
			// The start marker is turned 180 degrees from the curve's tangent.
			this.StartPoint.TiltAngle = 180f + Mathf.Rad2Deg * startDirection.Angle();
		}
		if (this.EndArrow != null)
		{
			Vector2 endPosition;
			Vector2 endDirection;
			this.GetNormalizedEndTipInfo(out endPosition, out endDirection);
			endPosition = (flipMatrix * (endPosition + flotillaOffset).XY01()).XY();
			endDirection = (flipMatrix * endDirection.XY00()).XY();
			this.EndArrow.X = endPosition.x * scale.x - 0.5f * this.EndArrow.Width;
			this.EndArrow.Y = endPosition.y * scale.y - 0.5f * this.EndArrow.Height;
			this.EndArrow.TiltAngle = Mathf.Rad2Deg * endDirection.Angle();
		}
		this.UpdateRenderData();
		base.AgeTransform.Visible = true;
	}

	// Token: 0x0600F6D7 RID: 63191 RVA: 0x004CEEE0 File Offset: 0x004CD0E0
	public void Show()
	{
		base.AgeTransform.Visible = true;
		if (this.Renderer == null)
		{
			return;
		}
		for (int i = 0; i < this.curvedLinesToRender.Count; i++)
		{
			if (!this.curvedLinesToRender[i].Visible)
			{
				this.Renderer.ShowLine(this.curvedLinesToRender[i]);
			}
		}
	}

	// Token: 0x0600F6D8 RID: 63192 RVA: 0x004CEF60 File Offset: 0x004CD160
	public void Hide()
	{
		base.AgeTransform.Visible = false;
		if (this.Renderer == null)
		{
			return;
		}
		for (int i = 0; i < this.curvedLinesToRender.Count; i++)
		{
			if (this.curvedLinesToRender[i].Visible)
			{
				this.Renderer.HideLine(this.curvedLinesToRender[i]);
			}
		}
	}

	// Token: 0x0600F6D9 RID: 63193 RVA: 0x004CEFE4 File Offset: 0x004CD1E4
	public void Clear()
	{
		if (this.Renderer != null)
		{
			for (int i = 0; i < this.curvedLinesToRender.Count; i++)
			{
				this.Renderer.ReleaseLine(this.curvedLinesToRender[i]);
			}
		}
		// The list is emptied even without a renderer, so the next Build creates fresh lines.
		this.curvedLinesToRender.Clear();
	}

	// Token: 0x0600F6DA RID: 63194 RVA: 0x004CF038 File Offset: 0x004CD238
	public void Export(EncounterPlayTrajectoryDefinition trajectoryDefinition)
	{
		if (trajectoryDefinition.Points == null)
		{
			trajectoryDefinition.Points = new List<Vector2>();
		}
		else
		{
			trajectoryDefinition.Points.Clear();
		}
		// The layout mirrors Build: Position0 once, then three points per segment, so N segments
		// give 3N+1 points. The values are the transformed render coordinates, not the normalized
		// ones.
		if (this.curvedLinesToRender.Count == 0)
		{
			return;
		}
		trajectoryDefinition.Points.Add(this.curvedLinesToRender[0].Position0);
		for (int i = 0; i < this.curvedLinesToRender.Count; i++)
		{
			trajectoryDefinition.Points.Add(this.curvedLinesToRender[i].Handle0);
			trajectoryDefinition.Points.Add(this.curvedLinesToRender[i].Handle1);
			trajectoryDefinition.Points.Add(this.curvedLinesToRender[i].Position1);
		}
	}

	// Token: 0x0600F6DB RID: 63195 RVA: 0x004CF134 File Offset: 0x004CD334
	public void GetStartTipInfo(out Vector2 position, out Vector2 direction)
	{
		if (this.curvedLinesToRender.Count > 0)
		{
			position = this.GetPositionOnCurve(0, 0f);
			// The direction is sampled at 0.01 rather than 0 because with zero handles, as Init
			// creates, the derivative at t = 0 is zero and normalizes to a zero vector.
			direction = this.GetDirectionOnCurve(0, 0.01f);
		}
		else
		{
			position = Vector2.zero;
			direction = Vector2.zero;
		}
	}

	// Token: 0x0600F6DC RID: 63196 RVA: 0x004CF180 File Offset: 0x004CD380
	public void GetNormalizedStartTipInfo(out Vector2 position, out Vector2 direction)
	{
		if (this.curvedLinesToRender.Count > 0)
		{
			position = this.GetNormalizedPositionOnCurve(0, 0f);
			direction = this.GetNormalizedDirectionOnCurve(0, 0.01f);
		}
		else
		{
			position = Vector2.zero;
			direction = Vector2.zero;
		}
	}

	// Token: 0x0600F6DD RID: 63197 RVA: 0x004CF1CC File Offset: 0x004CD3CC
	public void GetEndTipInfo(out Vector2 position, out Vector2 direction)
	{
		if (this.curvedLinesToRender.Count > 0)
		{
			int index = this.curvedLinesToRender.Count - 1;
			position = this.GetPositionOnCurve(index, 1f);
			// The direction is sampled at 0.99 for the same reason as at the start tip.
			direction = this.GetDirectionOnCurve(index, 0.99f);
		}
		else
		{
			position = Vector2.zero;
			direction = Vector2.zero;
		}
	}

	// Token: 0x0600F6DE RID: 63198 RVA: 0x004CF228 File Offset: 0x004CD428
	public void GetNormalizedEndTipInfo(out Vector2 position, out Vector2 direction)
	{
		if (this.curvedLinesToRender.Count > 0)
		{
			int index = this.curvedLinesToRender.Count - 1;
			position = this.GetNormalizedPositionOnCurve(index, 1f);
			direction = this.GetNormalizedDirectionOnCurve(index, 0.99f);
		}
		else
		{
			position = Vector2.zero;
			direction = Vector2.zero;
		}
	}

	// Token: 0x0600F6DF RID: 63199 RVA: 0x004CF284 File Offset: 0x004CD484
	private Vector2 GetPositionOnCurve(int curveIndex, float t)
	{
		// This is a cubic Bezier with control points P0, P0+H0, P1+H1, P1, since handles are
		// stored relative to their endpoints.
		float tSquared = t * t;
		float tCubed = tSquared * t;
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float oneMinusTCubed = oneMinusTSquared * oneMinusT;
		Vector2 segmentStart = this.curvedLinesToRender[curveIndex].Position0;
		Vector2 startControl = this.curvedLinesToRender[curveIndex].Position0 + this.curvedLinesToRender[curveIndex].Handle0;
		Vector2 endControl = this.curvedLinesToRender[curveIndex].Position1 + this.curvedLinesToRender[curveIndex].Handle1;
		Vector2 segmentEnd = this.curvedLinesToRender[curveIndex].Position1;
		return oneMinusTCubed * segmentStart + 3f * oneMinusTSquared * t * startControl + 3f * oneMinusT * tSquared * endControl + tCubed * segmentEnd;
	}

	// Token: 0x0600F6E0 RID: 63200 RVA: 0x004CF368 File Offset: 0x004CD568
	private Vector2 GetNormalizedPositionOnCurve(int curveIndex, float t)
	{
		float tSquared = t * t;
		float tCubed = tSquared * t;
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float oneMinusTCubed = oneMinusTSquared * oneMinusT;
		// Reads the stored definition, so it is valid only after Build and only for segment
		// indices that Build produced.
		Vector2 segmentStart = this.curveDefinition.Points[3 * curveIndex];
		Vector2 segmentEnd = this.curveDefinition.Points[3 * curveIndex + 3];
		Vector2 startControl = segmentStart + this.curveDefinition.Points[3 * curveIndex + 1];
		Vector2 endControl = segmentEnd + this.curveDefinition.Points[3 * curveIndex + 2];
		return oneMinusTCubed * segmentStart + 3f * oneMinusTSquared * t * startControl + 3f * oneMinusT * tSquared * endControl + tCubed * segmentEnd;
	}

	// Token: 0x0600F6E1 RID: 63201 RVA: 0x004CF43C File Offset: 0x004CD63C
	private Vector2 GetDirectionOnCurve(int curveIndex, float t)
	{
		// This is the normalized Bezier derivative. It is a zero vector when all four control
		// points coincide.
		float tSquared = t * t;
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		Vector2 segmentStart = this.curvedLinesToRender[curveIndex].Position0;
		Vector2 startControl = this.curvedLinesToRender[curveIndex].Position0 + this.curvedLinesToRender[curveIndex].Handle0;
		Vector2 endControl = this.curvedLinesToRender[curveIndex].Position1 + this.curvedLinesToRender[curveIndex].Handle1;
		Vector2 segmentEnd = this.curvedLinesToRender[curveIndex].Position1;
		return (3f * oneMinusTSquared * (startControl - segmentStart) + 6f * oneMinusT * t * (endControl - startControl) + 3f * tSquared * (segmentEnd - endControl)).normalized;
	}

	// Token: 0x0600F6E2 RID: 63202 RVA: 0x004CF524 File Offset: 0x004CD724
	private Vector2 GetNormalizedDirectionOnCurve(int curveIndex, float t)
	{
		float tSquared = t * t;
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		Vector2 segmentStart = this.curveDefinition.Points[3 * curveIndex];
		Vector2 segmentEnd = this.curveDefinition.Points[3 * curveIndex + 3];
		Vector2 startControl = segmentStart + this.curveDefinition.Points[3 * curveIndex + 1];
		Vector2 endControl = segmentEnd + this.curveDefinition.Points[3 * curveIndex + 2];
		return (3f * oneMinusTSquared * (startControl - segmentStart) + 6f * oneMinusT * t * (endControl - startControl) + 3f * tSquared * (segmentEnd - endControl)).normalized;
	}

	// Token: 0x0600F6E3 RID: 63203 RVA: 0x004CF5FC File Offset: 0x004CD7FC
	private void UpdateRenderData()
	{
		for (int i = 0; i < this.curvedLinesToRender.Count; i++)
		{
			this.curvedLinesToRender[i].Color0 = this.CurveColor;
			this.curvedLinesToRender[i].Color1 = new Color(0f, 0f, 0f, this.CurveAdditivity);
			this.curvedLinesToRender[i].Width = this.Width;
		}
	}

	// Token: 0x0600F6E4 RID: 63204 RVA: 0x004CF684 File Offset: 0x004CD884
	private Vector2 GetLocalOrigin()
	{
		if (this.container == null)
		{
			return Vector2.zero;
		}
		Rect containerRect = this.container.ContainerRect;
		return new Vector2(0f, EncounterPlayScreen3D.FlotillaPositions[this.TrajectoryIndex] * containerRect.height);
	}

	// Token: 0x0600F6E5 RID: 63205 RVA: 0x004CF6D4 File Offset: 0x004CD8D4
	private Matrix4x4 ComputeModelMatrix(out Matrix4x4 flipMatrix)
	{
		// The container is not null here, because Build returns early when Renderer is null, and
		// Renderer is null whenever the container is.
		Rect containerRect = this.container.ContainerRect;
		Vector3 rectPosition = containerRect.position.XY0();
		Vector3 rectSize = containerRect.size.XY1();
		Vector3 flotillaOffset = EncounterPlayScreen3D.FlotillaPositions[this.TrajectoryIndex] * Vector3.up;
		flipMatrix = this.ComputeFlipMatrix();
		// The order is: shift by the flotilla height, flip within the unit square, then scale and
		// offset to the container rect. With FlipX and a rect at (100,50) of size (400,200),
		// normalized (0.25,0) becomes (0.75,0) and then (400,50).
		Matrix4x4 rectMatrix = Matrix4x4.TRS(rectPosition, Quaternion.identity, rectSize);
		Matrix4x4 flotillaMatrix = Matrix4x4.TRS(flotillaOffset, Quaternion.identity, Vector3.one);
		return rectMatrix * flipMatrix * flotillaMatrix;
	}

	// Token: 0x0600F6E6 RID: 63206 RVA: 0x004CF774 File Offset: 0x004CD974
	private Matrix4x4 ComputeFlipMatrix()
	{
		Matrix4x4 flipMatrix = Matrix4x4.identity;
		if (this.FlipX)
		{
			flipMatrix[0, 0] = -1f;
			// A flip maps x to 1 − x, so the unit square maps onto itself.
			flipMatrix[0, 3] = 1f;
		}
		if (this.FlipY)
		{
			flipMatrix[1, 1] = -1f;
			flipMatrix[1, 3] = 1f;
		}
		return flipMatrix;
	}

	// Token: 0x04008A02 RID: 35330
	public bool FlipX;

	// Token: 0x04008A03 RID: 35331
	public bool FlipY;

	// Token: 0x04008A04 RID: 35332
	public AgeTransform StartPoint;

	// Token: 0x04008A05 RID: 35333
	public AgeTransform BonusStar;

	// Token: 0x04008A06 RID: 35334
	public AgeTransform EndArrow;

	// Token: 0x04008A07 RID: 35335
	[HideInInspector]
	[SerializeField]
	private float width;

	// Token: 0x04008A0A RID: 35338
	[FormerlySerializedAs("CurveOpacity")]
	public float CurveAdditivity = 1f;

	// Token: 0x04008A0B RID: 35339
	[FormerlySerializedAs("TipOpacity")]
	public float TipAdditivity = 1f;

	// Token: 0x04008A0C RID: 35340
	[HideInInspector]
	[SerializeField]
	private float opacity = 1f;

	// Token: 0x04008A0D RID: 35341
	[HideInInspector]
	[SerializeField]
	[FormerlySerializedAs("color")]
	private Color curveColor;

	// Token: 0x04008A0E RID: 35342
	[HideInInspector]
	[SerializeField]
	private Color tipColor;

	// Token: 0x04008A0F RID: 35343
	private int materialType;

	// Token: 0x04008A12 RID: 35346
	private EncounterPlayTrajectoryContainer container;

	// Token: 0x04008A14 RID: 35348
	private List<CurvedLineToRender> curvedLinesToRender = new List<CurvedLineToRender>();

	// Token: 0x04008A15 RID: 35349
	private EncounterPlayTrajectoryDefinition curveDefinition;

	// Token: 0x04008A16 RID: 35350
	private AgePrimitiveImage startPointImage;

	// Token: 0x04008A17 RID: 35351
	private AgePrimitiveImage endArrowImage;

	// Token: 0x020026B2 RID: 9906
	public struct SingleCurveData
	{
		// Token: 0x0400B9DB RID: 47579
		public Vector2 Position0;

		// Token: 0x0400B9DC RID: 47580
		public Vector2 Handle0;

		// Token: 0x0400B9DD RID: 47581
		public Vector2 Handle1;

		// Token: 0x0400B9DE RID: 47582
		public Vector2 Position1;
	}
}
