/*
 * Packs a set of textures into one atlas texture and records the rectangle each one ended up in.
 * Init clears the state and can queue every Texture2D loaded from the Resources path
 * ForceAtlasedPath. AddTexture queues more textures. Build then packs the queue, fills
 * RectByTexture, puts the packed texture on AtlasMaterial and invokes OnAtlasBuild. Nothing is
 * packed until Build is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgeAtlas : AgeComponent
{
    public delegate void AtlasCallback(AgeAtlas atlas);

    public bool Initialized
    {
        get;
        private set;
    }

    public Texture2D MegaTexture;
    public int Size = 1024;
    public int Spacing = 1;
    
    public Material AtlasMaterial;

    public string ForceAtlasedPath;

    public Dictionary<Texture2D, Rect> RectByTexture = new Dictionary<Texture2D, Rect>();

    public Dictionary<string, Texture2D> TextureByName = new Dictionary<string, Texture2D>();
    private List<Texture2D> textureList = new List<Texture2D>();  

    public AtlasCallback OnAtlasBuild;

    public static Rect[] PackAtlasTextures(ref Texture2D megaTexture, int size, Texture2D[] textureArray)
    {
        megaTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        megaTexture.name = "AgeAtlas.MegaTexture";
        megaTexture.filterMode = FilterMode.Bilinear;
        megaTexture.wrapMode = TextureWrapMode.Clamp;

        // Padding is fixed at 1 pixel and size is the maximum atlas size. The returned rects
        // follow the order of textureArray.
        Rect[] rectArray = megaTexture.PackTextures(textureArray, 1, size, false);

        return rectArray;
    }

    public void Init()
    {
        if (Initialized)
        {
            // Destroys the previous packed texture before the tables are cleared.
            Reset();
        }

        RectByTexture.Clear();
        TextureByName.Clear();
        textureList.Clear();

        if (!string.IsNullOrEmpty(ForceAtlasedPath))
        {
            Object[] forceTexture = Resources.LoadAll(ForceAtlasedPath, typeof(Texture2D));

            for (int i = 0; i < forceTexture.Length; i++)
            {
                AddTexture((Texture2D)forceTexture[i], "Dynamic");
            }
        }

        Initialized = true;
    }

    public void Reset()
    {
        if (MegaTexture != null)
        {
            DestroyImmediate(MegaTexture, true);
            MegaTexture = null;
            // Assumes AtlasMaterial is assigned whenever a packed texture exists; Build makes the
            // same assumption.
            AtlasMaterial.mainTexture = null;
        }

        RectByTexture.Clear();
        TextureByName.Clear();
        textureList.Clear();

        Initialized = false;
    }

    public void Build()
    {
        Age.Log("Rebuilding the texture atlas...");

        if(MegaTexture != null)
        {
            DestroyImmediate(MegaTexture, true);
            MegaTexture = null;
        }

        Texture2D[] allTextures = textureList.ToArray();

        Rect[] rectArray = AgeAtlas.PackAtlasTextures(ref MegaTexture, Size, allTextures);

        RectByTexture.Clear();

        for (int i = 0; i < allTextures.Length; i++)
        {
            // Index i pairs the right texture and rect because PackTextures returns one rect per
            // input texture, in input order.
            RectByTexture[allTextures[i]] = rectArray[i];
        }

        AtlasMaterial.mainTexture = MegaTexture;

        if (OnAtlasBuild != null)
        {
            OnAtlasBuild(this);
        }
    }

    public void AddTexture(Texture2D texture, string owner)
    {
        // A mipmapped texture is reported as an error but is still added.
        if(texture.mipmapCount > 1)
        {
            Age.LogError("Texture '{0}' has {1} mipmaps!", texture.name, texture.mipmapCount);
        }

        // Adding the same texture object twice is silently ignored.
        if (textureList.Contains(texture) == false)
        {
            textureList.Add(texture);

            // Names are compared case-insensitively through ToUpper. Adding 'Icon' and then 'ICON'
            // packs both textures, but only the first can be found by name, and a warning is
            // logged.
            if (TextureByName.ContainsKey(texture.name.ToUpper()) == false)
            {
                CheckReadWriteFlag(texture);

                TextureByName.Add(texture.name.ToUpper(), texture);
            }
            else
            {
                Age.LogWarning("Trying to add texture {0} which already exists in the atlas", texture.name);
            }
        }
    }

    void CheckReadWriteFlag(Texture2D texture)
    {

    }
}
