/*
 * Exposes the representatives owned by an implementer as an enumerable sequence.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using UnityEngine;
public interface IRepresentativesOwner
{
  IEnumerable<Representative> Representatives { get; }
}
