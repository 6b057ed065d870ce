/*
 * Population marker drawn as a ring sector. Setting MedianAngle rebuilds the sector from
 * WidthAngle, StartRadius and EndRadius, so those three must be set first. The sector is inset 0.5
 * degrees on each side, so a width of 24 at median -120 covers -131.5 to -108.5.
 */
using UnityEngine;

public class PlanetPopulationMarkerRadial : PopulationMarker
{
    public AgePrimitiveSector Sector;
    private const float AngleJitter = 1f;
    private float medianAngle;

    public virtual float MedianAngle
    {
        get
        {
            return this.medianAngle;
        }
        set
        {
            this.medianAngle = value;
            // Mathf.Abs means a negative WidthAngle behaves the same as a positive one.
            this.Sector.MinAngle = this.medianAngle - Mathf.Abs(this.WidthAngle) * 0.5f + 0.5f;
            this.Sector.MaxAngle = this.medianAngle + Mathf.Abs(this.WidthAngle) * 0.5f - 0.5f;
            this.Sector.MinRadius = this.StartRadius;
            this.Sector.MaxRadius = this.EndRadius;
        }
    }

    public float MinAngle
    {
        get
        {
            return this.Sector.MinAngle;
        }
    }

    public float MaxAngle
    {
        get
        {
            return this.Sector.MaxAngle;
        }
    }

    public float WidthAngle { get; set; }

    public float StartRadius { get; set; }

    public float EndRadius { get; set; }
}
