/*
 * Carries the camera controller that has just been unbound, so handlers can act on it through a
 * standard EventHandler.
 */
using System;


namespace Cyrotor.Unity.View
{
    public class CameraControllerUnboundEventArgs : EventArgs
    {
        #region Constructors

        public CameraControllerUnboundEventArgs(ICameraController cameraController)
        {
            this.CameraController = cameraController;
        }

        #endregion

        #region Public properties

        public ICameraController CameraController { get; private set; }

        #endregion
    }
}
