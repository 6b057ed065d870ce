/*
 * Base for the target a quest effect is applied to. Subclasses designate the galaxy, a
 * constellation or a set of entities, and apply or remove a definition across that target.
 * Serialization and Pack/Unpack do nothing here, so a subclass that stores no identity needs no
 * overrides.
 */
using System.IO;
using Cyrotor.Serialization;

/// <summary>
/// Context provided to the quest effect
/// </summary>
public abstract class QuestEffectContext : ISerializable
{
    #region Default Class
    public QuestEffectContext()
    {
    }
    #endregion

    #region ISerializable Members
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
    #endregion

    public virtual void Pack(BinaryWriter writer)
    {
    }

    public virtual void Unpack(BinaryReader reader)
    {
    }

    public abstract void ApplyEffect(QuestEffectDefinition definition);

    public abstract void RemoveEffect(QuestEffectDefinition definition);

    public abstract string BuildContextString();

    public abstract bool Equals(QuestEffectContext other);
}
