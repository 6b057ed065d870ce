/*
 * Groups empires into a named, serializable membership list with a capacity limit and a lock
 * counter. Each member is held as an AllianceEmpire that points back to this alliance. AddEmpire
 * and RemoveEmpire are the only paths that change membership, and each raises
 * OnEmpireCollectionChange; assigning UserLocalizedName raises OnRename. The display name comes
 * from the user-given name first and otherwise from the localized title of the GUI element. After
 * deserialization, LoadGame must run so each member can resolve its Empire from the game by its
 * saved index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;

/// <summary>
/// Enumerating an Alliance yields the AllianceEmpire wrappers in insertion order, straight from the
/// internal List, so adding or removing members inside a foreach over it invalidates the
/// enumerator.
/// </summary>
public class Alliance : ISerializable, IGameEntity, IEnumerable<AllianceEmpire>, IEnumerable
{
    public event CollectionChangeEventHandler OnEmpireCollectionChange;
    public event EventHandler OnRename;
    public GameEntityGUID GUID { get; private set; }
    public AllianceGuiElement GuiElement { get; private set; }

    /// <summary>
    /// Counts GetLock calls not yet matched by ReleaseLock. It is saved with the alliance, so a
    /// lock held when the game is saved is still held after loading.
    /// </summary>
    private int lockCount;
    private string privateUserLocalizedName;
    public string UserLocalizedName
    {
        get
        {
            return this.privateUserLocalizedName;
        }
        set
        {
            // The next line raises OnRename on every assignment, even when the value is unchanged,
            // so the assignment in SerializeAttributes also notifies any subscribers.
            this.privateUserLocalizedName = value;
            this.NotifyRename();
        }
    }

    public string LocalizedName
    {
        // Worked precedence: a user name of "Red Pact" is returned as is. A null or empty user
        // name falls back to the localized GuiElement title. With neither available, an error is
        // logged and an empty string is returned.
        get
        {
            if (!string.IsNullOrEmpty(this.UserLocalizedName))
            {
                return this.UserLocalizedName;
            }

            if (this.GuiElement != null)
            {
                return Gui.Localize(this.GuiElement.Title);
            }

            Gui.LogError("Could not determine a localized name for alliance #{0}", this.GUID);
            return string.Empty;
        }
    }

    public int MaxEmpireCount { get; private set; }
    public int EmpireCount
    {
        get
        {
            return this.empires.Count;
        }
    }

    public bool IsTeam { get; private set; }

    public IEnumerator<AllianceEmpire> AllianceEmpires
    {
        get
        {
            return this.empires.GetEnumerator();
        }
    }

    /// <summary>
    /// Builds a new list on every call, with each member's Empire GUID cast to ulong in member
    /// order. The casts need each member's Empire to be resolved, which happens in the constructor
    /// or after LoadGame.
    /// </summary>
    public List<ulong> AllianceEmpiresGuids
    {
        get
        {
            List<ulong> aes = new List<ulong>(this.empires.Count);
            for (int i = 0; i < this.empires.Count; i++)
            {
                aes.Add((ulong)this.empires[i].Empire.GUID);
            }

            return aes;
        }
    }

    private List<AllianceEmpire> empires = new List<AllianceEmpire>();

    public Alliance()
    {
    }

    public Alliance(GameEntityGUID guid, string userLocalizedName, int maxEmpires, bool isTeam = false)
    {
        this.GUID = guid;
        this.MaxEmpireCount = maxEmpires;
        this.UserLocalizedName = userLocalizedName;
        this.IsTeam = isTeam;
    }

    /// <summary>
    /// The empty user name passed to the chained constructor leaves LocalizedName to use the
    /// GuiElement title. The chained setter raises OnRename before GuiElement is assigned.
    /// </summary>
    public Alliance(GameEntityGUID guid, AllianceGuiElement guiElement, int maxEmpires, bool isTeam = false)
        : this(guid, string.Empty, maxEmpires, isTeam)
    {
        this.GuiElement = guiElement;
    }

    /// <summary>
    /// Each field is set to the value the serializer returns for its key.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.MaxEmpireCount = serializer.SerializeAttribute<int>("MaxEmpireCount", this.MaxEmpireCount);
        this.lockCount = serializer.SerializeAttribute<int>("LockCount", this.lockCount);
        this.IsTeam = serializer.SerializeAttribute("IsTeam", IsTeam);
        // A null name is handed to the serializer as an empty string, which LocalizedName treats
        // the same as no user name.
        this.UserLocalizedName = serializer.SerializeAttribute<string>("UserLocalizedName", this.UserLocalizedName ?? string.Empty);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The GuiElement is stored through a DatabaseElementSerializer over the AllianceGuiElement
        // database, and it is read back from the wrapper's Element after serialization.
        this.empires = serializer.SerializeElement<AllianceEmpire>("AllianceEmpires", this.empires, "AllianceEmpire");
        var guiElementSerializer = new DatabaseElementSerializer<AllianceGuiElement>(this.GuiElement, Databases.GetDatabase<AllianceGuiElement>(false));
        guiElementSerializer = serializer.SerializeElement("GuiElement", guiElementSerializer);
        this.GuiElement = guiElementSerializer.Element;
    }

    public bool IsLocked
    {
        get
        {
            return this.lockCount > 0;
        }
    }

    public int LockCount
    {
        get
        {
            return this.lockCount;
        }
    }

    public void GetLock()
    {
        this.lockCount++;
    }

    public void ReleaseLock()
    {
        // Clamps at zero, so surplus releases do no harm: a count of 1 becomes 0 and then stays 0.
        this.lockCount = this.lockCount > 0 ? this.lockCount - 1 : 0;
    }

    /// <summary>
    /// Rebinds every member's Empire and its back-reference to this alliance. Lookups such as
    /// Contains(int) and AllianceEmpiresGuids depend on this after a load.
    /// </summary>
    public void LoadGame(Game game)
    {
        for (int i = 0; i < this.empires.Count; i++)
        {
            this.empires[i].LoadGame(game, this);
        }
    }

    public AllianceEmpire AddEmpire(Empire empire)
    {
        // A null empire throws NullReferenceException rather than ArgumentNullException.
        if (empire == null)
        {
            throw new NullReferenceException("empire");
        }

        // Membership is compared by Empire reference. A match is reported through Game.LogError,
        // and the check does not return here.
        if (this.empires.Exists(ae => ae.Empire == empire))
        {
            Game.LogError("Empire is already registered in the alliance.");
        }

        // Capacity is checked through Game.Assert. For example, with MaxEmpireCount 4 and 4
        // members, the assertion reports that the alliance is full.
        Game.Assert(this.empires.Count < this.MaxEmpireCount, "Cannot add empire: the alliance is full.");

        AllianceEmpire allianceEmpire = new AllianceEmpire(empire, this);
        this.empires.Add(allianceEmpire);
        this.NotifyEmpireCollectionChange(allianceEmpire, CollectionChangeAction.Add);
        return allianceEmpire;
    }

    public void RemoveEmpire(Empire empire)
    {
        if (empire == null)
        {
            throw new NullReferenceException("empire");
        }

        // Removes only the first wrapper whose Empire matches. An empire that is not a member is
        // logged, and no event is raised.
        int index = this.empires.FindIndex(ae => ae.Empire == empire);
        if (index < 0)
        {
            Game.LogError("Empire is not registered in the alliance.");
            return;
        }

        AllianceEmpire allianceEmpire = this.empires[index];
        this.empires.RemoveAt(index);
        this.NotifyEmpireCollectionChange(allianceEmpire, CollectionChangeAction.Remove);
    }

    public bool Contains(Empire empire)
    {
        for (int i = 0; i < this.empires.Count; i++)
        {
            if (this.empires[i].Empire == empire)
            {
                return true;
            }
        }

        return false;
    }

    public bool Contains(int empireIndex)
    {
        for (int i = 0; i < this.empires.Count; i++)
        {
            if (this.empires[i].Empire.Index == empireIndex)
            {
                return true;
            }
        }

        return false;
    }

    public AllianceEmpire GetAllianceEmpire(Empire empire)
    {
        for (int i = 0; i < this.empires.Count; i++)
        {
            if (this.empires[i].Empire == empire)
            {
                return this.empires[i];
            }
        }

        return null;
    }

    public AllianceEmpire GetAllianceEmpire(int empireIndex)
    {
        for (int i = 0; i < this.empires.Count; i++)
        {
            if (this.empires[i].Empire.Index == empireIndex)
            {
                return this.empires[i];
            }
        }

        return null;
    }

    public IEnumerator<AllianceEmpire> GetEnumerator()
    {
        return this.empires.GetEnumerator();
    }

    public override string ToString()
    {
        return string.Format("Alliance#{0}: {1}", this.GUID, this.LocalizedName);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Raised only when a handler is attached. The event args carry the AllianceEmpire wrapper, not
    /// the Empire.
    /// </summary>
    private void NotifyEmpireCollectionChange(AllianceEmpire allianceEmpire, CollectionChangeAction action)
    {
        if (this.OnEmpireCollectionChange != null)
        {
            this.OnEmpireCollectionChange(this, new CollectionChangeEventArgs(action, allianceEmpire));
        }
    }

    private void NotifyRename()
    {
        if (this.OnRename != null)
        {
            this.OnRename(this, new EventArgs());
        }
    }
}
