using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for all parts of a galaxy view.
/// <para>
/// <list type="table">
/// <item>A galaxy view part is identified as the galaxy view itself.  Parts are head-less UI.</item>
/// <item>Parts can be activated and deactivated with AgeControlNode's behavior</item>
/// </list>
/// </para>
/// </summary>
public abstract class GalaxyViewLevel : Cyrotor.Unity.Framework.Behaviour, IView
{
    #region Private Members

    /// <summary>
    /// The GalaxyView holding this Level (useful in tutorials)
    /// </summary>
    protected GalaxyView galaxyView;

    #endregion


    #region Serialized Public Members

    /// <summary>
    /// Data saved under the former field name FieldOfView still loads into this field. Derived
    /// levels use it as their target field of view.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("FieldOfView")]
    public float VerticalFieldOfView;
    public string LayerDescriptorToActivateName;

    #endregion

    #region Public Members

    /// <summary>
    /// Null by default, so focusing such a level clears the camera service's controller.
    /// </summary>
    public virtual ICameraController CameraController
    {
        get
        {
            return null;
        }
    }
    /// <summary>
    /// A layer index whose bit is added to the camera's culling mask on focus. Any negative value,
    /// including the default -1, skips culling changes.
    /// </summary>
    public virtual int CullingMask
    {
        get
        {
            return -1;
        }
    }
    public bool HasBeenLoaded { get; private set; }
    /// <summary>
    /// The active state is the GameObject's own activeSelf. The setter calls SetActive only on a
    /// real change.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return gameObject.activeSelf;
        }
        private set
        {
            if (gameObject.activeSelf != value)
            {
                gameObject.SetActive(value);
            }
        }
    }
    public bool IsFocused { get; private set; }
    public virtual StaticString LayerMaskName
    {
        get { return (StaticString)string.Empty; }
    }
    public virtual string AssociatedLayerName
    {
        get
        {
            return LayerDescriptorToActivateName;
        }
    }
    public object[] Parameters { get; private set; }
    /// <summary>
    /// Gets a value indicating whether this instance is static [meaning not paused when switching level].
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is static; otherwise, <c>false</c>.
    /// </value>
    public bool Static { get; protected set; }


    #endregion

    #region Public Methods

    /// <summary>
    /// Does nothing, not even storing parameters, when the level is already in the requested state.
    /// A deactivating level is unfocused first, while its object is still active.
    /// </summary>
    public virtual IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        if (this.IsActive != active)
        {
            this.Parameters = parameters;

            if (!active)
            {
                this.Focus(false);
            }
            this.IsActive = active;
        }

        yield break;
    }

    /// <summary>
    /// The camera controller is switched only on a real focus change, but the layer is applied
    /// again on every call with true.
    /// </summary>
    public virtual void Focus(bool focused)
    {
        if (this.IsFocused != focused)
        {
            this.IsFocused = focused;
            this.ActivateCameraController(focused);
        }

        if (focused)
        {
            this.ApplyLayer();
        }
    }

    public void ApplyLayer()
    {
        if (!string.IsNullOrEmpty(this.AssociatedLayerName))
        {
            ILayerService layerService = Services.GetService<ILayerService>();
            if (layerService != null)
            {
                layerService.SwapLayerDescriptor((StaticString)this.AssociatedLayerName);
            }
        }
    }

    /// <summary>
    /// Example: CullingMask 8 gives the bit 1 &lt;&lt; 8 = 256. Activation ORs the bit in, and
    /// deactivation clears it, whether or not it was set. Both need a camera and a non-empty
    /// LayerMaskName.
    /// </summary>
    public void ActivateCameraController(bool active)
    {
        ICameraService cameraService = Services.GetService<ICameraService>();

        if (cameraService != null)
        {
            cameraService.CameraController = active ? this.CameraController : null;

            if (cameraService.Camera != null && this.CullingMask >= 0 && !string.IsNullOrEmpty(this.LayerMaskName))
            {
                int cullingMask = 1 << this.CullingMask;
                if (active)
                {
                    cameraService.Camera.cullingMask |= cullingMask;

                    this.gameObject.SetLayerRecursively(LayerMask.NameToLayer(this.LayerMaskName));
                }
                else
                {
                    cameraService.Camera.cullingMask &= ~cullingMask;
                }
            }
        }
    }

    /// <summary>
    /// Invoke at the begin of a transition between two levels.
    /// Subclass should provide a meaningful implementation
    /// </summary>
    /// <param name="from">Previous level</param>
    /// <param name="to">Next level</param>
    /// <param name="transitionDuration"></param>
    public virtual void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
    {
    }

    /// <summary>
    /// Invoke at the end of a transition between two levels
    /// Subclass should provide a meaningful implementation
    /// </summary>
    /// <param name="from"></param>
    /// <param name="to"></param>
    public virtual void EndTransition(GalaxyViewLevel from, GalaxyViewLevel to)
    {
    }

    public virtual void Reset()
    {
    }

    /// <summary>
    /// Unsubscribes from the previous view before subscribing, so loading again never adds the
    /// handler twice. A null view only detaches.
    /// </summary>
    public virtual IEnumerator Load(GalaxyView view)
    {
        if (this.galaxyView != null)
        {
            this.galaxyView.GalaxyViewTechniqueChange -= this.GalaxyView_GalaxyViewTechniqueChange;
        }

        this.galaxyView = view;

        if (this.galaxyView != null)
        {
            this.galaxyView.GalaxyViewTechniqueChange += this.GalaxyView_GalaxyViewTechniqueChange;
        }

        yield break;
    }

    public abstract void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView);

    public virtual void OnGalaxyViewFocus(GalaxyView view)
    {
    }

    public virtual void Unload()
    {
    }

    public virtual IEnumerator ReactivateAsync(params object[] parameters)
    {
        this.Parameters = parameters;
        yield break;
    }

    #endregion

    public virtual bool CanBeActivated(params object[] parameters)
    {
        return true;
    }

    public virtual void ShowRelatedScreen(float transitionDuration)
    {
        Gui.GuiGameWindowService.SetGalaxyViewLevel(this, transitionDuration);
    }

    public virtual void HideRelatedScreen(float transitionDuration)
    {
        Gui.GuiGameWindowService.SetGalaxyViewLevel(null, transitionDuration);
    }

    #region Protected Methods

    protected virtual void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
    {
    }

    protected virtual void Update()
    {
        // Only the focused level reacts to the cursor toggle key.
        if (!this.IsFocused)
        {
            return;
        }

        ICursorService cursorService = Services.GetService<ICursorService>();
        if (cursorService != null)
        {
            // Ignore the god cursor toggle while a text field has focus
            bool isAgeFormationInFocus = false;
            if (AgeManager.Instance.FocusedControl != null && AgeManager.Instance.FocusedControl is AgeControlTextField)
            { isAgeFormationInFocus = true; }
            if (!isAgeFormationInFocus)
            {
                Cyrotor.Unity.View.Cursor currentCursor = cursorService.CurrentCursor;
                // Cheat for galaxy view
                if (Input.GetKeyUp(KeyCode.G))
                {
                    // The toggle works only up to the Protected accessibility level, or
                    // when modding tools are enabled.
                    if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= (Cyrotor.Accessibility.Protected)
                        || (Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools))
                    {
                        // Pressing the key again swaps back between the god cursor and the regular
                        // galaxy cursor.
                        if (currentCursor is GodGalaxyCursor)
                        {
                            cursorService.ChangeCursor(typeof(GalaxyCursor));
                        }
                        else
                        {
                            cursorService.ChangeCursor(typeof(GodGalaxyCursor));
                        }
                    }
                }
            }

        }
    }

    #endregion
}
