/*
 * Service contract for the main view renderer. It exposes the main Camera, the AudioReceiver, an
 * IHxFxSystem and reflection values. Its calls capture the camera into a RenderTexture through a
 * resolve Material, set the field of view, pick a post-process setting by name, and size the view.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public interface IExternalViewRendererService : IService
{
    Camera MainCamera { get; }

    AudioReceiver MainAudioReceiver { get; }

    /// <summary>
    /// ReflectionPlanePos is the only settable property here, while ReflectionClipPlaneOffset is
    /// read-only.
    /// </summary>
    Vector3 ReflectionPlanePos { get; set; }

    float ReflectionClipPlaneOffset { get; }

    IHxFxSystem HxFxSystem { get; }

    void CaptureMainCameraRender(RenderTexture destRenderTexture, Material resolveMat);

    void Deactivate();

    void Disable();

    void LoadIFN();

    void SetFOV(float fov);

    void SetPostProcessSetting(string postProcessSettingName);

    void SetRenderTextureAsBackBuffer(bool useReflection, bool useBackground);

    /// <summary>
    /// Takes the same two bool flags as SetRenderTextureAsBackBuffer, together with a width and a
    /// height.
    /// </summary>
    void SetViewSize(int width, int height, bool useReflection, bool useBackground);
}
