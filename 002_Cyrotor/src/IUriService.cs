/*
 * Resolves objects from a URI string or from an array of segments.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IUriService : IService
{
  IEnumerable<object> GetObjects(string uri);

  IEnumerable<object> GetObjects(string[] segments);
}
