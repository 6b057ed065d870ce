/*
 * Base for rewards an empire receives after an encounter. Each reward carries the GUID of its
 * encounter group. Subclasses decide what happens on the client and on the server. Pack and Unpack
 * handle that GUID first, so each subclass's own data follows it in the stream.
 */
using System;
using System.IO;

public abstract class EncounterEmpireReward : IDisposable
{
    #region constructor
    public EncounterEmpireReward(GameEntityGUID groupEncounterGUID)
    {
        this.GroupEncounterGUID = groupEncounterGUID;
    }
    #endregion

    // PROPERTIES
    public GameEntityGUID GroupEncounterGUID { get; private set; }

    // FIELDS
    protected bool disposed;

    // METHODS
    public abstract void ClientApplyReward(Empire empire, Encounter encounter);
    public abstract void ServerApplyReward(Empire empire, Encounter encounter);
    public void Dispose()
    {
        this.Dispose(true);
    }
    public virtual void Pack(BinaryWriter writer)
    {
        // The GUID is written as a 64-bit unsigned integer, and Unpack must read the same width at
        // the same position.
        writer.Write((UInt64)this.GroupEncounterGUID);
    }
    public virtual void Unpack(BinaryReader reader)
    {
        this.GroupEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #region protected
    /// <summary>
    /// The object is marked disposed only when disposing is true, and a repeated call returns at
    /// once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }
        if (disposing)
        {
            disposed = true;
        }
    }
    #endregion
}
