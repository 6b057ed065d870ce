/*
 * Exposes the name of a skill tree as a StaticString.
 */
using Cyrotor;
using UnityEngine;
public interface ISkillTreeNameProvider
{
  StaticString SkillTreeName { get; }
}
