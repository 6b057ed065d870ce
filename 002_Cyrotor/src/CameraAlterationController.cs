/*
 * Keeps the running camera alterations in one list and, each frame, folds their position and
 * rotation offsets onto an incoming camera pose. StartAlteration restarts an alteration already
 * built from the same definition, or builds and adds a new one, seeding it with the pose produced
 * by the alterations ahead of its priority. The list is re-sorted after every add. Update walks
 * the list in order, summing offsets within a run of equal priority and baking them into the pose
 * before the next run, so each run sees the result of the runs before it. Finished entries stay
 * listed until RemoveFinishedAlterations runs, and Dispose disposes and clears them all.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CameraAlterationController : IDisposable
{
    private bool disposed;
    /// <summary>
    /// Update and GetBaseCameraParametersForAlterationPriority treat consecutive entries with the
    /// same Priority as one group, so the order left by Sort decides the grouping.
    /// </summary>
    private List<CameraAlteration> activeAlterations = new List<CameraAlteration>();

    public CameraAlterationController()
    {
    }

    /// <summary>
    /// A null definition is ignored. Definitions are matched with ==, so at most one alteration is
    /// kept per definition. A match that is still Initializing keeps running untouched; a match in
    /// any other state is restarted in place.
    /// </summary>
    public void StartAlteration(CameraAlterationDefinition alterationDefinition, double startTime, double endTime, CameraParameters defaultCameraParameters)
    {
        if (alterationDefinition == null)
            return;

        for (int i = 0; i < activeAlterations.Count; i++)
        {
            if (activeAlterations[i].Definition == alterationDefinition)
            {
                if (activeAlterations[i].StateCurrent != CameraAlteration.State.Initializing)
                {
                    // The base pose is built from the offsets the other alterations reported on
                    // their last Update; those offsets are not refreshed here.
                    var cameraParameters = this.GetBaseCameraParametersForAlterationPriority(defaultCameraParameters, alterationDefinition.Priority);
                    activeAlterations[i].Start(startTime, endTime, cameraParameters);
                }
                return;
            }
        }

        var alteration = alterationDefinition.BuildAlteration();
        // BuildAlteration may return null, and then nothing is started or added.
        if (alteration != null)
        {
            var cameraParameters = this.GetBaseCameraParametersForAlterationPriority(defaultCameraParameters, alterationDefinition.Priority);
            alteration.Start(startTime, endTime, cameraParameters);
            activeAlterations.Add(alteration);

            // Sorts the alterations.
            activeAlterations.Sort();
        }
    }

    /// <summary>
    /// Each alteration decides what instant means. None is removed here, so
    /// RemoveFinishedAlterations is still needed afterwards.
    /// </summary>
    public void StopAllAlterations(bool instant)
    {
        for (int i = 0; i < activeAlterations.Count; i++)
            activeAlterations[i].Stop(instant);
    }

    public void RemoveFinishedAlterations()
    {
        for (int i = 0; i < activeAlterations.Count; i++)
        {
            if (activeAlterations[i].StateCurrent == CameraAlteration.State.Finished)
            {
                activeAlterations.RemoveAt(i);
                // Steps back so that the entry which shifted into slot i after RemoveAt is checked
                // too.
                i--;
            }
        }
    }

    /// <summary>
    /// Example: with offsets (1,0,0) and (0,1,0) in the first group and (0,0,2) in the second, the
    /// pose P becomes P+(1,1,0) when the second group starts, and the result is P+(1,1,2).
    /// Rotations are right-multiplied, so each one applies in the frame left by the one before it.
    /// The field of view passes through unchanged, and an empty list returns the input pose.
    /// </summary>
    public CameraParameters Update(double currentTime, CameraParameters cameraParameters)
    {
        // Initializes the parameters.
        Vector3 positionDelta = Vector3.zero;
        Quaternion rotationDelta = Quaternion.identity;
        Vector3 finalPosition = Vector3.zero;
        Quaternion finalRotation = Quaternion.identity;

        // Starting from the first entry's priority keeps the loop from baking empty deltas before
        // the first group.
        int priorityCurrent = (activeAlterations.Count > 0 ? activeAlterations[0].Definition.Priority : int.MinValue);
        for (int i = 0; i < activeAlterations.Count; i++)
        {
            // Checks if the current priority is different (lesser) and changes the camera parameters if it is.
            if (activeAlterations[i].Definition.Priority != priorityCurrent)
            {
                // Applies the alterations.
                finalPosition = cameraParameters.Position + positionDelta;
                finalRotation = cameraParameters.Rotation * rotationDelta;
                cameraParameters = new CameraParameters(cameraParameters.FieldOfView, finalPosition, finalRotation);
                
                // Resets the alterations deltas.
                positionDelta = Vector3.zero;
                rotationDelta = Quaternion.identity;

                // Stores the new current priority.
                priorityCurrent = activeAlterations[i].Definition.Priority;
            }

            // Updates the current camera alteration.
            activeAlterations[i].Update(currentTime, cameraParameters);
            // Each alteration is updated with the pose from earlier groups only, never with the
            // offsets of its own group.
            positionDelta += activeAlterations[i].CameraPositionTransformationWanted;
            rotationDelta = rotationDelta * activeAlterations[i].CameraRotationTransformationWanted;
        }

        // Applies the last alterations.
        finalPosition = cameraParameters.Position + positionDelta;
        finalRotation = cameraParameters.Rotation * rotationDelta;

        return new CameraParameters(cameraParameters.FieldOfView, finalPosition, finalRotation);
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    private CameraParameters GetBaseCameraParametersForAlterationPriority(CameraParameters defaultCameraParameters, int priority)
    {
        // Initializes the parameters.
        Vector3 positionDelta = Vector3.zero;
        Quaternion rotationDelta = Quaternion.identity;
        Vector3 finalPosition = Vector3.zero;
        Quaternion finalRotation = Quaternion.identity;

        int priorityCurrent = (activeAlterations.Count > 0 ? activeAlterations[0].Definition.Priority : int.MinValue);
        for (int i = 0; i < activeAlterations.Count; i++)
        {
            // Checks if the current rotation priority is the good one.
            if (activeAlterations[i].Definition.Priority >= priority)
                break;

            // Checks if the current priority is different (lesser) and changes the camera parameters if it is.
            if (activeAlterations[i].Definition.Priority != priorityCurrent)
            {
                // Applies the alterations.
                finalPosition = defaultCameraParameters.Position + positionDelta;
                finalRotation = defaultCameraParameters.Rotation * rotationDelta;
                defaultCameraParameters = new CameraParameters(defaultCameraParameters.FieldOfView, finalPosition, finalRotation);

                // Resets the alterations deltas.
                positionDelta = Vector3.zero;
                rotationDelta = Quaternion.identity;

                // Stores the new current priority.
                priorityCurrent = activeAlterations[i].Definition.Priority;
            }

            positionDelta += activeAlterations[i].CameraPositionTransformationWanted;
            rotationDelta = rotationDelta * activeAlterations[i].CameraRotationTransformationWanted;
        }

        // Applies the last alterations.
        finalPosition = defaultCameraParameters.Position + positionDelta;
        finalRotation = defaultCameraParameters.Rotation * rotationDelta;

        return new CameraParameters(defaultCameraParameters.FieldOfView, finalPosition, finalRotation);
    }

    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                for (int i = 0; i < activeAlterations.Count; i++)
                {
                    activeAlterations[i].Dispose();
                }
                activeAlterations.Clear();

                // The flag is set only on the disposing path, which is the only path Dispose
                // takes.
                disposed = true;
            }
        }
    }
}
