/*
 * Exposes a formation's position and rotation as a Unity Vector3 and Quaternion.
 */
using UnityEngine;
public interface ISquadronFormation
{
  Vector3 Position
  {
    get;
  }

  Quaternion Rotation
  {
    get;
  }
}
