// Stand-in for the AVPro Windows Media plug-in (AVProWindowsMedia, AVProWindowsMediaManager), as on a machine
// without its native decoder: the manager holds its shaders and is ready once started, but no video starts,
// so nothing plays or finishes and no texture is output.
using System;
using UnityEngine;

public class AVProWindowsMedia : IDisposable
{
    public float Volume { get; set; }

    public Texture OutputTexture
    {
        get { return null; }
    }

    public bool IsPlaying
    {
        get { return false; }
    }

    public bool IsFinishedPlaying
    {
        get { return false; }
    }

    /// <summary>
    /// There is no decoder to open the file with, so the video does not start.
    /// </summary>
    public bool StartVideo(string filename, bool loop, bool allowNativeFormat, bool useBT709)
    {
        return false;
    }

    public void Play()
    {
        // No video has started, so there is nothing to play.
    }

    public void Update(bool force)
    {
        // No video has started, so there is no frame to decode.
    }

    public void Dispose()
    {
    }
}

public class AVProWindowsMediaManager : MonoBehaviour
{
    public Shader _shaderBGRA32;
    public Shader _shaderHDYC;
    public Shader _shaderNV12;
    public Shader _shaderUYVY;
    public Shader _shaderYUY2;
    public Shader _shaderYUY2_709;
    public Shader _shaderYVYU;

    public bool IsInitialized { get; private set; }

    public void Deinit()
    {
        this.IsInitialized = false;
    }

    /// <summary>
    /// The manager sets itself up when it starts; its shaders are given by its creator before then.
    /// </summary>
    private void Start()
    {
        this.IsInitialized = true;
    }
}
