/*
 * Puts one PlanetoidAnomaly into the first free anomaly slot (Anomaly, then Anomaly01, Anomaly02,
 * Anomaly03) of the nearest PlanetoidRenderer on this GameObject or its parents while this
 * component is enabled. It clears that slot again on disable or destroy, and anomalyAppliedIndex
 * records which slot is held.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class ApplyAnomalyToPlanetoidRenderer : HxFxBehaviour
{
    [SerializeField]
    private PlanetoidAnomaly planetoidAnomaly;

    private PlanetoidRenderer planetoidRenderer;

    /// <summary>
    /// -1 means no slot is held; 0 to 3 name the slot that was filled.
    /// </summary>
    private int anomalyAppliedIndex = -1;

    /// <summary>
    /// On the first enable, OnEnable runs before Start while planetoidRenderer is still null, so
    /// the first application happens here.
    /// </summary>
    protected void Start()
    {
        if (this.planetoidAnomaly == null)
        {
            // no anomaly to apply... stop everything
            this.enabled = false;
            return;
        }

        this.planetoidRenderer = this.transform.GetComponentInParent<PlanetoidRenderer>();
        if (this.planetoidRenderer == null)
        {
            this.enabled = false;
            return;
        }

        this.ApplyAnomaly();
    }

    protected void OnDestroy()
    {
        this.DisableAnomaly();
        this.planetoidRenderer = null;
    }

    protected void OnEnable()
    {
        this.ApplyAnomaly();
    }

    protected void OnDisable()
    {
        this.DisableAnomaly();
    }

    private void ApplyAnomaly()
    {
        // Returning when a slot is already held prevents filling a second slot with the same
        // anomaly.
        if (this.planetoidRenderer == null || this.anomalyAppliedIndex >= 0)
        {
            return;
        }

        // If all four slots are taken, nothing is applied and the index stays -1.
        if (planetoidRenderer.Anomaly == null)
        {
            planetoidRenderer.Anomaly = this.planetoidAnomaly;
            this.anomalyAppliedIndex = 0;
        }
        else if (planetoidRenderer.Anomaly01 == null)
        {
            planetoidRenderer.Anomaly01 = this.planetoidAnomaly;
            this.anomalyAppliedIndex = 1;
        }
        else if (planetoidRenderer.Anomaly02 == null)
        {
            planetoidRenderer.Anomaly02 = this.planetoidAnomaly;
            this.anomalyAppliedIndex = 2;
        }
        else if (planetoidRenderer.Anomaly03 == null)
        {
            planetoidRenderer.Anomaly03 = this.planetoidAnomaly;
            this.anomalyAppliedIndex = 3;
        }
    }

    /// <summary>
    /// A slot is cleared only if it still holds this anomaly; if other code has replaced it, the
    /// slot is left alone and the index stays set.
    /// </summary>
    private void DisableAnomaly()
    {
        if (this.anomalyAppliedIndex < 0)
        {
            return;
        }

        if (this.anomalyAppliedIndex == 0 && this.planetoidRenderer != null)
        {
            if (planetoidRenderer.Anomaly == this.planetoidAnomaly)
            {
                planetoidRenderer.Anomaly = null;
                this.anomalyAppliedIndex = -1;
            }
        }

        if (this.anomalyAppliedIndex == 1 && this.planetoidRenderer != null)
        {
            if (planetoidRenderer.Anomaly01 == this.planetoidAnomaly)
            {
                this.planetoidRenderer.Anomaly01 = null;
                this.anomalyAppliedIndex = -1;
            }
        }

        if (this.anomalyAppliedIndex == 2 && this.planetoidRenderer != null)
        {
            if (planetoidRenderer.Anomaly02 == this.planetoidAnomaly)
            {
                planetoidRenderer.Anomaly02 = null;
                this.anomalyAppliedIndex = -1;
            }
        }

        if (this.anomalyAppliedIndex == 3 && this.planetoidRenderer != null)
        {
            if (planetoidRenderer.Anomaly03 == this.planetoidAnomaly)
            {
                planetoidRenderer.Anomaly03 = null;
                this.anomalyAppliedIndex = -1;
            }
        }
    }
}
