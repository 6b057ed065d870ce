/*
 * Derives one pose for a composite encounter entity from the entities beneath it. Each selected
 * sub-entity adds its position and its forward direction, scaled by its visual weight, and the
 * weighted means give the position and a look rotation. The owner supplies the sub-entities and
 * does the filtering. The pose comes either from a cached list, which only
 * RefreshSubEntitiesUsedForPositionning fills, or from a list filtered for a given time. Before
 * the first refresh, or after Dispose clears the cache, the cached computation reports no pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

public class GalaxyEncounterEntityPositioningController : IDisposable
{
    /// <summary>
    /// Only the owner is checked for null; the filter is stored as given and passed unchanged to
    /// the owner's filtering calls.
    /// </summary>
    public GalaxyEncounterEntityPositioningController(IGalaxyEncounterEntity owner, EncounterEntityFilterDefinition subEntityFilter)
    {
        if (owner == null)
        {
            throw new ArgumentNullException("owner");
        }

        this.owner = owner;
        this.subEntityFilter = subEntityFilter;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Fills the static scratch list, which every instance shares, so each call replaces whatever
    /// an earlier call left there.
    /// </summary>
    public bool ComputePositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
    {
        subEntitiesTemporaryList.Clear();
        foreach (IGalaxyEncounterEntity iEncounterEntity in owner.GetFilteredSubEntitiesAtTime(time, owner.SubEntities, this.subEntityFilter, owner))
        {
            subEntitiesTemporaryList.Add(iEncounterEntity);
        }

        return this.ComputePositionAndRotation(subEntitiesTemporaryList, out position, out rotation);
    }

    public bool ComputePositionAndRotation(out Vector3 position, out Quaternion rotation)
    {
        return this.ComputePositionAndRotation(entitiesUsedForPositionning, out position, out rotation);
    }

    /// <summary>
    /// Returns false with the origin and identity when the list is empty. Example: ships at (0,0,0)
    /// with weight 1 and (9,0,0) with weight 2 give (0+18)/3 = (6,0,0).
    /// </summary>
    public bool ComputePositionAndRotation(List<IGalaxyEncounterEntity> entitiesList, out Vector3 position, out Quaternion rotation)
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;

        if (entitiesList.Count == 0)
        {
            return false;
        }

        Vector3 averageForward = Vector3.zero;
        float sumOfWeights = 0f;

        for (int i = 0; i < entitiesList.Count; i++)
        {
            float weight = 1f;

            // A VisualWeight property, when present, replaces the default weight of 1.
            SimulationProperty visualWeight = entitiesList[i].SimulationObject.GetProperty(SimulationProperties.EncounterShip.VisualWeight);
            if (visualWeight != null)
            {
                weight = visualWeight.Value;
            }

            averageForward += (entitiesList[i].Rotation * Vector3.forward) * weight;
            position += entitiesList[i].Position * weight;
            sumOfWeights += weight;
        }

        position = position / sumOfWeights;
        averageForward /= sumOfWeights;

        // Up is fixed to world up, so sub-entity roll is not carried into the result.
        rotation = Quaternion.LookRotation(averageForward, Vector3.up);

        return true;
    }

    /// <summary>
    /// Only this call fills the list that the parameterless ComputePositionAndRotation reads.
    /// </summary>
    public void RefreshSubEntitiesUsedForPositionning()
    {
        this.entitiesUsedForPositionning.Clear();

        foreach (IGalaxyEncounterEntity iEncounterEntity in owner.GetFilteredSubEntities(owner.SubEntities, this.subEntityFilter, owner))
        {
            entitiesUsedForPositionning.Add(iEncounterEntity);
        }
    }

    /// <summary>
    /// The disposed flag makes repeated calls do nothing; afterwards the owner is null and the
    /// cached list is empty.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            this.entitiesUsedForPositionning.Clear();
            this.owner = null;
            this.subEntityFilter = null;
            this.disposed = true;
        }
    }

    private static List<IGalaxyEncounterEntity> subEntitiesTemporaryList = new List<IGalaxyEncounterEntity>();
    private bool disposed;
    private IGalaxyEncounterEntity owner;
    private EncounterEntityFilterDefinition subEntityFilter;
    private List<IGalaxyEncounterEntity> entitiesUsedForPositionning = new List<IGalaxyEncounterEntity>();
}
