/*
 * Base for drops that name an element of a typed database. The name is held as a StaticString,
 * exposed as a string for XML, and converts implicitly to either type. FindReference resolves the
 * name against T's database on every call, while the localized display name is resolved once and
 * cached. The binary form is just the name, and the element form writes it as ReferenceName.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public abstract class DroppableReference<T> : Droppable where T : DatatableElement
{
	private string localizedReferenceName;

	private T reference;

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	[XmlIgnore]
	public virtual string LocalizedReferenceName
	{
		get
		{
			// Uses the localized title of the GUI element. With no database, no entry or an empty
			// title, the raw name is used instead; an empty result is looked up again on the next
			// read.
			if (string.IsNullOrEmpty(this.localizedReferenceName))
			{
				IDatabase<GuiElement> database = Databases.GetDatabase<GuiElement>(false);
				GuiElement guiElement;
				if (database != null && database.TryGetValue(this.Name, out guiElement))
				{
					this.localizedReferenceName = guiElement.Title;
					this.localizedReferenceName = AgeLocalizer.Instance.LocalizeString(this.localizedReferenceName, null);
				}
				if (string.IsNullOrEmpty(this.localizedReferenceName))
				{
					this.localizedReferenceName = this.Name;
				}
			}
			return this.localizedReferenceName;
		}
	}

	public DroppableReference()
	{
	}

	public DroppableReference(string reference)
	{
		this.Name = reference;
	}

	public static implicit operator StaticString(DroppableReference<T> reference)
	{
		if (object.ReferenceEquals(reference, null))
		{
			return null;
		}
		return reference.Name;
	}

	public static implicit operator string(DroppableReference<T> reference)
	{
		if (object.ReferenceEquals(reference, null))
		{
			return null;
		}
		// An empty name becomes string.Empty rather than null, unlike in the StaticString
		// conversion.
		if (StaticString.IsNullOrEmpty(reference.Name))
		{
			return string.Empty;
		}
		return reference.Name;
	}

	public override void Deserialize(BinaryReader reader)
	{
		this.Name = reader.ReadString();
	}

	public override bool Equals(IDroppable other)
	{
		// Equality needs the same closed generic type and the same name; the concrete subclass is
		// not compared.
		return other is DroppableReference<T> && this.Name == (other as DroppableReference<T>).Name;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.Name);
	}

	public T FindReference()
	{
		// Returns default(T) for an empty name, a missing database or an unknown name, so callers
		// must handle null.
		if (StaticString.IsNullOrEmpty(this.Name))
		{
			return default(T);
		}
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		if (database == null)
		{
			return default(T);
		}
		T result;
		if (database.TryGetValue(this.Name, out result))
		{
			return result;
		}
		return default(T);
	}

	public override string ToString()
	{
		if (StaticString.IsNullOrEmpty(this.Name))
		{
			return string.Empty;
		}
		return this.Name;
	}

	public override string ToGuiString()
	{
		if (!string.IsNullOrEmpty(this.GUISymbol))
		{
			return this.GUISymbol + " " + this.LocalizedReferenceName;
		}
		return this.LocalizedReferenceName;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeElement<StaticString>("ReferenceName", this.Name);
	}
}
