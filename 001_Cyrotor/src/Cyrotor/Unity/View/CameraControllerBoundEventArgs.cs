/*
 * Carries the camera controller that has just been bound, so handlers can reach it through a
 * standard EventHandler.
 */
using System;


namespace Cyrotor.Unity.View
{
    public class CameraControllerBoundEventArgs : EventArgs
    {
        #region Constructors

        public CameraControllerBoundEventArgs(ICameraController cameraController)
        {
            this.CameraController = cameraController;
        }

        #endregion

        #region Public properties

        public ICameraController CameraController { get; private set; }

        #endregion
    }
}
