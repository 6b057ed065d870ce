/*
 * Records one edit to a contract's term list, tagged with an option index. Add carries a term with
 * Index -1, Refresh carries a term and an index, and Remove carries only an index. Pack and Unpack
 * send the change over a binary stream as an action byte, the index, the option index, the term's
 * full type name (empty when there is no term) and then the term's own packed data, so both must
 * follow exactly that order. Unpack rebuilds the term from its type name without running any
 * constructor, so the term's own Unpack has to restore all of its state.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;

public class DiplomaticTermChange
{
    /// <summary>
    /// Private setter; only the constructor and Unpack assign it.
    /// </summary>
    public int OptionIndex { get; private set; }

    public CollectionChangeAction Action;
    public int Index;
    public DiplomaticTerm Term;

    public DiplomaticTermChange()
    {
    }

    public DiplomaticTermChange(CollectionChangeAction action, DiplomaticTerm term, int index, int optionIndex)
    {
        this.Action = action;
        this.Term = term;
        this.Index = index;
        this.OptionIndex = optionIndex;
    }

    public static DiplomaticTermChange Add(DiplomaticTerm term, int optionIndex = 0)
    {
        // Index -1 marks that an added term has no list position yet.
        return new DiplomaticTermChange(CollectionChangeAction.Add, term, -1, optionIndex);
    }

    public static DiplomaticTermChange Refresh(DiplomaticTerm term, int index, int optionIndex = 0)
    {
        return new DiplomaticTermChange(CollectionChangeAction.Refresh, term, index, optionIndex);
    }

    public static DiplomaticTermChange Remove(int index, int optionIndex = 0)
    {
        return new DiplomaticTermChange(CollectionChangeAction.Remove, null, index, optionIndex);
    }

    public virtual void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        // The action is narrowed to a byte, so only enum values from 0 to 255 round-trip.
        writer.Write((byte)this.Action);
        writer.Write(this.Index);
        writer.Write(this.OptionIndex);
        // An empty name stands for no term; Unpack reads it back as Term = null and expects no
        // payload to follow.
        string text = (this.Term != null) ? this.Term.GetType().FullName : string.Empty;
        writer.Write(text);
        if (this.Term != null)
        {
            this.Term.Pack(writer);
        }
    }

    public virtual void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        this.Action = (CollectionChangeAction)reader.ReadByte();
        this.Index = reader.ReadInt32();
        this.OptionIndex = reader.ReadInt32();
        this.Term = null;
        string text = reader.ReadString();
        if (!string.IsNullOrEmpty(text))
        {
            // Throws when the name does not resolve to a type, for example when a term class has
            // been renamed since the data was written.
            Type type = Type.GetType(text);
            if (type == null)
            {
                throw new Exception("Can't get diplomatic term type " + text);
            }
            // GetUninitializedObject skips every constructor and every field initializer; the as
            // cast throws below when the type is not a DiplomaticTerm.
            this.Term = (FormatterServices.GetUninitializedObject(type) as DiplomaticTerm);
            if (this.Term == null)
            {
                throw new Exception("Can't create instance of type " + text);
            }
            this.Term.Unpack(reader);
        }
    }

    /// <summary>
    /// Any value outside Add, Remove and Refresh gives an empty string.
    /// </summary>
    public override string ToString()
    {
        switch (this.Action)
        {
            case CollectionChangeAction.Add:
                return string.Format("Add {0}", this.Term);
            case CollectionChangeAction.Remove:
                return string.Format("Remove {0}", this.Index);
            case CollectionChangeAction.Refresh:
                return string.Format("Refresh {0} - {1}", this.Index, this.Term);
            default:
                return string.Empty;
        }
    }
}
