/*
 * Generic enumerable repository of T with Register and Unregister, which the repository services
 * declared here extend.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public interface IRepositoryService<T> : IEnumerable<T>, IEnumerable
{
  void Register(T instance);

  void Unregister(T instance);
}
