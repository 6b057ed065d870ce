/*
 * Keeps a tree of named simulation objects. Each object holds sorted float properties, tags and
 * descriptor holders, and the modifier providers of those holders spread along paths to ancestors
 * and descendants. Adding a descriptor creates its properties and then traverses each of its
 * providers from this object. Adding or removing a child re-traverses the parent's descendant
 * providers and the child's ascendant providers across that link. Changes only mark state stale:
 * per-property bits and object dirty flags are raised and pushed to parents and dependants, and
 * Refresh later rebuilds the dependency order and recomputes stale values in it. Public methods
 * take one static lock and forward to Unsafe_ counterparts, which take no lock themselves.
 */
namespace Cyrotor.Unity.Simulation
{
	using System;
	using System.Collections.Generic;
    using System.IO;
    using System.Text;
	using Cyrotor.Collections;
    using Cyrotor.Extensions;
    using Cyrotor.Path;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Xml;
	using Cyrotor.Xml.Serialization;
	using Cyrotor.Unity.Simulation.Advanced;
    using Diagnostics = Cyrotor.Diagnostics;
    using PropertyComposition = Cyrotor.Unity.Simulation.SimulationPropertyComposition;

    /// <summary>
    /// The constructor registers every new object as a root. Attaching it under a parent takes it
    /// out of the root set, and detaching puts it back, unless the detach comes from Dispose.
    /// </summary>
    public class SimulationObject : IDumpable, ISerializable, IXmlSerializable, IPathCompliant<SimulationObject>, IDisposable
    {
		// field used during serialize/deserialize
		private static List<StaticString> descriptorSerializationList = new List<StaticString>();

		// field used during serialize/deserialize
		private static List<PropertySerializer> propertiesSerializationList = new List<PropertySerializer>();

        /// <summary>
        /// The low three bits of a property index pick its bit inside a byte, and a right shift by
        /// three picks the byte; for example, index 13 lands in byte 1, bit 5.
        /// </summary>
        private const int ModuloMask = 7;
        /// <summary>
        /// One lock shared by every instance, so public calls on any object in any tree run one at
        /// a time. C# lock is reentrant, so a thread that holds it may call another public method.
        /// </summary>
        public static object SyncObject = new object();

        /// <summary>
        /// Bits ORed into the dirty field. Refresh acts on ModifierOrders, Properties and Children
        /// and then clears the whole field.
        /// </summary>
        public enum DirtyFlags : uint
        {
            None = 0,
            ModifierOrders = 1u << 0,
            Properties = 1u << 1,
            Children = 1u << 2,
            Tags = 1u << 3,
            ChildrenOrder = 1u << 4,
			/// <summary>
			/// Set once every property bit has been raised, so SetAllPropertyBitsDirty can return
			/// early until the next Refresh clears it.
			/// </summary>
			AllPropertiesDirty = 1u << 5,

            /// <summary>
            /// Covers every flag, including bits Refresh never tests.
            /// </summary>
            All = uint.MaxValue
        }

		/// <summary>
		/// Registers the new object with SimulationGlobal as a root before it has any parent.
		/// </summary>
		public SimulationObject(StaticString name)
		{
			this.InternalName = name;
			this.InternalNameAsString = (string)name;
			this.tags = new Tags();
			// All flags are raised, so the first Refresh walks children, rebuilds the order and
			// recomputes every property.
			this.dirty = uint.MaxValue;
            // Both applies neither the ParentOnly restriction nor the ChildrenOnly restriction
            // that the child add and remove paths check.
            this.ModifierForward = ModifierForwardType.Both;
            SimulationGlobal.Instance.AddRoot(this);
		}

		/// <summary>
		/// Parameterless path for subclasses. The object still registers as a root, with an empty
		/// name, which AddChild refuses until the name is changed by Rename or deserialization.
		/// </summary>
		protected SimulationObject() : this(StaticString.Empty)
		{
		}

		/// <summary>
		/// Scratch list that Unsafe_CreatePropertiesFrom fills with the properties it just made, so
		/// proportional ones are linked only after the whole batch exists.
		/// </summary>
		private List<SimulationProperty> propertyToLink = new List<SimulationProperty>();
        /// <summary>
        /// Operand check used when a modifier is applied on its own context. It looks up the
        /// modifier's target property and the operand property, and returns true when the target's
        /// OrderedIndex is greater than the operand's, that is, when the operand already evaluates
        /// first.
        /// </summary>
        private static SimulationModifierDescriptor.ForEachPropertyOperandFunction checkDependancies = (int dependancyHandle, SimulationObject context, SimulationModifierProvider provider) =>
        {
            int propertyIndex = context.properties.BinarySearch(provider.InternalModifierDescriptor.TargetPropertyName);
            int dependancyPropertyIndex = context.properties.BinarySearch(dependancyHandle);
            return context.properties.Data[propertyIndex].OrderedIndex > context.properties.Data[dependancyPropertyIndex].OrderedIndex;
        };

		/// <summary>
		/// Name as a StaticString. Every setter in this class also updates InternalNameAsString,
		/// because a parent's children list is sorted by that string.
		/// </summary>
		internal StaticString InternalName;

        /// <summary>
        /// String form of the name, used as the sort and search key of the parent's children list.
        /// </summary>
        internal string InternalNameAsString;

        /// <summary>
        /// Not assigned in this class. Dispose reads it to decide whether to remove the object from
        /// SimulationGlobal's roots.
        /// </summary>
        internal bool InternalIsRoot;

        /// <summary>
        /// Kept sorted, so lookups by name or name handle use binary search. A negative search
        /// result is the bitwise complement of the insertion point, which
        /// Unsafe_CreatePropertiesFrom relies on.
        /// </summary>
        internal FastList_SortedProperty properties = new FastList_SortedProperty();
		
		/// <summary>
		/// Sorted by name string. Unsafe_AddChild finds the slot with BinarySearch_ByVal and
		/// inserts at its complement, and that same search rejects a second child with the same
		/// name.
		/// </summary>
		internal List<SimulationObject> children = new List<SimulationObject>();

		/// <summary>
		/// Bitwise OR of DirtyFlags values. Only Unsafe_Refresh sets it back to zero.
		/// </summary>
		private uint dirty;

        /// <summary>
        /// Null for a root. Only the child add and remove paths and Dispose set or clear it.
        /// </summary>
        private SimulationObject parent;

        /// <summary>
        /// Evaluation order: entry k is the index in properties of the k-th property to refresh,
        /// with a property's same-object dependencies placed before it. Every property add or
        /// remove keeps one entry per property, and PropertiesRefresh relies on that.
        /// </summary>
        private int[] orderedPropertyIndexes = new int[0];

		/// <summary>
		/// One stale bit per property, with property i at byte i &gt;&gt; 3, bit i &amp; 7. A set
		/// bit means the value must be recomputed. It starts at one byte, which has room for eight
		/// properties.
		/// </summary>
		private byte[] propertyBits = new byte[1];

        /// <summary>
        /// Receives one tag per descriptor added here; non-serializable descriptors add
        /// non-serializable tags.
        /// </summary>
        private Tags tags;

        /// <summary>
        /// Scratch list used only while UpdatePropertiesOrder builds the order, holding properties
        /// by their position in that order.
        /// </summary>
        private FastList_SortedProperty orderedProperties = new FastList_SortedProperty();

        /// <summary>
        /// One holder per added descriptor. The same descriptor name can appear more than once,
        /// which RemoveDescriptor checks before it drops the tag.
        /// </summary>
        private List<SimulationDescriptorHolder> descriptorHolders = new List<SimulationDescriptorHolder>();

        /// <summary>
        /// Providers whose path runs from this object up to its ancestors, as registered by
        /// Unsafe_ApplyAscendantProvider. They pair index for index with
        /// ascendantProviderPathIndexes.
        /// </summary>
        private FastList<SimulationModifierProvider> ascendantProviders = new FastList<SimulationModifierProvider>(-1);

        /// <summary>
        /// Path token index reached by the provider at the same position in ascendantProviders.
        /// Both lists are always added to and removed from together.
        /// </summary>
        private FastList<int> ascendantProviderPathIndexes = new FastList<int>(-1);

        /// <summary>
        /// Providers whose path continues into this object's descendants. AddChild traverses each
        /// of them into a new child, and a child's tag checks read the parent's list.
        /// </summary>
        private FastList<SimulationModifierProvider> descendantProviders = new FastList<SimulationModifierProvider>(-1);

        /// <summary>
        /// Path token index for each descendant provider, kept at the same positions as
        /// descendantProviders.
        /// </summary>
        private FastList<int> descendantProviderPathIndexes = new FastList<int>(-1);

        /// <summary>
        /// Created on first access to DebugInfo. Property adds and removes report to it only once
        /// it exists.
        /// </summary>
        private SimulationObjectDebugInfo debugInfo;

        /// <summary>
        /// Gets the list of <see cref="Children"/>.
        /// </summary>
        public List<SimulationObject> Children { get { return this.children; } }

        /// <summary>
        /// Gets the list of <see cref="SimulationDescriptorHolder"/>.
        /// </summary>
        public List<SimulationDescriptorHolder> DescriptorHolders { get { return this.descriptorHolders; } }

        /// <summary>
        /// The current dirty mecanism.
        /// </summary>
        /// <remarks>see <see cref="DirtyFlags"/>.</remarks>
		public uint Dirty
		{
			get
			{
				return this.dirty;
			}
		}

        /// <summary>
        /// Gets the <see cref="SimulationObjectDebugInfo"/>.
        /// </summary>
        public SimulationObjectDebugInfo DebugInfo
        {
            get
            {
                // Lazy creation. After this first access, Unsafe_AddProperty and RemovePropertyAt
                // begin sending it events.
                if (this.debugInfo == null)
                {
                    this.debugInfo = new SimulationObjectDebugInfo(this);
                }
                return this.debugInfo;
            }
        }

        /// <summary>
        /// Gets whether any dirty flag is set.
        /// </summary>
        public bool IsPropertiesDirty
		{
			get
			{
                // True when any flag is set, not only Properties, so a pending Tags or Children
                // flag also counts.
                return (this.Dirty != (uint)DirtyFlags.None);
			}
		}

        /// <summary>
        /// A parent set to ParentOnly keeps its descendant providers from reaching its children. A
        /// child set to ChildrenOnly sends no ascendant providers up, raises no dirty marks on the
        /// parent when added, and is left out of both dumps.
        /// </summary>
        public ModifierForwardType ModifierForward { get; internal set; }

        /// <summary>
        /// Gets the object name.
        /// </summary>
        public StaticString Name { get { return this.InternalName; } }

        /// <summary>
        /// Gets the parent <see cref="SimulationObject"/>.
        /// </summary>
        public SimulationObject Parent { get { return this.parent; } }

        /// <summary>
        /// Gets the list of <see cref="SimulationProperty"/>.
        /// </summary>
        public FastList_SortedProperty Properties { get { return this.properties; } }

        /// <summary>
        /// Gets the <see cref="Tags"/>.
        /// </summary>
        public Tags Tags { get { return this.tags; } }

        /// <summary>
        /// Calls Dispose(false), which releases nothing, because all cleanup sits under the
        /// disposing branch.
        /// </summary>
        ~SimulationObject()
        {
            this.Dispose(false);
        }

		/// <summary>
		/// Writes a name-sorted text dump of this object and, recursively, of its children. Each
		/// child level is indented two spaces deeper than its parent's descriptor lines.
		/// </summary>
		public void DumpAsText(StringBuilder content, string indent = "")
        {
            string propertyObjectIndent = indent + " ";
            string descriptorIndent = (indent + "  ");

            // Path from the root; for example, child B of root A gives /A/B.
            string simulationObjectPath = BuildPath(this);
            // Line ends are written as \r\n whatever the platform.
            content.Append(indent + this.Name + " " + simulationObjectPath + "\r\n");
	        content.Append(propertyObjectIndent + "DESCRIPTORS " + this.DescriptorHolders.Count + "\r\n");

	        // Sorts a copy, so the dump order does not depend on insertion order and the live list
	        // is left untouched.
	        var descriptorHolders = new List<SimulationDescriptorHolder>(this.DescriptorHolders);
	        descriptorHolders.Sort((a, b) => a.Descriptor.Name.CompareTo(b.Descriptor.Name));
	        var descriptorHolderCount = descriptorHolders.Count;
	        for (var descriptorHolderIndex = 0; descriptorHolderIndex < descriptorHolderCount; descriptorHolderIndex++)
	        {
		        var descriptorHolder = descriptorHolders[descriptorHolderIndex];

		        content.Append(descriptorIndent + descriptorHolder.Descriptor.Name + "\r\n");
	        }

	        content.Append(propertyObjectIndent + "PROPERTIES " + this.properties.Count + "\r\n");

			var properties = new List<SimulationProperty>();
            var count = this.properties.Count;
            for (var propertyIndex = 0; propertyIndex < count; propertyIndex++)
            {
                properties.Add(this.properties.Data[propertyIndex]);
            }

            // Properties are copied out of the store and re-sorted by Name, so the dump does not
            // depend on the key the store sorts by.
            properties.Sort((a, b) => a.Name.CompareTo(b.Name));

		    var propertiesCount = properties.Count;
            for (var propertyIndex = 0; propertyIndex < propertiesCount; propertyIndex++)
            {

                SimulationProperty simulationProperty = properties[propertyIndex];
                // The "R" round-trip format prints enough digits to tell any two different float
                // values apart.
                content.Append(descriptorIndent + simulationProperty.Name + " = " + simulationProperty.Value.ToString("R") +"\r\n");
            }

	        // The count includes ChildrenOnly children, even though the loop below skips them.
	        content.Append(propertyObjectIndent + "CHILDREN ~" + this.Children.Count + "\r\n");

            for (int childrenIndex = 0; childrenIndex < this.Children.Count; childrenIndex++)
            {
                if (Children[childrenIndex].ModifierForward == ModifierForwardType.ChildrenOnly)
                {
                    continue;
                }
                this.Children[childrenIndex].DumpAsText(content, descriptorIndent);
            }
        }

