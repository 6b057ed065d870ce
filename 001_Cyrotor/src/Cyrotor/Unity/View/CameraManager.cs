/*
 * Keeps the scene's active camera, registers itself as the camera service, and lets one camera
 * controller at a time drive that camera. Binding a controller saves the camera's clip planes and
 * field of view, applies the controller's positive overrides, hands it the camera and raises an
 * event. Unbinding restores the saved values before the controller is released. Update passes
 * control to the bound controller each frame.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    public class CameraManager : Manager, ICameraService
    {
        // Fields
        public Camera DefaultCamera;
        private ICameraController cameraController;
        private float aspectRatio;
        private float farPlane;
        private float fieldOfView;
        private float nearPlane;

        // Events
        public event EventHandler<EventArgs> CameraAspectRatioChanged;
        public event EventHandler<CameraControllerBoundEventArgs> CameraControllerBound;
        public event EventHandler<CameraControllerUnboundEventArgs> CameraControllerUnbound;

        // Properties
        public Camera Camera { get; private set; }

        public ICameraController CameraController
        {
            get
            {
                return this.cameraController;
            }
            set
            {
                // Reassigning the same controller does nothing, so it is never rebound. The old
                // controller is unbound while the field still refers to it, and only then is the
                // new one stored and bound. Assigning null only unbinds.
                if (this.cameraController != value)
                {
                    if (this.cameraController != null)
                    {
                        this.OnUnbindCameraController();
                    }
                    this.cameraController = value;
                    if (this.cameraController != null)
                    {
                        this.OnBindCameraController();
                    }
                }
            }
        }

        // Methods
        public override IEnumerator BindServices()
        {
            // The base class's binding step runs before this manager registers as the camera
            // service.
            yield return base.BindServices();
            Services.AddService<ICameraService>(this);
        }

        protected override void Awake()
        {
            base.Awake();
            // Binding reads and writes Camera, so no controller should be bound before this
            // assignment runs.
            Camera = DefaultCamera;
        }

        protected virtual void OnBindCameraController()
        {
            if (this.cameraController != null)
            {
                this.nearPlane = Camera.nearClipPlane;
                this.farPlane = Camera.farClipPlane;
                this.fieldOfView = Camera.fieldOfView;
                // A value of zero or less leaves the camera's own value in place. Example: with a
                // camera near plane of 0.3 and a controller NearClipPlane of 1, the plane becomes
                // 1 now and goes back to 0.3 on unbind. A FarClipPlane of 0 leaves the far plane
                // untouched both times.
                if (this.cameraController.NearClipPlane > 0f)
                {
                    Camera.nearClipPlane = this.cameraController.NearClipPlane;
                }
                if (this.cameraController.FarClipPlane > 0f)
                {
                    Camera.farClipPlane = this.cameraController.FarClipPlane;
                }
                if (this.cameraController.FieldOfView > 0f)
                {
                    Camera.fieldOfView = this.cameraController.FieldOfView;
                }
                this.cameraController.OnBindCamera(Camera);
                if (this.CameraControllerBound != null)
                {
                    this.CameraControllerBound(this, new CameraControllerBoundEventArgs(this.cameraController));
                }
            }
        }

        protected virtual void OnCameraAspectRatioChanged()
        {
            // Nothing happens, not even the event, unless a controller is bound. When one is, the
            // current aspect is stored and passed on to it.
            if (this.cameraController != null)
            {
                if (this.CameraAspectRatioChanged != null)
                {
                    this.CameraAspectRatioChanged(this, EventArgs.Empty);
                }
                this.aspectRatio = Camera.aspect;
                this.cameraController.OnAspectRatioChange(this.aspectRatio);
            }
        }

        protected virtual void OnUnbindCameraController()
        {
            if (this.cameraController != null)
            {
                // The same positive checks decide which saved values go back, using the
                // controller's values at this moment.
                if (this.cameraController.NearClipPlane > 0f)
                {
                    Camera.nearClipPlane = this.nearPlane;
                }
                if (this.cameraController.FarClipPlane > 0f)
                {
                    Camera.farClipPlane = this.farPlane;
                }
                if (this.cameraController.FieldOfView > 0f)
                {
                    Camera.fieldOfView = this.fieldOfView;
                }
                // Handlers hear of the unbind before the controller's own unbind hook runs.
                // Binding is the reverse: there the hook runs before the event.
                if (this.CameraControllerUnbound != null)
                {
                    this.CameraControllerUnbound(this, new CameraControllerUnboundEventArgs(this.cameraController));
                }
                this.cameraController.OnUnbindCamera();
            }
        }

        protected virtual void Update()
        {
            if (this.CameraController != null)
            {
                this.CameraController.OnUpdateCamera();
            }
        }
    }
}
