/*
 * Takes rotational thrust as an axis plus intensity, and linear thrust as a world direction plus
 * intensity.
 */
using UnityEngine;

public interface IGalaxyModuleThruster
{
    void SetRotationalThrustData(Vector3 axis, float intensity);
    void SetThrustData(Vector3 worldDirection, float intensity);
}
