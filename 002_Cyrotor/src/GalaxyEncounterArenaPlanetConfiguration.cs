/*
 * Holds the serialized radius range, 3000 to 9000 by default, within which the star-system
 * background interpolates planet size.
 */
using UnityEngine;

public class GalaxyEncounterArenaPlanetConfiguration : MonoBehaviour
{
    [SerializeField]
    private float minPlanetRadius = 3000f;

    [SerializeField]
    private float maxPlanetRadius = 9000f;

    public float MinPlanetRadius => minPlanetRadius;

    public float MaxPlanetRadius => maxPlanetRadius;
}
