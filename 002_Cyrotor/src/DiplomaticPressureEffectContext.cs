/*
 * Holds the initiator and target empires of a pressure effect and saves them as empire indices.
 * SerializeAttributes writes each index, with -1 for a missing empire, and keeps the value it gets
 * back. LoadGame then looks those indices up in game.Empires and skips any that are negative. The
 * subclasses add their own attributes after calling the base.
 */
using System;
using Cyrotor.Serialization;

public class DiplomaticPressureEffectContext : IDisposable, ISerializable
{
    protected bool disposed;

    /// <summary>
    /// -1 means no empire. Both indices stay -1 until SerializeAttributes runs, so calling LoadGame
    /// before that leaves the empires unchanged.
    /// </summary>
    private int serializedInitiatorEmpireIndex = -1;

    private int serializedTargetEmpireIndex = -1;

    public DiplomaticPressureEffectContext(Empire initiatorEmpire, Empire targetEmpire)
    {
        this.InitiatorEmpire = initiatorEmpire;
        this.TargetEmpire = targetEmpire;
    }

    protected DiplomaticPressureEffectContext()
    {
    }

    public Empire InitiatorEmpire { get; protected set; }

    public Empire TargetEmpire { get; protected set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void LoadGame(Game game)
    {
        // A negative index leaves the property as it was, so an empire that was saved as null
        // stays null on a deserialized context.
        if (this.serializedInitiatorEmpireIndex >= 0)
        {
            this.InitiatorEmpire = game.Empires[this.serializedInitiatorEmpireIndex];
        }

        if (this.serializedTargetEmpireIndex >= 0)
        {
            this.TargetEmpire = game.Empires[this.serializedTargetEmpireIndex];
        }
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.serializedInitiatorEmpireIndex = serializer.SerializeAttribute<int>("InitiatorEmpire", this.InitiatorEmpire != null ? this.InitiatorEmpire.Index : -1);
        this.serializedTargetEmpireIndex = serializer.SerializeAttribute<int>("TargetEmpire", this.TargetEmpire != null ? this.TargetEmpire.Index : -1);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        // This logs on the first call even when disposing is false, but only disposing true clears
        // the empires and marks the context disposed.
        Game.Log("[Diplo] Disposing {0}...", this.GetType());
        if (disposing)
        {
            this.InitiatorEmpire = null;
            this.TargetEmpire = null;
            this.disposed = true;
        }
    }
}
