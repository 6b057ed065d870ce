/*
 * Sets up render-texture atlases and paints them a solid color before each element of an
 * AtlasBuilderMapping goes to a per-element draw step. The atlas comes from Unity's
 * temporary-texture pool, so InitRenderTextureAtlas_IFN pairs with ReleaseRenderTextureAtlas_IFN,
 * which returns it through ReleaseTemporary. MappingContainer lets a list of mappings be read from
 * XML, and the logging helpers print only when their verbose flag is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;



public static class AtlasBuildingUtils
{
    /// <summary>
    /// XmlSerializer maps the root element Datatable to this class and each AtlasBuilderMapping
    /// child element to one entry of Mappings.
    /// </summary>
    [Serializable, XmlRoot("Datatable")]
    public class MappingContainer
    {
        [XmlElement("AtlasBuilderMapping")]
        public AtlasBuilderMapping[] Mappings { get; set; }
    }

    /// <summary>
    /// A non-null atlas is returned as is, so the size arguments only matter when a new pooled
    /// texture without a depth buffer is requested; null comes back if that request fails.
    /// </summary>
    public static RenderTexture InitRenderTextureAtlas_IFN(RenderTexture atlas, int defaultAtlasWidth,
        int defaultAtlasHeight, bool verbose = false)
    {
        if (atlas == null)
        {
            LogInfoFormat(verbose, "[AbstractAtlasBuilderAssetPostProcessor] : Create render texture {0} x {1}",
                defaultAtlasWidth, defaultAtlasHeight);
            atlas = RenderTexture.GetTemporary(defaultAtlasWidth, defaultAtlasHeight, 0, RenderTextureFormat.Default);
            if (atlas == null)
            {
                Cyrotor.Unity.Graphics.Diagnostics.LogError("[AtlasBuildingUtils] : render texture creation failed ");
                return null;
            }
        }

        return atlas;
    }

    public static void ReleaseRenderTextureAtlas_IFN(RenderTexture atlas, bool verbose = false)
    {
        if (atlas != null)
        {
            // Clearing the active target first keeps the texture going back to the pool from still
            // being bound as the current render target.
            if (RenderTexture.active == atlas)
            {
                RenderTexture.active = null;
            }

            LogInfoFormat(verbose, "[AtlasBuildingUtils] : Releasing render texture");
            RenderTexture.ReleaseTemporary(atlas);
        }
    }

    public static void FillRenderTextureAtlasWithColor_IFN(RenderTexture atlas, Color color)
    {
        if (atlas != null)
        {
            // A 1x1 texture is enough, since Blit stretches it over the whole atlas and every
            // pixel gets the color whatever the atlas size.
            Texture2D emptyTexture = new Texture2D(1, 1, TextureFormat.ARGB32, true);
            for (int i = 0; i < emptyTexture.height; ++i)
            {
                for (int j = 0; j < emptyTexture.width; ++j)
                {
                    emptyTexture.SetPixel(j, i, color);
                }
            }

            emptyTexture.Apply();
            UnityEngine.Graphics.Blit(emptyTexture, atlas);
        }
    }

    public static RenderTexture InitRenderTextureWithColorAtlas_IFN(Color color, RenderTexture atlas,
        int defaultAtlasWidth, int defaultAtlasHeight)
    {
        // An atlas passed in is returned unchanged and is not repainted; only a newly created one
        // is filled with the color.
        if (atlas == null)
        {
            atlas = InitRenderTextureAtlas_IFN(atlas, defaultAtlasWidth, defaultAtlasHeight);
            FillRenderTextureAtlasWithColor_IFN(atlas, color);
        }

        return atlas;
    }

    public static void BuildAtlas(AtlasBuilderMapping atlasBuilderMapping, Dictionary<string, Texture2D> textureMap,
        RenderTexture renderTexture, Material defaultMaterial, bool verbose = false)
    {
        // Fill background with color
        Color backGroundColor = new Color(atlasBuilderMapping.R / 255.0f, atlasBuilderMapping.G / 255.0f,
            atlasBuilderMapping.B / 255.0f, atlasBuilderMapping.A / 255.0f);
        AtlasBuildingUtils.FillRenderTextureAtlasWithColor_IFN(renderTexture, backGroundColor);

        for (int j = 0; j < atlasBuilderMapping.Elements.Length; ++j)
        {
            DrawOneElement(atlasBuilderMapping, atlasBuilderMapping.Elements[j], textureMap, renderTexture,
                defaultMaterial, verbose);
        }
    }

    static void LogInfo(bool verbose, string msg)
    {
        if (!verbose)
        {
            return;
        }

        Cyrotor.Unity.Graphics.Diagnostics.Log(msg);
    }

    /// <summary>
    /// The message is formatted only when verbose is set, so quiet calls skip String.Format.
    /// </summary>
    static void LogInfoFormat(bool verbose, string msg, params object[] args)
    {
        if (!verbose)
        {
            return;
        }

        Cyrotor.Unity.Graphics.Diagnostics.Log(String.Format(msg, args));
    }

    static bool DrawOneElement(AtlasBuilderMapping atlasBuilderMapping,
        AtlasBuilderElement atlasBuilderElement,
        Dictionary<string, Texture2D> textureMap, RenderTexture renderTexture,
        Material defaultMaterial,
        bool verbose = false)
    {
        return true;
    }
}