		/// <summary>
		/// Builds a byte image of the subtree: the name, the sorted descriptor names, sorted name
		/// and value pairs, then the bytes of each non-ChildrenOnly child in name order. No counts
		/// are written, so equal states give equal bytes, but the fields cannot be split back
		/// apart.
		/// </summary>
		public byte[] DumpAsBytes()
        {
            MemoryStream contentStream = new MemoryStream();
            using (BinaryWriter write = new BinaryWriter(contentStream))
            {
                // BinaryWriter.Write(string) writes a length prefix before the characters.
                write.Write((string)this.Name);

	            List<SimulationDescriptorHolder> descriptorHolders = new List<SimulationDescriptorHolder>(this.DescriptorHolders);
	            descriptorHolders.Sort((a, b) => a.Descriptor.Name.CompareTo(b.Descriptor.Name));
			    for (var descriptorHolderIndex = 0; descriptorHolderIndex < descriptorHolders.Count; descriptorHolderIndex++)
			    {
				    var descriptorHolder = descriptorHolders[descriptorHolderIndex];
                    write.Write((string)descriptorHolder.Descriptor.Name);
                }

			    var properties = new List<SimulationProperty>();
                for (int propertyIndex = 0; propertyIndex < this.properties.Count; propertyIndex++)
                {
                    properties.Add(this.properties.Data[propertyIndex]);
                }
                properties.Sort((a, b) => a.Name.CompareTo(b.Name));
                for (int propertyIndex = 0; propertyIndex < properties.Count; propertyIndex++)
                {
                    SimulationProperty simulationProperty = properties[propertyIndex];
                    write.Write((string)simulationProperty.Name);
                    // Writes the current Value as four raw bytes. Nothing refreshes here, so a
                    // stale value is written as it stands.
                    write.Write(simulationProperty.Value);
                }
			
                var children = new List<SimulationObject>(this.Children);
			    // Children are sorted by Name here, rather than relying on the list's
			    // string-sorted order.
			    children.Sort((a, b) => a.Name.CompareTo(b.Name));
			    for (var childrenIndex = 0; childrenIndex < children.Count; childrenIndex++)
			    {
				    var childrenReference = children[childrenIndex];
                    if (childrenReference.ModifierForward != ModifierForwardType.ChildrenOnly)
                    {
                        // Write(byte[]) appends the child's bytes with no length prefix.
                        write.Write(childrenReference.DumpAsBytes());
                    }
                }
            }

            // MemoryStream.ToArray still works after the writer has closed the stream.
            byte[] result = contentStream.ToArray();
            contentStream.Close();
            return result;
        }
		
        /// <summary>
        /// Recurses up to the root and adds one slash-separated segment per level.
        /// </summary>
        private static string BuildPath(SimulationObject simulationObject)
        {
            if (simulationObject.parent == null)
            {
                return "/" + simulationObject.Name;
            }
            return BuildPath(simulationObject.parent) + "/" + simulationObject.Name;
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            // Name is read or written with the current value as the default, and the string form
            // is updated to match.
            this.InternalName = serializer.SerializeAttribute<StaticString>("Name", this.Name);
            this.InternalNameAsString = (string)this.InternalName;
            this.ModifierForward = serializer.SerializeAttribute<ModifierForwardType>("ModifierForward", this.ModifierForward);
        }

        /// <summary>
        /// In read mode, this first empties the object. It then recreates properties from each
        /// named descriptor, adds their modifiers in a second pass, restores the saved base values
        /// and finally the tags. Write mode stores only serializable descriptors and properties.
        /// </summary>
        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            // Read mode wipes descriptors, properties and tags first, so the loaded data does not
            // merge with existing state.
            if (serializer.Mode == Serializer.SerializationMode.Read)
            {
                if (this.DescriptorHolders != null)
                {
                    // Removes holders from the end through the private holder overload. That
                    // overload unapplies each holder's providers and drops its properties, but it
                    // takes no lock and skips PropagateDirtyTags.
                    while (this.DescriptorHolders.Count > 0)
                    {
                        this.RemoveDescriptor(this.descriptorHolders[this.descriptorHolders.Count - 1]);
                    }
                    this.DescriptorHolders.Clear();
                }

                if (this.properties != null)
                {
                    for (int i = 0; i < this.properties.Count; i++)
                    {
                        // Disposes whatever properties remain after the descriptor removal before
                        // the store is cleared.
                        this.properties.Data[i].Dispose();
                    }
                    this.properties.Clear();
                    // Reset to empty to match the cleared store; later property adds append to it.
                    this.orderedPropertyIndexes = new int[0];
                }

                if (this.tags != null)
                {
                    this.tags.Clear();
                }
            }

            // Cleared first, so entries from an earlier call never carry into this one.
            descriptorSerializationList.Clear();
            // Write mode gathers only serializable descriptor names into the shared list.
            if (serializer.Mode == Serializer.SerializationMode.Write)
            {
                for (int i = 0; i < this.DescriptorHolders.Count; i++)
                {
                    SimulationDescriptorHolder descriptorHolder = this.DescriptorHolders[i];
                    if (descriptorHolder.Descriptor.IsSerializable)
                    {
                        descriptorSerializationList.Add(descriptorHolder.Descriptor.Name);
                    }
                }
            }

            // In read mode the returned list holds the names that were read; in write mode it is
            // the list built above.
            descriptorSerializationList = serializer.SerializeElement<StaticString>("Descriptors", descriptorSerializationList, "Descriptor");

            if (serializer.Mode == Serializer.SerializationMode.Read)
            {
                // false is passed through to the database lookup. When the lookup yields null, or
                // a name is unknown, that descriptor is skipped.
                IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor descriptor = null;

                // All the properties must exist before the modifiers are applied
                for (int i = 0; i < descriptorSerializationList.Count; i++)
                {
                    StaticString descriptorName = descriptorSerializationList[i];
                    if (descriptorDatabase != null && descriptorDatabase.TryGetValue(descriptorName, out descriptor))
                    {
                        // Unsafe_ calls take no lock, unlike AddDescriptor. A holder is created
                        // only in the second pass, by Unsafe_AddModifiersFrom.
                        this.Unsafe_CreatePropertiesFrom(descriptor);
                    }
                }

                for (int i = 0; i < descriptorSerializationList.Count; i++)
                {
                    StaticString descriptorName = descriptorSerializationList[i];
                    if (descriptorDatabase != null && descriptorDatabase.TryGetValue(descriptorName, out descriptor))
                    {
                        this.Unsafe_AddModifiersFrom(descriptor);
                    }
                }
            }

            propertiesSerializationList.Clear();
            if (serializer.Mode == Serializer.SerializationMode.Write)
            {
                for (int i = 0; i < this.properties.Count; i++)
                {
                    SimulationProperty property = this.properties.Data[i];
                    if (property.IsSerializable)
                    {
                        // GetSerializedValue supplies the saved number, which the struct stores as
                        // the base value to restore.
                        propertiesSerializationList.Add(new PropertySerializer(property.Name, property.GetSerializedValue()));
                    }
                }
            }

            propertiesSerializationList = serializer.SerializeElement<PropertySerializer>("Properties", propertiesSerializationList, "Property");

            // Base values are set only after descriptors and modifiers are back, so each one lands
            // on a property that exists.
            if (serializer.Mode == Serializer.SerializationMode.Read)
            {
                for (int i = 0; i < propertiesSerializationList.Count; i++)
                {
                    PropertySerializer propertySerializer = propertiesSerializationList[i];
                    // Properties whose descriptor was not restored are missing here, so their
                    // saved values are dropped.
                    SimulationProperty property = this.Unsafe_GetProperty(propertySerializer.Name);
                    if (property != null)
                    {
                        property.SetSerializedBaseValue(propertySerializer.BaseValue);
                    }
                }
            }

            // Tags are restored last, after Unsafe_AddModifiersFrom has added the descriptor tags,
            // and the serializer's result replaces the field.
            this.tags = serializer.SerializeElement<Tags>("Tags", this.tags);

            // Cleared again, so the shared static lists hold no references after the call.
            descriptorSerializationList.Clear();
            propertiesSerializationList.Clear();
        }

        /// <summary>
        /// Reads the name, descriptors, property base values and tags in the order WriteXml writes
        /// them. Each descriptor goes through Unsafe_AddDescriptor as soon as it is read, so
        /// properties and modifiers arrive one descriptor at a time.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            this.InternalName = (StaticString)reader.GetAttribute("Name");
            this.InternalNameAsString = (string)this.InternalName;
            reader.ReadStartElement();

            IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor descriptor = null;

            reader.ReadStartElement("Descriptors");
            // Loops while the next element is a Descriptor start tag; only its Name attribute is
            // used.
            while (reader.IsStartElement("Descriptor"))
            {
                string descriptorName = reader.GetAttribute("Name");
                reader.ReadStartElement("Descriptor");
                // An unknown name or a missing database skips the descriptor; its element has
                // already been consumed.
                if (descriptorDatabase != null && descriptorDatabase.TryGetValue((StaticString)descriptorName, out descriptor))
                {
                    this.Unsafe_AddDescriptor(descriptor);
                }
            }
            reader.ReadEndElement("Descriptors");

            reader.ReadStartElement("Properties");
            while (reader.IsStartElement("Property"))
            {
                string propertyName = reader.GetAttribute("Name");
                reader.ReadStartElement("Property");
                // The value is read even when the name is empty or unknown, so the reader stays
                // lined up with the next Property element.
                float baseValue = reader.ReadString<float>();
                if (!string.IsNullOrEmpty(propertyName))
                {
                    SimulationProperty property = this.Unsafe_GetProperty((StaticString)propertyName);
                    if (property != null)
                    {
                        property.SetSerializedBaseValue(baseValue);
                    }
                }
                reader.ReadEndElement("Property");
            }
            reader.ReadEndElement("Properties");

