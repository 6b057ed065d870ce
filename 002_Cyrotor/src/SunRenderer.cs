using UnityEngine;

/// <summary>
/// The sun of a star system: a planetoid drawn with the sun's material, carrying the light that
/// its system's planets and orbits take (color, intensity) and the speed factor of their revolution.
/// </summary>
public class SunRenderer : AbstractPlanetoidRenderer
{
    [SerializeField]
    private Color lightColor = Color.white;

    [SerializeField]
    private Color orbitColor = Color.white;

    [SerializeField]
    private float lightIntensity = 1f;

    [SerializeField]
    private float planetRevolutionSpeedMultiplier = 1f;

    public Color LightColor
    {
        get { return this.lightColor; }
        set { this.lightColor = value; }
    }

    public Color OrbitColor
    {
        get { return this.orbitColor; }
        set { this.orbitColor = value; }
    }

    public float LightIntensity
    {
        get { return this.lightIntensity; }
        set { this.lightIntensity = value; }
    }

    public float PlanetRevolutionSpeedMultiplier
    {
        get { return this.planetRevolutionSpeedMultiplier; }
        set { this.planetRevolutionSpeedMultiplier = value; }
    }
}
