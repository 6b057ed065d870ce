/*
 * Carries a camera's field of view, position and rotation between alterations as a mutable struct,
 * so each assignment copies all three.
 */
using UnityEngine;

using Cyrotor;

public struct CameraParameters
{
    public float FieldOfView;
    public Vector3 Position;
    public Quaternion Rotation;

    public CameraParameters(float fieldOfView, Vector3 position, Quaternion rotation)
    {
        this.FieldOfView = fieldOfView;
        this.Position = position;
        this.Rotation = rotation;
    }
}
