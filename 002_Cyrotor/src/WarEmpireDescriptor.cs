using System.Collections.Generic;
using System.IO;
using Cyrotor;

/// <summary>
/// What an order carries of an empire that enters a war: its index and the war points it brings,
/// per source. Descriptors of the same empire taken from several wars combine into one.
/// </summary>
public class WarEmpireDescriptor
{
    private readonly Dictionary<StaticString, float> warPointsSources = new Dictionary<StaticString, float>();

    public WarEmpireDescriptor(int empireIndex)
    {
        this.EmpireIndex = empireIndex;
    }

    public WarEmpireDescriptor(WarEmpire warEmpire) : this(warEmpire.Empire.Index)
    {
        this.Combine(warEmpire);
    }

    public int EmpireIndex { get; private set; }

    public float WarPoints { get; private set; }

    public IEnumerable<KeyValuePair<StaticString, float>> WarPointsSources
    {
        get
        {
            return this.warPointsSources;
        }
    }

    public static WarEmpireDescriptor Unpack(BinaryReader reader)
    {
        WarEmpireDescriptor descriptor = new WarEmpireDescriptor(reader.ReadInt32());
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            StaticString source = reader.ReadString();
            descriptor.Add(source, reader.ReadSingle());
        }
        return descriptor;
    }

    /// <summary>
    /// Adds the war points the empire earned in another war.
    /// </summary>
    public void Combine(WarEmpire warEmpire)
    {
        foreach (KeyValuePair<StaticString, float> source in warEmpire.WarPointsSources)
        {
            this.Add(source.Key, source.Value);
        }
    }

    /// <summary>
    /// Layout: the empire index, the number of sources, then each source name and its points.
    /// </summary>
    public void Pack(BinaryWriter writer)
    {
        writer.Write(this.EmpireIndex);
        writer.Write(this.warPointsSources.Count);
        foreach (KeyValuePair<StaticString, float> source in this.warPointsSources)
        {
            writer.Write(source.Key.ToString());
            writer.Write(source.Value);
        }
    }

    private void Add(StaticString source, float warPoints)
    {
        float value;
        this.warPointsSources.TryGetValue(source, out value);
        this.warPointsSources[source] = value + warPoints;
        this.WarPoints += warPoints;
    }
}
