/*
 * Lays out a colonized star system as a small animated orrery for an election carousel. Build
 * turns the system's node into a sun plus concentric orbits, each holding a planet or, for an
 * exploited system, an extra outer mothership. Orbits and their contents keep their own material
 * property blocks, which UpdatePropertyBlocks refreshes. Render sorts the contents by camera
 * depth, then draws the sun and the contents with Graphics.DrawMesh. Update tilts the orbital
 * plane toward the camera and slowly precesses it. Build must run before rendering, since it
 * creates the orbits, registers them with the view's orbit renderer and fills the render list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class ElectionCarouselStarSystem : ElectionCarouselContent
{
    /// <summary>
    /// Per-planet size and the two property blocks used for the body and its highlight; the blocks
    /// are created in PlanetOrbit.Build, not here.
    /// </summary>
    [Serializable]
    public class PlanetData
    {
        public float Radius;

        public MaterialPropertyBlock Properties;

        public MaterialPropertyBlock HighlightProperties;
    }

    /// <summary>
    /// Data handed to the view's orbit renderer; RegisterOrbits sets Transform to the star system
    /// so the ring follows its tilt and position.
    /// </summary>
    public class OrbitRenderingData
    {
        public Transform Transform;

        public MaterialPropertyBlock MaterialProperties;

        public OrbitRenderingData()
        {
            this.MaterialProperties = new MaterialPropertyBlock();
        }
    }

    /// <summary>
    /// One ring of the system; Build fixes its radius and index, and Content is the body that moves
    /// along it.
    /// </summary>
    [Serializable]
    public class Orbit
    {
        public int OrbitIndex;

        public float OrbitRadius;

        public OrbitRenderingData OrbitRendering;

        public OrbitContent Content;

        public Orbit(ElectionCarouselStarSystem carouselStarSystem)
        {
            this.OrbitRendering = new OrbitRenderingData();
            this.CarouselStarSystem = carouselStarSystem;
        }

        public ElectionCarouselStarSystem CarouselStarSystem { get; private set; }

        /// <summary>
        /// Pushes ring shader values, then updates the content. _RadiusFade runs from 1 at the
        /// innermost ring to 0 at the outermost: with min 2, max 6 and radius 4 it is 1 - 2/4 =
        /// 0.5. OrbitMinRadius and OrbitMaxRadius must already be current, which
        /// UpdatePropertyBlocks ensures before calling this.
        /// </summary>
        public void Update()
        {
            float radiusRange = this.CarouselStarSystem.OrbitMaxRadius - this.CarouselStarSystem.OrbitMinRadius;
            // A single orbit gives a zero range; using 1 avoids a division by zero and yields a
            // fade of 1.
            radiusRange = ((radiusRange != 0f) ? radiusRange : 1f);
            float radiusFade = 1f - (this.OrbitRadius - this.CarouselStarSystem.OrbitMinRadius) / radiusRange;
            this.OrbitRendering.MaterialProperties.SetFloat("_Radius", this.CarouselStarSystem.Scale * this.OrbitRadius);
            this.OrbitRendering.MaterialProperties.SetFloat("_RadiusFade", radiusFade);
            if (this.Content != null)
            {
                this.Content.Update();
            }
        }
    }

    /// <summary>
    /// Base for anything moving on an orbit, holding the angle, angular velocity, local position
    /// and camera depth shared by the planet and mothership variants.
    /// </summary>
    [Serializable]
    public abstract class OrbitContent
    {
        public Vector3 Position;

        /// <summary>
        /// Distance along the camera's forward axis, used by OrbitContentZComparer to order
        /// drawing.
        /// </summary>
        public float Depth;

        public float Angle;

        public float Velocity;

        /// <summary>
        /// Section count passed to the highlight shader; SetHighlightSections fills it for planets.
        /// </summary>
        public float HighlighSections;

        public OrbitContent(Orbit orbit)
        {
            Gui.AssertNotNull(orbit);
            this.Orbit = orbit;
            this.CarouselStarSystem = this.Orbit.CarouselStarSystem;
        }

        public ElectionCarouselStarSystem CarouselStarSystem { get; private set; }

        public Orbit Orbit { get; private set; }

        /// <summary>
        /// Picks a random linear speed and spreads start angles evenly by orbit index with up to
        /// 0.2 rad of jitter, so four orbits start near 0, π/2, π and 3π/2. It reads
        /// CarouselStarSystem.orbits.Length and Orbit.OrbitRadius, so the orbits array and the
        /// radius must be set before this runs.
        /// </summary>
        public virtual void Build()
        {
            float revolutionSpeed = UnityEngine.Random.Range(this.CarouselStarSystem.View.CarouselParams.MinPlanetRevolutionSpeed, this.CarouselStarSystem.View.CarouselParams.MaxPlanetRevolutionSpeed);
            float angleStep = 6.28318548f / this.CarouselStarSystem.orbits.Length;
            this.Angle = this.Orbit.OrbitIndex * angleStep + UnityEngine.Random.Range(-0.2f, 0.2f);
            // Dividing the linear speed by π times the radius gives an angular speed, so outer
            // bodies turn more slowly than inner ones at the same linear speed.
            this.Velocity = revolutionSpeed / (Mathf.PI * this.Orbit.OrbitRadius);
        }

        public abstract void Render();

        public abstract void RenderHighlight();

        /// <summary>
        /// Advances the angle by frame time and places the body on a circle in the system's local
        /// XY plane, scaled by the system's Scale. Depth is then the world offset from the camera
        /// projected onto the camera's forward vector.
        /// </summary>
        public virtual void Update()
        {
            float radius = this.Orbit.OrbitRadius;
            this.Angle += this.Velocity * Time.deltaTime;
            float angle = this.Angle;
            this.Position = new Vector3(this.CarouselStarSystem.Scale * radius * Mathf.Cos(angle), this.CarouselStarSystem.Scale * radius * Mathf.Sin(angle), 0f);
            // Rotates the local position into world space and adds SunPosition as the system
            // origin before measuring from the camera.
            Vector3 offset = this.CarouselStarSystem.transform.rotation * this.Position + (Vector3)this.CarouselStarSystem.SunPosition - this.CarouselStarSystem.View.Camera.transform.position;
            this.Depth = Vector3.Dot(offset, this.CarouselStarSystem.View.Camera.transform.forward);
        }
    }

    /// <summary>
    /// Orbit content drawn as a shaded placeholder sphere plus a highlight quad.
    /// </summary>
    [Serializable]
    public class PlanetOrbit : OrbitContent
    {
        public PlanetData Planet;

        public PlanetOrbit(Orbit orbit) : base(orbit)
        {
            this.Planet = new PlanetData();
        }

        /// <summary>
        /// A null galaxy planet falls back to a random radius between 0.2 and 0.5 before scaling by
        /// PlanetRadiusCoef. The property blocks are created here, so Update and Render depend on
        /// this having run.
        /// </summary>
        public void Build(AbstractGalaxyPlanet galaxyPlanet)
        {
            base.Build();
            this.Planet.Radius = ((galaxyPlanet != null) ? galaxyPlanet.transform.localScale.x : UnityEngine.Random.Range(0.2f, 0.5f));
            this.Planet.Radius *= this.CarouselStarSystem.View.RenderingParams.PlanetRadiusCoef;
            this.Planet.Properties = new MaterialPropertyBlock();
            this.Planet.HighlightProperties = new MaterialPropertyBlock();
        }

        public override void Render()
        {
            Mesh placeholderPlanetMesh = this.CarouselStarSystem.View.RenderingParams.PlaceholderPlanetMesh;
            // The system's matrix is used rather than a per-planet one; the planet's place and
            // size reach the shader only through _PlanetPosition and _PlanetRadius in Properties.
            Graphics.DrawMesh(placeholderPlanetMesh, this.CarouselStarSystem.transform.localToWorldMatrix, this.CarouselStarSystem.View.RenderingParams.PlanetMat, this.CarouselStarSystem.View.RenderingParams.Layer, this.CarouselStarSystem.View.Camera, 0, this.Planet.Properties);
        }

        public override void RenderHighlight()
        {
            Graphics.DrawMesh(this.CarouselStarSystem.View.RenderingParams.QuadMesh, this.CarouselStarSystem.transform.localToWorldMatrix, this.CarouselStarSystem.View.RenderingParams.PlanetHighlighMat, this.CarouselStarSystem.View.RenderingParams.Layer, this.CarouselStarSystem.View.Camera, 0, this.Planet.HighlightProperties);
        }

        /// <summary>
        /// Both property blocks are filled from the position base.Update has just computed, so
        /// base.Update must come first.
        /// </summary>
        public override void Update()
        {
            base.Update();
            this.Planet.Properties.SetFloat("_PlanetRadius", this.CarouselStarSystem.Scale * this.Planet.Radius);
            this.Planet.Properties.SetVector("_PlanetPosition", this.Position);
            this.Planet.Properties.SetVector("_SunPosition", this.CarouselStarSystem.transform.position);
            this.Planet.Properties.SetVector("_Axis", this.CarouselStarSystem.transform.up);
            this.Planet.Properties.SetVector("_OrthogonalAxis", this.CarouselStarSystem.transform.right);
            this.Planet.HighlightProperties.SetFloat("_Visible", this.CarouselStarSystem.HighlightVisibility);
            this.Planet.HighlightProperties.SetFloat("_HighlightSections", this.HighlighSections);
            this.Planet.HighlightProperties.SetFloat("_PlanetRadius", this.CarouselStarSystem.Scale * this.Planet.Radius);
            this.Planet.HighlightProperties.SetVector("_PlanetPosition", this.Position);
            this.Planet.HighlightProperties.SetVector("_SunPosition", this.CarouselStarSystem.transform.position);
        }
    }

    /// <summary>
    /// Outermost content of an exploited system: a mothership child object drawn by its own
    /// component, plus a highlight quad.
    /// </summary>
    [Serializable]
    public class MothershipOrbit : OrbitContent
    {
        public ElectionCarouselMothership CarouselMothership;

        public MaterialPropertyBlock HighlightProperties;

        public MothershipOrbit(Orbit orbit) : base(orbit)
        {
        }

        /// <summary>
        /// Creates a new GameObject parented to the star system with identity local rotation, so
        /// the mothership follows the system's tilted plane; View and Mothership are assigned
        /// before Init.
        /// </summary>
        public void Build(ExploitedStarSystem exploitedSystem)
        {
            base.Build();
            this.HighlightProperties = new MaterialPropertyBlock();
            GameObject gameObject = new GameObject("ElectionMothership");
            this.CarouselMothership = gameObject.AddComponent<ElectionCarouselMothership>();
            this.CarouselMothership.View = this.CarouselStarSystem.View;
            this.CarouselMothership.transform.parent = this.CarouselStarSystem.transform;
            this.CarouselMothership.transform.localRotation = Quaternion.identity;
            this.CarouselMothership.Mothership = exploitedSystem.Mothership;
            this.CarouselMothership.Init();
        }

        public override void Render()
        {
            this.CarouselMothership.Render();
        }

        /// <summary>
        /// Moves the mothership to the position from base.Update, in the parent's local space, then
        /// sizes and offsets its highlight from the per-mothership rendering parameters.
        /// </summary>
        public override void Update()
        {
            base.Update();
            this.CarouselMothership.Update();
            this.CarouselMothership.transform.localPosition = this.Position;
            ElectorOverviewSystemsView.RenderingParameters.MothershipParameters mothershipParameters = this.CarouselStarSystem.View.RenderingParams.GetMothershipParameters(this.CarouselMothership.Mothership);
            float highlightSize = mothershipParameters.HighlightSize;
            Vector3 highlightOffset = mothershipParameters.HighlightOffset;
            this.HighlightProperties.SetFloat("_Visible", this.CarouselStarSystem.HighlightVisibility);
            this.HighlightProperties.SetFloat("_HighlightSections", this.CarouselMothership.HighlighSections);
            this.HighlightProperties.SetFloat("_Radius", this.CarouselStarSystem.Scale * highlightSize);
            this.HighlightProperties.SetVector("_PlanetPosition", this.Position + highlightOffset);
            this.HighlightProperties.SetVector("_SunPosition", this.CarouselStarSystem.transform.position);
        }

        public override void RenderHighlight()
        {
            Graphics.DrawMesh(this.CarouselStarSystem.View.RenderingParams.QuadMesh, this.CarouselStarSystem.transform.localToWorldMatrix, this.CarouselStarSystem.View.RenderingParams.PlanetHighlighMat, this.CarouselStarSystem.View.RenderingParams.Layer, this.CarouselStarSystem.View.Camera, 0, this.HighlightProperties);
        }
    }

    /// <summary>
    /// Orders contents by descending Depth, so the farthest is drawn first and nearer bodies paint
    /// over it.
    /// </summary>
    public class OrbitContentZComparer : IComparer<OrbitContent>
    {
        public int Compare(OrbitContent p1, OrbitContent p2)
        {
            if (p1.Depth < p2.Depth)
            {
                return 1;
            }
            if (p1.Depth == p2.Depth)
            {
                return 0;
            }
            return -1;
        }
    }

    /// <summary>
    /// Sorts by ascending population count, so the most populous planet ends up last.
    /// </summary>
    public class PlanetPopulationComparer : IComparer<ColonizedPlanet>
    {
        public int Compare(ColonizedPlanet p1, ColonizedPlanet p2)
        {
            if (p1.PopulationCount < p2.PopulationCount)
            {
                return -1;
            }
            if (p1.PopulationCount == p2.PopulationCount)
            {
                return 0;
            }
            return 1;
        }
    }

    public Vector4 Position;

    /// <summary>
    /// Added as the system origin when computing content depth, and passed to the sun shader.
    /// </summary>
    public Vector4 SunPosition;

    public float SunRadius;

    /// <summary>
    /// Index into the view's SunMaterialPool; a negative value makes RenderSun fetch one first.
    /// </summary>
    public int SunMaterialIndex;

    public float PlaneRotationSpeed = 1f;

    /// <summary>
    /// Tilt of the orbital plane, in radians, away from its facing direction; used in Update.
    /// </summary>
    public float PlaneRotationSlope = 0.5f;

    private ColonizedStarSystem colonizedStarSystem;

    private MaterialPropertyBlock sunProperties;

    [SerializeField]
    private Orbit[] orbits;

    /// <summary>
    /// Same contents as the orbits, held apart so they can be re-sorted by depth each frame without
    /// changing orbit order.
    /// </summary>
    private OrbitContent[] orbitContentRenderList;

    private float sunRandom;

    private Quaternion initialLocalRotation;

    /// <summary>
    /// Direction of the plane's tilt; Update advances it by PlaneRotationSpeed per second.
    /// </summary>
    private float currentRotationAngle;

    public ColonizedStarSystem ColonizedStarSystem
    {
        get
        {
            return this.colonizedStarSystem;
        }
        // Setting the system also caches whether it is exploited, which decides whether Build adds
        // a mothership orbit and whether highlight sections are assigned.
        private set
        {
            this.colonizedStarSystem = value;
            this.IsExploitedStarSystem = (this.colonizedStarSystem is ExploitedStarSystem);
        }
    }

    public bool IsExploitedStarSystem { get; private set; }

    public GalaxyStarSystem GalaxyStarSystem { get; set; }

    public SunRenderer SunRenderer { get; set; }

    public float OrbitMaxRadius { get; private set; }

    public float OrbitMinRadius { get; private set; }

    public override void Init()
    {
    }

    public override void Clean()
    {
        this.UnregisterAllOrbits();
    }

    /// <summary>
    /// Recomputes the radius range over all orbits and then refreshes every orbit and its content.
    /// It runs on enable, on validate, after Build and before each sun draw, and does nothing until
    /// Build has created the orbits.
    /// </summary>
    public void UpdatePropertyBlocks()
    {
        if (this.orbits == null)
        {
            return;
        }
        float minRadius = float.MaxValue;
        // Starting from the last orbit suits Build's ascending radii; the loop still checks every
        // orbit.
        float maxRadius = this.orbits[this.orbits.Length - 1].OrbitRadius;
        for (int i = 0; i < this.orbits.Length; i++)
        {
            maxRadius = ((maxRadius >= this.orbits[i].OrbitRadius) ? maxRadius : this.orbits[i].OrbitRadius);
            minRadius = ((minRadius <= this.orbits[i].OrbitRadius) ? minRadius : this.orbits[i].OrbitRadius);
        }
        this.OrbitMaxRadius = maxRadius;
        this.OrbitMinRadius = minRadius;
        for (int j = 0; j < this.orbits.Length; j++)
        {
            this.orbits[j].Update();
        }
    }

    /// <summary>
    /// Unregisters first so a rebuild does not add the same rings to the orbit renderer twice, then
    /// rebuilds the render list from each orbit's content and assigns highlight sections.
    /// </summary>
    public void RegisterOrbits()
    {
        this.UnregisterAllOrbits();
        this.orbitContentRenderList = new OrbitContent[this.orbits.Length];
        for (int i = 0; i < this.orbits.Length; i++)
        {
            this.View.OrbitRenderer.AddOrbit(this.orbits[i].OrbitRendering);
            this.orbits[i].OrbitRendering.Transform = this.transform;
            this.orbitContentRenderList[i] = this.orbits[i].Content;
        }
        this.SetHighlightSections();
    }

    /// <summary>
    /// Splits the council's representatives among the planets as highlight sections, weighted by
    /// each planet's share of population with random jitter; exploited systems are skipped. Planets
    /// are sorted by population, each but the most populous takes a share, and the last gets what
    /// remains. With 40 representatives and 2 planets, a planet holding half the population gets 10
    /// plus a value from -1 to 1, and the other gets the rest.
    /// </summary>
    public void SetHighlightSections()
    {
        if (!this.IsExploitedStarSystem)
        {
            UnityEngine.Random.State state = UnityEngine.Random.state;
            // Seeding from the hash of the node GUID makes the split repeatable for the same
            // system; the saved state is restored at the end so other random users see no change.
            UnityEngine.Random.InitState(this.ColonizedStarSystem.Node.GUID.GetHashCode());
            ReadOnlyCollection<ColonizedPlanet> planetsColonized = this.ColonizedStarSystem.PlanetsColonized;
            ColonizedPlanet[] planets = new ColonizedPlanet[planetsColonized.Count];
            planetsColonized.CopyTo(planets, 0);
            Array.Sort<ColonizedPlanet>(planets, new PlanetPopulationComparer());
            int remainingSections = this.ColonizedStarSystem.GetCouncil().RepresentativesCount;
            int sectionsPerPlanet = remainingSections / Math.Max(1, planets.Length);
            for (int i = 0; i < planets.Length - 1; i++)
            {
                float populationRatio = (float)(planets[i].PopulationCount / ((float)Math.Max(1, this.ColonizedStarSystem.PopulationCount)));
                int lowerSpread = (int)(populationRatio * sectionsPerPlanet / 8f);
                int upperSpread = (int)(populationRatio * sectionsPerPlanet / 4f);
                // Integer Random.Range excludes its upper bound; Min keeps the handed-out total
                // from exceeding the representative count.
                int sections = UnityEngine.Mathf.Min(remainingSections, sectionsPerPlanet / 2 + UnityEngine.Random.Range(-lowerSpread, upperSpread));
                remainingSections -= sections;
                int orbit = planets[i].Orbit;
                // Each planet carries its own orbit index, which selects the ring whose content
                // receives the sections.
                this.orbits[orbit].Content.HighlighSections = sections;
            }
            int lastOrbit = planets[planets.Length - 1].Orbit;
            this.orbits[lastOrbit].Content.HighlighSections = remainingSections;
            UnityEngine.Random.state = state;
        }
    }

    /// <summary>
    /// Returns at once when no orbits exist yet, so Clean and RegisterOrbits can run before any
    /// Build.
    /// </summary>
    public void UnregisterAllOrbits()
    {
        if (this.orbits == null)
        {
            return;
        }
        for (int i = 0; i < this.orbits.Length; i++)
        {
            this.View.OrbitRenderer.RemoveOrbit(this.orbits[i].OrbitRendering);
        }
    }

    /// <summary>
    /// Randomizes the plane's rotation speed, the sun's atmosphere seed and the starting precession
    /// angle. The sun is sized from the galaxy view's SunRenderer or a random value. One orbit is
    /// created per planet, plus one for the mothership of an exploited system. GalaxyStarSystem
    /// must be set beforehand, since planet orbits read its Planets. The closing calls run in this
    /// order because registration needs every Content in place.
    /// </summary>
    public void Build(ColonizedStarSystem colonizedStarSystem)
    {
        this.ColonizedStarSystem = colonizedStarSystem;
        this.PlaneRotationSpeed = UnityEngine.Random.Range(this.View.CarouselParams.MinGalaxyPlaneRotationSpeed, this.View.CarouselParams.MaxGalaxyPlaneRotationSpeed);
        this.sunRandom = UnityEngine.Random.Range(0f, 1f);
        this.SunRenderer = ((this.GalaxyStarSystem != null) ? this.GalaxyStarSystem.GetComponentInChildren<SunRenderer>() : null);
        this.SunRadius = ((this.SunRenderer != null) ? this.SunRenderer.Radius : UnityEngine.Random.Range(0.2f, 0.5f));
        this.SunRadius *= this.View.RenderingParams.SunRadiusCoef;
        this.currentRotationAngle = UnityEngine.Random.Range(-1f, 1f) * Mathf.PI;
        StarSystemNode node = this.ColonizedStarSystem.Node;
        int count = node.Planets.Count;
        int orbitCount = (!this.IsExploitedStarSystem) ? count : (count + 1);
        // The innermost orbit stays at least three sun radii out; the node's orbit span is scaled
        // by SunRadiusCoef.
        float min = Mathf.Max(node.LowerOrbitDistance, 3f * this.SunRadius);
        float max = min + (node.WiderOrbitDistance - node.LowerOrbitDistance) * this.View.RenderingParams.SunRadiusCoef;
        this.orbits = new Orbit[orbitCount];
        for (int i = 0; i < this.orbits.Length; i++)
        {
            float orbitRadius = 0f;
            // With one planet the lerp would divide by count - 1 = 0, so that planet sits at the
            // inner radius.
            if (count == 1 && i < count)
            {
                orbitRadius = min;
            }
            else if (i < count)
            {
                // Planets are spaced evenly: 3 planets with min 2 and max 6 get radii 2, 4 and 6.
                orbitRadius = Mathf.Lerp(min, max, 1f * i / (count - 1));
            }
            else
            {
                // The mothership orbit lies a quarter beyond the outermost planet, e.g. 7.5 when
                // max is 6.
                orbitRadius = max * 1.25f;
            }
            this.orbits[i] = new Orbit(this);
            // Radius and index are set before content is created, because OrbitContent.Build reads
            // both.
            this.orbits[i].OrbitRadius = orbitRadius;
            this.orbits[i].OrbitIndex = i;
            if (i < count)
            {
                this.orbits[i].Content = this.CreateNewPlanetOrbit(this.orbits[i], i, node);
            }
            else
            {
                this.orbits[i].Content = this.CreateNewMothershipOrbit(this.orbits[i]);
            }
        }
        this.FetchSunMaterial();
        this.RegisterOrbits();
        this.UpdatePropertyBlocks();
    }

    public void OnEnable()
    {
        // The sun's property block is created here, so RenderSun relies on the component having
        // been enabled.
        this.sunProperties = new MaterialPropertyBlock();
        this.UpdatePropertyBlocks();
    }

    /// <summary>
    /// Refreshes all orbit blocks on each draw, which keeps ring and content shader values current
    /// every frame.
    /// </summary>
    public void RenderSun()
    {
        this.UpdatePropertyBlocks();
        if (this.SunMaterialIndex < 0)
        {
            this.FetchSunMaterial();
        }
        Vector4 position = this.transform.position;
        this.sunProperties.SetVector("_Position", position);
        this.sunProperties.SetVector("_SunPosition", this.SunPosition);
        this.sunProperties.SetFloat("_Radius", this.Scale * this.SunRadius);
        this.sunProperties.SetFloat("_AtmosphereRandom", this.sunRandom);
        Graphics.DrawMesh(this.View.RenderingParams.PlaceholderSunMesh, this.transform.localToWorldMatrix, this.View.RenderingParams.SunMaterialPool[this.SunMaterialIndex], this.View.RenderingParams.Layer, this.View.Camera, 0, this.sunProperties);
    }

    public void SortOrbitContent()
    {
        OrbitContentZComparer comparer = new OrbitContentZComparer();
        Array.Sort<OrbitContent>(this.orbitContentRenderList, comparer);
    }

    public void RenderOrbitContent()
    {
        for (int i = 0; i < this.orbitContentRenderList.Length; i++)
        {
            this.orbitContentRenderList[i].Render();
        }
    }

    /// <summary>
    /// Sorts first so contents draw back to front; the sun is drawn before any content.
    /// </summary>
    public override void Render()
    {
        this.SortOrbitContent();
        this.RenderSun();
        this.RenderOrbitContent();
    }

    /// <summary>
    /// Uses the render list in whatever order the last sort left it.
    /// </summary>
    public override void RenderHighlight()
    {
        for (int i = 0; i < this.orbitContentRenderList.Length; i++)
        {
            this.orbitContentRenderList[i].RenderHighlight();
        }
    }

    /// <summary>
    /// The facing direction lies 30% of the way from the system's outward local direction toward
    /// the camera. The plane normal is tilted from it by PlaneRotationSlope, along a direction that
    /// turns with currentRotationAngle, so the plane wobbles slowly. LookRotation makes that normal
    /// the transform's forward, matching contents placed in local XY.
    /// </summary>
    public override void Update()
    {
        base.Update();
        Vector3 localDirection = this.transform.localPosition.normalized;
        Vector3 cameraDirection = (this.transform.position - this.View.Camera.transform.position).normalized;
        Vector3 facingDirection = Vector3.Slerp(localDirection, -cameraDirection, 0.3f);
        float slope = this.PlaneRotationSlope;
        float angle = this.currentRotationAngle;
        float cosAngle = Mathf.Cos(angle);
        float sinAngle = Mathf.Sin(angle);
        float cosSlope = Mathf.Cos(slope);
        float sinSlope = Mathf.Sin(slope);
        Vector3 planeNormal = sinSlope * new Vector3(cosAngle, sinAngle, 0f) + cosSlope * Vector3.forward;
        Vector3 worldNormal = Quaternion.LookRotation(facingDirection) * planeNormal;
        base.transform.rotation = Quaternion.LookRotation(worldNormal);
        this.currentRotationAngle += Time.deltaTime * this.PlaneRotationSpeed;
    }

    /// <summary>
    /// Stores and applies a local rotation; Update replaces the world rotation every frame, so it
    /// holds only until then.
    /// </summary>
    public void SetInitialLocalRotation(Quaternion localRotation)
    {
        this.initialLocalRotation = localRotation;
        this.transform.localRotation = this.initialLocalRotation;
    }

    /// <summary>
    /// Asserts that the galaxy view has a planet at this index; PlanetOrbit.Build itself still
    /// accepts a null planet and picks a random size.
    /// </summary>
    private PlanetOrbit CreateNewPlanetOrbit(Orbit orbit, int planetIndex, StarSystemNode node)
    {
        Gui.AssertNotNull(this.GalaxyStarSystem);
        Gui.AssertNotNull(this.GalaxyStarSystem.Planets);
        Gui.Assert(planetIndex >= 0);
        Gui.Assert(planetIndex < this.GalaxyStarSystem.Planets.Length);
        AbstractGalaxyPlanet galaxyPlanet = null;
        galaxyPlanet = this.GalaxyStarSystem.Planets[planetIndex];
        PlanetOrbit planetOrbit = new PlanetOrbit(orbit);
        planetOrbit.Build(galaxyPlanet);
        return planetOrbit;
    }

    /// <summary>
    /// Only reached for exploited systems, whose mothership must exist and be attached.
    /// </summary>
    private MothershipOrbit CreateNewMothershipOrbit(Orbit orbit)
    {
        ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
        Gui.AssertNotNull(exploitedStarSystem);
        Gui.AssertNotNull(exploitedStarSystem.Mothership);
        Gui.Assert(exploitedStarSystem.Mothership.IsAttached);
        MothershipOrbit motherShipOrbit = new MothershipOrbit(orbit);
        motherShipOrbit.Build(exploitedStarSystem);
        return motherShipOrbit;
    }

    /// <summary>
    /// Looks up a pooled material by star type; when none is mapped, the view creates one from this
    /// sun and returns its index.
    /// </summary>
    private void FetchSunMaterial()
    {
        int sunMaterialIndex;
        if (this.View.RenderingParams.SunMaterialTypeIndexMap.TryGetValue(this.ColonizedStarSystem.Node.Type, out sunMaterialIndex))
        {
            this.SunMaterialIndex = sunMaterialIndex;
        }
        else
        {
            this.SunMaterialIndex = this.View.CreateMaterialFromSunIn(this);
        }
    }

    /// <summary>
    /// Unity editor callback on inspector changes; keeps shader values in step with edited fields.
    /// </summary>
    private void OnValidate()
    {
        this.UpdatePropertyBlocks();
    }
}
