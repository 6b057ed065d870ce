/*
 * Wraps one atlas builder mapping: the constructor builds a StaticAtlasMappingElement for each
 * mapping element, and the atlas texture is loaded from Unity Resources the first time Texture is
 * read. The texture path comes from Mapping.Output, which must lie under Assets/Resources/, use
 * forward slashes and carry a .png or .PNG extension. UnityResourcePath strips the folder and
 * extension to give the name Resources.Load expects. A failed load logs an error and substitutes
 * Unity's white texture.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// Wraps a static atlas's texture and provides some properties for NGUI's consumption
/// </summary>
public class StaticAtlasMapping : IAtlas
{
    public static readonly string       ResourceFolder      = @"Assets/Resources/";
    public static readonly string[]     AtlasExtensions     = new string[]{ ".png", ".PNG" };

    private Texture                     texture;
    private StaticAtlasMappingElement[] elements;

    public StaticAtlasMapping(AtlasBuilderMapping mapping)
    {
        Mapping = mapping;

        Build();
    }

    public AtlasBuilderMapping          Mapping { get; private set; }

    /// <summary>
    /// Loaded once and cached. Because a failed load stores the white texture, the load is not
    /// retried.
    /// </summary>
    public virtual Texture              Texture
    {
        get
        {
            if (texture == null)
            { LoadTexture(); }
            return texture;
        }
    }

    /// <summary>
    /// The size in pixel of the distancefield texture
    /// </summary>
    public virtual int              DistanceFieldSizeInPixel { get { return Mapping != null ? Mapping.DistanceFieldSizeInPixel : 0; } }

    /// <summary>
    /// Should use distancefield or not
    /// </summary>
    public virtual bool              UseDistanceField { get { return Mapping != null ? Mapping.UseDistanceField : false; } }

    #region Methods
    /// <summary>
    /// Changes a full texture path into a unity resource name
    /// </summary>
    public static string                    UnityResourcePath(string atlasTextureName)
    {
        // Example: "Assets/Resources/Atlases/Ui.png" has a 17-character folder and a 4-character
        // extension, so Substring(17, 31 - 17 - 4) gives "Atlases/Ui".
        string result = string.Empty;
        if (!CheckTextureName(atlasTextureName))
        {
            // CheckTextureName has already logged why the name was rejected, and the caller gets
            // an empty string.
            return result;
        }
        int extentionLength = 0;
        for (int iterator = 0; iterator < AtlasExtensions.Length; iterator++)
        {
            // Uses Contains, not EndsWith, so an extension matches anywhere in the name; the first
            // entry in list order wins.
            if (atlasTextureName.Contains(AtlasExtensions[iterator]))
            {
                extentionLength = AtlasExtensions[iterator].Length;
                break;
            }
        }
        // An unknown extension is only logged. The length stays 0, so the result keeps everything
        // after the folder, extension included.
        if (extentionLength == 0)
        {
            string extentions = string.Empty;
            for (int iterator = 0; iterator < AtlasExtensions.Length ; iterator++)
            {
                if (iterator > 0)
                {
                    extentions += ";";
                }
                extentions += AtlasExtensions[iterator];
            }
            Diagnostics.LogError(string.Format("[StaticAtlasMapping] unknown extention for atlas [{0}] should be in [{1}]", atlasTextureName, extentions));
        }
        result = atlasTextureName.Substring(ResourceFolder.Length, atlasTextureName.Length - ResourceFolder.Length - extentionLength);
        return result;
    }

    /// <summary>
    /// Returns the element with the given name
    /// </summary>
    public StaticAtlasMappingElement        GetElement(string elementName)
    {
        // Without a Mapping, Build created no elements, so the method returns null. Otherwise it
        // is a linear search by element name, and the first match wins.
        if (Mapping != null)
        {
            int size = elements.Length;
            for (int i = 0; i < size; i++)
            {
                if (elements[i].Name == elementName)
                    return elements[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Recreates the whole element array. Each element computes its coordinates when constructed,
    /// so changes to the mapping's data take effect only after another Build.
    /// </summary>
    public void Build()
    {
        AtlasBuilderMapping mapping = Mapping;
        if (mapping == null)
            return;

        int count = mapping.Elements.Length;
        elements = new StaticAtlasMappingElement[count];
        for (int i = 0; i < count; i++)
        {
            AtlasBuilderElement atlasBuilderElement = mapping.Elements[i];
            elements[i] = new StaticAtlasMappingElement(this, atlasBuilderElement);
        }
    }

    public void LoadTexture()
    {
        string texturePath = string.Empty;
        if (Mapping != null)
        {
            texturePath = UnityResourcePath(Mapping.Output);
            texture = Resources.Load<Texture>(texturePath);
        }
        else
        {
            Diagnostics.LogError("Could not load texture with no a valid mapping");
        }

        // Covers both a null mapping and Resources.Load finding nothing at the path.
        if (texture == null)
        {
            Diagnostics.LogError("Failed to load texture at {0}", texturePath);
            texture = Texture2D.whiteTexture;
        }
    }

    /// <summary>
    /// A null name throws when StartsWith is called on it.
    /// </summary>
    private static bool                    CheckTextureName(string atlasTextureName)
    {
        if (!atlasTextureName.StartsWith(ResourceFolder))
        {
            Diagnostics.LogError(string.Format("[StaticAtlasMapping] [{0}] should be in the [{1}] folder", atlasTextureName, ResourceFolder));
            return false;
        }
        if (atlasTextureName.Contains("\\"))
        {
            Diagnostics.LogError(string.Format("[StaticAtlasMapping] [{0}] should not contains backslash", atlasTextureName));
            return false;
        }
        return true;
    }
    #endregion Methods
}
