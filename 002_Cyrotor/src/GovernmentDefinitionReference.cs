/*
 * Value wrapper around a government definition name that reads and writes it as the XML attribute
 * Name. It converts implicitly to StaticString and to string, with the string form giving the
 * empty string for a null or empty name. GetLawDefinitionFromXmlReference resolves the name
 * through the GovernmentDefinition database into a caller-held cache.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

[StructLayout(LayoutKind.Sequential, Size = 1)]
public struct GovernmentDefinitionReference
{
	public GovernmentDefinitionReference(string reference)
	{
		// Clears the whole struct before setting Name, as a struct constructor must assign all of
		// its state.
		this = default(GovernmentDefinitionReference);
		this.Name = reference;
	}

	[XmlIgnore]
	public Cyrotor.StaticString Name { get; private set; }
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
	public static implicit operator Cyrotor.StaticString(GovernmentDefinitionReference reference)
	{
		return reference.Name;
	}

	public static implicit operator string(GovernmentDefinitionReference reference)
	{
		if (Cyrotor.StaticString.IsNullOrEmpty(reference.Name))
		{
			return string.Empty;
		}
		return reference.Name;
	}

    public static GovernmentDefinition GetLawDefinitionFromXmlReference(GovernmentDefinitionReference reference, ref GovernmentDefinition cache)
    {
        // A filled cache is returned without touching the database; a failed lookup leaves it
        // null, so each later call searches again and logs again.
        if (cache != null)
        {
            return cache;
        }

        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<GovernmentDefinition>(false);
        GovernmentDefinition result;
        if (database.TryGetValue(reference, out result))
        {
            cache = result;
        }
        else
        {
            cache = null;
            Cyrotor.Diagnostics.LogError("Cannot retrieve element '{0}' in law government database.", reference);
        }

        return cache;
    }

    public override string ToString()
	{
		if (Cyrotor.StaticString.IsNullOrEmpty(this.Name))
		{
			return string.Empty;
		}
		return this.Name;
	}
}
