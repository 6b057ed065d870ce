/*
 * Collects population desires to apply for one empire, where each desire is an affinity, a name
 * and an optional context GUID. Callers create the order with an empty list and add entries
 * through AddDesireToApply before packing. Pack writes a count and then lets each
 * DesireToApplyData write its own three fields. Unpack rebuilds the entries in the same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

public class OrderApplyPopulationDesires : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyPopulationDesires";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Local)]
    public List<DesireToApplyData> DesiresToApply { get; private set; }

    public OrderApplyPopulationDesires(int empireIndex) : base(empireIndex)
    {
        this.DesiresToApply = new List<DesireToApplyData>();
    }

    /// <summary>
    /// Passes GameEntityGUID.Zero, so the desire has no context.
    /// </summary>
    public void AddDesireToApply(StaticString affinity, StaticString name)
    {
        this.AddDesireToApply(affinity, name, GameEntityGUID.Zero);
    }

    public void AddDesireToApply(StaticString affinity, StaticString name, GameEntityGUID contextGUID)
    {
        this.DesiresToApply.Add(new DesireToApplyData(affinity, name, contextGUID));
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.DesiresToApply.Count);
        for (int i = 0; i < this.DesiresToApply.Count; i++)
        {
            this.DesiresToApply[i].Pack(writer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int count = reader.ReadInt32();
        // Unpack creates the list only when it is null. If a list already exists, the unpacked
        // entries are appended after any entries it already holds.
        if (this.DesiresToApply == null)
        {
            this.DesiresToApply = new List<DesireToApplyData>(count);
        }
        for (int i = 0; i < count; i++)
        {
            DesireToApplyData desire = new DesireToApplyData();
            desire.Unpack(reader);
            this.DesiresToApply.Add(desire);
        }
    }

    /// <summary>
    /// A private overload that adds a prebuilt entry to the list as is.
    /// </summary>
    private void AddDesireToApply(DesireToApplyData desire)
    {
        this.DesiresToApply.Add(desire);
    }

    public class DesireToApplyData
    {
        
        public StaticString Affinity { get; private set; }

        
        public StaticString Name { get; private set; }

        
        public GameEntityGUID ContextGUID { get; private set; }

        /// <summary>
        /// The outer Unpack uses this constructor to create an entry before its fields are read
        /// from the stream.
        /// </summary>
        public DesireToApplyData()
        {
            // Empty.
        }

        public DesireToApplyData(StaticString affinity, StaticString name) : this(affinity, name, GameEntityGUID.Zero)
        {
            // Empty.
        }

        public DesireToApplyData(StaticString affinity, StaticString name, GameEntityGUID contextGUID)
        {
            this.Affinity = affinity;
            this.Name = name;
            this.ContextGUID = contextGUID;
        }

        /// <summary>
        /// Affinity and Name are written through ToString() and read back as strings that convert
        /// to StaticString. The context GUID follows and is read back with ReadUInt64.
        /// </summary>
        public void Pack(BinaryWriter writer)
        {
            writer.Write(this.Affinity.ToString());
            writer.Write(this.Name.ToString());
            writer.Write(this.ContextGUID);
        }

        public void Unpack(BinaryReader reader)
        {
            this.Affinity = reader.ReadString();
            this.Name = reader.ReadString();
            this.ContextGUID = reader.ReadUInt64();
        }
    }
}
