/*
 * A debug window for tuning the galaxy view camera while the game runs. BuildContext finds the
 * camera controller on the scene object "GalaxyViewLevel_GalaxyOverview" once and fills three text
 * buffers from its current settings. RenderWindowBody shows those buffers as text fields and
 * writes each one back to the controller whenever it parses as a float. Two toggles are bound
 * directly to controller flags.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_GalaxyViewCamera : DebugUIWindow_Draggable
{
    private GalaxyViewCameraController cameraController;

    /// <summary>
    /// The values are held as strings so that partly typed input such as "" or "0." survives
    /// between frames; the controller is updated only when the text parses.
    /// </summary>
    private string dragDampingDuration = string.Empty;

    private string zoomValueDampingDuration = string.Empty;

    private string keyboardCameraTranslationSpeedMax = string.Empty;

    public override bool BuildContext()
    {
        if (!base.BuildContext())
        {
            return false;
        }

        // The scene search runs only until the controller is found. If the object is missing the
        // context fails and is tried again on the next call.
        if (this.cameraController == null)
        {
            GameObject gameObject = GameObject.Find("GalaxyViewLevel_GalaxyOverview");
            if (gameObject == null)
            {
                return false;
            }

            this.cameraController = gameObject.GetComponent<GalaxyViewCameraController>();
            // GetComponent returns null when the object has no such component, so this assertion
            // checks that before the fields are filled.
            Gui.AssertNotNull(this.cameraController);
            this.dragDampingDuration = this.cameraController.DragDampingDuration.ToString();
            this.keyboardCameraTranslationSpeedMax = this.cameraController.KeyboardCameraTranslationSpeedMax.ToString();
            this.zoomValueDampingDuration = this.cameraController.ZoomValueDampingDuration.ToString();
        }

        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(300f, 200f);
    }

    protected override void RenderWindowBody()
    {
        GUILayout.BeginVertical(new GUILayoutOption[0]);
        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Label("Camera mouse drag duration", new GUILayoutOption[]
        {
            GUILayout.Width(220f)
        });
        this.dragDampingDuration = GUILayout.TextField(this.dragDampingDuration, new GUILayoutOption[]
        {
            GUILayout.Width(50f)
        });
        float dragDampingDuration;
        // Parsed every frame with the current culture: "0.5" is applied at once, while "" or "abc"
        // leaves the controller's value unchanged.
        if (float.TryParse(this.dragDampingDuration, out dragDampingDuration))
        {
            this.cameraController.DragDampingDuration = dragDampingDuration;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Label("Camera keyboard movement speed", new GUILayoutOption[]
        {
            GUILayout.Width(220f)
        });
        this.keyboardCameraTranslationSpeedMax = GUILayout.TextField(this.keyboardCameraTranslationSpeedMax, new GUILayoutOption[]
        {
            GUILayout.Width(50f)
        });
        float keyboardCameraTranslationSpeedMax;
        // Same rule as above: only text that parses updates the speed, and the last valid value
        // stays otherwise.
        if (float.TryParse(this.keyboardCameraTranslationSpeedMax, out keyboardCameraTranslationSpeedMax))
        {
            this.cameraController.KeyboardCameraTranslationSpeedMax = keyboardCameraTranslationSpeedMax;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Label("Zoom duration", new GUILayoutOption[]
        {
            GUILayout.Width(220f)
        });
        this.zoomValueDampingDuration = GUILayout.TextField(this.zoomValueDampingDuration, new GUILayoutOption[]
        {
            GUILayout.Width(50f)
        });
        float zoomValueDampingDuration;
        // Same rule for the zoom duration.
        if (float.TryParse(this.zoomValueDampingDuration, out zoomValueDampingDuration))
        {
            this.cameraController.ZoomValueDampingDuration = zoomValueDampingDuration;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Label("Zoom step by step", new GUILayoutOption[]
        {
            GUILayout.Width(220f)
        });
        // The toggles read from and write to the controller every frame, so they need no text
        // buffer.
        this.cameraController.KeyboardZoomStepByStep = GUILayout.Toggle(this.cameraController.KeyboardZoomStepByStep, string.Empty, new GUILayoutOption[]
        {
            GUILayout.Width(50f)
        });
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal(new GUILayoutOption[0]);
        GUILayout.Label("Zoom on cursor", new GUILayoutOption[]
        {
            GUILayout.Width(220f)
        });
        // The "Zoom on cursor" option is bound to the controller's RecenterOnZooming flag.
        this.cameraController.RecenterOnZooming = GUILayout.Toggle(this.cameraController.RecenterOnZooming, string.Empty, new GUILayoutOption[]
        {
            GUILayout.Width(50f)
        });
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }
}
