/*
 * Adds the star-system pieces to an arena background on top of the base skybox. It attaches a star
 * model, then places up to one planet per planet anchor, chosen in importance order, each sized
 * from the system's position and decorated with anomaly models lit by the star's sun renderer.
 * Finally it attaches a single pirate lair model if the system contains one. Release empties the
 * star, planet and lair anchors before the base skybox anchor.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;
using AI;

public class GalaxyEncounterArenaBackgroundController_StarSystem : GalaxyEncounterArenaBackgroundController
{
    [SerializeField]
    private Anchor sunAnchor;

    [SerializeField]
    private Anchor[] planetAnchors;

    [SerializeField]
    private Anchor pirateLairsAnchor;

    /// <summary>
    /// Tag that marks wonder planets; PlanetComparer uses it to rank them higher.
    /// </summary>
    private static readonly StaticString planetAnomalyWonderId = "PlanetAnomalyWonder";

    /// <summary>
    /// Layer applied to every anomaly object spawned on a background planet.
    /// </summary>
    private static int battleBackgroundLayer = 10;

    public override void InitBackgroundFromOrbit(GameNode orbit)
    {
        base.InitBackgroundFromOrbit(orbit);
        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        if (galaxyEntityMappingService == null || orbit == null)
        {
            return;
        }

        // This context is shared: the planet loop resolves each planet into the same variable, so
        // once any planet has been processed the pirate lair below is instantiated with the last
        // planet's context.
        orbit.TryResolve(out InterpreterContext context);
        GameObject sunObject = null;
        if (sunAnchor != null)
        {
            GameObject starObject = galaxyEntityMappingService.Instantiate("EncounterArenaBackground.Star", null, context);
            if (starObject != null)
            {
                sunAnchor.Attach(starObject);
                // includeInactive lets a disabled renderer count; the first SunRenderer's
                // GameObject becomes the light source for the planets and their anomalies.
                SunRenderer[] sunRenderers = starObject.GetComponentsInChildren<SunRenderer>(includeInactive: true);
                if (sunRenderers != null && sunRenderers.Length > 0)
                {
                    sunObject = sunRenderers[0].gameObject;
                }
            }
        }

        if (planetAnchors != null)
        {
            // When planet anchors exist but the orbit is not a StarSystemNode, the method returns
            // here and the pirate lair step is skipped too.
            if (!(orbit is StarSystemNode star))
            {
                return;
            }

            Planet[] sortedPlanets = star.Planets.ToArray();
            // Sorted by descending PlanetComparer score, so the most notable planets claim anchors
            // first.
            Array.Sort(sortedPlanets, PlanetComparer);
            for (int i = 0; i < sortedPlanets.Length; i++)
            {
                Planet planet = sortedPlanets[i];
                // Planets without a mapping override are skipped and do not use up an anchor.
                if (!(planet is IGalaxyEntityMappingOverride galaxyEntityMappingOverride))
                {
                    continue;
                }

                Anchor freePlanetAnchor = GetFreePlanetAnchor();
                // Once every anchor is used, the remaining lower-ranked planets are dropped.
                if (freePlanetAnchor == null)
                {
                    break;
                }

                galaxyEntityMappingOverride.TryResolve(out context);
                GameObject planetObject = galaxyEntityMappingService.Instantiate("EncounterArenaBackground.Planet", null, context);
                if (planetObject != null)
                {
                    PlanetoidRenderer planetRenderer = planetObject.GetComponentInChildren<PlanetoidRenderer>();
                    GalaxyEncounterArenaPlanetConfiguration planetConfiguration = planetObject.GetComponentInChildren<GalaxyEncounterArenaPlanetConfiguration>();
                    if (planetRenderer != null && planetConfiguration != null)
                    {
                        // Every planet in a system gets the same radius, because it comes from the
                        // star's position hash. For example, a hash of -1000 gives -1000 % 256 =
                        // -232, abs 232, t = 232/255 ≈ 0.91, so with the default range 3000 to
                        // 9000 the radius is about 3000·0.09 + 9000·0.91 ≈ 8459.
                        int positionHash = star.GalaxyPosition.GetHashCode();
                        float t = Mathf.Abs(positionHash % 256) / 255f;
                        float radius = planetConfiguration.MinPlanetRadius * (1f - t) + planetConfiguration.MaxPlanetRadius * t;
                        planetRenderer.Radius = radius;
                    }

                    if (planetRenderer != null && sunObject != null)
                    {
                        planetRenderer.Sun = sunObject;
                    }

                    List<StaticString> anomalyNames = new List<StaticString>();
                    // Collects the planet's anomaly descriptor names; empty names are skipped
                    // below.
                    planet.FillDescriptorNameListFromType(GalaxyPlanet.PlanetAnomalyDescriptorType, ref anomalyNames);
                    for (int j = 0; j < anomalyNames.Count; j++)
                    {
                        if (anomalyNames[j] == StaticString.Empty)
                        {
                            continue;
                        }

                        // The current anomaly name is registered in the planet's context before
                        // GetPrefab, so the lookup can choose the battle prefab for that anomaly.
                        context.Register("PlanetAnomaly", anomalyNames[j]);
                        GameObject prefab = galaxyEntityMappingService.GetPrefab(planet, "ClassPlanet.Anomaly.Battle", context);
                        if (prefab != null)
                        {
                            // worldPositionStays false keeps the prefab's local offsets relative
                            // to the planet renderer.
                            GameObject anomalyObject = UnityEngine.Object.Instantiate(prefab, planetRenderer.transform, worldPositionStays: false);
                            anomalyObject.name = anomalyNames[j];
                            // The whole anomaly hierarchy goes to the battle background layer, and
                            // its planetoid renderers share the star as their sun when one was
                            // found.
                            anomalyObject.SetLayerRecursively(battleBackgroundLayer);
                            PlanetoidRenderer[] anomalyRenderers = anomalyObject.GetComponentsInChildren<PlanetoidRenderer>();
                            int anomalyRendererCount = ((anomalyRenderers != null) ? anomalyRenderers.Length : 0);
                            for (int k = 0; k < anomalyRendererCount; k++)
                            {
                                if (!(sunObject == null))
                                {
                                    anomalyRenderers[k].Sun = sunObject;
                                }
                            }

                            // The anomaly is activated only after its layer and sun have been set.
                            anomalyObject.SetActive(value: true);
                        }
                    }

                    // Attached after its anomalies are built, so the anchor takes the fully
                    // assembled planet and marks itself used.
                    freePlanetAnchor.Attach(planetObject);
                }
            }
        }

        if (pirateLairsAnchor == null || !(orbit is StarSystemNode starSystemNode))
        {
            return;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        // Scans the colonized systems at this node position; only the first PirateLair spawns a
        // model, and the break stops the search whether or not Instantiate succeeded.
        foreach (ColonizedStarSystem item in colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition))
        {
            if (item is PirateLair)
            {
                GameObject pirateLairObject = galaxyEntityMappingService.Instantiate("PirateLair", null, context);
                if (pirateLairObject != null)
                {
                    pirateLairsAnchor.Attach(pirateLairObject);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Empties this class's anchors first, then lets the base release the skybox; each
    /// planetAnchors element is dereferenced without a null check.
    /// </summary>
    public override void Release()
    {
        if (sunAnchor != null)
        {
            sunAnchor.Release();
        }

        if (planetAnchors != null)
        {
            for (int i = 0; i < planetAnchors.Length; i++)
            {
                planetAnchors[i].Release();
            }
        }

        if (pirateLairsAnchor != null)
        {
            pirateLairsAnchor.Release();
        }

        base.Release();
    }

    /// <summary>
    /// Scores are 1 (or 101 if unique), plus 10 for a wonder, plus the anomaly count. Comparing
    /// right to left gives descending order: a unique planet with 2 anomalies (103) sorts before a
    /// non-unique wonder with none (11).
    /// </summary>
    private static int PlanetComparer(Planet left, Planet right)
    {
        bool leftIsWonder = left.SimulationObject.Tags.Contains(planetAnomalyWonderId);
        bool rightIsWonder = right.SimulationObject.Tags.Contains(planetAnomalyWonderId);
        int leftScore = ((!left.IsUnique) ? 1 : 101) + (leftIsWonder ? 10 : 0) + left.Anomalies.Count;
        int rightScore = ((!right.IsUnique) ? 1 : 101) + (rightIsWonder ? 10 : 0) + right.Anomalies.Count;
        return rightScore.CompareTo(leftScore);
    }

    /// <summary>
    /// Returns the first unused anchor in array order, or null when all are used.
    /// </summary>
    private Anchor GetFreePlanetAnchor()
    {
        for (int i = 0; i < planetAnchors.Length; i++)
        {
            if (!planetAnchors[i].IsUsed)
            {
                return planetAnchors[i];
            }
        }

        return null;
    }
}
