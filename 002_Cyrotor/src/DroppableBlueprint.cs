using Cyrotor;
using Cyrotor.Unity.Framework;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Serialization;

public class DroppableBlueprint : DroppableReferenceTechnology
{
	private IConstructible constructible;

	/// <summary>
	/// Constructor. Initializes a new instance of the <see cref="DroppableBlueprint"/> class.
	/// </summary>
	public DroppableBlueprint() : base()
	{
		constructible = null;
	}

	/// <summary>
	/// Constructor. Initializes a new instance of the <see cref="DroppableBlueprint"/> class.
	/// </summary>
	public DroppableBlueprint(StaticString constructibleName) : this()
	{
		ConstructibleName = constructibleName;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		ConstructibleName = serializer.SerializeElement<string>("ConstructibleName", ConstructibleName);
	}

    /// <summary>
    /// Accesses the <see cref="Constructible"/> property.
    /// </summary>
    [XmlIgnore]
    public IConstructible Constructible
    {
        get
        {
            // The lookup runs on every read while a name is set and overwrites the cached value.
            // The setter only matters when the name is empty.
            if (string.IsNullOrEmpty(ConstructibleName) == false)
            {
                IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
                if (!constructibleRepositoryService.TryGetValue((StaticString)ConstructibleName, out constructible))
                {
                    Game.LogError("There is no constructible named {0} in the repository.", ConstructibleName);
                }
            }
            return constructible;
        }
        set
        {
            constructible = value;
        }
    }

    /// <summary>
    /// Accesses the <see cref="ConstructibleName"/> property.
    /// </summary>
    [XmlAttribute("ConstructibleName")]
    public string ConstructibleName
    {
        get;
        set;
    }

    /// <summary>
    /// Accesses the <see cref="Category"/> property.
    /// </summary>
    public override string Category
    {
        get
        {
            // Reads through the Constructible property, so the value is looked up by name when needed.
            return this.Constructible.Category;
        }
    }

    /// <summary>
    /// Accesses the <see cref="CategoryIcon"/> property.
    /// </summary>
    public override Texture2D CategoryIcon
    {
        get
        {
            return Gui.GetTexture(this.Category, Gui.ImageSize.Small);
        }
    }

    /// <summary>
    /// Accesses the <see cref="SubCategoryColor"/> property.
    /// </summary>
    public override Color SubCategoryColor
    {
        get
        {
            // Uses the same Constructible property as Category.
            return Gui.GetColor(this.Constructible.SubCategory);
        }
    }

    public override void Deserialize(BinaryReader reader)
    {
        // Field order must match Serialize: base data first, then the name.
        base.Deserialize(reader);
        ConstructibleName = reader.ReadString();
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableBlueprint))
        {
            return false;
        }
        DroppableBlueprint otherBlueprint = other as DroppableBlueprint;
        // Blueprints compare equal by constructible name alone.
        return this.ConstructibleName == otherBlueprint.ConstructibleName;
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        // BinaryWriter.Write(string) throws on null, so ConstructibleName must be set before
        // writing.
        writer.Write(ConstructibleName);
    }

    public override string ToGuiString()
    {
        return Gui.GetLocalizedTitle(ConstructibleName);
    }

    /// <summary>
    /// Gets the string representation of this <see cref="DroppableBlueprint"/> instance.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Droppable Blueprint (Name: '{0}')", this.ConstructibleName);
    }

    /// <summary>
    /// Computes the blueprint tooltip content.
    /// </summary>
    public override void ComputeToolTipContent(AgeTooltip tooltip, global::Empire empire)
    {
        // Reading Constructible also refreshes the cached value that Category and SubCategoryColor
        // use.
        if (this.Constructible != null)
        {
            IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(this.Constructible);
            tooltip.Class = guiConstructible.TooltipClass;
            tooltip.Content = string.Empty;
            tooltip.Target = guiConstructible;
            tooltip.Context = empire;
        }
        else
        {
            tooltip.Class = string.Empty;
            tooltip.Content = string.Empty;
            tooltip.Target = null;
            tooltip.Context = null;
        }
    }
}