            // An empty Tags element adds nothing; a nonempty one is parsed into the existing tag
            // set.
            string serializedTags = reader.ReadElementString("Tags");
            if (!string.IsNullOrEmpty(serializedTags))
            {
                this.tags.ParseTags(serializedTags);
            }
        }

        /// <summary>
        /// Writes the layout that ReadXml reads. Non-serializable descriptors and properties are
        /// left out.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString<StaticString>("Name", this.Name);

            writer.WriteStartElement("Descriptors");
            for (int i = 0; i < this.DescriptorHolders.Count; i++)
            {
                SimulationDescriptorHolder descriptorHolder = this.DescriptorHolders[i];
                // Non-serializable descriptors are skipped, as in SerializeElements.
                if (descriptorHolder.Descriptor.IsSerializable)
                {
                    writer.WriteStartElement("Descriptor");
                    writer.WriteAttributeString<StaticString>("Name", descriptorHolder.Descriptor.Name);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Properties");
            for (int i = 0; i < this.properties.Count; i++)
            {
                SimulationProperty property = this.properties.Data[i];
                if (property.IsSerializable)
                {
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString<StaticString>("Name", property.Name);
                    writer.WriteString(property.GetSerializedValue());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Tags are written through their ToString form, which ReadXml hands back to ParseTags.
            writer.WriteElementString("Tags", this.tags.ToString());
        }

        /// <summary>
        /// Each public wrapper from here on takes SyncObject and forwards to its Unsafe_
        /// counterpart.
        /// </summary>
        public void AddChild(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_AddChild(child);
            }
        }

        /// <summary>
        /// Links a ChildrenOnly child so the parent's descendant providers reach it, without
        /// sending its ascendant providers up or raising dirty flags. Any other child falls back to
        /// the normal add.
        /// </summary>
        public void AddChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_AddChild_ModifierForwardType_ChildrenOnly(child);
            }
        }

        /// <summary>
        /// Creates the descriptor's properties first, then its modifiers, under the lock. A null
        /// descriptor is ignored.
        /// </summary>
        public void AddDescriptor(SimulationDescriptor descriptor)
		{
            lock (SyncObject)
            {
                this.Unsafe_AddDescriptor(descriptor);
            }
		}

        /// <summary>
        /// Clones the <see cref="SimulationProperty"/>.
        /// </summary>
        /// <param name="propertyToClone">The <see cref="SimulationProperty"/> to be clone from.</param>
        public void CloneProperty(SimulationProperty propertyToClone)
        {
            lock (SyncObject)
            {
                this.Unsafe_CloneProperty(propertyToClone);
            }
        }

        /// <summary>
        /// Determines if the <see cref="SimulationObject"/> contains the specified <see cref="SimulationProperty"/>.
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="SimulationProperty"/> to evaluate.</param>
        /// <returns>True if the <see cref="SimulationProperty"/> is present; otherwise false.</returns>
        public bool ContainsProperty(StaticString propertyName)
        {
            lock (SyncObject)
            {
                return this.Unsafe_ContainsProperty(propertyName);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public SimulationDescriptor GetDescriptorFromType(StaticString type)
		{
            lock (SyncObject)
            {
                return this.Unsafe_GetDescriptorFromType(type);
            }
		}

        /// <summary>
        /// Appends every held descriptor of the given type. The list is only added to, never
        /// cleared.
        /// </summary>
        public void FillDescriptorListFromType(StaticString type, ref List<SimulationDescriptor> descriptors)
		{
            lock (SyncObject)
            {
                // Types are compared with == here, while Unsafe_GetDescriptorFromType compares
                // their handles.
                for (int descriptorHolderIndex = 0; descriptorHolderIndex < this.descriptorHolders.Count; descriptorHolderIndex++)
                {
                    if (this.descriptorHolders[descriptorHolderIndex].Descriptor.Type == type)
                    {
                        descriptors.Add(this.descriptorHolders[descriptorHolderIndex].Descriptor);
                    }
                }
            }
		}

        /// <summary>
        /// Same matching as FillDescriptorListFromType, but appends each descriptor's InternalName.
        /// </summary>
        public void FillDescriptorNameListFromType(StaticString type, ref List<StaticString> descriptors)
		{
            lock (SyncObject)
            {
                for (int descriptorHolderIndex = 0; descriptorHolderIndex < this.descriptorHolders.Count; descriptorHolderIndex++)
                {
                    if (this.descriptorHolders[descriptorHolderIndex].Descriptor.Type == type)
                    {
                        descriptors.Add(this.descriptorHolders[descriptorHolderIndex].Descriptor.InternalName);
                    }
                }
            }
		}

	    /// <summary>
	    /// Returns the first match's name, or StaticString.Empty when none matches.
	    /// </summary>
	    public StaticString GetDescriptorNameFromType(StaticString type)
	    {
            lock (SyncObject)
            {
                return this.Unsafe_GetDescriptorNameFromType(type);
            }
	    }
		
        /// <summary>
        /// Returns the live property object or null; its Value may be stale until Refresh.
        /// </summary>
        public SimulationProperty GetProperty(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetProperty(name);
            }
        }

        /// <summary>
        /// Gets the base value of a <see cref="SimulationProperty"/>.
        /// </summary>
        /// <param name="name">The property name.</param>
        public float GetPropertyBaseValue(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyBaseValue(name);
            }
        }

        /// <summary>
        /// Gets the index of a <see cref="SimulationProperty"/> in <see cref="properties"/> collection.
        /// </summary>
        /// <param name="name">The property name.</param>
        public int GetPropertyIndex(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyIndex(name);
            }
        }

        /// <summary>
        /// Returns the stored Value without refreshing it, so a stale value stays stale. A missing
        /// property reads as 0.
        /// </summary>
        public float GetPropertyValue(StaticString name)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyValue(name);
            }
        }

        public float GetPropertyValue(int nameHandle)
        {
            lock (SyncObject)
            {
                return this.Unsafe_GetPropertyValue(nameHandle);
            }
        }

        public bool IsPropertyDirty(StaticString propertyName)
        {
            lock (SyncObject)
            {
                return this.Unsafe_IsPropertyDirty(propertyName);
            }
        }

        /// <summary>
        /// Refreshes this object and, while the Children flag is set, its flagged subtree. Call it
        /// after changes to read settled values.
        /// </summary>
        public void Refresh()
		{
            lock (SyncObject)
            {
                this.Unsafe_Refresh();
            }
		}

        /// <summary>
        /// Removes every descriptor, then sets the base value of any property still left to zero.
        /// </summary>
        public void RemoveAllDescriptors()
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveAllDescriptors();
            }
        }

        public void RemoveAllDescriptors_ModifierForwardType_ChildrenOnly()
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
            }
        }

        public void RemoveChild(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveChild(child);
            }
        }

        public void RemoveChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            lock (SyncObject)
            {
                this.Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(child);
            }
        }

        /// <summary>
        /// Removes the first holder whose descriptor has this descriptor's name. Returns false for
        /// null or when nothing matches.
        /// </summary>
        public bool RemoveDescriptor(SimulationDescriptor descriptor)
        {
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptor(descriptor);
            }
        }

        /// <summary>
        /// Removes the <see cref="SimulationDescriptor"/> by its name.
        /// </summary>
        /// <param name="descriptorName"></param>
        public SimulationDescriptor RemoveDescriptorByName(StaticString descriptorName)
        {
            // Returns the removed descriptor, or null when no holder has that name.
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptorByName(descriptorName);
            }
        }

        /// <summary>
        /// True when at least one descriptor of the type was removed.
        /// </summary>
        public bool RemoveDescriptorsByType(StaticString descriptorType)
        {
            lock (SyncObject)
            {
                return this.Unsafe_RemoveDescriptorsByType(descriptorType);
            }
        }

        /// <summary>
        /// Renames the simulation object.
        /// The object must be disengaged from its parent.
        /// </summary>
        /// <param name="newName">A name not used by a sibling object.</param>
        public void Rename(StaticString newName)
        {
            // Refused with a warning while a parent exists. Renaming in place would leave the
            // parent's name-sorted children list out of order.
            lock (SyncObject)
            {
                this.Unsafe_Rename(newName);
            }
        }

        /// <summary>
        /// Sets the base value of a <see cref="SimulationProperty"/>.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <param name="value">The property value.</param>
        public void SetPropertyBaseValue(StaticString propertyName, float value)
        {
            lock (SyncObject)
            {
                this.Unsafe_SetPropertyBaseValue(propertyName, value);
            }
        }

        /// <summary>
        /// Internal method.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="pathIndex"></param>
        /// <param name="removing"></param>
        internal void Unsafe_ApplyAscendantProvider(SimulationModifierProvider provider, int pathIndex, bool removing)
        {
            if (removing)
            {
				// Simple loop in inverse order because we can remove something here
                for (int i = this.ascendantProviders.Count - 1; i >= 0; i--)
                {
                    // Matches on modifier descriptor and holder rather than on the provider
                    // reference, and only the last such entry is removed.
                    SimulationModifierProvider tmp = this.ascendantProviders.Data[i];
                    if (tmp.InternalModifierDescriptor == provider.InternalModifierDescriptor && tmp.InternalDescriptorHolder == provider.InternalDescriptorHolder)
                    {
                        this.ascendantProviders.RemoveAt(i);
                        this.ascendantProviderPathIndexes.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                this.ascendantProviders.Add(provider);
                this.ascendantProviderPathIndexes.Add(pathIndex);
            }
        }

        /// <summary>
        /// Internal method.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="pathIndex"></param>
        /// <param name="removing"></param>
        internal void Unsafe_ApplyDescendantProvider(SimulationModifierProvider provider, int pathIndex, bool removing)
        {
            if (removing)
            {
                // Simple loop in inverse order because we can remove something here
                for (int i = descendantProviders.Count - 1; i >= 0; i--)
                {
                    SimulationModifierProvider tmp = this.descendantProviders.Data[i];
                    if (tmp.InternalModifierDescriptor == provider.InternalModifierDescriptor 
                        && tmp.InternalDescriptorHolder == provider.InternalDescriptorHolder)
                    {
                        this.descendantProviders.RemoveAt(i);
                        this.descendantProviderPathIndexes.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                this.descendantProviders.Add(provider);
                this.descendantProviderPathIndexes.Add(pathIndex);
            }
        }

        /// <summary>
        /// Internal method.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="pathIndex"></param>
        /// <param name="removing"></param>
        internal void Unsafe_ApplyModifierProvider(SimulationModifierProvider provider, int pathIndex, bool removing)
        {
            if (removing)
            {
                // Get the property in list
                int propertyIndex = this.properties.BinarySearch(provider.InternalModifierDescriptor.TargetPropertyName);
                // Adding also returns early here, so nothing is ever attached to a missing target.
                if (propertyIndex < 0)
                {
                    return;
                }

                // Retrieve the property
                SimulationProperty simulationProperty = this.properties.Data[propertyIndex];

                // Sealed properties take no providers in either direction.
                if (simulationProperty.InternalPropertyDescriptor.IsSealed)
                {
                    return;
                }

                int modifiersCount = 0;
                if (simulationProperty.InternalModifierProviders != null)
                {
                    modifiersCount = simulationProperty.InternalModifierProviders.Count;
                }
                // Matches by reference. Only the first match is removed, together with its path
                // index at the same position.
                for (int i = 0; i < modifiersCount; i++)
                {
                    SimulationModifierProvider tmp = simulationProperty.InternalModifierProviders.Data[i];
                    if (tmp != provider)
                    {
                        continue;
                    }

                    simulationProperty.InternalModifierProviders.RemoveAt(i);
                    simulationProperty.InternalModifierProviderPathIndex.RemoveAt(i);

                    // Marks the property stale only if it is not already stale. SetPropertyDirty
                    // also pushes the mark to the parent and to dependants, so a repeat call would
                    // repeat that propagation.
                    int propertyOfBitsIndex = propertyIndex >> 3;
                    int propertyBitIndex = propertyIndex & SimulationObject.ModuloMask;
                    if ((this.propertyBits[propertyOfBitsIndex] & (1 << propertyBitIndex)) == 0)
                    {
                        this.SetPropertyDirty(propertyIndex, propertyOfBitsIndex, propertyBitIndex);
                    }

                    // Compute the target context
                    SimulationObject context = provider.InternalDescriptorHolder.InternalContext;
                    // Modifiers that search their value from the path read operands from this
                    // object instead of the holder's context. Adding uses the same rule, so the
                    // dependency links are undone against the same object.
                    if (provider.InternalModifierDescriptor.InternalSearchValueFromPath)
                    {
                        context = this;
                    }

                    // false unlinks the dependency recorded when this provider was added.
                    provider.InternalModifierDescriptor.UpdatePropertyDependence(this, context, simulationProperty, false, provider);
                    break;
                }
            }
            else
            {
                // Get the property in list
                int propertyIndex = this.properties.BinarySearch(provider.InternalModifierDescriptor.TargetPropertyName);
                if (propertyIndex < 0)
                {
                    return;
                }
                
                SimulationProperty simulationProperty = this.properties.Data[propertyIndex];

                // Sealed targets are skipped before any dependency is recorded.
                if (simulationProperty.InternalPropertyDescriptor.IsSealed)
                {
                    return;
                }

                // Compute the target context
                SimulationObject context = provider.InternalDescriptorHolder.InternalContext;
                if (provider.InternalModifierDescriptor.InternalSearchValueFromPath)
                {
                    context = this;
                }

                // Update the dependencies
                provider.InternalModifierDescriptor.UpdatePropertyDependence(this, context, simulationProperty, true, provider);

                // Update the order
                if (context == this && this.orderedPropertyIndexes != null
                    && !provider.InternalModifierDescriptor.ForEachPropertyOperand(checkDependancies, this, provider))
                {
                    // When the operand walk returns false, the current order is not trusted for
                    // this modifier, and the next Refresh rebuilds it.
                    this.SetDirtyFlags(DirtyFlags.ModifierOrders);
                }

                // In order to keep the provider order fix alphabetical order here
                if (simulationProperty.InternalModifierProviders == null)
                {
                    // Provider lists are created lazily, on the first provider.
                    simulationProperty.InternalModifierProviders = new FastList_Provider();
                    simulationProperty.InternalModifierProviderPathIndex = new FastList<int>(-1);
                }

                // Insert returns the position it chose. The path index goes to the same position,
                // so the two lists stay paired.
                int propertyProviderIndex = simulationProperty.InternalModifierProviders.Insert(provider);
                simulationProperty.InternalModifierProviderPathIndex.Insert(propertyProviderIndex, pathIndex);

                int propertyBitOfIndex = propertyIndex >> 3;
                int propertyBitIndex = propertyIndex & SimulationObject.ModuloMask;
                if ((this.propertyBits[propertyBitOfIndex] & (1 << propertyBitIndex)) == 0)
                {
                    this.SetPropertyDirty(propertyIndex, propertyBitOfIndex, propertyBitIndex);
                }
            }
        }

        /// <summary>
        /// Rejects null, unnamed and same-named children with a warning, and detaches a child that
        /// has another parent first. The order below matters: root-targeting providers are
        /// unapplied before the link exists, then providers are traversed across the new link, then
        /// dirty state is raised.
        /// </summary>
        internal void Unsafe_AddChild(SimulationObject child)
        {
            if (child == null)
            {
                Diagnostics.LogWarning("Cannot add a null simulation object, ignoring...");
                return;
            }

			if (StaticString.IsNullOrEmpty(child.Name))
			{
				Diagnostics.LogWarning("Cannot add a simulation object with an empty name, ignoring...");
				return;
			}

			// A non-negative result means a child with this name already exists; otherwise ~index
			// is the sorted insertion slot.
			int index = this.children.BinarySearch_ByVal(child.InternalNameAsString);
			if (index >= 0)
			{
				Diagnostics.LogWarning("Cannot add a simulation object twice to the same parent, ignoring...");
				return;
			}

            if (child.parent != null)
            {
                // Detaching registers the child as a root and reapplies its root providers; both
                // steps are undone just below.
                child.parent.Unsafe_RemoveChild(child, true);
            }

            // Unapply the ascendant providers that target the root
			SimulationModifierProvider provider = null;
            int ascendantProviderCount = child.ascendantProviders.Count;
            for (int i = 0; i < ascendantProviderCount; i++)
            {
                provider = child.ascendantProviders.Data[i];
                int pathIndex = child.ascendantProviderPathIndexes.Data[i];

                // A provider whose token at its current index names the root was applied to the
                // child as a root, and that no longer holds once the child has a parent.
                if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(Path<SimulationObject>.RootHandle))
                {
                    child.Unsafe_ApplyModifierProvider(provider, pathIndex, true);
                }
            }

            // Apply the tags and the properties relation
            child.parent = this;
            // ~index turns the negative search result into the slot that keeps children sorted;
            // for example, -3 becomes 2.
            this.children.Insert(~index, child);
            SimulationGlobal.Instance.Unsafe_RemoveRoot(child);

            // Note : This part is similar to Unsafe_AddDesendantProvider() but we need to edit in parallel each provider
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();

            // Apply also child using it
            ascendantProviderCount = child.ascendantProviders.Count;
			// A ParentOnly parent keeps its descendant providers from reaching the child.
			if (this.ModifierForward != ModifierForwardType.ParentOnly)
			{
				// Each descendant provider of this object continues from its own path index into
				// the new child.
				for (int i = 0, max = this.descendantProviders.Count; i < max; i++)
				{
					int providerPathIndex = this.descendantProviderPathIndexes.Data[i];
					context.Reset(this.descendantProviders.Data[i], providerPathIndex, false);
					context.Traverse(child);
				}
			}

            // A ChildrenOnly child sends nothing upward and does not mark the parent dirty.
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                // Apply the child
            for (int i = 0; i < ascendantProviderCount; i++)
            {
                // Compute the path ...
                int providerPathIndex = child.ascendantProviderPathIndexes.Data[i];
                // Each ascendant provider of the child continues from its own path index up
                // through this object.
                context.Reset(child.ascendantProviders.Data[i], providerPathIndex, false);
                context.Traverse(this);
			}
            }

			// Release context
            SimulationPathContext.ReleasePathContext(context);

			// Targets the descriptors holders

	        if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
	        {
		        this.SetDirtyFlags(DirtyFlags.Children);
		        // Marks composed properties of this object stale when the child holds a property
		        // of the same name.
		        this.PropagateChildrenChanged(child);
		        this.PropagateDirtyTags();
	        }
	    }

        /// <summary>
        /// Unlike Unsafe_AddChild, root-targeting providers are left alone, no dirty flags are
        /// raised, and only the parent's descendant providers reach the child.
        /// </summary>
        internal void Unsafe_AddChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            if (child == null)
            {
                Diagnostics.LogWarning("Cannot add a null simulation object, ignoring...");
                return;
            }

            if (StaticString.IsNullOrEmpty(child.Name))
            {
                Diagnostics.LogWarning("Cannot add a simulation object with an empty name, ignoring...");
                return;
            }

            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                this.Unsafe_AddChild(child);
                return;
            }

            int index = this.children.BinarySearch_ByVal(child.InternalNameAsString);
            if (index >= 0)
            {
                Diagnostics.LogWarning("Cannot add a simulation object twice to the same parent, ignoring...");
                return;
            }

            if (child.parent != null)
            {
                // The ChildrenOnly removal only unlinks, so no root registration or provider
                // reapply happens in between.
                child.parent.Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(child);
            }

            // Apply the tags and the properties relation
            child.parent = this;
            this.children.Insert(~index, child);
            SimulationGlobal.Instance.Unsafe_RemoveRoot(child);

            // Note : This part is similar to Unsafe_AddDesendantProvider() but we need to edit in parallel each provider
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();
            if (this.ModifierForward != ModifierForwardType.ParentOnly)
            {
                for (int i = 0, max = this.descendantProviders.Count; i < max; i++)
                {
                    int providerPathIndex = this.descendantProviderPathIndexes.Data[i];
                    context.Reset(this.descendantProviders.Data[i], providerPathIndex, false);
                    context.Traverse(child);
                }
            }
            // Release context
            SimulationPathContext.ReleasePathContext(context);
        }

        /// <summary>
        /// Properties must exist before modifiers are traversed, so the two steps run in this
        /// order.
        /// </summary>
        internal void Unsafe_AddDescriptor(SimulationDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            this.Unsafe_CreatePropertiesFrom(descriptor);
            this.Unsafe_AddModifiersFrom(descriptor);
        }

        /// <summary>
        /// Adds each property the descriptor declares that is not already present, keeping existing
        /// ones as they are. Proportional properties are linked only after the whole batch is in
        /// place.
        /// </summary>
        internal void Unsafe_CreatePropertiesFrom(SimulationDescriptor descriptor)
        {
            if (descriptor.SimulationPropertyDescriptors == null)
            {
                return;
            }

            // Capacity is reserved for the worst case, in which every declared property is new.
            int propertyCount = descriptor.SimulationPropertyDescriptors.Length;
            int newPropertiesCount = this.properties.Count + propertyCount;
            this.properties.EnsureCapacity(newPropertiesCount);
            // When the bit array might be too small, it is resized to one byte per property of the
            // worst-case count, which leaves spare bits; for example, 5 existing and 7 declared
            // gives 12 bytes.
            if (newPropertiesCount >= this.propertyBits.Length * 8)
            {
                Array.Resize<byte>(ref this.propertyBits, newPropertiesCount);
            }

            this.propertyToLink.Clear();
            for (int i = 0; i < propertyCount; i++)
            {
                SimulationPropertyDescriptor simulationPropertyDescriptor = descriptor.SimulationPropertyDescriptors[i];
                // Already present from another descriptor, so it is skipped and a shared property
                // is created only once.
                int searchedPropertyIndex = this.properties.BinarySearch(simulationPropertyDescriptor.InternalNameHandle);
                if (searchedPropertyIndex >= 0)
                {
                    continue;
                }

                SimulationProperty simulationProperty = SimulationHelpers.CreateSimulationProperty(simulationPropertyDescriptor, this);
                // The complement of the failed search is the sorted slot, and Unsafe_AddProperty
                // shifts the stale bits to match.
                this.Unsafe_AddProperty(~searchedPropertyIndex, simulationProperty);

                // Need to link them to the object because there is a cyclic dependency
                this.propertyToLink.Add(simulationProperty);
            }

            // Need to do this here because the all properties of the descriptor must be consistent
            // before to link them.
            for (int i = 0; i < this.propertyToLink.Count; i++)
            {
                SimulationProperty scimulationProperty = this.propertyToLink[i];
                SimulationProperty_Proportional proportional = scimulationProperty as SimulationProperty_Proportional;
                if (proportional != null)
                {
                    proportional.Link(this);
                }
            }
        }

        /// <summary>
        /// Registers the descriptor's tag and a new holder, and spreads the holder's modifiers.
        /// Providers keyed on the tag are unapplied first and reapplied after the tag is in place,
        /// so they are evaluated against the updated tag set.
        /// </summary>
        internal void Unsafe_AddModifiersFrom(SimulationDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            // The descriptor's InternalName is the tag that path tokens are tested against in the
            // tag checks.
            StaticString tag = descriptor.InternalName;

            // First remove all modifiers containing this tag
            this.CheckProvidersAgainstRemovingTag(tag);

            // Add the tag after
            if (descriptor.IsSerializable)
            {
                this.tags.AddTag(tag);
            }
            else
            {
                this.tags.AddTag_NonSerializable(tag);
            }

            // Apply modifier with target depending to 'this' or 'children'
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();
            // The holder takes this object as its context. Its providers are traversed from this
            // object starting at path token 0.
            SimulationDescriptorHolder descriptorHolder = new SimulationDescriptorHolder(this, descriptor);

            // Apply the descriptor (its modifiers) to this object
            if (descriptorHolder.Providers != null)
            {
                for (int i = 0; i < descriptorHolder.Providers.Length; i++)
                {
                    // Compute the desendant path ...
                    context.Reset(descriptorHolder.Providers[i], 0, false);
                    context.Traverse(this);
                }
            }
            SimulationPathContext.ReleasePathContext(context);

            // Add the tag after
            this.CheckProvidersAgainstNewTag(tag);
            // Added only after the new-tag check, so that check's pass over local holders does not
            // traverse this holder's providers a second time.
            this.descriptorHolders.Add(descriptorHolder);

            this.SetDirtyFlags(DirtyFlags.Tags);
            this.PropagateDirtyTags();
        }

        /// <summary>
        /// Copies state from a property with the same name handle, or does nothing when this object
        /// lacks one. The updated property is then marked stale.
        /// </summary>
        internal void Unsafe_CloneProperty(SimulationProperty propertyToClone)
        {
            int propertyIndex = this.properties.BinarySearch(propertyToClone.InternalPropertyNameHandle);
            if (propertyIndex < 0)
            {
                return;
            }

            SimulationProperty property = this.properties.Data[propertyIndex];
            property.CloneProperty(propertyToClone);

            int byteIndex = propertyIndex >> 3;
            int index = propertyIndex & ModuloMask;
            if ((this.propertyBits[byteIndex] & (1 << index)) == 0)
            {
                this.SetPropertyDirty(propertyIndex, byteIndex, index);
            }
        }

        internal bool Unsafe_ContainsProperty(StaticString propertyName)
        {
            int propertyIndex = this.Unsafe_GetPropertyIndex(propertyName);
            return propertyIndex >= 0;
        }

        /// <summary>
        /// Returns the first holder whose descriptor type handle matches, or null.
        /// </summary>
        internal SimulationDescriptor Unsafe_GetDescriptorFromType(StaticString type)
        {
            int descriptorHolderCount = this.DescriptorHolders.Count;
            for (int descriptorHolderIndex = 0; descriptorHolderIndex < descriptorHolderCount; descriptorHolderIndex++)
            {
                if (this.DescriptorHolders[descriptorHolderIndex].Descriptor.Type.Handle == type.Handle)
                {
                    return this.DescriptorHolders[descriptorHolderIndex].Descriptor;
                }
            }
            return null;
        }

        internal StaticString Unsafe_GetDescriptorNameFromType(StaticString type)
        {
            int descriptorHolderCount = this.DescriptorHolders.Count;
            for (int descriptorHolderIndex = 0; descriptorHolderIndex < descriptorHolderCount; descriptorHolderIndex++)
            {
                if (this.DescriptorHolders[descriptorHolderIndex].Descriptor.Type.Handle == type.Handle)
                {
                    return this.DescriptorHolders[descriptorHolderIndex].Descriptor.Name;
                }
            }
            return StaticString.Empty;
        }
        
        /// <summary>
        /// BinaryFind returns the property itself; the value readers below treat null as missing.
        /// </summary>
        internal SimulationProperty Unsafe_GetProperty(StaticString name)
        {
            return this.properties.BinaryFind(name);
        }

        internal SimulationProperty Unsafe_GetProperty(int nameHandle)
        {
            return this.properties.BinaryFind(nameHandle);
        }

        /// <summary>
        /// A missing property reads as 0, which looks the same as a real base value of zero.
        /// </summary>
        internal float Unsafe_GetPropertyBaseValue(StaticString name)
        {
            SimulationProperty simulationProperty = this.properties.BinaryFind(name);
            if (simulationProperty == null)
            {
                return 0.0f;
            }
            return simulationProperty.BaseValue;
        }

        internal float Unsafe_GetPropertyBaseValue(int nameHandle)
        {
            SimulationProperty simulationProperty = this.properties.BinaryFind(nameHandle);
            if (simulationProperty == null)
            {
                return 0.0f;
            }
            return simulationProperty.BaseValue;
        }

        internal int Unsafe_GetPropertyIndex(StaticString name)
        {
            return this.properties.BinarySearch(name);
        }

        internal float Unsafe_GetPropertyValue(StaticString name)
        {
            SimulationProperty simulationProperty = this.properties.BinaryFind(name);
            if (simulationProperty == null)
            {
                return 0.0f;
            }
            return simulationProperty.Value;
        }

        internal float Unsafe_GetPropertyValue(int nameHandle)
        {
            SimulationProperty simulationProperty = this.properties.BinaryFind(nameHandle);
            if (simulationProperty == null)
            {
                return 0.0f;
            }
            return simulationProperty.Value;
        }

        /// <summary>
        /// Gets the <see cref="SimulationProperty"/> value.
        /// </summary>
        /// <param name="propertyNameHandle">The property name.</param>
        /// <returns>Dirty property values will be refreshed on access.</returns>
        internal float Unsafe_GetRefreshedPropertyValue(int propertyNameHandle, int propertyContextRequestId = -1)
        {
            int index = this.properties.BinarySearch(propertyNameHandle);
            if (index < 0)
            {
                return 0.0f;
            }

            int byteIndex = index >> 3;
            int bitIndex = index & ModuloMask;

            int mask = 1 << bitIndex;
            // Recomputes only when the stale bit is set, then clears that bit, so the next read is
            // a plain lookup.
            if ((this.propertyBits[byteIndex] & mask) > 0)
            {
                // The default request id is -1, and callers may pass their own through.
                SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(propertyContextRequestId);
                SimulationProperty property = this.properties.Data[index];
                property.Value = context.Process(property, this);
                this.propertyBits[byteIndex] = (byte)(this.propertyBits[byteIndex] & ~mask);
            }

            return this.properties.Data[index].Value;
        }

        /// <summary>
        /// Gets the <see cref="SimulationProperty"/> value.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Dirty property values will be refreshed on access.</returns>
        internal float Unsafe_GetRefreshedPropertyValue(StaticString propertyName, int propertyContextRequestId = -1)
        {
            int index = this.properties.BinarySearch(propertyName);
            if (index < 0)
            {
                return 0.0f;
            }

            int byteIndex = index >> 3;
            int bitIndex = index & ModuloMask;

            int mask = 1 << bitIndex;
            if ((this.propertyBits[byteIndex] & mask) > 0)
            {
                SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(propertyContextRequestId);
                SimulationProperty property = this.properties.Data[index];
                property.Value = context.Process(property, this);
                this.propertyBits[byteIndex] = (byte)(this.propertyBits[byteIndex] & ~mask);
            }

            return this.properties.Data[index].Value;
        }


        /// <summary>
        /// A missing property reports false, because the index test short-circuits before the bit
        /// test.
        /// </summary>
        internal bool Unsafe_IsPropertyDirty(StaticString propertyName)
        {
            int propertyIndex = this.properties.BinarySearch(propertyName);
            return propertyIndex >= 0 && this.Unsafe_IsPropertyDirty(propertyIndex);
        }

        /// <summary>
        /// Children are refreshed first, then the order is rebuilt, then values are recomputed.
        /// UpdatePropertiesOrder normally raises the Properties flag, so a reorder leads to a full
        /// recompute within the same call.
        /// </summary>
        internal void Unsafe_Refresh()
        {
            if ((this.dirty & (uint)DirtyFlags.Children) > 0)
            {
                int count = this.children.Count;
                for (int i = 0; i < count; i++)
                {
                    // Recursion reaches children only while this object's Children flag is set,
                    // and SetDirtyFlags raises that flag up the chain whenever a descendant raises
                    // a flag.
                    this.children[i].Unsafe_Refresh();
                }
            }
            
            // Reordering comes before recomputing, so values are computed in the new order.
            if ((this.dirty & (uint)DirtyFlags.ModifierOrders) > 0)
            {
                this.UpdatePropertiesOrder();
            }

            // The recompute walks every property in order, and Unsafe_PropertyRefresh skips the
            // clean ones.
            if ((this.dirty & (uint)DirtyFlags.Properties) > 0)
            {
                this.PropertiesRefresh();
            }

            // Clears every flag, including AllPropertiesDirty and any flag no step tested.
            this.dirty = 0u;
        }

        /// <summary>
        /// Removes holders from the end through the private holder overload until none remain. It
        /// then zeroes the base values of surviving properties and marks tag-based properties stale
        /// up the chain.
        /// </summary>
        internal void Unsafe_RemoveAllDescriptors()
        {
            while (this.DescriptorHolders.Count > 0)
			{
				SimulationDescriptorHolder descriptorHolder = this.descriptorHolders[this.descriptorHolders.Count - 1];
				RemoveDescriptor(descriptorHolder);
			}

            for (int i = 0; i < this.properties.Count; i++)
            {
                this.properties.Data[i].BaseValue = 0.0f;
            }

            this.SetDirtyFlags(DirtyFlags.Properties);
            this.PropagateDirtyTags();
        }

        /// <summary>
        /// Strips descriptors and tags without traversing providers. Each property's providers are
        /// unlinked and disposed in place, base values are reset to 0, dependency lists are
        /// dropped, and then every stale bit is set.
        /// </summary>
        internal void Unsafe_RemoveAllDescriptors_ModifierForwardType_ChildrenOnly()
        {
            this.DescriptorHolders.Clear();
            this.tags.Clear();

            if (this.properties != null)
            {
                SimulationModifierProvider modifierProvider;
                for (int propertyIndex = 0; propertyIndex < this.properties.Count; propertyIndex++)
                {
                    SimulationProperty simulationProperty = this.properties.Data[propertyIndex];

                    int modifiersCount = 0;
                    if (simulationProperty.InternalModifierProviders != null)
                    {
                        modifiersCount = simulationProperty.InternalModifierProviders.Count;
                    }
                    for (int i = 0; i < modifiersCount; i++)
                    {
                        modifierProvider = simulationProperty.InternalModifierProviders.Data[i];

                        // Compute the target context
                        SimulationObject context = modifierProvider.InternalDescriptorHolder.InternalContext;
                        if (modifierProvider.InternalModifierDescriptor.InternalSearchValueFromPath)
                        {
                            context = this;
                        }
                        // Unlinks with the same context rule used when the provider was attached.
                        modifierProvider.InternalModifierDescriptor.UpdatePropertyDependence(this, context, simulationProperty, false, modifierProvider);

                        modifierProvider.Dispose();
                    }
                    simulationProperty.BaseValue = 0;

                    // The property starts bare; the next attached provider recreates these lists
                    // lazily.
                    simulationProperty.InternalModifierProviders = null;
                    simulationProperty.InternalModifierProviderPathIndex = null;
                    simulationProperty.PropertyWhichDependOnMe = null;
                    simulationProperty.PropertyFromWhichIDepend = null;
                }

                // Sets every bit in the array, including spare bits beyond the last property.
                for (int i = 0; i < this.propertyBits.Length; i++)
                {
                    this.propertyBits[i] = byte.MaxValue;
                }

                this.SetDirtyFlags(DirtyFlags.Properties);
            }
        }

        /// <summary>
        /// Reverse of Unsafe_AddChild: providers crossing the link are unapplied in both
        /// directions, the link is cut, the child may become a root again, and its root-targeting
        /// providers are reapplied. Dispose passes false for registerChildInRoots.
        /// </summary>
        internal void Unsafe_RemoveChild(SimulationObject child, bool registerChildInRoots = true)
        {
            if (child == null)
            {
                return;
            }

            if (!this.children.Contains(child))
            {
                return;
            }

            // Unapply ascendant provider and simulation properties links
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();

            // Unless the child is ChildrenOnly, its ascendant providers are unapplied from this
            // object upward, walking from the end so removals at or after the current position do
            // not shift entries still to visit.
            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                for (int i = child.ascendantProviders.Count - 1; i >= 0; i--)
                {
                    // Compute the ascendant path ...
                    int pathIndex = child.ascendantProviderPathIndexes.Data[i];
                    context.Reset(child.ascendantProviders.Data[i], pathIndex, true);
                    context.Traverse(this);
                }
            }

            // Unless this object is ParentOnly, its descendant providers are unapplied from the
            // child downward.
            if (this.ModifierForward != ModifierForwardType.ParentOnly)
            {
                for (int i = descendantProviders.Count - 1; i >= 0; i--)
                {
                    int pathIndex = this.descendantProviderPathIndexes.Data[i];
                    context.Reset(this.descendantProviders.Data[i], pathIndex, true);
                    context.Traverse(child);
                }
            }

            // Release the context
            SimulationPathContext.ReleasePathContext(context);

			child.parent = null;
			this.children.Remove(child);

            if (registerChildInRoots)
            {
                // The detached child joins the roots again, as it did when constructed.
                SimulationGlobal.Instance.Unsafe_AddRoot(child);
            }

            // Reapply the ascendant providers that target the root
			SimulationModifierProvider provider;
			int ascendantProviderCount = child.ascendantProviders.Count;
            // Now that the child is detached, providers whose current token names the root apply
            // to it again, reversing the matching step in Unsafe_AddChild.
            for (int i = 0; i < ascendantProviderCount; i++)
            {
                provider = child.ascendantProviders.Data[i];
				int pathIndex = child.ascendantProviderPathIndexes.Data[i];

                if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(Path<SimulationObject>.RootHandle))
				{
                    child.Unsafe_ApplyModifierProvider(provider, pathIndex, false);
				}
			}

            // Raises Children, marks stale the composed properties that share a name with the
            // child's, and marks tag-based properties stale up the chain.
            this.SetDirtyFlags(DirtyFlags.Children);
            this.PropagateChildrenChanged(child);
            this.PropagateDirtyTags();
		}

        /// <summary>
        /// Only unlinks a ChildrenOnly child: no provider unapplying, root registration or dirty
        /// marks. Other children go through RemoveChild, which re-enters the lock the caller
        /// already holds.
        /// </summary>
        internal void Unsafe_RemoveChild_ModifierForwardType_ChildrenOnly(SimulationObject child)
        {
            if (child == null)
            {
                return;
            }

            if (!this.children.Contains(child))
            {
                return;
            }

            if (child.ModifierForward != ModifierForwardType.ChildrenOnly)
            {
                this.RemoveChild(child);
                return;
            }

            child.parent = null;
            this.children.Remove(child);
        }

        internal bool Unsafe_RemoveDescriptor(SimulationDescriptor descriptor)
        {
			if (descriptor == null)
			{
				return false;
			}

			// Matches by InternalName rather than by reference, and removes only the first holder
			// of that name, even if the descriptor was added twice.
			var descriptorHolder = descriptorHolders.Find(match => match.Descriptor.InternalName == descriptor.InternalName);

			if (descriptorHolder == null)
			{
				return false;
			}

			// The private holder overload unapplies providers, updates the tag and drops
			// properties no other descriptor declares.
			RemoveDescriptor(descriptorHolder);
			PropagateDirtyTags();
			return true;
        }

        internal SimulationDescriptor Unsafe_RemoveDescriptorByName(StaticString descriptorName)
        {
            SimulationDescriptorHolder descriptorHolder = this.descriptorHolders.Find(match => match.Descriptor.InternalName == descriptorName);
            if (descriptorHolder == null)
            {
                return null;
            }

            SimulationDescriptor descriptor = descriptorHolder.Descriptor;
            this.RemoveDescriptor(descriptorHolder);
            this.PropagateDirtyTags();
            return descriptor;
        }
        
        internal bool Unsafe_RemoveDescriptorsByType(StaticString descriptorType)
        {
            bool result = false;
			// Iterates from the end, because each removal shortens DescriptorHolders.
			for (var descriptorHolderIndex = this.DescriptorHolders.Count - 1; descriptorHolderIndex >= 0; descriptorHolderIndex--)
			{
				if (this.DescriptorHolders[descriptorHolderIndex].Descriptor.Type == descriptorType)
				{
					result = true;
					RemoveDescriptor(this.DescriptorHolders[descriptorHolderIndex]);
				}
			}
            if (result)
            {
                // Tags are propagated once, after all removals, rather than once per holder.
                this.PropagateDirtyTags();
            }
            return result;
        }

        internal void Unsafe_Rename(StaticString newName)
        {
            if (parent != null)
            {
                Diagnostics.LogWarning("Cannot rename the object as it already has a parent.");
                return;
            }
            this.InternalName = newName;
            this.InternalNameAsString = (string)newName;
        }

        /// <summary>
        /// Setting the same value is a no-op that raises nothing; for example, setting 5 on a base
        /// of 5 leaves the bits untouched.
        /// </summary>
        internal void Unsafe_SetPropertyBaseValue(StaticString propertyName, float value)
        {
            int propertyIndex = this.Unsafe_GetPropertyIndex(propertyName);
            if (propertyIndex < 0)
            {
                return;
            }

            SimulationProperty property = this.properties.Data[propertyIndex];
            if (property.BaseValue != value)
            {
                property.BaseValue = value;

                int byteIndex = propertyIndex >> 3;
                int index = propertyIndex & ModuloMask;
                if ((this.propertyBits[byteIndex] & (1 << index)) == 0)
                {
                    this.SetPropertyDirty(propertyIndex, byteIndex, index);
                }
            }
        }

        /// <summary>
        /// Same as the name version, but searches by name handle.
        /// </summary>
        internal void Unsafe_SetPropertyBaseValue(int propertyNameHandle, float value)
        {
            int propertyIndex = this.properties.BinarySearch(propertyNameHandle);
            if (propertyIndex < 0)
            {
                return;
            }

            SimulationProperty property = this.properties.Data[propertyIndex];
            if (property.BaseValue != value)
            {
                property.BaseValue = value;

                int byteIndex = propertyIndex >> 3;
                int index = propertyIndex & ModuloMask;
                if ((this.propertyBits[byteIndex] & (1 << index)) == 0)
                {
                    this.SetPropertyDirty(propertyIndex, byteIndex, index);
                }
            }
        }

        /// <summary>
        /// Inserts the property at its sorted slot, keeps stale bits and ordered indexes aligned
        /// with the shifted positions, and marks the new property stale. The bit array grows by one
        /// byte once the current count fills it; for example, 8 properties in one byte grow it to
        /// two.
        /// </summary>
        internal void Unsafe_AddProperty(int propertyIndex, SimulationProperty property)
        {
            // Resize the properties bit
            if (this.properties.Count >= this.propertyBits.Length * 8)
            {
                Array.Resize<byte>(ref propertyBits, this.propertyBits.Length + 1);
            }

			// Appending at the end needs no bit shift.
			if (propertyIndex != this.properties.Count)
			{
				// Shift N bits next each time a property is added. Need to handle the carry retenue.
				byte SET_ON_MSB = 128;
				// Example: inserting at index 10 works on byte 1 from bit 2. Bits 2 to 7 move up
				// one place, the old bit 7 carries into bit 0 of byte 2, and every later byte
				// shifts left and takes the previous byte's carry.
				int indexOfBits = propertyIndex >> 3;
				int indexInBits = propertyIndex & ModuloMask;

				// Keeps the top bit of the slot's byte, which falls off the shift and moves into
				// the next byte.
				int nRetenue = (propertyBits[indexOfBits] & SET_ON_MSB);

				// Selects the bits of properties at or after the slot within this byte. The later
				// cast to byte drops bit 8, which the carry above has already saved.
				int nLowBitsMask = 255 << indexInBits;
				int value = propertyBits[indexOfBits] & nLowBitsMask;
				value <<= 1;

				// Bits below the slot stay where they are. The slot's own bit ends up clear, and
				// SetPropertyDirty sets it further down.
				propertyBits[indexOfBits] = (byte)((propertyBits[indexOfBits] & ~nLowBitsMask) | value);

				int retenue = 0;
				indexOfBits++;
				for (; indexOfBits < propertyBits.Length; indexOfBits++)
				{
					// Each later byte saves its own top bit as the next carry, shifts left, and
					// takes the incoming carry into bit 0.
					retenue = propertyBits[indexOfBits] & SET_ON_MSB;
					propertyBits[indexOfBits] = (byte)(propertyBits[indexOfBits] << 1);
					if (nRetenue > 0) propertyBits[indexOfBits]++;
					nRetenue = retenue;
				}
			}

            // From there, sort is done...
            this.properties.Insert(propertyIndex, property);

            if (this.orderedPropertyIndexes != null)
            {
                // Move the index which are concerned here
                for (int i = 0; i < this.orderedPropertyIndexes.Length; i++)
                {
                    // Ordered entries that point at or past the slot now point one further,
                    // matching the shifted store.
                    if (this.orderedPropertyIndexes[i] >= propertyIndex)
                    {
                        this.orderedPropertyIndexes[i]++;
                    }
                }

                // Update the order
                property.OrderedIndex = this.orderedPropertyIndexes.Length - 1;
                // The new property's sorted index is appended at the end of the evaluation order
                // until the next reorder.
                Array.Resize<int>(ref this.orderedPropertyIndexes, this.orderedPropertyIndexes.Length + 1);
                this.orderedPropertyIndexes[this.orderedPropertyIndexes.Length - 1] = propertyIndex;
            }

            // The new property is set stale without a prior test, since the shift left its bit
            // clear, and the Properties flag is raised.
            this.SetPropertyDirty(propertyIndex);
            this.SetDirtyFlags(DirtyFlags.Properties);
            // A proportional property forces a reorder on the next Refresh.
            if (property is SimulationProperty_Proportional)
            {
                this.SetDirtyFlags(DirtyFlags.ModifierOrders);
            }

            // Send events
            if (this.debugInfo != null)
            {
                // Debug listeners receive the sorted index the property was inserted at.
                this.debugInfo.AddProperty(propertyIndex);
            }
        }

        /// <summary>
        /// Applies providers matching the tag on this object, then on every descendant, marking
        /// each object's Tags flag. The tag is not added to any tag set here.
        /// </summary>
        internal void Unsafe_AddGlobalTag(StaticString tag)
        {
            this.CheckProvidersAgainstNewTag(tag);
             
            // Add the dirty flag
            this.SetDirtyFlags(DirtyFlags.Tags);

            // Apply also child using it
            int childrenCount = this.children.Count;
            for (int i = 0; i < childrenCount; i++)
            {
                this.children[i].Unsafe_AddGlobalTag(tag);
            }
        }

        /// <summary>
        /// No range check is made, so the index must come from a successful search.
        /// </summary>
        internal bool Unsafe_IsPropertyDirty(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int index = propertyIndex & ModuloMask;
            byte propertyBytes = this.propertyBits[byteIndex];

            return (propertyBytes & (1 << index)) > 0;
        }

        /// <summary>
        /// Recomputes one property if it is stale and clears its bit; PropertiesRefresh calls this
        /// in evaluation order.
        /// </summary>
        internal void Unsafe_PropertyRefresh(int propertyIndex, int propertyContextRequestId = -1)
        {
            int byteIndex = propertyIndex >> 3;
            int bitIndex = propertyIndex & ModuloMask;
            
            int mask = 1 << bitIndex;
            if ((this.propertyBits[byteIndex] & mask) > 0)
            {
                SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(propertyContextRequestId);
                SimulationProperty property = this.properties.Data[propertyIndex];
                property.Value = context.Process(property, this);
                this.propertyBits[byteIndex] = (byte)(this.propertyBits[byteIndex] & ~mask);
            }
        }

        internal void Unsafe_PropertyRefresh(StaticString propertyName, int propertyContextRequestId = -1)
        {
            // A missing name does nothing.
            int index = this.properties.BinarySearch(propertyName);
            if (index >= 0)
            {
                this.Unsafe_PropertyRefresh(index, propertyContextRequestId);
            }
        }

        /// <summary>
        /// Mirror of Unsafe_AddGlobalTag: unapplies tag-matching providers across the whole
        /// subtree.
        /// </summary>
        internal void Unsafe_RemoveGlobalTag(StaticString tag)
        {
			this.CheckProvidersAgainstRemovingTag(tag);

            // Add the dirty flag
            this.SetDirtyFlags(DirtyFlags.Tags);

            // Apply also child using it
            for (int i = 0, max = this.children.Count; i < max; i++)
            {
                this.children[i].Unsafe_RemoveGlobalTag(tag);
            }
        }

        /// <summary>
        /// Called on the object that owns the source property; the add flag chooses link or unlink.
        /// A missing source logs a warning and changes nothing.
        /// </summary>
        internal void Unsafe_UpdatePropertyDependency(int sourcePropertyNameHandle, SimulationObject modifierDestination, SimulationProperty targetProperty, bool add, SimulationModifierProvider provider)
        {
            SimulationProperty sourceProperty = this.Unsafe_GetProperty(sourcePropertyNameHandle);
            if (sourceProperty == null)
            {
                Diagnostics.LogWarning("--> Invalid modifier: source property {0} does not exists on {1}. Descriptor:{2}, Source:{3}", StaticString.GetStringFromHandle(sourcePropertyNameHandle), this.Name, provider.InternalDescriptorHolder.Descriptor.Name, provider.InternalDescriptorHolder.Context.Name);
                return;
            }

            // The source records the destination object and its property handle; the target
            // records this object and the source handle. PropagateDirtyProperty and the ordering
            // code walk these two records.
            sourceProperty.UpdatePropertyWhichDependOnMe(modifierDestination, targetProperty.InternalPropertyNameHandle, add);
            targetProperty.UpdatePropertyFromWhichIDepend(this, sourcePropertyNameHandle, add);
        }

        /// <summary>
        /// All cleanup runs only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(this.parent != null)
                {
                    // false keeps the detached object out of the root set.
                    this.parent.Unsafe_RemoveChild(this, false);
                    this.parent = null;
                }

                // Only objects flagged as roots are removed from SimulationGlobal here.
                if(this.InternalIsRoot)
                {
                    SimulationGlobal.Instance.RemoveRoot(this);
                }

                if(this.children != null)
                {
                    for(int i = 0; i < this.children.Count; i++)
                    {
                        SimulationObject child = this.children[i];
                        // Clearing the child's parent first makes its own Dispose skip
                        // Unsafe_RemoveChild, so this list is not changed while it is being
                        // walked.
                        child.parent = null;
                        child.Dispose();
                    }
                    this.children.Clear();
                }

                if(this.descriptorHolders != null)
                {
                    // Holders are disposed directly; their providers are not traversed for removal
                    // here.
                    for (int i = 0; i < descriptorHolders.Count; i++ )
                    {
                        descriptorHolders[i].Dispose();
                    }
                    this.descriptorHolders.Clear();
                }

                if(this.properties != null)
                {
                    for(int i = 0; i < this.properties.Count; i++)
                    {
                        SimulationProperty property = this.properties.Data[i];
                        property.Dispose();
                    }
                    this.properties.Clear();
                    // The order array is emptied along with the store, so it keeps one entry per
                    // property.
                    this.orderedPropertyIndexes = new int[0];
                }

                // Provider lists are only cleared; their entries are not unapplied.
                if(this.ascendantProviders != null)
                {
                    this.ascendantProviders.Clear();
                }

                if(this.descendantProviders != null)
                {
                    this.descendantProviders.Clear();
                }

                if(this.tags != null)
                {
                    this.tags.Clear();
                }
            }
        }

        /// <summary>
        /// Go through all the descendant (this object and his children, from the top to the bottom to check
        /// if somebody use the tag, in that case, apply it!
        /// </summary>
        /// <param name="tag"></param>
        private void CheckProvidersAgainstNewTag(StaticString tag)
        {
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();

            // Check parent if a modifiers contains tags
            if (this.parent != null)
            {
                // The parent's descendant providers whose token at their current index names the
                // tag are traversed from this object.
                for (int i = 0, max = this.parent.descendantProviders.Count; i < max; i++)
                {
                    SimulationModifierProvider provider = this.parent.descendantProviders.Data[i];

                    // If it's locally declared, the modifier has already been applied ...
                    if (provider.InternalDescriptorHolder.Context == this && provider.InternalDescriptorHolder.Descriptor.InternalName == tag)
                    {
                        continue;
                    }
                    int pathIndex = this.parent.descendantProviderPathIndexes.Data[i];
                    if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(tag))
                    {
                        context.Reset(provider, pathIndex, false);
                        context.Traverse(this);
                    }
                }
            }
            
            // Check children if modifiers contains parents node then apply if needed
            for (int i = 0, max = this.children.Count; i < max; i++)
            {
                SimulationObject child = this.children[i];
                // Each child's ascendant providers are tested at the token for this object's
                // level.
                for (int j = 0, maxProviderCount = child.ascendantProviders.Count; j < maxProviderCount; j++)
                {
                    SimulationModifierProvider provider = child.ascendantProviders.Data[j];

					// If it's locally declared, the modifier has already been applied ...
                    if (provider.InternalDescriptorHolder.Context == this && provider.InternalDescriptorHolder.Descriptor.InternalName == tag)
                    {
                        continue;
                    }

                    // Compute the ascendant path
                    int pathIndex = child.ascendantProviderPathIndexes.Data[j];
					
					// Skip the parent token
					if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(Path<SimulationObject>.FirstParentHandle))
                    {
                        // A parent token at the current index is stepped over, so the following
                        // token, which names this level, is the one tested.
                        pathIndex++;
                    }

					// Check token under parent belongs to child
					if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(tag))
                    {
                        context.Reset(provider, pathIndex, false);
                        context.Traverse(this);
                    }
                }
            }

			// Check with my descriptors if needed
			int localProviderCount = descriptorHolders.Count;
			// Own holders are checked too: providers whose first token names the tag are traversed
			// again from this object.
			for (int i = 0; i < localProviderCount; i++)
			{
				SimulationDescriptorHolder descriptorHolder = descriptorHolders[i];

				if (descriptorHolder.Providers == null)
				{
					continue;
				}

				for (int j = 0, max = descriptorHolder.Providers.Length; j < max; j++)
				{
					SimulationModifierProvider localProvider = descriptorHolder.Providers[j];
					if (localProvider.InternalModifierDescriptor.InternalPath.Internaltokens[0].Contains(tag))
					{
						context.Reset(localProvider, 0, false);
						context.Traverse(this);
					}
				}
			}

            // Release the context
            SimulationPathContext.ReleasePathContext(context);
        }

        /// <summary>
        /// Go through all the descendant (this object and his children from the top to the bottom to check
        /// if somebody use the tag, in that case, unapply it!
        /// </summary>
        /// <param name="tag"></param>
        private void CheckProvidersAgainstRemovingTag(StaticString tag)
        {
            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();
			
			// Check with my descriptors if needed
			int localModifierWithTagCount = descriptorHolders.Count;
			// Runs the three checks of the new-tag pass in reverse order, own holders first and
			// parent last, with removing set. The child and parent lists are walked from the end,
			// so removals at or after the current position do not shift entries still to visit.
			for (int i = 0; i < localModifierWithTagCount; i++)
			{
				SimulationDescriptorHolder descriptorHolder = descriptorHolders[i];

				if (descriptorHolder.Providers == null)
				{
					continue;
				}

				for (int j = 0, max = descriptorHolder.Providers.Length; j < max; j++)
				{
					SimulationModifierProvider localProvider = descriptorHolder.Providers[j];

					if (localProvider.InternalModifierDescriptor == null)
					{
						continue;
					}

					if (localProvider.InternalModifierDescriptor.InternalPath.Internaltokens[0].Contains(tag))
					{
						context.Reset(localProvider, 0, true);
						context.Traverse(this);
					}
				}
			}

            // Check children if modifiers contains parents node then apply if needed
            for (int i = 0, max = this.children.Count; i < max; i++)
            {
                SimulationObject child = this.children[i];
                int ascendantProviderCount = child.ascendantProviders.Count;
                for (int j = ascendantProviderCount - 1; j >= 0; j--)
                {
                    SimulationModifierProvider provider = child.ascendantProviders.Data[j];

                    // Compute the ascendant path
                    int pathIndex = child.ascendantProviderPathIndexes.Data[j];

                    // Skip the parent token
                    if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(Path<SimulationObject>.FirstParentHandle))
                    {
                        pathIndex++;
                    }

                    // Check token under parent belongs to child
                    if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(tag))
                    {
                        context.Reset(provider, pathIndex, true);
                        context.Traverse(this);
                    }
                }
            }

            // Check parent if a modifiers contains it
            if (this.parent != null)
            {
                int providerCount = this.parent.descendantProviders.Count;
                for (int i = providerCount - 1; i >= 0; i--)
                {
                    SimulationModifierProvider provider = this.parent.descendantProviders.Data[i];

                    // Compute the descendant path
                    int pathIndex = this.parent.descendantProviderPathIndexes.Data[i];
                    if (provider.InternalModifierDescriptor.InternalPath.Internaltokens[pathIndex].Contains(tag))
                    {
                        context.Reset(provider, pathIndex, true);
                        context.Traverse(this);
                    }
                }
            }

            // Release the context
            SimulationPathContext.ReleasePathContext(context);
        }

        /// <summary>
        /// Places a same-object dependency before the property that needs it. If the dependency is
        /// already placed, it must sit earlier, or false reports a cycle. Otherwise it is inserted
        /// at the property's slot and its own dependencies go in front of it recursively. Example:
        /// with the order [A], where A needs B, B takes slot 0 and A moves to 1.
        /// </summary>
        private bool InsertDependancy(SimulationProperty property, int dependancyPropertyNameHandle)
        {
            // Get the other property
            SimulationProperty otherProperty = this.properties.BinaryFind(dependancyPropertyNameHandle);
            // A dependency on a property this object does not hold is logged and reported as
            // failure.
            if (otherProperty == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The property {0} depends on a non exisiting property... {1}.", StaticString.GetStringFromHandle(property.InternalPropertyNameHandle), StaticString.GetStringFromHandle(dependancyPropertyNameHandle));
                return false;
            }

            // Look for last modifier displayed
            int otherOrderedIndex = otherProperty.OrderedIndex;
            // A non-negative OrderedIndex means the dependency has already been placed.
            if (otherOrderedIndex >= 0)
            {
                // In that case just check that the dependency is not cyclic
                if (otherOrderedIndex >= property.OrderedIndex)
                {
                    Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The property {0} depends on a non exisiting property... {1}.", StaticString.GetStringFromHandle(property.InternalPropertyNameHandle), StaticString.GetStringFromHandle(dependancyPropertyNameHandle));
                    return false;
                }
                return true;
            }

            // In other situation, simulate adding
            this.orderedProperties.Insert(property.OrderedIndex, otherProperty);
            otherProperty.OrderedIndex = property.OrderedIndex;
            // Every property after the inserted one, including the dependant itself, moves one
            // slot back.
            for (int i = property.OrderedIndex + 1; i < this.orderedProperties.Count; i++)
            {
                this.orderedProperties.Data[i].OrderedIndex++;
            }

            // Check dependancies
            int propertyNumberOfDependancies = 0;
            // The inserted property's own same-object dependencies then go in front of it.
            if (otherProperty.PropertyFromWhichIDepend != null)
            {
                propertyNumberOfDependancies = otherProperty.PropertyFromWhichIDepend.Count;
            }

            for (int j = 0; j < propertyNumberOfDependancies; j++)
            {
                PropertyDependency provider = otherProperty.PropertyFromWhichIDepend[j];
                // Only live links, with Reference above 0, to properties of this same object take
                // part in ordering; links to other objects do not.
                if (provider.Reference > 0 && provider.OtherObject == this && !this.InsertDependancy(otherProperty, provider.PropertyNameHandle))
                {
                    Diagnostics.LogError(Diagnostics.Flags.Gameplay, "A cylic reference have been found in the modifiers of the properties {0}, the other property is {1}.", StaticString.GetStringFromHandle(property.InternalPropertyNameHandle), StaticString.GetStringFromHandle(dependancyPropertyNameHandle));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Relies on orderedPropertyIndexes holding one entry per property, and refreshes in that
        /// order so same-object dependencies are computed before their dependants.
        /// </summary>
        private void PropertiesRefresh()
        {
            for (int i = 0, max = this.properties.Count; i < max; i++)
            {
                this.Unsafe_PropertyRefresh(this.orderedPropertyIndexes[i]);
            }
        }

		/// <summary>
		/// Unapplies the holder's providers and drops the holder. It removes the tag only when no
		/// other holder shares the descriptor name. Properties are then removed unless another
		/// remaining descriptor declares one with the same handle, and the holder is disposed last.
		/// </summary>
		private void RemoveDescriptor(SimulationDescriptorHolder descriptorHolder)
		{
			if (descriptorHolder == null)
			{
				return;
			}

			if (descriptorHolder.Descriptor == null)
			{
				return;
			}

            // Get a path context
            SimulationPathContext context = SimulationPathContext.GetPathContext();
            // Every provider of the holder is unapplied from this object, starting at token 0 as
            // when it was added.
            if (descriptorHolder.Providers != null)
            {
				for (int i = 0; i < descriptorHolder.Providers.Length; i++)
				{
					context.Reset(descriptorHolder.Providers[i], 0, true);
                    context.Traverse(this);
                }
            }

            SimulationPathContext.ReleasePathContext(context);

			// Remove it from Modifier with tag huge lists
			this.DescriptorHolders.Remove(descriptorHolder);

			// Global tag management
			bool containsAnother = false;
			// Another holder with the same name keeps the tag in place.
			for (int i = 0; i < DescriptorHolders.Count; i++)
			{
				var otherDescriptorHolder = DescriptorHolders[i];
				if (otherDescriptorHolder.Descriptor.InternalName == descriptorHolder.Descriptor.InternalName)
				{
					containsAnother = true;
					break;
				}
			}

			// Unapplies, removes the tag, then runs the new-tag pass for the same name, which
			// re-traverses every provider whose path token names this tag against the updated tag
			// set.
			if (!containsAnother)
			{
				this.CheckProvidersAgainstRemovingTag(descriptorHolder.Descriptor.InternalName);
				this.tags.RemoveTag(descriptorHolder.Descriptor.InternalName);
				this.CheckProvidersAgainstNewTag(descriptorHolder.Descriptor.InternalName);
				this.SetDirtyFlags(DirtyFlags.Tags);
			}

            // Remove the properties if not present in an other descriptor
            if (descriptorHolder.Descriptor.SimulationPropertyDescriptors != null)
            {
                for (int i = 0; i < descriptorHolder.Descriptor.SimulationPropertyDescriptors.Length; i++)
                {
                    SimulationPropertyDescriptor simulationProp = descriptorHolder.Descriptor.SimulationPropertyDescriptors[i];

                    int nameHandle = simulationProp.InternalNameHandle;
                    // A property already removed earlier in this loop, or never created, is
                    // skipped.
                    int propertyIndex = this.properties.BinarySearch(nameHandle);
                    if (propertyIndex < 0)
                    {
                        continue;
                    }

                    // Scans every remaining holder's declarations; a property that is still
                    // declared survives with its current state.
                    bool found = false;
                    for (int j = 0; j < this.DescriptorHolders.Count; j++)
                    {
                        SimulationDescriptorHolder desc = this.DescriptorHolders[j];
                        SimulationPropertyDescriptor[] propertyDescriptors = desc.Descriptor.SimulationPropertyDescriptors;
                        if (propertyDescriptors == null)
                        {
                            continue;
                        }

                        for (int k = 0; k < propertyDescriptors.Length; k++)
                        {
                            if (propertyDescriptors[k].InternalNameHandle == nameHandle)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found)
                    {
                        continue;
                    }

                    // Later iterations search by handle again, so the index shift caused by this
                    // removal does not misdirect them.
                    this.RemovePropertyAt(propertyIndex);
                }
            }
			descriptorHolder.Dispose();
		}

        /// <summary>
        /// Marks the property stale first, so the parent and dependants are told while it still
        /// sits at this index. It then unlinks its providers' dependencies, closes the gap in the
        /// evaluation order, and removes and disposes it.
        /// </summary>
        private void RemovePropertyAt(int propertyIndex)
        {
            SimulationProperty property = this.properties.Data[propertyIndex];

            // Shitf properties left
            int propertyBitOfIndex = propertyIndex >> 3;
            int propertyBitIndex = propertyIndex & ModuloMask;
            if ((this.propertyBits[propertyBitOfIndex] & (1 << propertyBitIndex)) == 0)
            {
                this.SetPropertyDirty(propertyIndex, propertyBitOfIndex, propertyBitIndex);
            }
            for (int i = this.propertyBits.Length, j = propertyIndex; j < i; j++)
            {
                if (j + 1 < i)
                {
                    this.propertyBits[j] = this.propertyBits[j + 1];
                }
                else
                {
                    this.propertyBits[j] = 0;
                }
            }

            // Update each modifier
            int numberOfProviders = 0;
            // Each provider on the property unlinks its dependencies, using the same context rule
            // as Unsafe_ApplyModifierProvider.
            if (property.InternalModifierProviders != null)
            {
                numberOfProviders = property.InternalModifierProviders.Count;
            }
            for (int i = 0; i < numberOfProviders; i++)
            {
                SimulationModifierProvider provider = property.InternalModifierProviders.Data[i];

                // Compute the target context
                SimulationObject context = provider.InternalDescriptorHolder.InternalContext;
                if (provider.InternalModifierDescriptor.InternalSearchValueFromPath)
                {
                    context = this;
                }

                provider.InternalModifierDescriptor.UpdatePropertyDependence(this, context, property, false, provider);
            }

            // Update each order
            if (this.orderedPropertyIndexes != null)
            {
                // Entries above the removed index drop by one, and entries after the removed one
                // move one slot forward. Example: [2,0,3,1] without index 1 gives [1,0,2].
                ushort removedProperty = (ushort)propertyIndex;
                bool reordering = false;
                for (int i = 0; i < this.orderedPropertyIndexes.Length; i++)
                {
                    if (this.orderedPropertyIndexes[i] > removedProperty)
                    {
                        this.orderedPropertyIndexes[i]--;
                    }
                    else if (this.orderedPropertyIndexes[i] == removedProperty)
                    {
                        reordering = true;
                        continue;
                    }

                    if (reordering)
                    {
                        this.orderedPropertyIndexes[i - 1] = this.orderedPropertyIndexes[i];
                    }
                }

                // Shortened by one to match the store after the removal.
                Array.Resize<int>(ref this.orderedPropertyIndexes, this.orderedPropertyIndexes.Length - 1);
            }
            // Both a reorder and a recompute are requested for the next Refresh.
            this.SetDirtyFlags(DirtyFlags.ModifierOrders | DirtyFlags.Properties);

            // Removed from the store only after the order array is fixed, and disposed after that.
            properties.RemoveAt(propertyIndex);
            property.Dispose();

            if (this.debugInfo != null)
            {
                this.debugInfo.RemovePropertyAt(propertyIndex);
            }
        }

        /// <summary>
        /// Pushes staleness to the parent and to dependants first, while this object's bits still
        /// show which properties were clean, then sets every bit. The AllPropertiesDirty flag turns
        /// repeat calls into no-ops until Refresh clears it.
        /// </summary>
        private void SetAllPropertyBitsDirty()
        {
            if ((this.dirty & (uint)DirtyFlags.AllPropertiesDirty) != 0u)
            {
                return;
            }

            this.PropagateAllDirty();

            for (int i = this.propertyBits.Length, j = 0; j < i; j++)
            {
                this.propertyBits[j] = byte.MaxValue;
            }

            this.SetDirtyFlags(DirtyFlags.Properties);
            this.SetDirtyFlags(DirtyFlags.AllPropertiesDirty);
        }

        /// <summary>
        /// Climbs further only when the parent does not already have the Children flag, so the walk
        /// stops at the first ancestor already flagged, and composed parent properties are marked
        /// on that first raise.
        /// </summary>
        private void SetDirtyFlags(DirtyFlags newFlag)
        {
            this.dirty |= (uint)newFlag;

			if (this.parent != null && ((this.parent.dirty & (uint)DirtyFlags.Children) == 0u))
            {
                this.parent.SetDirtyFlags(DirtyFlags.Children);
                this.parent.PropagateChildrenChanged(this);
            }
        }

        /// <summary>
        /// Sets the bit without testing it and pushes the staleness on. Callers test the bit first
        /// to avoid repeating the propagation.
        /// </summary>
        private void SetPropertyDirty(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int index = propertyIndex & ModuloMask;
            byte propertyBytes = this.propertyBits[byteIndex];
            
            this.propertyBits[byteIndex] = (byte)(propertyBytes | (1 << index));
            this.SetDirtyFlags(DirtyFlags.Properties);
            this.PropagateDirtyProperty(propertyIndex);
        }

        /// <summary>
        /// Same as the overload above, but with the byte and bit already computed by the caller.
        /// </summary>
        private void SetPropertyDirty(int propertyIndex, int byteIndex, int index)
        {
            byte propertyBytes = this.propertyBits[byteIndex];

            this.propertyBits[byteIndex] = (byte)(propertyBytes | (1 << index));
            this.SetDirtyFlags(DirtyFlags.Properties);
            this.PropagateDirtyProperty(propertyIndex);
        }
        
        /// <summary>
        /// Marks the parent's same-named property stale, which recurses up the tree, and marks
        /// every property recorded as depending on this one, on whatever object holds it.
        /// </summary>
        private void PropagateDirtyProperty(int propertyIndex)
        {
            SimulationProperty property = this.properties.Data[propertyIndex];
            int propertyNameHandle = property.InternalPropertyNameHandle;

            if (this.parent != null)
            {
                // Only a parent property with the same name handle is affected; a parent without
                // it ends the upward chain for this property.
                int index = this.parent.properties.BinarySearch(propertyNameHandle);
                if (index >= 0)
                {
                    int byteIndex = index >> 3;
                    int bitIndex = index & ModuloMask;
                    byte propertyBytes = parent.propertyBits[byteIndex];
                    if ((byte)(propertyBytes & (byte)(1 << bitIndex)) == 0)
                    {
                        parent.SetPropertyDirty(index, byteIndex, bitIndex);
                    }
                }
            }

            int propertyNumberOfDependancies = 0;
            if (property.PropertyWhichDependOnMe != null)
            {
                propertyNumberOfDependancies = property.PropertyWhichDependOnMe.Count;
            }

            for (int j = 0; j < propertyNumberOfDependancies; j++)
            {
                PropertyDependency provider = property.PropertyWhichDependOnMe[j];
                // Links whose reference count has dropped to 0 or below stay in the list but are
                // ignored.
                if (provider.Reference <= 0)
                {
                    continue;
                }

                SimulationObject modifierDestination = provider.OtherObject;
                int propertyDestinationIndex = modifierDestination.properties.BinarySearch(provider.PropertyNameHandle);
                if (propertyDestinationIndex < 0)
                {
                    continue;
                }

                int destinationByteIndex = propertyDestinationIndex >> 3;
                int destinationIndex = propertyDestinationIndex & ModuloMask;
                byte propertyBytes = modifierDestination.propertyBits[destinationByteIndex];

				if ((propertyBytes & (byte)(1 << destinationIndex)) <= 0)
                {
					modifierDestination.SetPropertyDirty(propertyDestinationIndex);
                }
            }
        }

        /// <summary>
        /// Marks stale every clean property that counts tag-based modifiers, then repeats on each
        /// ancestor up to the root.
        /// </summary>
        private void PropagateDirtyTags()
        {
            for (int i = 0; i < this.properties.Count; i++)
            {
                if (this.properties.Data[i].ModifierWithTagRefreshCount <= 0)
                {
                    continue;
                }

                int byteIndex = i >> 3;
                int index = i & ModuloMask;
                if ((this.propertyBits[byteIndex] & (1 << index)) > 0)
                {
                    continue;
                }

                this.SetPropertyDirty(i, byteIndex, index);
            }

            // Recurses upward whether or not anything changed at this level.
            if (this.parent != null)
            {
                this.parent.PropagateDirtyTags();
            }
        }
        
        private void PropagateChildrenChanged(SimulationObject child)
        {
            // Don't use shorcut here, because the "all dirty propagation" on "parent" will fail
            for (int i = 0, max = this.properties.Count; i < max; i++)
            {
                SimulationProperty simulationProperty = this.properties.Data[i];
                // Properties with no composition are skipped; a composed one is marked stale only
                // when the child also holds a property of that name.
                if (simulationProperty.InternalComposition == PropertyComposition.None)
                {
                    continue;
                }

                int byteIndex = i >> 3;
                int index = i & ModuloMask;
                byte propertyBytes = this.propertyBits[byteIndex];
                // Already stale properties are not touched again.
                if ((propertyBytes & (byte)(1 << index)) > 0)
                {
                    continue;
                }

                if (child.properties.BinarySearch(simulationProperty.InternalPropertyNameHandle) >= 0)
                {
                    this.SetPropertyDirty(i, byteIndex, index);
                }
            }
        }

        /// <summary>
        /// Works like PropagateDirtyProperty for every clean property at once, but leaves this
        /// object's own bits for the caller to set.
        /// </summary>
        private void PropagateAllDirty()
        {
            for (int i = 0, max = this.properties.Count; i < max; i++)
            {
                int byteIndex = i >> 3;
                int index = i & ModuloMask;
                byte propertyBytes = this.propertyBits[byteIndex];

                // Skips properties that are already stale, since their staleness was pushed when
                // they were marked.
                if ((propertyBytes & (byte)(1 << index)) > 0)
                {
                    continue;
                }

                SimulationProperty property = this.properties.Data[i];
                int propertyNameHandle = property.InternalPropertyNameHandle;

                if (this.parent != null)
                {
                    int parentIndex = this.parent.properties.BinarySearch(propertyNameHandle);
                    if (parentIndex >= 0)
                    {
                        int parentByteIndex = parentIndex >> 3;
                        int parentIndexIndex = parentIndex & ModuloMask;
                        byte parentPropertyBytes = this.parent.propertyBits[parentByteIndex];
                        if ((parentPropertyBytes & (byte)(1 << parentIndexIndex)) == 0)
                        {
                            this.parent.SetPropertyDirty(parentIndex, parentByteIndex, parentIndexIndex);
                        }
                    }
                }

                int propertyNumberOfDependancies = 0;
                if (property.PropertyWhichDependOnMe != null)
                {
                    propertyNumberOfDependancies = property.PropertyWhichDependOnMe.Count;
                }

                for (int j = 0; j < propertyNumberOfDependancies; j++)
                {
                    PropertyDependency provider = property.PropertyWhichDependOnMe[j];
                    if (provider.Reference <= 0)
                    {
                        continue;
                    }

                    SimulationObject modifierDestination = provider.OtherObject;
                    int propertyDestinationIndex = modifierDestination.properties.BinarySearch(provider.PropertyNameHandle);
                    if (propertyDestinationIndex < 0)
                    {
                        continue;
                    }

                    int destinationByteIndex = propertyDestinationIndex >> 3;
                    int destinationIndex = propertyDestinationIndex & ModuloMask;
                    propertyBytes = modifierDestination.propertyBits[destinationByteIndex];

                    if ((propertyBytes & (byte)(1 << destinationIndex)) <= 0)
                    {
                        modifierDestination.SetPropertyDirty(propertyDestinationIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Clears one stale bit without recomputing the value.
        /// </summary>
        private void SetPropertyBitRefreshed(int propertyIndex)
        {
            int byteIndex = propertyIndex >> 3;
            int index = propertyIndex & ModuloMask;
            byte propertyByte = this.propertyBits[byteIndex];
            this.propertyBits[byteIndex] = (byte)(propertyByte & ~(1 << index));
        }

        /// <summary>
        /// Rebuilds the evaluation order from scratch. Every OrderedIndex is reset to -1, each
        /// unplaced property is appended in sorted order, and its same-object dependencies are
        /// inserted ahead of it. The result is then written into orderedPropertyIndexes, and every
        /// bit is set stale.
        /// </summary>
        private void UpdatePropertiesOrder()
        {
            int count = this.properties.Count;

            // Init orderedProperty
            if (this.orderedPropertyIndexes == null || this.orderedPropertyIndexes.Length != count)
            {
                // Reallocated only when the count has changed; otherwise every slot is overwritten
                // below.
                this.orderedPropertyIndexes = new int[count];
            }

            SimulationProperty[] properties = this.properties.Data;
            for (int i = 0; i < count; i++)
            {
                // -1 marks a property not yet placed in this pass.
                properties[i].OrderedIndex = -1;
            }
            this.orderedProperties.Clear();

            for (int i = 0; i < count; i++)
            {
                SimulationProperty property = properties[i];
                // Already placed as another property's dependency earlier in this pass.
                if (property.OrderedIndex >= 0)
                {
                    continue;
                }

                // Appended at the end; dependency inserts can push it back.
                property.OrderedIndex = this.orderedProperties.Count;
                this.orderedProperties.Add(property);

                int propertyNumberOfDependancies = 0;
                if (property.PropertyFromWhichIDepend != null)
                {
                    propertyNumberOfDependancies = property.PropertyFromWhichIDepend.Count;
                }

                for (int j = 0; j < propertyNumberOfDependancies; j++)
                {
                    PropertyDependency providerDesc = property.PropertyFromWhichIDepend[j];
                    // Same filter as InsertDependancy: only live links to properties on this same
                    // object.
                    if (providerDesc.Reference > 0 && providerDesc.OtherObject == this && !this.InsertDependancy(property, providerDesc.PropertyNameHandle))
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Gameplay, "A cylic reference have been found in the modifiers other dependencies of the properties {0}, the other property is {1}.", StaticString.GetStringFromHandle(property.InternalPropertyNameHandle), StaticString.GetStringFromHandle(providerDesc.PropertyNameHandle));
                        // On a cycle, the method returns here, before the index array is rebuilt
                        // and before any bit is marked.
                        return;
                    }
                }
            }

            SimulationProperty[] datas = this.orderedProperties.Data;
            for (int propertyIndex = 0; propertyIndex < count; propertyIndex++)
            {
                // Maps each ordered property back to its index in the sorted store.
                this.orderedPropertyIndexes[propertyIndex] = this.properties.BinarySearch(datas[propertyIndex].InternalPropertyNameHandle);
            }
            // A new order invalidates every value, so all bits and the Properties flag are raised.
            this.SetAllPropertyBitsDirty();
        }

        /// <summary>
        /// Simple structure use to serialize the property.
        /// </summary>
        /// <remarks>
        /// Do not serialized <see cref="SimulationProperty.Value"/> because is value is
        /// computed on the deserialization.
        /// </remarks>
        private struct PropertySerializer : ISerializable
        {
            /// <summary>
            /// Pairs a property name with the number from GetSerializedValue, which reading
            /// restores through SetSerializedBaseValue.
            /// </summary>
            public PropertySerializer(StaticString name, float baseValue)
                : this()
            {
                this.Name = name;
                this.BaseValue = baseValue;
            }

            public StaticString Name { get; private set; }

            public float BaseValue { get; private set; }

            /// <summary>
            /// Both values are stored as attributes; there are no elements to write.
            /// </summary>
            public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
            {
                this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
                this.BaseValue = serializer.SerializeAttribute<float>("BaseValue", this.BaseValue);
            }

            public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
            {
            }
        }
    }
}
