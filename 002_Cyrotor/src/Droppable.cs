using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Serialization;
using Cyrotor.IO;
using Cyrotor;

/// <summary>
/// Base for every item a Droplist can yield. Subclasses supply binary and element serialization and
/// the GUI text.
/// </summary>
public abstract class Droppable : IDroppable, IBinarySerializable, ISerializable
{
    /// <summary>
    /// Constructor. Initializes a new instance of the <see cref="Droppable"/> class.
    /// </summary>
    public Droppable()
    {
        // These mirror the DefaultValue attributes, which XmlSerializer does not apply on read.
        // Weight 1 gives equal odds, and MaxTurn 0 keeps the item eligible on every turn under
        // TurnProgression.
        this.CanHaveDuplicate = true;
        this.Weight = 1;
        this.MaxTurn = 0;
    }

    /// <summary>
    /// Accesses the <see cref="CanHaveDuplicate"/> value.
    /// </summary>
    [XmlAttribute("CanHaveDuplicate")]
    [DefaultValue(true)]
    public bool CanHaveDuplicate { get; set; }

    /// <summary>
    /// Accesses the <see cref="Weight"/> value.
    /// </summary>
    [XmlAttribute("Weight")]
    [DefaultValue(1)]
    public int Weight { get; set; }

    /// <summary>
    /// Accesses the <see cref="MaxTurn"/> value.
    /// </summary>
    [XmlAttribute("MaxTurn")]
    [DefaultValue(0)]
    public int MaxTurn { get; set; }

    /// <summary>
    /// Accesses the <see cref="GUISymbol"/> value.
    /// </summary>
    [XmlIgnore]
    public virtual string GUISymbol
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Accesses the <see cref="Category"/> property.
    /// </summary>
    [XmlIgnore]
    public virtual string Category
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Accesses the <see cref="CategoryIcon"/> property.
    /// </summary>
    public virtual Texture2D CategoryIcon
    {
        get
        {
            Gui.LogWarning("No MiniatureIcon defined for DroppableType {0}", this.GetType());
            // Returns null after a warning unless a subclass overrides it.
            return null;
        }
    }

    /// <summary>
    /// Accesses the <see cref="CategoryColor"/> property.
    /// </summary>
    public virtual Color CategoryColor
    {
        get
        {
            return Color.white;
        }
    }

    /// <summary>
    /// Accesses the <see cref="SubCategoryColor"/> property.
    /// </summary>
    public virtual Color SubCategoryColor
    {
        get
        {
            Gui.LogWarning("No SubCategoryColor defined for DroppableType {0}", this.GetType());
            return Color.grey;
        }
    }

    public virtual void PostDeserialization(StaticString parent)
    {
    }

    public virtual void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        // Clears all four fields so no tooltip data from an earlier item stays shown.
        tooltip.Class = string.Empty;
        tooltip.Content = string.Empty;
        tooltip.Target = null;
        tooltip.Context = null;
    }

    public virtual bool Equals(IDroppable other)
    {
        // Unless overridden, no droppable equals another, not even itself.
        return false;
    }

    public abstract void Deserialize(BinaryReader reader);

    public abstract void Serialize(BinaryWriter writer);

    public abstract string ToGuiString();

    public abstract void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider);

    public abstract void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider);
}
