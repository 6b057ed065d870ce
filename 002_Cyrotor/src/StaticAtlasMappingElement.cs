/*
 * One sprite region in a static atlas. Its UV rectangle is computed once at construction from the
 * builder element and the atlas output size. The nested Reference struct stores an atlas name and
 * element name pair, and resolves it back to an element through AtlasManager.GetStaticAtlas and
 * StaticAtlasMapping.GetElement.
 */
using System;
using UnityEngine;
using Cyrotor;

public class StaticAtlasMappingElement : IAtlasElement
{
    [Serializable]
    public struct Reference
    {
        public string   AtlasName;
        public string   ElementName;

        /// <summary>
        /// Both names are null, so IsValid is false.
        /// </summary>
        public static Reference     Invalid
        {
            get
            {
                return new Reference { AtlasName = null, ElementName = null };
            }
        }

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(AtlasName) && !string.IsNullOrEmpty(ElementName);
            }
        }

        /// <summary>
        /// Returns null when either the atlas name or the element name finds nothing.
        /// </summary>
        public StaticAtlasMappingElement    GetElement(AtlasManager atlasManager)
        {
            StaticAtlasMapping atlas = atlasManager.GetStaticAtlas(AtlasName);
            if (atlas == null)
            { return null; }
            return atlas.GetElement(ElementName);
        }
    }

    private StaticAtlasMapping  staticAtlas;
    private AtlasBuilderElement element;
    private Vector4             coordinates;
    
    public                      StaticAtlasMappingElement(StaticAtlasMapping staticAtlas, AtlasBuilderElement element)
    {
        this.staticAtlas = staticAtlas;
        this.element = element;
        ComputeCoordinates();
    }

    public IAtlas               Atlas { get { return this.staticAtlas; } }
    public StaticAtlasMapping   StaticAtlas { get { return this.staticAtlas; } }
    public Vector4              Coordinates { get { return this.coordinates; } }

    public AtlasBuilderElement  MappingElement { get { return this.element; } }

    public string               AtlasName
    {
        get
        {
            if (this.staticAtlas == null || this.staticAtlas.Mapping == null)
            { return string.Empty; }
            return this.staticAtlas.Mapping.Name;
        }
    }

    public string               Name
    {
        get
        {
            if (this.element == null)
            { return string.Empty; }
            return this.element.Name;
        }
    }

    public Reference            GetReference()
    {
        return new Reference{ AtlasName = this.AtlasName, ElementName = this.Name };
    }

    /// <summary>
    /// Produces (u, v, width, height) in 0..1, flipping top-down pixel rows to bottom-up UV with v
    /// = 1 - (Top + height) / OutputHeight. A Width or Height of 0 falls back to the mapping
    /// defaults. Example: in a 1024x512 atlas, Left 256, Top 128 and a 64x64 size give (0.25,
    /// 0.625, 0.0625, 0.125).
    /// </summary>
    private void                ComputeCoordinates()
    {
        if (this.staticAtlas == null)
        {
            this.coordinates = Vector4.zero;
            return;
        }

        float x = 1.0f / staticAtlas.Mapping.OutputWidth;
        float y = 1.0f / staticAtlas.Mapping.OutputHeight;
        float width = element.Width == 0 ? staticAtlas.Mapping.DefaultElementWidth : element.Width;
        float height = element.Height == 0 ? staticAtlas.Mapping.DefaultElementHeight : element.Height;

        this.coordinates = new Vector4(x * this.element.Left, 1 - (this.element.Top + height) * y, x * width, y * height);
    }
}
