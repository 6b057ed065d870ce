/*
 * Named tree node holding float properties and child snapshots, each keyed by name, and serialized
 * through the Cyrotor serializer. Both dictionaries start null and are created on the first Write
 * or TakeSnapshot. IsReadOnly blocks only Write, so children can still be added to a read-only
 * node.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.Collections.Generic;
using System.Linq;

public class Snapshot : ISerializable
{
    public enum WriteMode
    {
        Overwrite,
        Accumulate
    }

    protected Dictionary<string, float> properties;
    protected Dictionary<string, Snapshot> snapshots;

    /// <summary>
    /// Leaves Name, Tags and both dictionaries null until the serialization methods fill them.
    /// </summary>
    public Snapshot()
    {
    }

    public Snapshot(string name)
    {
        Name = name;
        Tags = new Tags();
    }

    /// <summary>
    /// The dictionaries are assigned by reference, not duplicated, so a write through either object
    /// shows in both.
    /// </summary>
    public Snapshot(Snapshot snapshot)
    {
        properties = snapshot.properties;
        snapshots = snapshot.snapshots;
        Name = snapshot.Name;
        Tags = snapshot.Tags;
        IsReadOnly = snapshot.IsReadOnly;
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        Name = serializer.SerializeAttribute<string>("Name", Name);
        IsReadOnly = serializer.SerializeAttribute<bool>("IsReadOnly", IsReadOnly);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Tags = serializer.SerializeElement<Tags>("Tags", Tags);
        properties = serializer.SerializeElement<string, float>("Properties", properties);
        snapshots = serializer.SerializeElement<string, Snapshot>("Snapshots", snapshots);
    }

    public string Name { get; private set; }

    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Yields nothing when no property has been written yet.
    /// </summary>
    public IEnumerable<KeyValuePair<string, float>> KeyValuePairs
    {
        get
        {
            if (properties != null)
            {
                foreach (KeyValuePair<string, float> propertyEntry in properties)
                {
                    yield return propertyEntry;
                }
            }
        }
    }

    /// <summary>
    /// Builds a new array on each call, and returns null rather than an empty array when no child
    /// exists.
    /// </summary>
    public Snapshot[] Snapshots
    {
        get
        {
            if (snapshots != null)
            {
                return snapshots.Values.ToArray<Snapshot>();
            }
            return null;
        }
    }

    public Tags Tags { get; set; }

    /// <summary>
    /// Returns the existing child when the name is already present. A null or empty name returns
    /// null without creating anything.
    /// </summary>
    public Snapshot TakeSnapshot(string name)
    {
        Snapshot snapshot = null;
        if (!string.IsNullOrEmpty(name))
        {
            if (snapshots != null)
            {
                if (snapshots.TryGetValue(name, out snapshot))
                {
                    return snapshot;
                }
            }
            else
            {
                snapshots = new Dictionary<string, Snapshot>();
            }
            snapshot = new Snapshot(name);
            snapshots.Add(name, snapshot);
        }
        return snapshot;
    }

    public bool TryGetSnapshot(string name, out Snapshot snapshot)
    {
        if (!string.IsNullOrEmpty(name) && snapshots != null)
        {
            return snapshots.TryGetValue(name, out snapshot);
        }
        snapshot = null;
        return false;
    }

    public bool TryRead(string localName, out float value)
    {
        if (properties != null && !string.IsNullOrEmpty(localName))
        {
            return properties.TryGetValue(localName, out value);
        }
        value = 0f;
        return false;
    }

    /// <summary>
    /// Empty names and read-only snapshots are ignored without error. With Accumulate, a stored 3
    /// plus a written 2 gives 5, while Overwrite stores 2. A new name stores the value as given in
    /// either mode.
    /// </summary>
    public void Write(string localName, float value, Snapshot.WriteMode writeMode = Snapshot.WriteMode.Overwrite)
    {
        if (string.IsNullOrEmpty(localName))
        {
            return;
        }
        if (IsReadOnly)
        {
            return;
        }
        if (properties == null)
        {
            properties = new Dictionary<string, float>();
        }
        if (properties.ContainsKey(localName))
        {
            switch (writeMode)
            {
                case Snapshot.WriteMode.Accumulate:
                    {
                        float prev;
                        if (TryRead(localName, out prev))
                        {
                            value += prev;
                        }
                        break;
                    }
                case Snapshot.WriteMode.Overwrite:
                default:
                    break;
            }
            properties[localName] = value;
        }
        else
        {
            properties.Add(localName, value);
        }
    }
}
