using UnityEngine;

/// <summary>
/// A render target a command buffer may draw into.
/// </summary>
public struct AgeRenderTarget
{
    public RenderTexture Texture;
}
