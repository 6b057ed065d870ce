/*
 * A UI label that turns a text string into one textured quad per glyph and draws them through the
 * Age render manager. ComputeText is the layout entry point: it localizes the text, substitutes
 * bracketed tags, then either keeps the whole text as a single line or splits it into lines,
 * word-wraps them to the transform width, caps the line count and resizes the transform.
 * Layout-affecting property setters and OnPositionRecomputed trigger ComputeText. At render time
 * UpdateRenderData calls UpdateQuadInfos, which writes each glyph into a reserved quad id in
 * quadIdCache, and DrawGUI draws the first quadToRender of them. The static StringBuilders are
 * scratch buffers shared by every label, so their contents only hold until the next call that
 * writes them.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// Generic Label to display texts on the UI.
/// <para> Though different parameters, localization is taken into account. </para>
/// <para> - Custom word wrap is supported. </para>
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveLabel : AgePrimitive
{
    // -- Members

    [SerializeField] private string text = string.Empty;
    /// <summary>
    /// Anchor that drives both vertical placement (Lower, Middle, AscendMiddle, Upper) and
    /// horizontal placement (Left, Center, Right) in the offset and quad builders.
    /// FormerlySerializedAs keeps data saved under the old field name loading into this field.
    /// </summary>
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("Alignement")]
    AgeTextAnchor alignement = AgeTextAnchor.MiddleCenter;

    /// <summary>
    /// A label with no font lays out nothing: ComputeText returns early and the quad builders read
    /// Font on every glyph.
    /// </summary>
    [SerializeField] private AgeFont font;
    /// <summary>
    /// Read by UsedSize, which enters its rescaling branch when this is set or the upscale factor
    /// differs from 1.
    /// </summary>
    [SerializeField] private bool forceHDFont;

    /// <summary>
    /// Used by UsedSize only when fontSize is 0 and the current font is a distance-field font.
    /// </summary>
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("customSize")]
    private int customSizeIfDistanceFieldEnabled;
    /// <summary>
    /// Explicit glyph size. Zero means UsedSize falls back to the custom size and then to the
    /// font's DefaultFontSize.
    /// </summary>
    [SerializeField] private int fontSize;
    /// <summary>
    /// Extra vertical space added between consecutive lines, both in the height computation and
    /// when placing glyphs. Awake scales it once through OnApplyHighDefinition.
    /// </summary>
    [SerializeField] private int lineSpacing;
    /// <summary>
    /// Extra space added before every line whose newLineIsParagraph flag is true, that is, every
    /// line that followed an explicit line break.
    /// </summary>
    [SerializeField] private int newParagraphSpacing;
    /// <summary>
    /// Zero or negative (default -1) disables the cap in ComputeText_ApplyMaxLinesIfNecessary.
    /// </summary>
    [SerializeField] private int maxDisplayedLines = -1;
    [SerializeField] private bool wordWrap;
    /// <summary>
    /// Only applied when wordWrap is off. Changing WordWrap clears this flag.
    /// </summary>
    [SerializeField] private bool adjustWidthToContent;
    /// <summary>
    /// Ignored when the transform is attached both top and bottom, because the anchors then own the
    /// height.
    /// </summary>
    [SerializeField] private bool adjustHeightToContent;
    /// <summary>
    /// When set, lines are upper-cased with AgeFont.RaiseChar, and the single-line fast path in
    /// ComputeText is skipped.
    /// </summary>
    [SerializeField] private bool forceCaps;
    /// <summary>
    /// When set, lines are measured raw instead of through AgeUtils.CleanLine, and 8-character '#'
    /// color tags are not parsed.
    /// </summary>
    [SerializeField] private bool dontFormatSymbols;
    [SerializeField] private bool autoTruncate;
    [SerializeField] private bool disableAutoLocalize;

    /// <summary>
    /// Shared scratch buffer holding the cleaned or raw form of whatever line was last measured.
    /// RaiseCaps, GetNumberOfChar and every ComputeText step overwrite it, so nothing should rely
    /// on its contents across calls.
    /// </summary>
    public static StringBuilder CleanLine = new StringBuilder(512);
    /// <summary>
    /// Shared buffer used only while rebuilding translatedText in ReplaceSpecialCharsInTranslation.
    /// </summary>
    public static StringBuilder TextWithSpecialChars = new StringBuilder(512);
    /// <summary>
    /// Tag-to-replacement table shared by all labels. Lookups use the upper-cased tag including its
    /// brackets, so keys must be stored in that form, e.g. "[A]".
    /// </summary>
    public static Dictionary<string, string> SpecialCharacters = new Dictionary<string, string>();
    /// <summary>
    /// Holds the 8-character '#' color tag currently being parsed, which is then handed to
    /// AgeUtils.IsColorFormatRevert or HexaKeyToColor.
    /// </summary>
    private static StringBuilder colorFormat = new StringBuilder(8);

    /// <summary>
    /// Template struct reused for every glyph. Its fields are overwritten before each SetQuadInfo
    /// call.
    /// </summary>
    AgeQuadInfo quadInfo;

    /// <summary>
    /// Quad ids reserved from AgeRenderManager.RenderData. The list only grows; CleanGUI releases
    /// the ids but removes the entries only when the CacheData flag is set.
    /// </summary>
    private List<AgeRenderDataId> quadIdCache = new List<AgeRenderDataId>();
    /// <summary>
    /// Number of quads written by the last build. DrawGUI draws only this many, so surplus cached
    /// ids stay reserved but are not drawn.
    /// </summary>
    private int quadToRender = 0;

    /// <summary>
    /// Text after localization, tag substitution and optional truncation. This is what gets split
    /// into lines and what TranslatedText exposes. It stays null until the first ComputeText with a
    /// font.
    /// </summary>
    private string translatedText;
    /// <summary>
    /// High-water mark of CleanLine's length across ComputeText calls. It only grows.
    /// </summary>
    private int capacity;
    /// <summary>
    /// Lines to render, in order. Each entry may still contain color tags.
    /// </summary>
    private List<string> textLines = new List<string>();
    /// <summary>
    /// Parallel to textLines. The first line is false, lines after an explicit break are true, and
    /// word-wrap continuations are false, so only real breaks receive NewParagraphSpacing.
    /// </summary>
    private List<bool> newLineIsParagraph = new List<bool>();
    /// <summary>
    /// Set when ComputeText_ApplyMaxLinesIfNecessary dropped lines. ComputeText resets it first.
    /// </summary>
    private bool truncatedLines;
    /// <summary>
    /// Line index for the reveal effect in the quad builders. -1 disables the effect.
    /// </summary>
    private int currentLine = -1;
    /// <summary>
    /// Last seen transform rectangle. OnPositionRecomputed compares against it to detect resizes.
    /// </summary>
    private Rect oldDimensions = Rect.MinMaxRect(0f, 0f, 0f, 0f);
    private string subString;
    private string remainingString;
    /// <summary>
    /// Per-draw properties that carry glyph texture size information for distance-field fonts.
    /// </summary>
    private AgeSmallPropertyBlock propertyBlock;
    /// <summary>
    /// Only its translation column is written (m03, m13, m23), by UpdateOffsetMatrix. DrawGUI
    /// pushes it when optimized labels are enabled.
    /// </summary>
    private Matrix4x4 offsetMatrix = Matrix4x4.identity;

    /// <summary>
    /// True once UpdateTextQuadInfos_BruteForce has filled cachedDeltaY and cachedDeltaX.
    /// ComputeText and resizes set it back to false.
    /// </summary>
    private bool cachedCoordinates = false;
    /// <summary>
    /// Vertical alignment offset relative to rect.y, reused while cachedCoordinates is true.
    /// </summary>
    private float cachedDeltaY = 0f;
    /// <summary>
    /// Per-line horizontal alignment offsets relative to rect.x, indexed by line.
    /// </summary>
    private List<float> cachedDeltaX = new List<float>();


    // -- Properties

    public bool Visible
    {
        // Visibility lives on the transform. The label keeps no flag of its own.
        get { return AgeTransform.Visible; }
        set { AgeTransform.Visible = value; }
    }

    [AgeModifierTarget]
    public AgeTextAnchor Alignement
    {
        get
        {
            return alignement;
        }
        set
        {
            // Like most setters here, it only relays out when the value actually changes, so
            // repeated assignments of the same value are free.
            if (alignement != value)
            {
                alignement = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget, AgeScaleDependant]
    public int LineSpacing
    {
        get
        {
            return lineSpacing;
        }
        set
        {
            if (lineSpacing != value)
            {
                lineSpacing = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget, AgeScaleDependant]
    public int NewParagraphSpacing
    {
        get
        {
            return newParagraphSpacing;
        }
        set
        {
            if (newParagraphSpacing != value)
            {
                newParagraphSpacing = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            if (text != value)
            {
                // Assigning null when text is already empty still counts as a change, because null
                // != "". The text then becomes empty and ComputeText runs.
                if (value != null)
                    text = value;
                else
                    text = string.Empty;
                ComputeText();
            }
        }
    }

    /// <summary>
    /// Read-only view of the processed text. It is null until ComputeText has run with a font.
    /// </summary>
    public string TranslatedText
    {
        get
        {
            return translatedText;
        }
    }


    [AgeModifierTarget]
    public override Color TintColor
    {
        get
        {
            return base.TintColor;
        }
        set
        {
            if (base.TintColor != value)
            {
                base.TintColor = value;
                // A tint change does not affect layout. Marking the structure dirty is enough to
                // get the glyph colors rewritten.
                DirtyStructure = true;
            }
        }
    }

    [AgeModifierTarget]
    public AgeFont Font
    {
        get
        {
            return font;
        }
        set
        {            
            if (font != value)
            {
                // Assigning a new font: We have to update the texture.
                DirtyAssetData = true;
                // The asset data is flagged before the field changes, so the glyph texture is
                // registered again for the new font.
                font = value;
                ComputeText();
            }
        }
    }

    public bool ForceHDFont
    {
        get
        {
            return forceHDFont;
        }
        set
        {
            if (forceHDFont != value)
            {
                forceHDFont = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public int CustomSize
    {
        get
        {
            return customSizeIfDistanceFieldEnabled;
        }
        set
        {
            // The value is stored only when the current font is distance-field, so a font must be
            // assigned before calling this setter.
            if (customSizeIfDistanceFieldEnabled != value && Font.DistanceField)
            {
                customSizeIfDistanceFieldEnabled = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public int FontSize
    {
        get
        {
            return fontSize;
        }
        set
        {
            if (fontSize != value)
            {
                fontSize = value;
                ComputeText();
            }
        }
    }

    /// <summary>
    /// Priority order: an explicit fontSize, then the distance-field custom size, then the font
    /// default, otherwise 0. Example: fontSize 0, a distance-field font, custom size 24, upscale
    /// factor 1.5 and a transform that is not FixedSize gives round(24 × 1.5) = 36.
    /// </summary>
    public uint UsedSize
    {
        get
        {
            uint size = 0;
            if (fontSize != 0)
                size = (uint)fontSize;
            else if (Font.DistanceField && customSizeIfDistanceFieldEnabled != 0)
                size = (uint)customSizeIfDistanceFieldEnabled;
            else if (font != null)
                size = (uint)font.DefaultFontSize;
            else
            {
            }

            uint newSize = size;

            // Transforms with FixedSize keep the unscaled size.
            if (!AgeTransform.FixedSize)
            {
                float upscaleFactor = AgeUtils.CurrentUpscaleFactor();
                if (upscaleFactor != 1f || forceHDFont)
                {
                    newSize = (uint)Mathf.Round(size * upscaleFactor);
                }
            }

            return newSize;
        }
    }

    [AgeModifierTarget]
    public bool WordWrap
    {
        get
        {
            return wordWrap;
        }
        set
        {
            if (wordWrap != value)
            {
                // Writes the field directly, so clearing width adjustment does not trigger a
                // second ComputeText. The wrap change right after triggers one.
                if (AdjustWidthToContent)
                    adjustWidthToContent = false;
                wordWrap = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool AdjustWidthToContent
    {
        get
        {
            return adjustWidthToContent;
        }
        set
        {
            if (adjustWidthToContent != value)
            {
                adjustWidthToContent = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool AdjustHeightToContent
    {
        get
        {
            return adjustHeightToContent;
        }
        set
        {
            if (adjustHeightToContent != value)
            {
                adjustHeightToContent = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool ForceCaps
    {
        get
        {
            return forceCaps;
        }
        set
        {
            if (forceCaps != value)
            {
                forceCaps = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool DontFormatSymbols
    {
        get
        {
            return dontFormatSymbols;
        }
        set
        {
            if (dontFormatSymbols != value)
            {
                dontFormatSymbols = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool AutoTruncate
    {
        get
        {
            return autoTruncate;
        }
        set
        {
            if (autoTruncate != value)
            {
                autoTruncate = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public bool DisableAutoLocalize
    {
        get
        {
            return disableAutoLocalize;
        }
        set
        {
            if (disableAutoLocalize != value)
            {
                disableAutoLocalize = value;
                ComputeText();
            }
        }
    }

    [AgeModifierTarget]
    public int MaxDisplayedLines
    {
        get
        {
            return maxDisplayedLines;
        }
        set
        {
            if (maxDisplayedLines != value)
            {
                maxDisplayedLines = value;
                ComputeText();
            }
        }
    }

    /// <summary>
    /// Character index on CurrentLine at which the reveal stops. Characters at or past it are drawn
    /// fully transparent; -1 disables the effect.
    /// </summary>
    [AgeModifierTarget]
    public int CurrentCharInLine { get; set; }

    /// <summary>
    /// Number of characters before CurrentCharInLine that fade in with increasing transparency.
    /// </summary>
    [AgeModifierTarget]
    public int NumFadedChars { get; set; }

    [AgeModifierTarget]
    public int CurrentLine
    {
        get
        {
            return currentLine;
        }
        set
        {
            // Does not flag anything dirty. New reveal values show up the next time the quads are
            // rebuilt.
            currentLine = value;
        }
    }

    /// <summary>
    /// Returns the live list, so callers see every later ComputeText. The setter discards
    /// assignments.
    /// </summary>
    public List<string> TextLines
    {
        get
        {
            return textLines;
        }
        private set
        {

        }
    }

    public bool TruncatedLines
    {
        get
        {
            return truncatedLines;
        }
        private set
        {
            truncatedLines = value;
        }
    }

    /// <summary>
    /// The glyph atlas comes from the shared glyph manager, keyed only by whether the font is
    /// distance-field. It is not taken from the font itself.
    /// </summary>
    public override Texture MainTexture
    {
        get
        {
            if (Font != null && Font.Material != null)
            {
                AgeGlyphManager glyphManager = AgeManager.Instance.GlyphManager;
                if (glyphManager != null)
                {
                    return glyphManager.Texture(Font.DistanceField);
                }
                else
                    return null;
            }
            else
                return null;
        }
    }

    public bool Debug { get; set; }



    // -- Methods

    /// <summary>
    /// Compute text.
    /// </summary>
    public void ComputeText()
    {
        // Without a font nothing is recomputed or flagged dirty, so the previous lines and quads
        // stay as they were.
        if(Font == null)
        {
            if (Application.isPlaying)
                Age.LogWarning("Trying to compute text for AgePrimitiveLabel <{0}> with a null font", name);

            return;
        }

        // Any recomputation invalidates the quads, and the truncation flag is recalculated from
        // scratch below.
        DirtyStructure = true;
        truncatedLines = false;

        // 1. Localize the string.
        // This could change the content of the text, without changing the dimension of the final Label (since translation has already been reserved).
        ComputeText_LocalizeTextIfNecessary();

        // 2. Update mesh data only if necessary: First choice => No need to get specific attention on the current translated text.

        if(!ForceCaps && translatedText.IndexOfAny(AgeUtils.SpecialChars) < 0
            && !adjustWidthToContent
            && CanFitText(translatedText))
        {
            // Fast track: just display the whole text.
            textLines.Clear();
            // Fast path: the text has no caps forcing, none of AgeUtils.SpecialChars, no width
            // adjustment, and its measured width fits the transform. The whole string then becomes
            // a single non-paragraph line, and no wrap or line cap is applied.
            textLines.Add(translatedText);
            newLineIsParagraph.Clear();
            newLineIsParagraph.Add(false);
        }
        else
        {
            // Regular approached

            ReplaceSpecialCharsInTranslation();

            // 2.1. We format the translated text to remove any unreproducible text.
            ComputeText_FormatSymbolsIfNecessary();

            // 2.2. Auto truncate text
            ComputeText_AutoTruncateIfNecessary();

            // 2.3. Get extra-mesh capacity.
            ComputeText_DirtyMeshIfNecessary();

            // Empty text after truncation skips line building. Height adjustment below still runs
            // and collapses the height to 0 when enabled.
            if(!string.IsNullOrEmpty(translatedText))
            {
                // 2.4 Break text into lines
                ComputeText_BreakIntoTextLines();

                // 3. Apply word wrap
                ComputeText_ApplyWordWrapIfNecessary();

                // 4. Apply maximum lines for the component
                ComputeText_ApplyMaxLinesIfNecessary();

                // 5. Perform any required width modification
                ComputeText_AdjustWidthIfNecessary();
            }
        }

        // 6. Perform any required height modification
        ComputeText_AdjustHeightIfNecessary();

        // Invalidate position cache.
        cachedCoordinates = false;
    }

    /// <summary>
    /// The base is always called without forcing. Only this label's text depends on forceUpdate.
    /// </summary>
    public override void OnPositionRecomputed(bool forceUpdate = false)
    {
        base.OnPositionRecomputed(false);

        Rect p = AgeTransform.Position;

        // If the label has been resized, we have to compute the text again.
        if (forceUpdate || p.width != oldDimensions.width || p.height != oldDimensions.height)
        {
            // A size change alters wrapping and alignment, so lines are rebuilt and the
            // brute-force position cache is dropped.
            ComputeText();

            // Invalidate position cache.
            cachedCoordinates = false;
        }

        // Stored after the comparison, so the next call compares against this frame's size.
        oldDimensions = p;
    }

    /// <summary>
    /// Each reserved quad is released and its id written back, because Release takes the id by ref.
    /// The quad builders later find such ids through their IsValid check and reserve new ones.
    /// </summary>
    public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        // Release quad ids if necessary
        if (quadIdCache != null && AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.RenderData))
        {
            AgeRenderDataId quadId;
            for (int i = 0; i < quadIdCache.Count; ++i)
            {
                quadId = quadIdCache[i];
                AgeRenderManager.RenderData.Release(ref quadId);
                quadIdCache[i] = quadId;
            }

            // The entries themselves are removed only with CacheData. Otherwise the list keeps its
            // length with the released ids.
            if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.CacheData))
            {
                quadIdCache.Clear();
            }
        }

        base.CleanGUI(cleanFlags);
    }

    public bool CanFitText(string text)
    {
        // Measures in one pass with makeClean set, so a text with line breaks is compared as
        // Font.ComputeTextWidth measures the whole string.
        return AgeTransform.Width >= Font.ComputeTextWidth(text, UsedSize, ForceCaps, true);
    }

    public float ComputeTextWidth(string text, bool makeClean = false)
    {
        return Font.ComputeTextWidth(text, UsedSize, ForceCaps, makeClean);
    }

    public void FitToTextWidth()
    {
        // Uses the full translatedText, not the individual lines, so the width follows the font's
        // measurement of the whole string.
        AgeTransform.Width = Font.ComputeTextWidth(translatedText, UsedSize, ForceCaps, true);
    }

    /// <summary>
    /// Works in the shared CleanLine buffer, so calling it overwrites whatever line was last
    /// cleaned there.
    /// </summary>
    public string RaiseCaps(string line)
    {
        CleanLine.Length = 0;
        CleanLine.Append(line);
        int l = CleanLine.Length;
        for (int i = 0; i < l; i++)
        {
            CleanLine[i] = AgeFont.RaiseChar(CleanLine[i]);
        }
        return CleanLine.ToString();
    }

    public float LineHeight()
    {
        // Height of one line at the current UsedSize, excluding LineSpacing and paragraph spacing.
        return Font.LineHeight(UsedSize);
    }

    protected override void Awake()
    {
        base.Awake();

        // Scales the serialized spacing values once at startup when the interface is upscaled.
        if (AgeUtils.CurrentUpscaleFactor() != 1f)
        {
            OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
        }

        // Both at -1 means the reveal effect is off until a caller sets them.
        CurrentLine = -1;
        CurrentCharInLine = -1;
    }

    /// <summary>
    /// Runs only when the texture is flagged dirty. textureId is reset to Invalid first, so a font
    /// with a render material always gets the current glyph atlas registered again.
    /// </summary>
    protected override void RegisterMainTexture()
    {
        if (!DirtyTexture)
            return;

        textureId = AgeAssetDataId.Invalid;
        if (!textureId.IsValid && font != null && font.GetRenderMaterial() != null)
        {
            Texture tex = AgeManager.Instance.GlyphManager.Texture(Font.DistanceField);
            textureId = AgeRenderManager.AssetData.RegisterTexture(tex, null);
        }

        ResetDirtyTexture();
        // A new texture id must reach the quads, so render data is flagged for rebuilding.
        DirtyRenderData = true;
    }

    protected override void UpdateRenderData()
    {
        // First, update quad infos
        UpdateQuadInfos();

        // Then refresh render data from those quad info.
        base.UpdateRenderData();
    }

    protected override void DrawGUI()
    {
        // Contexts are pushed in the order property, then matrix, and popped in the reverse order
        // around the quad draws.
        AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;

        AgeRenderDataId propId = AgeRenderDataId.Invalid;
        bool distanceField = font != null && font.DistanceField;
        if (distanceField)
        {
            // The vector packs texel size and pixel size. A 1024×512 atlas gives (1/1024, 1/512,
            // 1024, 512).
            if (font != null && MainTexture != null)
                propertyBlock.SetVector4(AgePropertyBlockId.ID.GlyphTextureInfo, new Vector4(1f / MainTexture.width, 1f / MainTexture.height, MainTexture.width, MainTexture.height));
            propId = commandBuffer.PushPropertyContext(propertyBlock, null, 0);
        }

        AgeRenderDataId matrixId = AgeRenderDataId.Invalid;
        if (AgeOptions.UseOptimizedLabels)
        {
            // In optimized mode the quads are stored relative to the label, and this matrix moves
            // them to its screen position.
            matrixId = commandBuffer.PushMatrixContext(offsetMatrix, false, null, 0);
        }

        // Only the quads built last time are drawn, even if the cache holds more reserved ids.
        for (int charIndex = 0; charIndex < quadToRender; ++charIndex)
        {
            commandBuffer.Draw(quadIdCache[charIndex], layerIndex.Index);
        }

        if (AgeOptions.UseOptimizedLabels)
        {
            commandBuffer.PopMatrixContext(matrixId);
        }

        if (distanceField)
        {
            commandBuffer.PopPropertyContext(propId);
        }
    }

    /// <summary>
    /// Copies translatedText into the shared buffer, replacing each "[...]" whose upper-cased form
    /// (brackets included) is a key of SpecialCharacters. For an unknown tag or a '[' with no
    /// closing ']', only the '[' is copied and scanning resumes at the next character. Example:
    /// "[[a]" looks up "[[A]" first, copies '[', then matches "[A]".
    /// </summary>
    private void ReplaceSpecialCharsInTranslation()
    {
        // Outside play mode the shared table may never have been filled, so it is built lazily on
        // the first use in the editor.
        if (!Application.isPlaying && AgePrimitiveLabel.SpecialCharacters.Count == 0)
            AgeManager.Instance.CreateSpecialCharactersDictionary();

        TextWithSpecialChars.Length = 0;
        for (int i = 0; i < translatedText.Length; ++i)
        {
            if (translatedText[i] != '[')
            {
                TextWithSpecialChars.Append(translatedText[i]);
                continue;
            }

            int j = i + 1;
            // Finds the first ']' after the '['. Tags therefore cannot contain ']' and are not
            // nested.
            for (; j < translatedText.Length && translatedText[j] != ']'; ++j) { }
            if (j >= translatedText.Length || translatedText[j] != ']')
            {
                TextWithSpecialChars.Append(translatedText[i]);
                continue;
            }

            int length = j - i + 1;

            string tag = translatedText.Substring(i, length).ToUpper();
            string specialCharacter;
            if (AgePrimitiveLabel.SpecialCharacters.TryGetValue(tag, out specialCharacter))
            {
                TextWithSpecialChars.Append(specialCharacter);
                // Jumps past the whole tag. The loop's ++i then lands on the character after ']'.
                i += length - 1;
            }
            else
            {
                TextWithSpecialChars.Append(translatedText[i]);
            }
        }
        translatedText = TextWithSpecialChars.ToString();
    }

    /// <summary>
    /// Only text starting with '%' goes through the localizer, and only when one exists and
    /// auto-localization is not disabled. All other text is used verbatim. Tag substitution runs in
    /// both cases.
    /// </summary>
    private void ComputeText_LocalizeTextIfNecessary()
    {
        bool isLocalized = false;

        if (!string.IsNullOrEmpty(text))
        {
            if (text[0] == '%' && AgeLocalizer.Instance != null)
            {
                isLocalized = true;
            }
        }

        if (!disableAutoLocalize && isLocalized && AgeLocalizer.Instance != null)
            AgeLocalizer.Instance.LocalizeString(text, out translatedText, gameObject);
        else
            translatedText = text;

        ReplaceSpecialCharsInTranslation();
    }

    private void ComputeText_AutoTruncateIfNecessary()
    {
        if (AutoTruncate)
        {
            string r;
            // The truncated result replaces translatedText, so all later steps, including line
            // breaking, work on the shortened string.
            AgeUtils.TruncateString(translatedText, this, out r, '.');

            translatedText = r;
        }
    }

    /// <summary>
    /// Fills CleanLine with either the raw or the cleaned text. translatedText itself is left
    /// unchanged, and the buffer length is consumed by ComputeText_DirtyMeshIfNecessary.
    /// </summary>
    private void ComputeText_FormatSymbolsIfNecessary()
    {
        if (DontFormatSymbols)
        {
            CleanLine.Length = 0;
            CleanLine.Append(translatedText);
        }
        else
        {
            AgeUtils.CleanLine(translatedText, ref CleanLine);
        }
    }

    private void ComputeText_DirtyMeshIfNecessary()
    {
        // capacity keeps the largest CleanLine length seen and never shrinks.
        if (CleanLine.Length > capacity)
        {
            capacity = CleanLine.Length;
        }
    }

    /// <summary>
    /// Splits on '\n' or '\r'. A break character directly after another one is skipped, so "\r\n"
    /// and "\n\n" each make a single break. Example: "A\n\n\nB" yields "A", "", "B". The last
    /// segment is always added, so there is at least one line.
    /// </summary>
    private void ComputeText_BreakIntoTextLines()
    {
        textLines.Clear();
        int fromIndex = 0;
        int currentIndex = 0;
        bool lastWasEOL = false;

        while (currentIndex < translatedText.Length)
        {
            char c = translatedText[currentIndex];
            if (!lastWasEOL)
            {
                // '\r' and '\n'.
                if (c == '\n' || c == '\r')
                {
                    // With caps forced, each line is raised here so that later width measurements
                    // (made with caps off) see the final glyphs.
                    if (!ForceCaps)
                    {
                        textLines.Add(translatedText.Substring(fromIndex, currentIndex - fromIndex));
                    }
                    else
                    {
                        textLines.Add(RaiseCaps(translatedText.Substring(fromIndex, currentIndex - fromIndex)));
                    }
                    fromIndex = currentIndex + 1;
                    lastWasEOL = true;
                }
                else
                {
                    lastWasEOL = false;
                }
            }
            else
            {
                // A paragraph starting by any number of '\n' can be considered as empty. So don't take this indicates into account.
                if (c == '\n' || c == '\r')
                {
                    // The skipped break character is consumed by moving the line start past it.
                    fromIndex++;
                }

                lastWasEOL = false;
            }

            currentIndex++;
        }
        if (!ForceCaps)
        {
            textLines.Add(translatedText.Substring(fromIndex, currentIndex - fromIndex));
        }
        else
        {
            textLines.Add(RaiseCaps(translatedText.Substring(fromIndex, currentIndex - fromIndex)));
        }

        // Rebuilt to match textLines. Every line except the first started after an explicit break,
        // so every line after the first is marked as a paragraph.
        newLineIsParagraph.Clear();
        int newLineIndicatorsCount = textLines.Count;
        if (newLineIndicatorsCount > 0)
        {
            newLineIsParagraph.Add(false);
            for (int lineIndex = 1; lineIndex < newLineIndicatorsCount; ++lineIndex)
            {
                newLineIsParagraph.Add(true);
            }
        }
    }

    private void ComputeText_ApplyWordWrapIfNecessary()
    {
        if (WordWrap)
        {
            // Lines inserted by a split are visited in later iterations, so a long line is wrapped
            // repeatedly until each piece fits. The 1000 limit bounds the loop.
            for (int lineIndex = 0; lineIndex < textLines.Count && lineIndex < 1000; ++lineIndex)
            {
                // 2. Cleaned version of the line
                if (DontFormatSymbols)
                {
                    CleanLine.Length = 0;
                    CleanLine.Append(textLines[lineIndex]);
                }
                else
                {
                    AgeUtils.CleanLine(textLines[lineIndex], ref CleanLine);
                }

                // 3 if the right part is longer that the width of the component, let's have a look. Otherwise, do nothing.
                float width = AgeTransform.Width;
                // The whole cleaned line is measured first. Only lines wider than the transform
                // are scanned character by character.
                float lineWidth = Font.ComputeTextWidth(CleanLine.ToString(), UsedSize, false, false);
                if (lineWidth > width)
                {
                    // 4. Search for last space char index before making the line longer than the component. Update offset at the same time.

                    int lastWordIndex = 0;
                    int validCharIndex = -1;
                    bool needToAddDash = false;
                    lineWidth = 0;

                    // Grows the prefix one character at a time until it reaches the width,
                    // remembering the last space or dash seen. Example: in "one two three", if the
                    // prefix first reaches the width inside "three", the space at index 7 is kept
                    // and the split gives "one two" and "three".
                    while (lineWidth < width && lastWordIndex < textLines[lineIndex].Length)
                    {
                        // A '#' starts an 8-character color tag that has no width, so it is
                        // skipped as a block.
                        if (textLines[lineIndex][lastWordIndex] == '#')
                        {
                            lastWordIndex += 8;
                            continue;
                        }

                        subString = textLines[lineIndex].Substring(0, lastWordIndex + 1);

                        if (textLines[lineIndex][lastWordIndex] == ' ')
                        {
                            validCharIndex = lastWordIndex;
                            needToAddDash = false;
                        }
                        else if (textLines[lineIndex][lastWordIndex] == '-')
                        {
                            validCharIndex = lastWordIndex;
                            needToAddDash = true;
                        }

                        if (DontFormatSymbols)
                        {
                            CleanLine.Length = 0;
                            CleanLine.Append(subString);
                        }
                        else
                        {
                            AgeUtils.CleanLine(subString, ref CleanLine);
                        }
                        lineWidth = Font.ComputeTextWidth(CleanLine.ToString(), UsedSize, false, false);

                        lastWordIndex++;
                    }

                    if (validCharIndex != -1)
                    {
                        // A space break drops the space. A dash break keeps the dash at the end of
                        // the first line.
                        subString = textLines[lineIndex].Substring(0, needToAddDash ? validCharIndex + 1 : validCharIndex);
                        remainingString = textLines[lineIndex].Substring(validCharIndex + 1);

                        textLines[lineIndex] = subString;

                        // The continuation is flagged false so it does not receive paragraph
                        // spacing.
                        if (lineIndex == textLines.Count - 1)
                        {
                            textLines.Add(remainingString);
                            newLineIsParagraph.Add(false);
                        }
                        else
                        {
                            textLines.Insert(lineIndex + 1, remainingString);
                            newLineIsParagraph.Insert(lineIndex + 1, false);
                        }
                    }
                    else if (textLines[lineIndex].Length > 0)
                    {
                        // If no space or dash has been found => Break anywhere, but make it clean.
                        int i = 0;
                        lineWidth = 0;
                        // Fallback for a single long word. When the loop stops, i is one past the
                        // first prefix that reached the width.
                        while (lineWidth < width && i < textLines[lineIndex].Length - 1)
                        {
                            if (textLines[lineIndex][i] == '#')
                            {
                                i += 8;
                                continue;
                            }

                            subString = textLines[lineIndex].Substring(0, i + 1);

                            if (DontFormatSymbols)
                            {
                                CleanLine.Length = 0;
                                CleanLine.Append(subString);
                            }
                            else
                            {
                                AgeUtils.CleanLine(subString, ref CleanLine);
                            }
                            lineWidth = Font.ComputeTextWidth(CleanLine.ToString(), UsedSize, false, false);

                            i++;
                        }
                        if (i > 0 && i < textLines[lineIndex].Length)
                        {
                            // Breaks before the character that overflowed, but keeps at least one
                            // character per line so every split makes progress. Example: if the
                            // prefix up to index 5 first reaches the width, i is 6 and the line
                            // splits at 5.
                            int breakIndex = Mathf.Max(1, i - 1);
                            subString = textLines[lineIndex].Substring(0, breakIndex);
                            remainingString = textLines[lineIndex].Substring(breakIndex);
                            textLines[lineIndex] = subString;

                            if (lineIndex == textLines.Count - 1)
                            {
                                textLines.Add(remainingString);
                                newLineIsParagraph.Add(false);
                            }
                            else
                            {
                                textLines.Insert(lineIndex + 1, remainingString);
                                newLineIsParagraph.Insert(lineIndex + 1, false);
                            }
                        }
                    }
                }
            }
        }
    }

    private void ComputeText_ApplyMaxLinesIfNecessary()
    {
        // Keeps the first MaxDisplayedLines lines. The paragraph flags are trimmed to the same
        // count so the lists stay parallel.
        if (MaxDisplayedLines > 0 && textLines.Count > MaxDisplayedLines)
        {
            TruncatedLines = true;

            textLines.RemoveRange(MaxDisplayedLines, textLines.Count - MaxDisplayedLines);
            if (newLineIsParagraph.Count > MaxDisplayedLines)
                newLineIsParagraph.RemoveRange(MaxDisplayedLines, newLineIsParagraph.Count - MaxDisplayedLines);
        }
    }

    private void ComputeText_AdjustWidthIfNecessary()
    {
        // Width follows content only when lines are not wrapped to the width.
        if (!WordWrap && AdjustWidthToContent)
        {
            FitToTextWidth();
        }
    }

    private void ComputeText_AdjustHeightIfNecessary()
    {
        // Skipped when the transform is anchored at both top and bottom, since its height then
        // comes from the anchors.
        if (AdjustHeightToContent && (!AgeTransform.AttachTop || !AgeTransform.AttachBottom))
        {
            if (string.IsNullOrEmpty(translatedText))
            {
                AgeTransform.Height = 0f;
                return;
            }

            // Height is lines × line height + the font descender + (lines − 1) × LineSpacing +
            // paragraphs × NewParagraphSpacing. Example: "A\nB\nC" with line height 20,
            // LineSpacing 2 and paragraph spacing 5 gives 60 + descender + 4 + 10.
            float lineHeight = Font.LineHeight(UsedSize);
            float h = textLines.Count * lineHeight;
            h += Font.DescenderFromFont(UsedSize);
            float c = textLines.Count;
            if (c > 0 && LineSpacing > 0)
            {
                h += (c - 1) * LineSpacing;
            }
            if (NewParagraphSpacing > 0)
            {
                h += ComputeNumNewParagraphsFloat() * NewParagraphSpacing;
            }

            // Assigned only on change, to avoid touching the transform when nothing moved.
            if (h != AgeTransform.Height)
            {
                AgeTransform.Height = h;
            }
        }
    }

    /// <summary>
    /// Counts how many lines start a new paragraph.
    /// </summary>
    private float ComputeNumNewParagraphsFloat()
    {
        // Returns a float so it can be multiplied directly with the spacing values in the height
        // and alignment formulas.
        int c = newLineIsParagraph.Count;
        float d = 0f;

        // Compute how many paragraphs are separating lines
        for (int lineIndex = 0; lineIndex < c; ++lineIndex)
        {
            if (newLineIsParagraph[lineIndex])
                ++d;
        }

        return d;
    }

    private void RegisterQuads()
    {
        // Reserves one quad per glyph that the font can render, before the quads are filled.
        ExtendQuadIdCacheIfNecessary(GetNumberOfChar());
    }

    private void ExtendQuadIdCacheIfNecessary(int numberOfQuads)
    {
        // The cache only grows. A smaller count leaves the extra ids reserved.
        if (quadIdCache.Count >= numberOfQuads)
            return;

        int numberOfNewCaches = numberOfQuads - quadIdCache.Count;

        // Capacity is set first so the following Adds do not reallocate.
        quadIdCache.Capacity = numberOfQuads;
        for (int i = 0; i < numberOfNewCaches; ++i)
        {
            AgeRenderDataId quadId = AgeRenderManager.RenderData.ReserveQuad();
            // A failed reservation is logged but still stored. The quad builders re-reserve any id
            // that is not valid before using it.
            if (!quadId.IsValid)
                Age.LogError("Couldn't reserve quad");
            quadIdCache.Add(quadId);
        }
    }

    /// <summary>
    /// Counts renderable glyphs using the same walk as the quad builders. It skips 8-character
    /// color tags of the form '#xxxxxx#' and counts only characters for which GetCharInfo returns
    /// true.
    /// </summary>
    private int GetNumberOfChar()
    {
        int numberOfChar = 0;
        if (!string.IsNullOrEmpty(TranslatedText))
        {
            Vector2 charOffset, charSize;
            Rect texCoordRect;
            float advance;

            for (int lineIndex = 0; lineIndex < TextLines.Count; ++lineIndex)
            {
                if (lineIndex > TextLines.Count)
                {
                    Age.LogWarning("Invalid line number {0}", lineIndex);
                    continue;
                }

                if (DontFormatSymbols)
                {
                    CleanLine.Length = 0;
                    CleanLine.Append(TranslatedText);
                }
                else
                {
                    AgeUtils.CleanLine(TextLines[lineIndex], ref CleanLine);
                }

                for (int charIndex = 0; charIndex < TextLines[lineIndex].Length; ++charIndex)
                {
                    char c = TextLines[lineIndex][charIndex];

                    if (!DontFormatSymbols)
                    {
                        // A tag is recognized by a '#' at the current index and another '#' seven
                        // characters later. The while loop skips consecutive tags.
                        while (c == '#' && charIndex < TextLines[lineIndex].Length - 8 + 1 && TextLines[lineIndex][charIndex + 8 - 1] == '#')
                        {
                            colorFormat.Length = 0;
                            colorFormat.Append(TextLines[lineIndex], charIndex, 8);
                            charIndex += 8;
                        }
                    }

                    // A tag at the very end of a line leaves no character to count.
                    if (charIndex >= TextLines[lineIndex].Length)
                        continue;

                    // The following character, or '\0' at the end of the line, is passed to
                    // GetCharInfo along with c.
                    char nextChar = charIndex + 1 < TextLines[lineIndex].Length ? TextLines[lineIndex][charIndex + 1] : '\0';

                    bool hasInfo = Font.GetCharInfo(c, nextChar, UsedSize, out charSize, out charOffset, out texCoordRect, out advance);

                    if (hasInfo)
                    {
                        numberOfChar++;
                    }
                }
            }
        }

        return numberOfChar;
    }

    private void UpdateQuadInfos()
    {
        // In optimized mode the matrix is refreshed every time but glyphs are rebuilt only when
        // the structure is dirty. In brute-force mode quads carry absolute positions and are
        // always rebuilt.
        if (AgeOptions.UseOptimizedLabels)
        {
            // Always recompute offset :
            // There is no visible way to detect we have to an important change to the position of anchors of the AgeAbstract
            UpdateOffsetMatrix();

            // After having computed offsets
            if (DirtyStructure)
            {
                UpdateTextQuadInfos();
            }
        }
        else
        {
            UpdateTextQuadInfos_BruteForce();
        }
    }

    /// <summary>
    /// Computes the label's text origin in world coordinates and stores it in the matrix
    /// translation. Quads built by UpdateTextQuadInfos are relative to this point.
    /// </summary>
    private void UpdateOffsetMatrix()
    {
        if (string.IsNullOrEmpty(TranslatedText))
        {
            return;
        }

        UpdatePositionAndSizeIfNeeded();

        Rect rect = new Rect(LastGlobalPosition.x, LastGlobalPosition.y, LastSize.x, LastSize.y);

        float deltaX = rect.x; // Common delta for all lines.
        float deltaY = rect.y;


        float numLinesFloat = TextLines.Count;

        // The distance lineSpacing represent the space between two lines.
        float lineSpacing = LineSpacing;

        // Large dimensions
        float ascenderFromFont;
        float capHeight;
        float lineHeightDefault;
        float descenderFromFont;
        float fUnderlineOffset;
        Font.GlobalMetrics(UsedSize, out ascenderFromFont, out capHeight, out lineHeightDefault, out descenderFromFont, out fUnderlineOffset);

        // For bottom anchors, the text block's height is subtracted from the rect height. Example:
        // rect.y 100, height 80, 2 lines of 20, spacing 4 gives 100 + 80 − 40 − 4 = 136 before the
        // ascender is added.
        if (Alignement == AgeTextAnchor.LowerLeft || Alignement == AgeTextAnchor.LowerCenter || Alignement == AgeTextAnchor.LowerRight)
        {
            // We have num lines, each perceived to be lineHeightDefault large.
            // But those lines do not begin at the bottom, and are actually separatedd by the value of "distanceBetweenTwoLines".
            // Also, we need to add position, which begins at the top of the anchor.
            deltaY += rect.height - numLinesFloat * lineHeightDefault - (numLinesFloat - 1) * lineSpacing;
        }
        else if (Alignement == AgeTextAnchor.MiddleLeft || Alignement == AgeTextAnchor.MiddleCenter || Alignement == AgeTextAnchor.MiddleRight)
        {
            // Centers the block. Same example: 100 + 40 − 20 − 2 = 118.
            deltaY += rect.height * 0.5f - (numLinesFloat) * lineHeightDefault * 0.5f - (numLinesFloat - 1) * lineSpacing * 0.5f;
        }
        else if (Alignement == AgeTextAnchor.AscendMiddleLeft || Alignement == AgeTextAnchor.AscendMiddleCenter || Alignement == AgeTextAnchor.AscendMiddleRight)
        {
            // Centers on the ascender of the first line plus the remaining lines, rather than on
            // full line heights.
            deltaY += rect.height * 0.5f - (ascenderFromFont + 1) * 0.5f - (numLinesFloat - 1) * lineHeightDefault * 0.5f - (numLinesFloat - 1) * lineSpacing * 0.5f;
        }

        // Upper anchors get no branch above, so their origin is rect.y plus the ascender. The
        // ascender shift applies to every anchor.
        deltaY += ascenderFromFont;

        if (AgeTransform.PixelPerfect)
        {
            deltaY = Mathf.Round(deltaY);
        }

        // For right anchors the origin is the rect's right edge. UpdateTextQuadInfos then shifts
        // each line left by its full width, or by half its width for center anchors.
        if (Alignement == AgeTextAnchor.LowerRight || Alignement == AgeTextAnchor.MiddleRight || Alignement == AgeTextAnchor.AscendMiddleRight || Alignement == AgeTextAnchor.UpperRight)
        {
            deltaX += rect.width;
        }
        else if (Alignement == AgeTextAnchor.LowerCenter || Alignement == AgeTextAnchor.MiddleCenter || Alignement == AgeTextAnchor.AscendMiddleCenter || Alignement == AgeTextAnchor.UpperCenter)
        {
            deltaX += rect.width * 0.5f;
        }

        if (AgeTransform.PixelPerfect)
        {
            deltaX = Mathf.Floor(deltaX);
        }

        offsetMatrix.m03 = deltaX;
        offsetMatrix.m13 = deltaY;
        // The matrix carries z as well, so the quads themselves are placed at
        // LastGlobalPosition.z.
        offsetMatrix.m23 = LastGlobalPosition.z;
    }

    /// <summary>
    /// Writes glyph quads in coordinates local to offsetMatrix, so deltaY starts at 0 and deltaX
    /// starts from the alignment origin. Color tags switch glyph colors, the reveal effect hides or
    /// fades characters, and the number of quads written becomes quadToRender.
    /// </summary>
    private void UpdateTextQuadInfos()
    {
        quadInfo.Color = Color.white;
        quadInfo.MaterialId = materialId;
        quadInfo.TextureId = textureId;
        quadInfo.FlipMode = AgeQuadInfo.QuadFlipMode.None;
        quadInfo.UVMode = AgeQuadInfo.QuadUVMode.Glyph;
        if (Font != null && Font.DistanceField)
        {
            quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.GlyphDistanceField;
        }
        else
        {
            quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.None;
        }

        // Tag state lives outside the line loop, so a color set by a tag carries into the
        // following lines until a revert tag appears.
        Color refColor = TintColor;

        bool useOverridenColor = false;
        int numQuad = 0;
        if (!string.IsNullOrEmpty(TranslatedText))
        {
            float deltaY = 0f;
            Vector2 charSize, charOffset;
            Rect texCoordRect;
            float advance;

            for (int lineIndex = 0, lineCount = TextLines.Count; lineIndex < lineCount; ++lineIndex)
            {
                // Paragraph spacing is added before the line, so a paragraph line begins lower.
                if (newLineIsParagraph[lineIndex])
                {
                    deltaY += NewParagraphSpacing;
                }

                float deltaX = 0f;

                if (lineIndex > TextLines.Count)
                {
                    Age.LogWarning("Invalid line number {0}", lineIndex);
                    continue;
                }

                if (DontFormatSymbols)
                {
                    CleanLine.Length = 0;
                    CleanLine.Append(TextLines[lineIndex]);
                }
                else
                {
                    AgeUtils.CleanLine(TextLines[lineIndex], ref CleanLine);
                }

                // Alignment uses the cleaned line width, so color tags do not shift the line.
                float lineWidthX = Font.ComputeTextWidth(CleanLine, UsedSize, false);

                if (Alignement == AgeTextAnchor.LowerRight || Alignement == AgeTextAnchor.MiddleRight || Alignement == AgeTextAnchor.AscendMiddleRight || Alignement == AgeTextAnchor.UpperRight)
                {
                    deltaX -= (lineWidthX);
                }
                else if (Alignement == AgeTextAnchor.LowerCenter || Alignement == AgeTextAnchor.MiddleCenter || Alignement == AgeTextAnchor.AscendMiddleCenter || Alignement == AgeTextAnchor.UpperCenter)
                {
                    deltaX -= (lineWidthX) * 0.5f;
                }

                if (AgeTransform.PixelPerfect)
                {
                    deltaX = Mathf.Round(deltaX);
                }

                for (int charIndex = 0; charIndex < TextLines[lineIndex].Length; ++charIndex)
                {
                    char c = TextLines[lineIndex][charIndex];

                    if (!DontFormatSymbols)
                    {
                        // After each tag, c moves to the character following it. A revert tag or
                        // an unparsable one returns to TintColor, while a parsed color overrides
                        // it.
                        while (c == '#' && charIndex < TextLines[lineIndex].Length - 8 + 1 && TextLines[lineIndex][charIndex + 8 - 1] == '#')
                        {
                            colorFormat.Length = 0;
                            colorFormat.Append(TextLines[lineIndex], charIndex, 8);
                            charIndex += 8;

                            if (charIndex < TextLines[lineIndex].Length)
                            {
                                c = TextLines[lineIndex][charIndex];
                            }

                            if (AgeUtils.IsColorFormatRevert(colorFormat))
                            {
                                useOverridenColor = false;
                            }
                            else if (AgeUtils.HexaKeyToColor(colorFormat, out refColor))
                            {
                                useOverridenColor = true;
                            }
                            else
                            {
                                useOverridenColor = false;
                            }
                        }
                    }

                    // Reached when a tag closed the line, leaving nothing to draw.
                    if (charIndex >= TextLines[lineIndex].Length)
                        continue;

                    char nextChar = charIndex + 1 < TextLines[lineIndex].Length ? TextLines[lineIndex][charIndex + 1] : '\0';

                    bool hasInfo = Font.GetCharInfo(c, nextChar, UsedSize, out charSize, out charOffset, out texCoordRect, out advance);

                    if (hasInfo)
                    {
                        float charStartTexCoordX = texCoordRect.xMin;
                        float charStopTexCoordX = texCoordRect.xMax;
                        float charStopTexCoordY = texCoordRect.yMax; // Inverted in OpenGL.
                        float charStartTexCoordY = texCoordRect.yMin; // Inverted in OpenGL.

                        float charOffsetX = charOffset.x;
                        float charOffsetY = charOffset.y;

                        float charWith = charSize.x;
                        float charHeight = charSize.y;

                        // Despite its name, this is the glyph's left edge: pen position plus the
                        // glyph's horizontal offset.
                        float charEndOffsetX = deltaX + charOffsetX;
                        float charStopOffsetX = deltaX + charOffsetX + charWith;

                        float charStopOffsetY = deltaY + charOffsetY + charHeight;
                        float charStartOffsetY = deltaY + charOffsetY;

                        Color currentColor;
                        if (useOverridenColor)
                        {
                            currentColor = refColor;
                        }
                        else
                        {
                            currentColor = TintColor;
                        }

                        // Reveal example: CurrentCharInLine 10 and NumFadedChars 4 on the current
                        // line. Characters 10 and later are clear; characters 7, 8, 9 get alpha
                        // 0.75, 0.5, 0.25; earlier ones stay opaque. Indices count tag characters
                        // too.
                        if (CurrentLine >= 0 && CurrentCharInLine >= 0)
                        {
                            if (lineIndex > CurrentLine)
                            {
                                currentColor = Color.clear;
                            }
                            else if (lineIndex == CurrentLine)
                            {
                                if (charIndex >= CurrentCharInLine)
                                {
                                    currentColor = Color.clear;
                                }
                                else if (charIndex > CurrentCharInLine - NumFadedChars && CurrentCharInLine - NumFadedChars >= 0f)
                                {
                                    currentColor.a = (1f / NumFadedChars) * (CurrentCharInLine - charIndex);
                                }
                            }
                        }

                        {
                            // Grows the id cache on demand, so the build also works when
                            // RegisterQuads was not called.
                            ExtendQuadIdCacheIfNecessary(numQuad + 1);

                            // Quads are placed one unit below the computed glyph top.
                            quadInfo.Position = new Vector3(charEndOffsetX, charStartOffsetY + 1, LastGlobalPosition.z);
                            quadInfo.Size = new Vector2(charStopOffsetX - charEndOffsetX, charStopOffsetY - charStartOffsetY);
                            quadInfo.SetUVModeGlyph(new Vector4(charStartTexCoordX, charStartTexCoordY, charStopTexCoordX - charStartTexCoordX, charStopTexCoordY - charStartTexCoordY));
                            quadInfo.Color = currentColor;
                            AgeRenderData renderData = AgeRenderManager.RenderData;
                            
                            // Just in case ReserveQuad hasn't been called before
                            if (!quadIdCache[numQuad].IsValid)
                            {
                                quadIdCache[numQuad] = renderData.ReserveQuad();
                                Age.Assert(quadIdCache[numQuad].IsValid);
                            }

                            renderData.SetQuadInfo(quadIdCache[numQuad], quadInfo);

                            ++numQuad;
                        }

                        // The pen advances only for glyphs the font knows. Characters without info
                        // add no width.
                        deltaX = deltaX + advance;
                    }
                }
                // Line step uses Font.LineHeight plus LineSpacing. Paragraph spacing is added at
                // the top of the next iteration.
                deltaY += Font.LineHeight(UsedSize) + LineSpacing;
            }
        }
        // Ids beyond this count stay reserved but are not drawn by DrawGUI.
        quadToRender = numQuad;

        // Both flags are cleared here, so UpdateQuadInfos skips rebuilding until something marks
        // the label dirty again.
        ResetDirtyStructure();
        ResetDirtyRenderData();
    }

    /// <summary>
    /// Writes glyph quads in absolute coordinates from the transform's last global position.
    /// Alignment offsets are kept relative to rect in cachedDeltaY and cachedDeltaX, so moving the
    /// label reuses them. ComputeText and a resize clear the cache.
    /// </summary>
    private void UpdateTextQuadInfos_BruteForce()
    {
        quadInfo.Color = Color.white;
        quadInfo.MaterialId = materialId;
        quadInfo.TextureId = textureId;
        quadInfo.FlipMode = AgeQuadInfo.QuadFlipMode.None;
        quadInfo.UVMode = AgeQuadInfo.QuadUVMode.Glyph;
        if (Font != null && Font.DistanceField)
        {
            quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.GlyphDistanceField;
        }
        else
        {
            // Brute-force quads use the Glyph rendering mode for regular fonts, where the
            // optimized path uses None.
            quadInfo.StandardRenderingMode = AgeQuadInfo.QuadStandardRenderingMode.Glyph;
        }

        UpdatePositionAndSizeIfNeeded();

        Rect rect = new Rect(LastGlobalPosition.x, LastGlobalPosition.y, LastSize.x, LastSize.y);

        Color refColor = TintColor;

        bool useOverridenColor = false;
        int numQuad = 0;
        if (!string.IsNullOrEmpty(TranslatedText))
        {
            float numLinesFloat = TextLines.Count;

            // The distance lineSpacing represent the space between two lines.
            float lineSpacingCurrentFont = LineSpacing;

            // Unlike UpdateOffsetMatrix, this alignment also counts paragraph spacing in the text
            // block's height.
            float numNewParagraphs = ComputeNumNewParagraphsFloat();

            float newParagraphSpacingCurrentFont = NewParagraphSpacing;

            float deltaY = rect.y;
            float relativeDeltaY = 0f;

            // Large dimensions
            float ascenderFromFont;
            float capHeight;
            float lineHeightDefault;
            float descenderFromFont;
            float fUnderlineOffset;
            Font.GlobalMetrics(UsedSize, out ascenderFromFont, out capHeight, out lineHeightDefault, out descenderFromFont, out fUnderlineOffset);

            // Update cache if necessary.
            if (!cachedCoordinates)
            {
                // Example for a middle anchor: height 80, 2 lines of 20, spacing 4, one paragraph
                // with spacing 6 gives 40 − 20 − 2 − 3 = 15 before the ascender is added.
                if (Alignement == AgeTextAnchor.LowerLeft || Alignement == AgeTextAnchor.LowerCenter || Alignement == AgeTextAnchor.LowerRight)
                {
                    // We have num lines, each perceived to be lineHeightDefault large.
                    // But those lines do not begin at the bottom, and are actually separatedd by the value of "distanceBetweenTwoLines".
                    // Also, we need to add position, which begins at the top of the anchor.
                    relativeDeltaY += rect.height - (numLinesFloat) * lineHeightDefault - (numLinesFloat - 1) * lineSpacingCurrentFont - numNewParagraphs * newParagraphSpacingCurrentFont;
                }
                else if (Alignement == AgeTextAnchor.MiddleLeft || Alignement == AgeTextAnchor.MiddleCenter || Alignement == AgeTextAnchor.MiddleRight)
                {
                    relativeDeltaY += rect.height * 0.5f - (numLinesFloat) * lineHeightDefault * 0.5f - (numLinesFloat - 1) * lineSpacingCurrentFont * 0.5f - numNewParagraphs * newParagraphSpacingCurrentFont * 0.5f;
                }
                else if (Alignement == AgeTextAnchor.AscendMiddleLeft || Alignement == AgeTextAnchor.AscendMiddleCenter || Alignement == AgeTextAnchor.AscendMiddleRight)
                {
                    relativeDeltaY += rect.height * 0.5f - (ascenderFromFont + 1) * 0.5f - (numLinesFloat - 1) * lineHeightDefault * 0.5f - (numLinesFloat - 1) * lineSpacingCurrentFont * 0.5f - numNewParagraphs * newParagraphSpacingCurrentFont * 0.5f;
                }

                // Upper anchors are shifted by the descender metric minus 1. Every other anchor is
                // shifted by the ascender.
                if (Alignement == AgeTextAnchor.UpperLeft || Alignement == AgeTextAnchor.UpperCenter || Alignement == AgeTextAnchor.UpperRight)
                {
                    // ascenderFromFont is not a big enough value to cover symbols that are going over the top of an average letter (eg. 'Ï').
                    // So descenderFromFont is used to align things properly.
                    relativeDeltaY += descenderFromFont - 1;
                }
                else
                {
                    relativeDeltaY += ascenderFromFont;
                }

                if (AgeTransform.PixelPerfect)
                {
                    relativeDeltaY = Mathf.Round(relativeDeltaY);
                }

                // Memorize for caching.
                cachedDeltaY = relativeDeltaY;
            }
            else
            {
                // Reuses the offset computed on an earlier build. The absolute position is still
                // read fresh from rect.y.
                relativeDeltaY = cachedDeltaY;
            }

            // Apply y
            deltaY += relativeDeltaY;

            // Clear
            if (!cachedCoordinates)
            {
                // Offsets from the previous layout are dropped, so line indices line up with the
                // new lines again.
                cachedDeltaX.Clear();
            }

            Vector2 charSize, charOffset;
            Rect texCoordRect;
            float advance;

            for (int lineIndex = 0, lineCount = TextLines.Count; lineIndex < lineCount; ++lineIndex)
            {
                // If line is a new paragraph, add spacing.
                if (newLineIsParagraph[lineIndex])
                {
                    deltaY += NewParagraphSpacing;
                }

                if (lineIndex > TextLines.Count)
                {
                    Age.LogWarning("Invalid line number {0}", lineIndex);
                    continue;
                }

                // Compute line width to center/right align quads per lines.
                if (DontFormatSymbols)
                {
                    CleanLine.Length = 0;
                    CleanLine.Append(TextLines[lineIndex]);
                }
                else
                {
                    AgeUtils.CleanLine(TextLines[lineIndex], ref CleanLine);
                }
                float lineWidthX = Font.ComputeTextWidth(CleanLine, UsedSize, false);

                // Common delta for all quads in a line.
                float deltaX = rect.x;
                float relativeDeltaX = 0f;

                // Computes an offset when the cache is invalid or has no entry for this line.
                // Otherwise the stored offset for the line is reused.
                if (!cachedCoordinates || lineIndex > cachedDeltaX.Count)
                {
                    if (Alignement == AgeTextAnchor.LowerRight || Alignement == AgeTextAnchor.MiddleRight || Alignement == AgeTextAnchor.AscendMiddleRight || Alignement == AgeTextAnchor.UpperRight)
                    {
                        // Right anchors leave the remaining width on the left. Example: rect width
                        // 200 and line width 150 give 50; center anchors give 25.
                        relativeDeltaX += (rect.width - lineWidthX);
                    }
                    else if (Alignement == AgeTextAnchor.LowerCenter || Alignement == AgeTextAnchor.MiddleCenter || Alignement == AgeTextAnchor.AscendMiddleCenter || Alignement == AgeTextAnchor.UpperCenter)
                    {
                        relativeDeltaX += (rect.width - lineWidthX) * 0.5f;
                    }

                    if (AgeTransform.PixelPerfect)
                    {
                        relativeDeltaX = Mathf.Round(relativeDeltaX);
                    }

                    // Memorize for caching.
                    cachedDeltaX.Add(relativeDeltaX);
                }
                else
                {
                    relativeDeltaX = cachedDeltaX[lineIndex];
                }

                // Apply x
                deltaX += relativeDeltaX;

                for (int charIndex = 0; charIndex < TextLines[lineIndex].Length; ++charIndex)
                {
                    char c = TextLines[lineIndex][charIndex];

                    if (!DontFormatSymbols)
                    {
                        // Same tag handling as the optimized builder: the color state carries
                        // across lines until a revert tag or an unparsable tag appears.
                        while (c == '#' && charIndex < TextLines[lineIndex].Length - 8 + 1 && TextLines[lineIndex][charIndex + 8 - 1] == '#')
                        {
                            colorFormat.Length = 0;
                            colorFormat.Append(TextLines[lineIndex], charIndex, 8);
                            charIndex += 8;

                            if (charIndex < TextLines[lineIndex].Length)
                            {
                                c = TextLines[lineIndex][charIndex];
                            }

                            if (AgeUtils.IsColorFormatRevert(colorFormat))
                            {
                                useOverridenColor = false;
                            }
                            else if (AgeUtils.HexaKeyToColor(colorFormat, out refColor))
                            {
                                useOverridenColor = true;
                            }
                            else
                            {
                                useOverridenColor = false;
                            }
                        }
                    }

                    if (charIndex >= TextLines[lineIndex].Length)
                        continue;

                    char nextChar = charIndex + 1 < TextLines[lineIndex].Length ? TextLines[lineIndex][charIndex + 1] : '\0';
                    
                    bool hasInfo = Font.GetCharInfo(c, nextChar, UsedSize, out charSize, out charOffset, out texCoordRect, out advance);

                    if (hasInfo)
                    {
                        float charStartTexCoordX = texCoordRect.xMin;
                        float charStopTexCoordX = texCoordRect.xMax;
                        float charStopTexCoordY = texCoordRect.yMax; // Inverted in OpenGL.
                        float charStartTexCoordY = texCoordRect.yMin; // Inverted in OpenGL.

                        float charOffsetX = charOffset.x;
                        float charOffsetY = charOffset.y;

                        float charWith = charSize.x;
                        float charHeight = charSize.y;

                        float charEndOffsetX = deltaX + charOffsetX;
                        float charStopOffsetX = deltaX + charOffsetX + charWith;

                        float charStopOffsetY = deltaY + charOffsetY + charHeight;
                        float charStartOffsetY = deltaY + charOffsetY;

                        Color currentColor;
                        if (useOverridenColor)
                        {
                            currentColor = refColor;
                        }
                        else
                        {
                            currentColor = TintColor;
                        }

                        // Same reveal rule as UpdateTextQuadInfos: later lines and characters at
                        // or past CurrentCharInLine are clear, and the last NumFadedChars before
                        // it fade.
                        if (CurrentLine >= 0 && CurrentCharInLine >= 0)
                        {
                            if (lineIndex > CurrentLine)
                            {
                                currentColor = Color.clear;
                            }
                            else if (lineIndex == CurrentLine)
                            {
                                if (charIndex >= CurrentCharInLine)
                                {
                                    currentColor = Color.clear;
                                }
                                else if (charIndex > CurrentCharInLine - NumFadedChars && CurrentCharInLine - NumFadedChars >= 0f)
                                {
                                    currentColor.a = (1f / NumFadedChars) * (CurrentCharInLine - charIndex);
                                }
                            }
                        }

                        {
                            ExtendQuadIdCacheIfNecessary(numQuad + 1);

                            // Position is absolute here, since no matrix context is pushed when
                            // optimized labels are off.
                            quadInfo.Position = new Vector3(charEndOffsetX, charStartOffsetY + 1, LastGlobalPosition.z);
                            quadInfo.Size = new Vector2(charStopOffsetX - charEndOffsetX, charStopOffsetY - charStartOffsetY);
                            quadInfo.SetUVModeGlyph(new Vector4(charStartTexCoordX, charStartTexCoordY, charStopTexCoordX - charStartTexCoordX, charStopTexCoordY - charStartTexCoordY));
                            quadInfo.Color = currentColor;

                            AgeRenderData renderData = AgeRenderManager.RenderData;

                            // Just in case ReserveQuad hasn't been called before
                            if (!quadIdCache[numQuad].IsValid)
                            {
                                quadIdCache[numQuad] = renderData.ReserveQuad();
                                Age.Assert(quadIdCache[numQuad].IsValid);
                            }

                            renderData.SetQuadInfo(quadIdCache[numQuad], quadInfo);

                            ++numQuad;
                        }

                        deltaX = deltaX + advance;
                    }
                }
                // Line step uses lineHeightDefault from GlobalMetrics plus LineSpacing. Paragraph
                // spacing is added at the start of the next line.
                deltaY = deltaY + lineHeightDefault + lineSpacingCurrentFont;
            }
        }
        quadToRender = numQuad;

        ResetDirtyStructure();
        ResetDirtyRenderData();

        // Cache will no remain valid if we change anything.
        // Set to true after UpdateText complete.
        cachedCoordinates = true;
    }

    /// <summary>
    /// Scales the serialized spacings in place without rerunning layout. Example: scale 1.5 turns a
    /// spacing of 4 into 6. FixedSize transforms keep their values.
    /// </summary>
    private void OnApplyHighDefinition(float scale)
    {
        if (AgeTransform != null && !AgeTransform.FixedSize)
        {
            lineSpacing = Mathf.RoundToInt(scale * lineSpacing);
            newParagraphSpacing = Mathf.RoundToInt(scale * newParagraphSpacing);

            // Flags the texture so RegisterMainTexture registers the glyph atlas again.
            DirtyTexture = true;
        }
    }

    private void OnApplyText(string text)
    {
        // Goes through the Text setter, so a changed value reruns ComputeText.
        Text = text;
    }

    private void OnApplyTextHierarchical(string text)
    {
        // Same as OnApplyText: goes through the Text setter, so a changed value reruns
        // ComputeText.
        Text = text;
    }
}
