/*
 * Fills the MaterialPropertyBlock of the planetoid being rendered with per-planet shader values:
 * up to four PlanetoidAnomaly assets and a shared strength, then sun position, color and
 * intensity, a population ratio and an encoded info color. UpdatePlanetoid runs the anomaly pass
 * first, then the base UpdatePlanetoid, then writes the sun and planet values. For each anomaly
 * slot it caches the Material last seen, that material's type index from PlanetoidRendererService
 * and an AnomalyStatus; a changed Material resets the status and clears the block. ApplyAnomaly
 * copies, blends or replicates each configured property into the block and marks the slot Invalid
 * when the base material lacks a target property.
 */
using UnityEngine;
using Cyrotor;

public class PlanetoidRenderer : AbstractPlanetoidRenderer
{
    #region Nested Structure
    /// <summary>
    /// NotSettedYet means the slot's targets have not been checked against a base material yet;
    /// Invalid makes ApplyAnomaly return at once until the slot's Material changes; Valid means the
    /// check finished without a missing property.
    /// </summary>
    public enum AnomalyStatus
    {
        NotSettedYet,
        Invalid,
        Valid,
    }
    #endregion

    [SerializeField]
    private float populationRatio;
    private Vector3 sunPosition = Vector3.zero;
    private Color sunColor = Color.white;
    private float sunIntensity = 0.0f;
    private Color32 encodedInfoColor;
    [SerializeField]
    private int qualityLevel = 0;
    [SerializeField]
    private GameObject sun;
	[SerializeField]
	private PlanetoidAnomaly anomaly = null;
	[SerializeField]
	private PlanetoidAnomaly anomaly01 = null;
	[SerializeField]
	private PlanetoidAnomaly anomaly02 = null;
	[SerializeField]
	private PlanetoidAnomaly anomaly03 = null;
    [SerializeField]
    private float anomalyStrength = 1.0f;
	/// <summary>
	/// Type indices returned by GetOrAddMaterialType for each slot's Material; -1 means no type has
	/// been resolved.
	/// </summary>
	private int anomalyMaterialType = -1;
	private int anomaly01MaterialType = -1;
	private int anomaly02MaterialType = -1;
	private int anomaly03MaterialType = -1;

    // Internal data
    private GameObject sunUsed = null;
    private SunRenderer sunRenderer;
	/// <summary>
	/// The Material each slot last resolved a type index for; comparing it with the asset's current
	/// Material detects a swap.
	/// </summary>
	private Material anomalyMaterialTypeUsed = null;
	private AnomalyStatus anomaly00Status = AnomalyStatus.NotSettedYet;
	private Material anomaly01MaterialTypeUsed = null;
	private AnomalyStatus anomaly01Status = AnomalyStatus.NotSettedYet;
	private Material anomaly02MaterialTypeUsed = null;
	private AnomalyStatus anomaly02Status = AnomalyStatus.NotSettedYet;
	private Material anomaly03MaterialTypeUsed = null;
	private AnomalyStatus anomaly03Status = AnomalyStatus.NotSettedYet;

    #region Accessors
    public Vector3 SunPosition
    {
        get { return this.sunPosition; }
        set { this.sunPosition = value; }
    }
    public float PopulationRatio
    {
        get { return this.populationRatio; }
        set { this.populationRatio = value; }
    }
    public Color SunColor
    {
        get { return this.sunColor; }
        set { this.sunColor = value; }
    }
    public float SunIntensity
    {
        get { return this.sunIntensity; }
        set { this.sunIntensity = value; }
    }
    public Color32 EncodedInfoColor
    {
        get { return this.encodedInfoColor; }
        set { this.encodedInfoColor = value; }
    }
    public int QualityLevel
    {
        get { return this.qualityLevel; }
        set { this.qualityLevel = value; }
    }
    public GameObject Sun
    {
        get { return this.sun; }
        set {this.sun = value; }
    }

