/*
 * Lays out a carousel of council owners (star systems or motherships) on a circle around Origin
 * and draws it through this object's own camera into a private render texture.
 * BuildCarouselContent creates one content object per owner and keeps them in systemData.
 * ResetCarousel and ShowSystem give entries target angles. Update advances those animations each
 * frame, then places and scales every entry from its angle. The camera's pre-cull hook draws
 * orbits, then content, then highlights. The sun material pool and type map exist only once Start
 * has run.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

public class ElectorOverviewSystemsView : MonoBehaviour
{
	/// <summary>
	/// Speeds are progress units per second, not radians: UpdateAnimations adds |AngularVelocity| *
	/// deltaTime to Progress, clamped at 1, so a Speed of 2 finishes any move in half a second
	/// whatever angle it covers.
	/// </summary>
	[Serializable]
	public struct CarouselParameters
	{
		/// <summary>
		/// ResetCarousel and ShowSystem animate (MaxSystemCount - 1) / 2 entries on each side of
		/// the current one, capped at half the entry count, so 5 gives two per side and 4 gives
		/// one.
		/// </summary>
		public int MaxSystemCount;

		/// <summary>
		/// Radians between neighbouring slots; the current entry's slot is π/2, the top of the
		/// circle.
		/// </summary>
		public float SpreadAngle;

		public float Delay;

		public float Speed;

		public float ExitingSpeed;

		public float MinGalaxyPlaneRotationSpeed;

		public float MaxGalaxyPlaneRotationSpeed;

		public float MinPlanetRevolutionSpeed;

		public float MaxPlanetRevolutionSpeed;

		/// <summary>
		/// Half-ranges in degrees for the random X and Y tilt drawn in SetRandomRotation.
		/// </summary>
		public Vector2 RandomOrientation;

		/// <summary>
		/// LerpAngle uses this curve for moves spanning at most π/2 and LargeMoveCurve for longer
		/// ones; each maps progress 0..1 to the fraction of the span covered.
		/// </summary>
		public AnimationCurve SmallMoveCurve;

		public AnimationCurve LargeMoveCurve;

		/// <summary>
		/// Sampled with 0.5 * sin(angle) + 0.5, so it reads 1 at the top slot (π/2) and 0 at the
		/// bottom (3π/2).
		/// </summary>
		public AnimationCurve ScalingCurve;
	}

	[Serializable]
	public struct RenderingParameters
	{
		[Serializable]
		public class MothershipParameters
		{
			public Vector3 Offset;

			public Vector3 Rotation;

			public Vector3 Scale;

			public float RotationSpeed;

			public float HighlightSize;

			public Vector3 HighlightOffset;

			/// <summary>
			/// Rebuilt on every access from the current Offset, Rotation and Scale, so edits to
			/// those fields show up at once.
			/// </summary>
			public Matrix4x4 TRSMatrix => Matrix4x4.TRS(Offset, Quaternion.Euler(Rotation), Scale);
		}

		public Vector2 TextureSize;

		public int Layer;

		/// <summary>
		/// FadePosition and FadeHeight reach shaders as x and y of the global _ElectionSSFade
		/// vector set in Update.
		/// </summary>
		public float FadePosition;

		public float FadeHeight;

		/// <summary>
		/// Radius of the circle in Origin's local XY plane; Update also hands it to the orbit
		/// material as _Radius.
		/// </summary>
		public float ViewRadius;

		public float SunRadiusCoef;

		public float PlanetRadiusCoef;

		public Material PlanetMat;

		public Material PlanetHighlighMat;

		public Material OrbitMat;

		public Material MothershipMat;

		public Material PlaceholderSunMaterial;

		public Mesh PlaceholderSunMesh;

		public Mesh PlaceholderPlanetMesh;

		public Transform MothershipPrefab;

		public MothershipParameters DetachedMothership;

		public MothershipParameters AttachedMothership;

		private Mesh planetMesh;

		private Mesh quadMesh;

		/// <summary>
		/// RenderingParameters is a struct, so the lazily created mesh is kept only when this
		/// getter runs on the stored RenderingParams field, not on a copy of it.
		/// </summary>
		public Mesh QuadMesh
		{
			get
			{
				if (quadMesh == null)
				{
					quadMesh = ElectorOverviewSystemsView.CreateQuadMesh();
				}
				return quadMesh;
			}
		}

		public Mesh PlanetMesh
		{
			get
			{
				if (planetMesh == null)
				{
					planetMesh = ElectorOverviewSystemsView.CreatePlanetMesh();
				}
				return planetMesh;
			}
		}

		/// <summary>
		/// Index 0 holds the placeholder sun material added in Start; CreateMaterialFromSunIn
		/// appends to this list and maps the sun's node type to the new index.
		/// </summary>
		public List<Material> SunMaterialPool
		{
			get;
			internal set;
		}

		public Dictionary<StaticString, int> SunMaterialTypeIndexMap
		{
			get;
			internal set;
		}

		public MothershipParameters GetMothershipParameters(Mothership mothership)
		{
			Gui.AssertNotNull(mothership);
			return mothership.IsAttached ? AttachedMothership : DetachedMothership;
		}
	}

	[Serializable]
	public struct HighlightParameters
	{
		public float Speed;

		public AnimationCurve FadeCurve;
	}

	/// <summary>
	/// Progress runs up to 1; while it is below 0 the entry's angle is held where it is.
	/// </summary>
	public class SystemAngleAnimation
	{
		public float AngularVelocity;

		public float FromAngle;

		public float ToAngle;

		public float Progress;
	}

	public enum CarouselDirection
	{
		Left,
		Right
	}

	/// <summary>
	/// Orders by ColonizationTurn, earliest first. Equality is tested first because Mathf.Sign(0)
	/// returns 1, not 0.
	/// </summary>
	private class ColonizedStarSystemComparer : IComparer<ColonizedStarSystem>
	{
		public int Compare(ColonizedStarSystem a, ColonizedStarSystem b)
		{
			if (a.ColonizationTurn == b.ColonizationTurn)
			{
				return 0;
			}
			return (int)Mathf.Sign(a.ColonizationTurn - b.ColonizationTurn);
		}
	}

	/// <summary>
	/// A struct, so the code changes entries through systemData[i] in place rather than through a
	/// copy.
	/// </summary>
	public struct ViewSystemData
	{
		public float CarouselAngle;

		public ElectionCarouselContent Content;

		public SystemAngleAnimation Animation;
	}

	public delegate void ViewCallback(ElectorOverviewSystemsView view);

	public Transform Origin;

	public CarouselParameters CarouselParams;

	public RenderingParameters RenderingParams;

	public HighlightParameters HighlightParams;

	public ViewCallback OnRenderTextureChanged;

	public int DebugOffset;

	public int CurrentSystem;

	public bool UseFakeData;

	private Camera renderCamera;

	/// <summary>
	/// The circle drawn around Origin. It is created once in OnEnable and then added to or removed
	/// from OrbitRenderer on each enable or disable.
	/// </summary>
	private ElectionCarouselStarSystem.OrbitRenderingData viewOrbitData;

	private ViewSystemData[] systemData;

	public Camera Camera
	{
		get
		{
			if (renderCamera == null)
			{
				renderCamera = GetComponent<Camera>();
			}
			return renderCamera;
		}
	}

	public RenderTexture RenderTexture
	{
		get;
		private set;
	}

	public ElectorOverviewOrbitRenderer OrbitRenderer
	{
		get;
		private set;
	}

	public int SystemCount => systemData.Length;

	public bool IsVisible
	{
		get;
		private set;
	}

	/// <summary>
	/// Destroys any previous content and builds one entry per owner, in list order. Each entry
	/// starts at -π/2, the bottom of the circle and the same point as the exit angle 3π/2 once
	/// wrapped. Owners of no handled type get null content, and Init is skipped for them.
	/// </summary>
	public void BuildCarouselContent(List<ICouncilOwner> councilOwners)
	{
		RemoveAllSystems();
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		systemData = new ViewSystemData[councilOwners.Count];
		for (int i = 0; i < councilOwners.Count; i++)
		{
			systemData[i].CarouselAngle = -(float)Math.PI / 2f;
			systemData[i].Content = CreateNewCarouselContentFromCouncilOwner(i, councilOwners[i], galaxyEntityFactoryService);
			if (systemData[i].Content != null)
			{
				systemData[i].Content.Init();
			}
		}
		ResetCarousel();
	}

	/// <summary>
	/// Keeps only systems in the Colony state, ordered by colonization turn. Array.Sort is not
	/// stable, so systems with equal turns may come out in any order.
	/// </summary>
	public ColonizedStarSystem[] GetSortedColonizedSystems(DepartmentOfTheInterior dptOfInt)
	{
		ColonizedStarSystem[] sortedSystems = (from colonizedStarSystem in dptOfInt.ColonizedStarSystems
		where colonizedStarSystem.State == StarSystemState.Colony
		select colonizedStarSystem).ToArray();
		Array.Sort(sortedSystems, new ColonizedStarSystemComparer());
		return sortedSystems;
	}

	/// <summary>
	/// Returns 0 (the placeholder slot) when the system has no sun renderer, -1 when the renderer
	/// has no material, and otherwise the pool index of a new material. That material uses the
	/// election sun shader with properties copied from the galaxy sun. Dictionary.Add throws if the
	/// same sun type is registered twice.
	/// </summary>
	public int CreateMaterialFromSunIn(ElectionCarouselStarSystem syst)
	{
		if (syst.SunRenderer == null)
		{
			Diagnostics.LogWarning("Using placeholder sun material for election view");
			return 0;
		}
		Material material = syst.SunRenderer.Material;
		if (material == null)
		{
			return -1;
		}
		Material val = new Material(Shader.Find("Cyrotor/GUI/ElectorOverview/Sun"));
		val.CopyPropertiesFromMaterial(material);
		// The count taken before Add is the new material's index: with only the placeholder in the
		// pool it is 1.
		int count = RenderingParams.SunMaterialPool.Count;
		RenderingParams.SunMaterialPool.Add(val);
		RenderingParams.SunMaterialTypeIndexMap.Add(syst.ColonizedStarSystem.Node.Type, count);
		return count;
	}

	/// <summary>
	/// renderCamera is set only from Awake or the Camera getter; before that, only the flag
	/// changes.
	/// </summary>
	public void Show()
	{
		IsVisible = true;
		if (renderCamera != null)
		{
			renderCamera.enabled = true;
		}
	}

	/// <summary>
	/// Hiding destroys all content, so BuildCarouselContent must run again before entries are
	/// shown.
	/// </summary>
	public void Hide()
	{
		IsVisible = false;
		ClearView();
		if (renderCamera != null)
		{
			renderCamera.enabled = false;
		}
	}

	/// <summary>
	/// Entry CurrentSystem + i gets target π/2 - i * SpreadAngle, so earlier entries sit at higher
	/// angles (the left side) and later ones at lower angles. With 3 entries and MaxSystemCount 5,
	/// halfWidth is min(2, 1) = 1, so indices 2, 0 and 1 target π/2 + s, π/2 and π/2 - s.
	/// </summary>
	public void ResetCarousel()
	{
		CurrentSystem = 0;
		if (systemData.Length == 0)
		{
			return;
		}
		int halfWidth = (CarouselParams.MaxSystemCount - 1) / 2;
		halfWidth = Mathf.Min(halfWidth, systemData.Length / 2);
		// Offsets wrap through Mod. With an even count, both ends can hit the same entry (4
		// entries, offsets ±2 both reach index 2); the later offset wins. Note the - sign here
		// matches the one in ShowSystem.
		for (int i = -halfWidth; i < halfWidth + 1; i++)
		{
			int dataIndex = Mod(CurrentSystem + i, systemData.Length);
			if (systemData[dataIndex].Animation == null)
			{
				systemData[dataIndex].Animation = new SystemAngleAnimation();
			}
			systemData[dataIndex].Animation.FromAngle = systemData[dataIndex].CarouselAngle;
			systemData[dataIndex].Animation.ToAngle = (float)Math.PI / 2f - i * CarouselParams.SpreadAngle;
			systemData[dataIndex].Animation.Progress = 0f;
		}
		// CurrentSystem was just set to 0, so entry 0 is flagged as current.
		systemData[0].Content.IsCurrentCarouselObject = true;
	}

	/// <summary>
	/// The camera draws only RenderingParams.Layer. The orbit renderer is created here because
	/// OnEnable, which runs right after Awake, already uses it.
	/// </summary>
	public void Awake()
	{
		renderCamera = GetComponent<Camera>();
		renderCamera.enabled = IsVisible;
		OrbitRenderer = new ElectorOverviewOrbitRenderer(this);
		renderCamera.cullingMask = 1 << RenderingParams.Layer;
		CheckRenderTexture();
	}

	public void Start()
	{
		RenderingParams.SunMaterialPool = new List<Material>();
		RenderingParams.SunMaterialTypeIndexMap = new Dictionary<StaticString, int>();
		// Placeholder at index 0 matches the 0 returned by CreateMaterialFromSunIn when a system
		// has no sun renderer.
		RenderingParams.SunMaterialPool.Add(RenderingParams.PlaceholderSunMaterial);
	}

	public void OnEnable()
	{
		// Camera.onPreCull fires for every camera, so CameraPreCull itself checks that the camera
		// is this view's.
		Camera.onPreCull += CameraPreCull;
		if (viewOrbitData == null)
		{
			viewOrbitData = new ElectionCarouselStarSystem.OrbitRenderingData();
			viewOrbitData.Transform = Origin;
		}
		OrbitRenderer.AddCarouselOrbit(viewOrbitData);
	}

	public void OnDisable()
	{
		Camera.onPreCull -= CameraPreCull;
		OrbitRenderer.RemoveOrbit(viewOrbitData);
	}

	/// <summary>
	/// An attached mothership is shown as the exploited star system it is attached to, and a
	/// detached one as a mothership model. Any other owner type yields null.
	/// </summary>
	public ElectionCarouselContent CreateNewCarouselContentFromCouncilOwner(int idx, ICouncilOwner councilOwner, IGalaxyEntityFactoryService factoryService)
	{
		Mothership mothership = null;
		ExploitedStarSystem exploitedStarSystem = null;
		ColonizedStarSystem colonizedStarSystem = null;
		if ((colonizedStarSystem = (councilOwner as ColonizedStarSystem)) != null)
		{
			return CreateNewCarouselStarSystem(idx, colonizedStarSystem, factoryService);
		}
		if ((exploitedStarSystem = (councilOwner as ExploitedStarSystem)) != null)
		{
			return CreateNewCarouselStarSystem(idx, exploitedStarSystem, factoryService);
		}
		if ((mothership = (councilOwner as Mothership)) != null)
		{
			if (mothership.IsAttached)
			{
				return CreateNewCarouselStarSystem(idx, mothership.ExploitedStarSystem, factoryService);
			}
			return CreateNewCarouselMothership(idx, mothership, factoryService);
		}
		return null;
	}

	public ElectionCarouselStarSystem CreateNewCarouselStarSystem(int idx, ColonizedStarSystem colonizedSystem, IGalaxyEntityFactoryService factoryService)
	{
		UnityEngine.GameObject value = null;
		// With no factory service there is no lookup and no warning; either way, a missing galaxy
		// object leaves GalaxyStarSystem null.
		if (factoryService != null && !factoryService.TryGetValue(colonizedSystem.Node.GUID, out value))
		{
			Cyrotor.Diagnostics.LogWarning("Could not find Galaxy object for GUID " + colonizedSystem.Node.GUID + ", placeholder sun will be used");
		}
		ElectionCarouselStarSystem electionCarouselStarSystem = CreateNewCarouselContent<ElectionCarouselStarSystem>(idx);
		electionCarouselStarSystem.GalaxyStarSystem = (value != null) ? value.GetComponent<GalaxyStarSystem>() : null;
		electionCarouselStarSystem.Build(colonizedSystem);
		SetRandomRotation(electionCarouselStarSystem);
		return electionCarouselStarSystem;
	}

	public ElectionCarouselMothership CreateNewCarouselMothership(int idx, Mothership mothership, IGalaxyEntityFactoryService factoryService)
	{
		ElectionCarouselMothership electionCarouselMothership = CreateNewCarouselContent<ElectionCarouselMothership>(idx);
		electionCarouselMothership.Mothership = mothership;
		return electionCarouselMothership;
	}

	/// <summary>
	/// Draws a random tilt within ±RandomOrientation degrees, then turns it 20–40% of the way
	/// toward the camera's rotation expressed in this object's frame. Every system therefore leans
	/// partly toward facing like the camera.
	/// </summary>
	public void SetRandomRotation(ElectionCarouselStarSystem system)
	{
		Quaternion a = Quaternion.Euler(new Vector3(UnityEngine.Random.Range(0f - CarouselParams.RandomOrientation.x, CarouselParams.RandomOrientation.x), UnityEngine.Random.Range(0f - CarouselParams.RandomOrientation.y, CarouselParams.RandomOrientation.y), 0f));
		Quaternion inverseRotation = Quaternion.Inverse(base.transform.rotation);
		Quaternion cameraLocalRotation = inverseRotation * Camera.transform.rotation;
		Quaternion localRotation = Quaternion.Slerp(a, cameraLocalRotation, UnityEngine.Random.Range(0.2f, 0.4f));
		system.SetInitialLocalRotation(localRotation);
	}

	/// <summary>
	/// Created under Origin with an identity local rotation; its position is set later by Update
	/// from the carousel angle.
	/// </summary>
	public T CreateNewCarouselContent<T>(int idx) where T : ElectionCarouselContent
	{
		GameObject gameObject = new GameObject("ElectionStarSystem" + idx);
		T val = gameObject.AddComponent<T>();
		val.View = this;
		val.transform.parent = Origin;
		val.transform.localRotation = Quaternion.identity;
		return val;
	}

	/// <summary>
	/// Clean runs before the object is destroyed. Unity's Destroy is deferred to the end of the
	/// frame, but systemData is dropped at once, so nothing here touches the entries again.
	/// </summary>
	public void RemoveAllSystems()
	{
		if (systemData == null)
		{
			return;
		}
		for (int i = 0; i < systemData.Length; i++)
		{
			systemData[i].Content.Clean();
			UnityEngine.Object.Destroy(systemData[i].Content.gameObject);
		}
		systemData = null;
	}

	public void ClearView()
	{
		RemoveAllSystems();
	}

	/// <summary>
	/// Binds this view's texture only long enough to clear colour and depth to transparent, then
	/// restores whatever texture was active before.
	/// </summary>
	public void ClearRenderTexture()
	{
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = RenderTexture;
		GL.Clear(true, true, Color.clear);
		RenderTexture.active = active;
	}

	/// <summary>
	/// Skips when the behaviour is disabled while its object is active, or when hidden. Highlights
	/// are drawn last so they land on top of content and orbits.
	/// </summary>
	public void Render()
	{
		if ((!base.enabled && base.gameObject.activeInHierarchy) || !IsVisible)
		{
			return;
		}
		CheckRenderTexture();
		OrbitRenderer.Render();
		RenderContent();
		RenderHighlights();
	}

	public void RenderContent()
	{
		if (systemData == null)
		{
			return;
		}
		for (int i = 0; i < systemData.Length; i++)
		{
			systemData[i].Content.Render();
		}
	}

	public void RenderHighlights()
	{
		if (systemData == null)
		{
			return;
		}
		for (int i = 0; i < systemData.Length; i++)
		{
			systemData[i].Content.RenderHighlight();
		}
	}

	/// <summary>
	/// The first call creates a texture with a 16-bit depth buffer and tells listeners. Later calls
	/// that find a size mismatch leave the resize to ResizeRenderTexture, run at the end of the
	/// frame.
	/// </summary>
	public void CheckRenderTexture()
	{
		if (RenderTexture == null)
		{
			RenderTexture = new RenderTexture((int)RenderingParams.TextureSize.x, (int)RenderingParams.TextureSize.y, 16, RenderTextureFormat.Default);
			RenderTexture.name = "Cyrotor.ElectorOverviewRT";
			RenderTexture.Create();
			Camera.targetTexture = RenderTexture;
			if (OnRenderTextureChanged != null)
			{
				OnRenderTextureChanged(this);
			}
		}
		else if (RenderTexture.width != RenderingParams.TextureSize.x || RenderTexture.height != RenderingParams.TextureSize.y)
		{
			StartCoroutine(ResizeRenderTexture());
		}
	}

	public void ShowNextSystem()
	{
		// Mod wraps, so from the last entry this moves to entry 0, still animating to the right.
		ShowSystem(Mod(CurrentSystem + 1, systemData.Length), CarouselDirection.Right);
	}

	public void ShowPreviousSystem()
	{
		ShowSystem(Mod(CurrentSystem - 1, systemData.Length), CarouselDirection.Left);
	}

	public void ShowOffsetSystem()
	{
		CarouselDirection direction = (DebugOffset >= 0) ? CarouselDirection.Right : CarouselDirection.Left;
		ShowSystem(Mod(CurrentSystem + DebugOffset, systemData.Length), direction);
	}

	/// <summary>
	/// Runs one Update at once so entries have positions and scales before the first render.
	/// </summary>
	public void InitViewWith(int systemIndex)
	{
		CheckRenderTexture();
		ShowSystem(systemIndex, CarouselDirection.Left);
		Update();
	}

	/// <summary>
	/// Entries around CurrentSystem first head for the exit angle 3π/2 at ExitingSpeed, then
	/// entries around showIndex head for their slots at Speed. An entry in both windows keeps the
	/// later, entering animation. Neither pass wraps indices.
	/// </summary>
	public void ShowSystem(int showIndex, CarouselDirection direction)
	{
		int directionSign = 0;
		switch (direction)
		{
		case CarouselDirection.Left:
			directionSign = -1;
			break;
		case CarouselDirection.Right:
			directionSign = 1;
			break;
		}
		int halfWidth = (CarouselParams.MaxSystemCount - 1) / 2;
		halfWidth = Mathf.Min(halfWidth, systemData.Length / 2);
		for (int i = -halfWidth; i < halfWidth + 1; i++)
		{
			int exitingIndex = CurrentSystem + directionSign * i;
			if (exitingIndex >= 0 && exitingIndex < systemData.Length)
			{
				if (systemData[exitingIndex].Animation == null)
				{
					systemData[exitingIndex].Animation = new SystemAngleAnimation();
				}
				Animate(systemData[exitingIndex].Animation, systemData[exitingIndex].CarouselAngle, (float)Math.PI * 3f / 2f, CarouselParams.ExitingSpeed * directionSign, 0f);
			}
		}
		for (int j = -halfWidth; j < halfWidth + 1; j++)
		{
			int enteringIndex = showIndex + directionSign * j;
			if (enteringIndex >= 0 && enteringIndex < systemData.Length)
			{
				if (systemData[enteringIndex].Animation == null)
				{
					systemData[enteringIndex].Animation = new SystemAngleAnimation();
				}
				// directionSign*j covers the same offsets in either direction, so entry showIndex+k always
				// targets π/2 - k*SpreadAngle. Direction only sets the speed's sign. Indices past
				// either end are skipped, not wrapped.
				Animate(systemData[enteringIndex].Animation, systemData[enteringIndex].CarouselAngle, (float)Math.PI / 2f - directionSign * (float)j * CarouselParams.SpreadAngle, CarouselParams.Speed * directionSign, 0f);
			}
		}
		// The old flag is cleared before the new one is set, so showing the current index again
		// still leaves it flagged.
		systemData[CurrentSystem].Content.IsCurrentCarouselObject = false;
		CurrentSystem = showIndex;
		systemData[CurrentSystem].Content.IsCurrentCarouselObject = true;
	}

	/// <summary>
	/// A unit quad centred on the origin in the XY plane with UVs from 0 to 1, made of triangles
	/// 0-1-3 and 0-3-2.
	/// </summary>
	internal static Mesh CreateQuadMesh()
	{
		int[] quadTriangles = new int[6];
		Vector3[] quadVertices = new Vector3[4];
		Vector2[] quadUvs = new Vector2[4];
		quadVertices[0] = new Vector3(-0.5f, -0.5f, 0f);
		quadVertices[1] = new Vector3(-0.5f, 0.5f, 0f);
		quadVertices[2] = new Vector3(0.5f, -0.5f, 0f);
		quadVertices[3] = new Vector3(0.5f, 0.5f, 0f);
		quadUvs[0] = new Vector2(0f, 0f);
		quadUvs[1] = new Vector2(0f, 1f);
		quadUvs[2] = new Vector2(1f, 0f);
		quadUvs[3] = new Vector2(1f, 1f);
		quadTriangles[0] = 0;
		quadTriangles[1] = 1;
		quadTriangles[2] = 3;
		quadTriangles[3] = 0;
		quadTriangles[4] = 3;
		quadTriangles[5] = 2;
		return new Mesh
		{
			vertices = quadVertices,
			triangles = quadTriangles,
			uv = quadUvs
		};
	}

	/// <summary>
	/// Builds a flat disc of 8 segments and 3 rings: 24 ring vertices with the centre at index 24.
	/// Each segment has 1 centre triangle and 2 per gap between rings, giving 5, so 40 triangles
	/// and 120 indices. Ring j has radius (j + 1) / 3, and its UV v equals that radius.
	/// </summary>
	internal static Mesh CreatePlanetMesh()
	{
		int segmentCount = 8;
		int ringCount = 3;
		int ringVertexCount = segmentCount * ringCount;
		int trianglesPerSegment = 2 * ringCount - 1;
		int triangleCount = trianglesPerSegment * segmentCount;
		Vector3[] planetVertices = new Vector3[ringVertexCount + 1];
		Vector2[] planetUvs = new Vector2[ringVertexCount + 1];
		int[] planetTriangles = new int[3 * triangleCount];
		planetVertices[ringVertexCount] = Vector3.zero;
		planetUvs[ringVertexCount] = Vector2.zero;
		float segmentAngle = (float)Math.PI * 2f / segmentCount;
		float ringSpacing = 1f / ringCount;
		for (int i = 0; i < segmentCount; i++)
		{
			for (int j = 0; j < ringCount; j++)
			{
				int vertexIndex = i + segmentCount * j;
				float angle = i * segmentAngle;
				float radius = (j + 1) * ringSpacing;
				planetVertices[vertexIndex] = new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle), 0f);
				planetUvs[vertexIndex] = new Vector2(i * 1f / segmentCount, (j + 1) * 1f / ringCount);
			}
		}
		for (int k = 0; k < segmentCount; k++)
		{
			int firstTriangle = k * trianglesPerSegment;
			int firstRingVertex = k;
			planetTriangles[3 * firstTriangle] = ringVertexCount;
			planetTriangles[3 * firstTriangle + 1] = firstRingVertex;
			// % segmentCount joins the last segment back to the first.
			planetTriangles[3 * firstTriangle + 2] = (firstRingVertex + 1) % segmentCount;
			for (int l = 0; l < ringCount - 1; l++)
			{
				// Each ring gap writes two triangles, six indices, from 3 * triangleIndex. For
				// segment 0 and the first gap this gives vertices 0-8-9 and 0-9-1.
				int triangleIndex = firstTriangle + 2 * l + 1;
				int innerVertex = k + segmentCount * l;
				int outerVertex = k + segmentCount * (l + 1);
				int nextInnerVertex = (k + 1) % segmentCount + segmentCount * l;
				int nextOuterVertex = (k + 1) % segmentCount + segmentCount * (l + 1);
				planetTriangles[3 * triangleIndex] = innerVertex;
				planetTriangles[3 * triangleIndex + 1] = outerVertex;
				planetTriangles[3 * triangleIndex + 2] = nextOuterVertex;
				planetTriangles[3 * triangleIndex + 3] = innerVertex;
				planetTriangles[3 * triangleIndex + 4] = nextOuterVertex;
				planetTriangles[3 * triangleIndex + 5] = nextInnerVertex;
			}
		}
		return new Mesh
		{
			vertices = planetVertices,
			uv = planetUvs,
			triangles = planetTriangles
		};
	}

	/// <summary>
	/// An angle of π/2 places an entry at (0, ViewRadius) with ScalingCurve(1); 3π/2 places it at
	/// (0, -ViewRadius) with ScalingCurve(0).
	/// </summary>
	protected virtual void Update()
	{
		if (systemData == null || !IsVisible)
		{
			return;
		}
		UpdateAnimations();
		for (int i = 0; i < systemData.Length; i++)
		{
			float evaluate = 0.5f * Mathf.Sin(systemData[i].CarouselAngle) + 0.5f;
			systemData[i].Content.Scale = CarouselParams.ScalingCurve.Evaluate(evaluate);
			systemData[i].Content.transform.localPosition = new Vector3(RenderingParams.ViewRadius * Mathf.Cos(systemData[i].CarouselAngle), RenderingParams.ViewRadius * Mathf.Sin(systemData[i].CarouselAngle), 0f);
		}
		viewOrbitData.MaterialProperties.SetFloat("_Radius", RenderingParams.ViewRadius);
		Shader.SetGlobalVector("_ElectionSSFade", new Vector4(RenderingParams.FadePosition, RenderingParams.FadeHeight, 0f, 0f));
	}

	private IEnumerator ResizeRenderTexture()
	{
		// Waiting for the end of the frame keeps the texture from being released while this frame
		// still renders into it. It is detached from the camera before Release and reattached
		// after Create.
		yield return new WaitForEndOfFrame();
		if (Camera != null && Camera.targetTexture == RenderTexture)
		{
			Camera.targetTexture = null;
		}
		RenderTexture.Release();
		RenderTexture.width = (int)RenderingParams.TextureSize.x;
		RenderTexture.height = (int)RenderingParams.TextureSize.y;
		RenderTexture.Create();
		Camera.targetTexture = RenderTexture;
		if (OnRenderTextureChanged != null)
		{
			OnRenderTextureChanged(this);
		}
	}

	/// <summary>
	/// Render runs just before this view's camera culls, once for each frame that camera draws.
	/// </summary>
	private void CameraPreCull(Camera cam)
	{
		if (!(Camera != cam) && IsVisible)
		{
			Render();
		}
	}

	/// <summary>
	/// Each content's Update is called from here every frame, before the angles change. A negative
	/// Progress still climbs toward 0 but leaves the angle alone until it reaches 0.
	/// </summary>
	private void UpdateAnimations()
	{
		for (int i = 0; i < systemData.Length; i++)
		{
			systemData[i].Content.Update();
			if (systemData[i].Animation == null)
			{
				continue;
			}
			float angularSpeed = Mathf.Abs(systemData[i].Animation.AngularVelocity);
			systemData[i].Animation.Progress = Mathf.Min(1f, systemData[i].Animation.Progress + angularSpeed * Time.deltaTime);
			if (!(systemData[i].Animation.Progress < 0f))
			{
				systemData[i].CarouselAngle = LerpAngle(systemData[i].Animation.FromAngle, systemData[i].Animation.ToAngle, systemData[i].Animation.Progress, Mathf.Sign(systemData[i].Animation.AngularVelocity));
			}
		}
	}

	/// <summary>
	/// Both angles are wrapped into [0, 2π), and then From is moved a full turn when needed so the
	/// path runs in speed's direction. From 3π/2 to π/2 with positive speed: the difference is
	/// negative, so From becomes 3π/2 - 2π = -π/2, and the angle rises from -π/2 to π/2. Equal
	/// angles with negative speed make a full turn, because Mathf.Sign(0) is 1.
	/// </summary>
	private void Animate(SystemAngleAnimation anim, float fromAngle, float toAngle, float speed, float delay)
	{
		anim.AngularVelocity = speed;
		fromAngle = Mathf.Repeat(fromAngle, (float)Math.PI * 2f);
		toAngle = Mathf.Repeat(toAngle, (float)Math.PI * 2f);
		if (Mathf.Sign(toAngle - fromAngle) == Mathf.Sign(speed))
		{
			anim.FromAngle = fromAngle;
			anim.ToAngle = toAngle;
		}
		else
		{
			anim.FromAngle = fromAngle - Mathf.Sign(speed) * 2f * (float)Math.PI;
			anim.ToAngle = toAngle;
		}
		anim.Progress = 0f - delay;
	}

	/// <summary>
	/// Gives a result in [0, n) even for negative idx, e.g. Mod(-1, 5) = 4; an n of 0 throws
	/// DivideByZeroException.
	/// </summary>
	private int Mod(int idx, int n)
	{
		return (idx % n + n) % n;
	}

	/// <summary>
	/// A span over π/2, such as an exit from π/2 to 3π/2, picks LargeMoveCurve. The result is From
	/// plus the eased fraction of the span.
	/// </summary>
	private float LerpAngle(float fromAngle, float toAngle, float t, float direction)
	{
		float easedProgress;
		if (Mathf.Abs(fromAngle - toAngle) > (float)Math.PI / 2f)
		{
			easedProgress = CarouselParams.LargeMoveCurve.Evaluate(t);
		}
		else
		{
			easedProgress = CarouselParams.SmallMoveCurve.Evaluate(t);
		}
		return (toAngle - fromAngle) * easedProgress + fromAngle;
	}

	private bool IsInCarouselAround(int centerIdx, int checkIdx)
	{
		int halfWidth = (CarouselParams.MaxSystemCount - 1) / 2;
		int firstVisible = Mod(centerIdx - halfWidth, systemData.Length);
		int lastVisible = Mod(centerIdx + halfWidth, systemData.Length);
		if (centerIdx + halfWidth >= systemData.Length || centerIdx - halfWidth < 0)
		{
			if (checkIdx < firstVisible)
			{
				return checkIdx <= lastVisible;
			}
			return true;
		}
		if (checkIdx >= firstVisible)
		{
			return checkIdx <= lastVisible;
		}
		return false;
	}
}
