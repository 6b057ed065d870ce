using UnityEngine;

/// <summary>
/// This attribut must be placed on AgeLabelProperty field. Like :
/// [AgeLabelProperty("myFirstLabel")]
/// public AgeLabel firstLabel;
/// </summary>
public class AgeLabelPropertyAttribute : PropertyAttribute
{
    /// <summary>
    /// Font name given to the attribute; it is fixed at construction and only readable afterwards.
    /// </summary>
    private string fontName;

    /// <summary>
    /// init a new instance of AgeLabelPropertyAttribute. With a fontName; (public and readonly.)
    /// </summary>
    /// <param name="fontName"></param>
	public AgeLabelPropertyAttribute(string fontName)
    {
        this.fontName = fontName;
    }

    /// <summary>
    /// Get the font's name.
    /// </summary>
    public string FontName
    {
        get
        {
            return this.fontName;
        }
    }

}
