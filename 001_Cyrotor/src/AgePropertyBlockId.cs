/// <summary>
/// The slots of the small property block that the GUI shaders read.
/// </summary>
public static class AgePropertyBlockId
{
    public static class ID
    {
        /// <summary>
        /// The vector slot of the glyph texture: 1/width, 1/height, width, height.
        /// </summary>
        public const int GlyphTextureInfo = 0;
    }
}
