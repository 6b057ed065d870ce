/*
 * Wraps a law name read from an XML Name attribute and resolves names to LawDefinition entries in
 * the database. Both static lookups take a cache owned by the caller, by ref, and return it
 * unchanged once it is set, so the database is only consulted while the cache is null. Implicit
 * conversions let a reference stand in for its name as a StaticString or a string.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;


using Diagnostics = Cyrotor.Diagnostics;

public struct LawDefinitionReference
{
    public LawDefinitionReference(string reference)
    {
        this = new LawDefinitionReference();
        this.Name = reference;
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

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

    /// <summary>
    /// A null references array caches an empty array. A name missing from the database is logged
    /// and still added as a null entry, so positions match the input: three names with one unknown
    /// give three slots, one of them null.
    /// </summary>
    public static LawDefinition[] GetLawDefinitionsFromXmlReferences(LawDefinitionReference[] references, ref LawDefinition[] cache)
    {
        if (cache != null)
        {
            return cache;
        }

        if (references == null)
        {
            cache = new LawDefinition[0];
            return cache;
        }

        IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
        List<LawDefinition> lawDefinitions = new List<LawDefinition>();
        for (int i = 0; i < references.Length; i++)
        {
            LawDefinition lawDefinition;
            if (!database.TryGetValue(references[i], out lawDefinition))
            {
                Diagnostics.LogError("Cannot retrieve element '{0}' in law definition database.", references[i]);
            }

            lawDefinitions.Add(lawDefinition);
        }

        cache = lawDefinitions.ToArray();
        return cache;
    }

    /// <summary>
    /// An unknown name logs an error and leaves the cache null, so the next call searches the
    /// database again.
    /// </summary>
    public static LawDefinition GetLawDefinitionFromXmlReference(LawDefinitionReference reference, ref LawDefinition cache)
    {
        if (cache != null)
        {
            return cache;
        }

        IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
        LawDefinition lawDefinition;
        if (database.TryGetValue(reference, out lawDefinition))
        {
            cache = lawDefinition;
        }
        else
        {
            cache = null;
            Diagnostics.LogError("Cannot retrieve element '{0}' in law definition database.", reference);
        }

        return cache;
    }

    public static implicit operator StaticString(LawDefinitionReference reference)
    {
        return reference.Name;
    }

    /// <summary>
    /// A null or empty name becomes string.Empty rather than null.
    /// </summary>
    public static implicit operator string(LawDefinitionReference reference)
    {
        if (StaticString.IsNullOrEmpty(reference.Name))
        {
            return string.Empty;
        }

        return reference.Name;
    }

    public override string ToString()
    {
        if (StaticString.IsNullOrEmpty(this.Name))
        {
            return string.Empty;
        }

        return this.Name;
    }
}