	public PlanetoidAnomaly Anomaly { get { return this.anomaly; } set { this.anomaly = value; } }
	public PlanetoidAnomaly Anomaly01 { get { return this.anomaly01; } set { this.anomaly01 = value; } }
	public PlanetoidAnomaly Anomaly02 { get { return this.anomaly02; } set { this.anomaly02 = value; } }
	public PlanetoidAnomaly Anomaly03 { get { return this.anomaly03; } set { this.anomaly03 = value; } }
    public float AnomalyStrength { get { return this.anomalyStrength; } set { this.anomalyStrength = value; } }
    #endregion

    
    /// <summary>
    /// Uses option mask 0, so the material returned is the planetoid's plain variant without any
    /// anomaly options.
    /// </summary>
    public Material GetRenderMaterial(int qualityLevel)
    {
        return PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, 0);
    }

    protected override void UpdatePlanetoid(AbstractPlanetoidToRender planetoidToRender)
    {
        // This block is cleared here only when a slot's Material changes or every anomaly is
        // removed; otherwise each call overwrites just the ids it sets.
        MaterialPropertyBlock customMaterialPropertyBlock = planetoidToRender.MaterialPropertyBlock;
        planetoidToRender.QualityLevel = this.qualityLevel;

		// The anomaly pass runs when at least one slot has both an asset and a Material.
		if ((this.anomaly != null && this.anomaly.Material != null) || (this.anomaly01 != null && this.anomaly01.Material != null) || (this.anomaly02 != null && this.anomaly02.Material != null) || (this.anomaly03 != null && this.anomaly03.Material != null))
		{
			// Invalidate anomaly if material has change:
			if (this.anomaly != null && this.anomaly.Material != null && this.anomalyMaterialTypeUsed != this.anomaly.Material)
			{
				this.anomalyMaterialTypeUsed = this.anomaly.Material;
				this.anomalyMaterialType = PlanetoidRendererService.GetOrAddMaterialType(this.anomaly.Material);
				this.anomaly00Status = AnomalyStatus.NotSettedYet;

				// Clear removes every entry, not only this slot's; the sun and planet values are
				// rewritten later in this call, each slot that is not Invalid is reapplied below,
				// and the reset status makes this slot's property check run again.
				customMaterialPropertyBlock.Clear();
			}

			if (this.anomaly01 != null && this.anomaly01.Material != null && this.anomaly01MaterialTypeUsed != this.anomaly01.Material)
			{
				this.anomaly01MaterialTypeUsed = this.anomaly01.Material;
				this.anomaly01MaterialType = PlanetoidRendererService.GetOrAddMaterialType(this.anomaly01.Material);
				this.anomaly01Status = AnomalyStatus.NotSettedYet;

				customMaterialPropertyBlock.Clear();
			}

			if (this.anomaly02 != null && this.anomaly02.Material != null && this.anomaly02MaterialTypeUsed != this.anomaly02.Material)
			{
				this.anomaly02MaterialTypeUsed = this.anomaly02.Material;
				this.anomaly02MaterialType = PlanetoidRendererService.GetOrAddMaterialType(this.anomaly02.Material);
				this.anomaly02Status = AnomalyStatus.NotSettedYet;

				customMaterialPropertyBlock.Clear();
			}

			if (this.anomaly03 != null && this.anomaly03.Material != null && this.anomaly03MaterialTypeUsed != this.anomaly03.Material)
			{
				this.anomaly03MaterialTypeUsed = this.anomaly03.Material;
				this.anomaly03MaterialType = PlanetoidRendererService.GetOrAddMaterialType(this.anomaly03.Material);
				this.anomaly03Status = AnomalyStatus.NotSettedYet;

				customMaterialPropertyBlock.Clear();
			}

			// Passed by ref to every ApplyAnomaly call, so the first property that needs the base
			// material fetches it and all later properties and slots reuse it.
			Material baseMaterial = null;
            // The option masks of all assigned assets are ORed, for example masks 1 and 4 give 5;
            // this mask picks the base material variant and is stored on planetoidToRender.
            int anomalyOptionMask = (this.anomaly != null ? this.anomaly.OptionMask : 0) | (this.anomaly01 != null ? this.anomaly01.OptionMask : 0) | (this.anomaly02 != null ? this.anomaly02.OptionMask : 0) | (this.anomaly03 != null ? this.anomaly03.OptionMask : 0);

            // Apply anomaly information:
            // Anomaly 0:
            if (this.anomaly != null)
            {
                // Load must run before ApplyAnomaly because the property and strength ids are not
                // serialized; after its first run it does nothing.
                this.anomaly.Load();
                ApplyAnomaly(this.anomaly, this.anomalyMaterialType, anomalyOptionMask, customMaterialPropertyBlock, ref this.anomaly00Status, ref baseMaterial);

                // Anomaly strength:
                if (this.anomaly.StrengthParameterId != -1)
                {
                    customMaterialPropertyBlock.SetFloat(this.anomaly.StrengthParameterId, this.anomalyStrength);
                }
            }

            // Anomaly 1:
            if (this.anomaly01 != null)
            {
                this.anomaly01.Load();
                ApplyAnomaly(this.anomaly01, this.anomaly01MaterialType, anomalyOptionMask, customMaterialPropertyBlock, ref this.anomaly01Status, ref baseMaterial);

                // Anomaly strength:
                if (this.anomaly01.StrengthParameterId != -1)
                {
                    customMaterialPropertyBlock.SetFloat(this.anomaly01.StrengthParameterId, this.anomalyStrength);
                }
            }

            // Anomaly 2:
            if (this.anomaly02 != null)
            {
                this.anomaly02.Load();
                ApplyAnomaly(this.anomaly02, this.anomaly02MaterialType, anomalyOptionMask, customMaterialPropertyBlock, ref this.anomaly02Status, ref baseMaterial);

                // Anomaly strength:
                if (this.anomaly02.StrengthParameterId != -1)
                {
                    customMaterialPropertyBlock.SetFloat(this.anomaly02.StrengthParameterId, this.anomalyStrength);
                }
            }

            // Anomaly 3:
            if (this.anomaly03 != null)
            {
                this.anomaly03.Load();
                ApplyAnomaly(this.anomaly03, this.anomaly03MaterialType, anomalyOptionMask, customMaterialPropertyBlock, ref this.anomaly03Status, ref baseMaterial);

                // Anomaly strength:
                if (this.anomaly03.StrengthParameterId != -1)
                {
                    customMaterialPropertyBlock.SetFloat(this.anomaly03.StrengthParameterId, this.anomalyStrength);
                }
            }

			planetoidToRender.OptionMask = anomalyOptionMask;
		}
		else if (this.anomalyMaterialTypeUsed != null ||
				 this.anomaly01MaterialTypeUsed != null ||
				 this.anomaly02MaterialTypeUsed != null ||
				 this.anomaly03MaterialTypeUsed != null)
		{
			this.anomalyMaterialTypeUsed = null;
			this.anomalyMaterialType = -1;
			this.anomaly01MaterialTypeUsed = null;
			this.anomaly01MaterialType = -1;
			this.anomaly02MaterialTypeUsed = null;
			this.anomaly02MaterialType = -1;
			this.anomaly03MaterialTypeUsed = null;
			this.anomaly03MaterialType = -1;

			planetoidToRender.OptionMask = 0;

			customMaterialPropertyBlock.Clear();
		}

        // Runs after the anomaly pass and before the sun values, so those values are written after
        // any Clear above.
        base.UpdatePlanetoid(planetoidToRender);

        if (this.sun != null)
        {
            // GetComponent runs again only when a different sun object is assigned, so the warning
            // is logged once per new sun; with no SunRenderer the sun values are not written at
            // all and the fields below are not used as a fallback.
            if (this.sun != this.sunUsed)
            {
                this.sunRenderer = this.sun.GetComponent<SunRenderer>();
                if (this.sunRenderer == null)
                {
                    Diagnostics.LogWarning("A sun {0} game object was provide to planet {1} but it don't contain a SunRenderer", this.sun.name, this.name);
                }
            }

            this.sunUsed = this.sun;
            if (this.sunRenderer != null)
            {
                customMaterialPropertyBlock.SetVector(PlanetoidRendererManager.SunPositionMaterialPropertyId, this.sunRenderer.transform.position);
                customMaterialPropertyBlock.SetColor(PlanetoidRendererManager.SunColorMaterialPropertyId, this.sunRenderer.LightColor);
                customMaterialPropertyBlock.SetFloat(PlanetoidRendererManager.SunIntensityMaterialPropertyId, this.sunRenderer.LightIntensity);
            }
        }
        else
        {
            // Without a sun object the manually set fields are used; by default that is the
            // origin, white and intensity 0.
            customMaterialPropertyBlock.SetVector(PlanetoidRendererManager.SunPositionMaterialPropertyId, this.sunPosition);
            customMaterialPropertyBlock.SetColor(PlanetoidRendererManager.SunColorMaterialPropertyId, this.sunColor);
            customMaterialPropertyBlock.SetFloat(PlanetoidRendererManager.SunIntensityMaterialPropertyId, this.sunIntensity);
        }

        customMaterialPropertyBlock.SetFloat(PlanetoidRendererManager.PopulationRatioMaterialPropertyId, this.populationRatio);
        customMaterialPropertyBlock.SetColor(PlanetoidRendererManager.EncodedInfoColorMaterialPropertyId, this.encodedInfoColor);
    }

	/// <summary>
	/// The source material is the anomaly's type at the current quality level with option mask 0;
	/// the base material is the planetoid's own type with the combined option mask, fetched only
	/// when a property needs it. Source values are read at the source id, base values always at the
	/// target id.
	/// </summary>
	private void ApplyAnomaly(PlanetoidAnomaly oneAnomaly, int anomalyMaterialType, int anomalyOptionMask, MaterialPropertyBlock customMaterialPropertyBlock, ref AnomalyStatus anomalyStatus, ref Material baseMaterial)
	{
		if (anomalyStatus == AnomalyStatus.Invalid)
		{
			return;
		}

        // Fetched once outside the loop, it is the same for each anomaly property.
        Material anomalySourceMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(anomalyMaterialType, qualityLevel, 0);

		for (int i = oneAnomaly.Properties != null ? oneAnomaly.Properties.Length : 0, c = 0; c < i; c++)
		{
			int targetPropertyId = oneAnomaly.Properties[c].OutputMaterialPropertyId;
			int sourcePropertyId = oneAnomaly.Properties[c].MaterialPropertyId;
			PlanetoidAnomaly.ActionType actionType = oneAnomaly.Properties[c].ActionType;

			switch (oneAnomaly.Properties[c].PropertyType)
			{
				case PlanetoidAnomaly.PropertyType.PropertyColor:
					{
						Color anomalyColor = Color.black;

						// Interpolate blends only while anomalyStrength is below 1; at 1 or more
						// it falls through to a plain copy from the source. Strength 0.25 with
						// base red (1,0,0,1) and source blue (0,0,1,1) gives (0.75,0,0.25,1).
						if (actionType == PlanetoidAnomaly.ActionType.Interpolate && anomalyStrength < 1.0f)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							Color baseColor = baseMaterial.GetColor(targetPropertyId);
							anomalyColor = Color.Lerp(baseColor, anomalySourceMaterial.GetColor(sourcePropertyId), anomalyStrength);
						}
						else if (actionType == PlanetoidAnomaly.ActionType.Replicate)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							// Replicate writes the base variant's own value at the target id,
							// ignoring the anomaly's source material.
							anomalyColor = baseMaterial.GetColor(targetPropertyId);
						}
						else
						{
							anomalyColor = anomalySourceMaterial.GetColor(sourcePropertyId);
						}

						customMaterialPropertyBlock.SetColor(targetPropertyId, anomalyColor);
					}
					break;

				case PlanetoidAnomaly.PropertyType.PropertyFloat:
					{
						float anomalyFloat = 0;

						if (actionType == PlanetoidAnomaly.ActionType.Interpolate && anomalyStrength < 1.0f)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							float baseFloat = baseMaterial.GetFloat(targetPropertyId);
							// Unlike the Lerp calls for colors and vectors, this formula does not
							// clamp the strength; strength 0.25 with base 2 and source 6 gives
							// 0.75*2 + 0.25*6 = 3.
							anomalyFloat = (1.0f - anomalyStrength) * baseFloat + anomalyStrength * anomalySourceMaterial.GetFloat(sourcePropertyId);
						}
						else if (actionType == PlanetoidAnomaly.ActionType.Replicate)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							anomalyFloat = baseMaterial.GetFloat(targetPropertyId);
						}
						else
						{
							anomalyFloat = anomalySourceMaterial.GetFloat(sourcePropertyId);
						}

						customMaterialPropertyBlock.SetFloat(targetPropertyId, anomalyFloat);
					}
					break;

				case PlanetoidAnomaly.PropertyType.PropertyTexture:
					{

						// Textures cannot be blended, so Interpolate is treated as Copy; a null
						// texture is not written, leaving any earlier value for that id in the
						// block.
						Texture anomalyTexture = null;

						if (actionType == PlanetoidAnomaly.ActionType.Replicate)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							anomalyTexture = baseMaterial.GetTexture(targetPropertyId);
						}
						else
						{
							anomalyTexture = anomalySourceMaterial.GetTexture(sourcePropertyId);
						}

						if (anomalyTexture != null)
						{
							customMaterialPropertyBlock.SetTexture(targetPropertyId, anomalyTexture);
						}
					}
					break;

				case PlanetoidAnomaly.PropertyType.PropertyVector:
					{
						Vector4 anomalyVector = Vector4.zero;

						if (actionType == PlanetoidAnomaly.ActionType.Interpolate && anomalyStrength < 1.0f)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							Vector4 baseVector = baseMaterial.GetVector(targetPropertyId);
							// Vector4.Lerp clamps the strength to 0..1, so a negative strength
							// yields the base vector.
							anomalyVector = Vector4.Lerp(baseVector, anomalySourceMaterial.GetVector(sourcePropertyId), anomalyStrength);
						}
						else if (actionType == PlanetoidAnomaly.ActionType.Replicate)
						{
							if (baseMaterial == null)
							{
								baseMaterial = PlanetoidRendererService.GetMaterialFromQualityLevel(MaterialTypeIndex, qualityLevel, anomalyOptionMask);
							}
							anomalyVector = baseMaterial.GetVector(targetPropertyId);
						}
						else
						{
							anomalyVector = anomalySourceMaterial.GetVector(sourcePropertyId);
						}

						customMaterialPropertyBlock.SetVector(targetPropertyId, anomalyVector);
					}
					break;
			}

			// The check runs only once a base material exists; since baseMaterial may have been
			// fetched by an earlier slot, even a slot using only Copy can be checked here, while a
			// slot that never sees a base material becomes Valid unchecked.
			if (baseMaterial != null && anomalyStatus == AnomalyStatus.NotSettedYet)
			{
				if (!baseMaterial.HasProperty(targetPropertyId))
				{
					Diagnostics.LogWarning("Anomaly [{0}] cannot be apply from Material [{1}]", oneAnomaly.name, baseMaterial.name);
					// Later properties in the loop are still written in this call; Invalid takes
					// effect through the early return on later calls.
					anomalyStatus = AnomalyStatus.Invalid;
				}
			}
		}

		// Only a slot that finished the loop without being marked Invalid becomes Valid, so the
		// check is not repeated until its Material changes.
		if (anomalyStatus == AnomalyStatus.NotSettedYet)
		{
			anomalyStatus = AnomalyStatus.Valid;
		}
	}
}
