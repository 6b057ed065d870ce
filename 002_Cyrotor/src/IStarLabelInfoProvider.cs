/*
 * Supplies the inputs for star labels: minimum and maximum label widths and colors for owned,
 * allied, neutral and enemy systems. It also exposes the current layer descriptor and the player's
 * foreign affairs and commerce departments.
 */
using Cyrotor.Unity.Framework;
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;
public interface IStarLabelInfoProvider
{
    float RealMinimumLabelWidth { get; }

    float RealMaximumLabelWidth { get; }

    Color OwnedSystemColorProperty { get; }

    Color AlliedSystemColorProperty { get; }

    Color NeutralSystemColorProperty { get; }

    Color EnemySystemColorProperty { get; }

    StaticString CurrentLayerDescriptor { get; }

    /// <summary>
    /// The encounter repository service is exposed through a weak reference wrapper rather than
    /// directly.
    /// </summary>
    Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService { get; }

    DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs { get; }

    DepartmentOfCommerce PlayerDepartmentOfCommerce { get; }
}
