using System;
using UnityEngine;

/// <summary>
/// This script provides additional informations about ship sections.
/// As ship armor is not a coherent whole, we need to consider our ship as a collection of these sections.
/// </summary>
public class GalaxyModuleShipSection : GalaxyModule, IGalaxyModuleSection
{
    [SerializeField]
    private string sectionName = string.Empty;

    /// <summary>
    /// Bounds depending only on the points inside this module game object transform, not consediring child transforms.
    /// The goal is to know points inside the section.
    /// </summary>
    [SerializeField]
    private Bounds innerBounds;

    #region IGalaxyModuleSection implements

    /// <summary>
    /// The name of this section.
    /// </summary>
    public string SectionName 
    {
        get { return sectionName; }
    }

    /// <summary>
    /// The relative bounds for each section.
    /// </summary>
    Bounds IGalaxyModuleSection.InnerBounds 
    {
        get { return innerBounds; }
    }

    /// <summary>
    /// Matrix allowing to go from the center of the vessel into the local section referential (in which the inner bounds are defined).
    /// </summary>
    Matrix4x4 IGalaxyModuleSection.CenterToSectionMatrix 
    {
        get
        {
            if (centerTransform != null)
            {
                // Applied to a point in this section's local space, this product gives the point
                // in the center transform's local space. Without a center it is identity.
                return centerTransform.worldToLocalMatrix * this.transform.localToWorldMatrix;
            }

            return Matrix4x4.identity;
        }
    }
    #endregion

    // Assigned at registering time...
    private Transform centerTransform;
    void IGalaxyModuleSection.SetCenterTransform(Transform transform)
    {
        this.centerTransform = transform;
    }

    /// <summary>
    /// 1 means intact and 0 destroyed. Changing it immediately updates the smoke emitters.
    /// </summary>
    private float healthProportion = 1.0f;
    public float HealthProportion
    {
        get { return healthProportion; }
        set
        {
            if(value != healthProportion)
            {
                healthProportion = value;
                this.ApplyHealthStatusToParticleShooters();
            }
        }
    }

    private HxFxParticleShooter[] gradualDestructionParticleShooters;
    private HxFxParticleShooter[] totalDestructionParticleShooters;

    /// <summary>
    /// Sorts particle shooters depending on their tags compared to the expected ones.
    /// </summary>
    public void RefreshParticleShooters()
    {
        // Inactive children are included. The first pass counts so each array is allocated at its
        // exact size, and the second fills both arrays in hierarchy order.
        HxFxParticleShooter[] particleShooters = GetComponentsInChildren<HxFxParticleShooter>(true);

        int nbGradual = 0;
        int nbTotal = 0;
        for (int i = 0; i < particleShooters.Length; i++)
        {
            // Shooters tagged "Destruction" only fire at zero health. All others form the gradual
            // range.
            if (particleShooters[i].ContainsTag("Destruction"))
            {
                ++nbTotal;
            }
            else
            {
                ++nbGradual;
            }
        }

        gradualDestructionParticleShooters = new HxFxParticleShooter[nbGradual];
        totalDestructionParticleShooters = new HxFxParticleShooter[nbTotal];

        nbGradual = 0;
        nbTotal = 0;
        for (int i = 0; i < particleShooters.Length; i++)
        {
            if (particleShooters[i].ContainsTag("Destruction"))
            {
                totalDestructionParticleShooters[nbTotal] = particleShooters[i];
                ++nbTotal;
            }
            else
            {
                gradualDestructionParticleShooters[nbGradual] = particleShooters[i];
                ++nbGradual;
            }
        }

        this.ApplyHealthStatusToParticleShooters();
    }

    protected override void Load()
    {
        base.Load();

        // Once everything is filled up, refresh mechanism from the child class that uses healthProportion...
        this.RefreshParticleShooters();

        Loaded = true;
    }

    /// <summary>
    /// Child particle emitter components (mostly HxFxParticleShooter as I wrote this code) are disabled or launched depending on the current healt.
    /// </summary>
    protected void ApplyHealthStatusToParticleShooters()
    {
        // My implementation of the gradual destruction component: A range of emitters that activates and deactivate particle shooters depending on HP
        int nbEmitters = (gradualDestructionParticleShooters != null) ? gradualDestructionParticleShooters.Length : 0;
        if (nbEmitters > 0)
        {
            // The first shooters in hierarchy order light up as health drops. With 4 emitters and
            // health 0.6, round(1.6) gives 2 on. Health above 1 or below 0 is clamped to 0 or all.
            int nbVisibleEmitters = System.Math.Max(0, System.Math.Min(nbEmitters, (int)System.Math.Round((1.0f - this.healthProportion) * nbEmitters)));
            for (int i = 0; i < nbVisibleEmitters; ++i)
            {
                // Gradual shooters are toggled through On, while total-destruction shooters are
                // toggled through enabled.
                gradualDestructionParticleShooters[i].On = true;
            }

            for (int i = nbVisibleEmitters; i < nbEmitters; ++i)
            {
                gradualDestructionParticleShooters[i].On = false;
            }
        }

        // My implementation of the total destruction component: At zero health, all must be active, otherwise totally deactivated.
        int nbTotalEmitters = (totalDestructionParticleShooters != null) ? totalDestructionParticleShooters.Length : 0;
        // Exact comparison: the total-destruction shooters turn on only when health is exactly 0.
        bool activateTotalEmitters = this.healthProportion == 0.0f;
        for (int i = 0; i < nbTotalEmitters; ++i)
        {
            totalDestructionParticleShooters[i].enabled = activateTotalEmitters;
        }
    }
}
