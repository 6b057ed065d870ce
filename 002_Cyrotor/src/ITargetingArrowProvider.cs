/*
 * Reports whether a targeting arrow can be used and sets the arrow's angle.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;
public interface ITargetingArrowProvider
{
  bool CanUseTargetArrow { get; }

  void SetTargetingArrow(float angle);
}
