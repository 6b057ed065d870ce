/*
 * Represents one GUI rectangle that uses the blur at a fixed index. It holds the rectangle's
 * screen zone and the texture coordinates computed for it, and raises a callback when either value
 * actually changes.
 */
using UnityEngine;

public class GuiBlurZoneRef
{
    public delegate void GuiBlurZoneRefCallback(GuiBlurZoneRef blurZone);

    public GuiBlurZoneRefCallback OnZoneChanged;

    public GuiBlurZoneRefCallback OnTextureCoordinatesChanged;

    private Rect textureCoordinates;

    private Rect zone;

    public uint BlurIndex { get; private set; }

    public Rect Zone
    {
        get
        {
            return zone;
        }

        set
        {
            // Assigning an equal rect raises nothing, so the blur's refresh runs only when the
            // zone really moves or resizes.
            if (zone != value)
            {
                zone = value;
                if (OnZoneChanged != null)
                {
                    OnZoneChanged(this);
                }
            }
        }
    }

    public Rect TextureCoordinates
    {
        get
        {
            return textureCoordinates;
        }

        set
        {
            if (textureCoordinates != value)
            {
                textureCoordinates = value;
                if (OnTextureCoordinatesChanged != null)
                {
                    OnTextureCoordinatesChanged(this);
                }
            }
        }
    }

    public GuiBlurZoneRef(uint blurIndex, GameObject owner)
    {
        BlurIndex = blurIndex;
    }
}
