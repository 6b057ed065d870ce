/*
 * Keeps an ordered list of pending Construction objects that is used first in, first out, with
 * index 0 as the head. Enqueue, Dequeue, Remove and Move change the list and report each change
 * through CollectionChanged. Lookups and tests never raise the event: the Construction overloads
 * match by GUID, the element overloads match by ConstructibleElement Name, and the rest use a
 * caller predicate. UpdateConstructionsProgress marks the first entry that is not bought out as in
 * progress. Loading replaces the list and registers each entry with the game entity repository,
 * and Dispose unbinds and disposes each entry before clearing.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

[SerializationVersion(1)]
public class ConstructionQueue : ISerializable
{
  /// <summary>
  /// Backing list in queue order; Peek and Dequeue work on index 0, and SerializeElements replaces
  /// the whole list.
  /// </summary>
  private List<Construction> pendingConstructions = new List<Construction>();
  /// <summary>
  /// Built once by PendingConstructions; AsReadOnly gives a view over the list, so later adds and
  /// removals show through it without rebuilding.
  /// </summary>
  private ReadOnlyCollection<Construction> cachedPendingConstructions;

  /// <summary>
  /// The element argument is the construction that was added, removed or moved.
  /// </summary>
  public event CollectionChangeEventHandler CollectionChanged;

  public ConstructionQueue()
  {
  }

  public int Length
  {
    get
    {
      return this.pendingConstructions.Count;
    }
  }

  public ReadOnlyCollection<Construction> PendingConstructions
  {
    get
    {
      if (this.cachedPendingConstructions == null)
        this.cachedPendingConstructions = this.pendingConstructions.AsReadOnly();
      return this.cachedPendingConstructions;
    }
  }

  public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
  }

  public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    // The same call is used for saving and loading; assigning its result back is what puts the
    // loaded list in place.
    this.pendingConstructions = serializer.SerializeElement<Construction>("PendingConstructions", this.pendingConstructions, "Construction", SerializationOption.SerializeTypeName | SerializationOption.Optional);
    // Only the Create mode, when objects are being built from data, goes on to register entries;
    // other modes stop once the list has been exchanged.
    if (serializer.Mode != Serializer.SerializationMode.Create)
      return;
    IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
    Game.AssertNotNull((object) gameEntityRepositoryService);
    Game.AssertNotNull((object) this.pendingConstructions);
    // Each loaded construction is registered with the repository.
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
      gameEntityRepositoryService.Register(this.pendingConstructions[index]);
  }

  /// <summary>
  /// Matches by GUID, not reference, so another instance with the same GUID counts as contained.
  /// </summary>
  public bool Contains(Construction construction)
  {
    if (construction == null)
      throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
    return this.pendingConstructions.Exists(pendingConstruction => pendingConstruction.GUID == construction.GUID);
  }

  public bool Contains(IConstructible constructibleElement)
  {
    if (constructibleElement == null)
      throw new ArgumentNullException("constructibleElement", "The constructible element must be a valid non null argument.");
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      Construction pendingConstruction = this.pendingConstructions[index];
      // Entries with no constructible element are skipped; different elements with the same Name
      // count as a match.
      if (pendingConstruction.ConstructibleElement != null && pendingConstruction.ConstructibleElement.Name == constructibleElement.Name)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Gives the same result as Exists(Predicate) but takes a Func and uses LINQ Any; it returns
  /// false on an empty queue.
  /// </summary>
  public bool Contains(Func<Construction, bool> predicate)
  {
    if (predicate == null)
      throw new ArgumentNullException("predicate");
    return Enumerable.Any<Construction>(this.pendingConstructions, predicate);
  }

  public bool Exists(Predicate<Construction> predicate)
  {
    if (predicate == null)
      throw new ArgumentNullException("predicate", "The predicate must be a valid non null argument.");
    return this.pendingConstructions.Exists(predicate);
  }

  /// <summary>
  /// Unlike the other lookups, a null name does not throw here; it is just compared with each
  /// element Name.
  /// </summary>
  public bool Exists(StaticString constructibleName)
  {
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      Construction pendingConstruction = this.pendingConstructions[index];
      if (pendingConstruction.ConstructibleElement != null && pendingConstruction.ConstructibleElement.Name == constructibleName)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Counts entries whose element Name matches; for example, a queue holding two entries built from
  /// the same element and one other returns 2 for that element.
  /// </summary>
  public int Count(IConstructible constructibleElement)
  {
    if (constructibleElement == null)
      throw new ArgumentNullException("constructibleElement", "The constructible element must be a valid non null argument.");
    return Enumerable.Count<Construction>(this.pendingConstructions, construction => construction.ConstructibleElement.Name == constructibleElement.Name);
  }

  /// <summary>
  /// Returns null on an empty queue instead of throwing.
  /// </summary>
  public Construction Dequeue()
  {
    if (this.pendingConstructions.Count == 0)
      return null;
    // Read before RemoveAt so the removed entry can go to the event and be returned.
    Construction pendingConstruction = this.pendingConstructions[0];
    this.pendingConstructions.RemoveAt(0);
    this.OnCollectionChanged(CollectionChangeAction.Remove, pendingConstruction);
    return pendingConstruction;
  }

  public void Enqueue(Construction construction)
  {
    if (construction == null)
      throw new ArgumentNullException("construction", "The construction must be a valid non null argument.");
    // Duplicates are not rejected, so the same GUID can be queued twice; a GUID Remove then takes
    // only the first.
    this.pendingConstructions.Add(construction);
    this.OnCollectionChanged(CollectionChangeAction.Add, construction);
  }

  /// <summary>
  /// Returns the first match in queue order, or null.
  /// </summary>
  public Construction Get(IConstructible constructibleElement)
  {
    if (constructibleElement == null)
      throw new ArgumentNullException("constructibleElement");
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      Construction pendingConstruction = this.pendingConstructions[index];
      if (pendingConstruction.ConstructibleElement.Name == constructibleElement.Name)
        return pendingConstruction;
    }
    return null;
  }

  public Construction Get(Predicate<Construction> predicate)
  {
    if (predicate == null)
      throw new ArgumentNullException("predicate");
    // List.Find returns the first match or null when none matches.
    return this.pendingConstructions.Find(predicate);
  }

  /// <summary>
  /// Removes the entry with the same GUID and reinserts it at destinationIndex. Example: for [A, B,
  /// C], Move(A, 2) gives [B, C] after removal and then [B, C, A]; Move(C, 0) gives [C, A, B].
  /// </summary>
  public void Move(Construction construction, int destinationIndex)
  {
    // An entry with the Zero GUID is rejected in the same way as null.
    if (construction == null || construction.GUID == GameEntityGUID.Zero)
      throw new ArgumentNullException("construction");
    if (destinationIndex < 0 || destinationIndex >= this.pendingConstructions.Count)
      throw new ArgumentOutOfRangeException("destinationIndex", "to index must be a valid index.");
    int index = this.pendingConstructions.FindIndex(pendingConstruction => pendingConstruction.GUID == construction.GUID);
    // No event is raised when the position would not change; the call only logs.
    if (index == destinationIndex)
    {
      Diagnostics.Log("The construction {0} is already at the index {1}.", new object[2]
      {
         construction.GUID,
         destinationIndex
      });
    }
    else
    {
      this.pendingConstructions.RemoveAt(index);
      // Inserts the instance that was passed in, which shares its GUID with the one removed.
      this.pendingConstructions.Insert(destinationIndex, construction);
      // Refresh is used because the order changed while the set of members did not.
      this.OnCollectionChanged(CollectionChangeAction.Refresh, construction);
    }
  }

  public Construction Peek()
  {
    if (this.pendingConstructions.Count == 0)
      return null;
    return this.pendingConstructions[0];
  }

  /// <summary>
  /// Throws IndexOutOfRangeException rather than ArgumentOutOfRangeException for an index outside 0
  /// to Length - 1.
  /// </summary>
  public Construction PeekAt(int index)
  {
    if (index < 0 || index >= this.pendingConstructions.Count)
      throw new IndexOutOfRangeException("Pending construction index is out of range.");
    return this.pendingConstructions[index];
  }

  public int IndexOf(Construction construction)
  {
    // Uses the list's default equality rather than the GUID comparison used elsewhere, and returns
    // -1 when the item is absent.
    return this.pendingConstructions.IndexOf(construction);
  }

  /// <summary>
  /// Removes only the first entry with a matching GUID; if there is none, the call does nothing and
  /// raises no event.
  /// </summary>
  public void Remove(Construction construction)
  {
    if (construction == null)
      throw new ArgumentNullException("construction");
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      if (this.pendingConstructions[index].GUID == construction.GUID)
      {
        this.pendingConstructions.RemoveAt(index);
        // The event carries the instance that was passed in, not the queued instance that was
        // removed.
        this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
        break;
      }
    }
  }

  /// <summary>
  /// Removes only the first entry whose element Name matches, and the event receives the queued
  /// entry.
  /// </summary>
  public void Remove(ConstructibleElement constructibleElement)
  {
    if (constructibleElement == null)
      throw new ArgumentNullException("constructibleElement");
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      Construction pendingConstruction = this.pendingConstructions[index];
      if (pendingConstruction.ConstructibleElement.Name == constructibleElement.Name)
      {
        this.pendingConstructions.RemoveAt(index);
        this.OnCollectionChanged(CollectionChangeAction.Remove, pendingConstruction);
        break;
      }
    }
  }

  /// <summary>
  /// Only the first entry that is not bought out is marked in progress, and every other entry is
  /// cleared. Example: for [A bought out, B, C], the result is A false, B true, C false.
  /// </summary>
  public void UpdateConstructionsProgress()
  {
    bool inProgressMarked = false;
    for (int index = 0; index < this.pendingConstructions.Count; ++index)
    {
      Construction pendingConstruction = this.pendingConstructions[index];
      if (!inProgressMarked && !pendingConstruction.IsAlreadyBoughtOut)
      {
        pendingConstruction.IsInProgress = true;
        inProgressMarked = true;
      }
      else
        pendingConstruction.IsInProgress = false;
    }
  }

  public void Dispose()
  {
    this.Dispose(true);
  }

  /// <summary>
  /// Entries are unbound and disposed only when disposing is true, while the list is cleared in
  /// either case.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      for (int index = 0; index < this.pendingConstructions.Count; ++index)
      {
        this.pendingConstructions[index].Unbind();
        this.pendingConstructions[index].Dispose();
      }
    }
    this.pendingConstructions.Clear();
  }

  /// <summary>
  /// Does nothing when no handler is attached; otherwise the queue is passed as the sender.
  /// </summary>
  private void OnCollectionChanged(CollectionChangeAction action, object element)
  {
    if (this.CollectionChanged == null)
      return;
    this.CollectionChanged(this, new CollectionChangeEventArgs(action, element));
  }
}
