/*
 * Indexes time bubbles by node position, storing only GUIDs and turning them into TimeBubble
 * objects through the game entity repository on each query. Register and Unregister maintain the
 * per-position GUID lists and raise a collection change event; GetValue and GetTimeBubbles read
 * those lists. BindServices yields a frame at a time until the entity repository service exists,
 * then keeps a weak reference to it. Saves older than version 1 stored whole bubbles for each
 * position; on load they are reduced to their GUIDs.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

[SerializationVersion(1u)]
public class TimeBubbleRepository : GameAncillary, ITimeBubbleRepositoryService, IService
{
	/// <summary>
	/// Each list holds the GUIDs of bubbles at one position; Unregister removes a position's key
	/// once its list becomes empty.
	/// </summary>
	private Dictionary<NodePosition, List<GameEntityGUID>> timeBubblesGuidByNodePosition = new Dictionary<NodePosition, List<GameEntityGUID>>();

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryWk;

	public TimeBubbleRepository()
	{
	}

	public event EventHandler<CollectionChangeEventArgs> TimeBubblesCollectionChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices();
		// Polls once per frame with no limit, so binding waits for as long as the service is
		// absent.
		while (Services.GetService<IGameEntityRepositoryService>() == null)
		{
			yield return null;
		}
		this.gameEntityRepositoryWk = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		serviceContainer.AddService<ITimeBubbleRepositoryService>(this);
		yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		this.gameEntityRepositoryWk = null;
		serviceContainer.RemoveService<ITimeBubbleRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public TimeBubble GetValue(NodePosition position, Empire empire)
	{
		// The service is asserted rather than tested, unlike GetTimeBubbles, which returns nothing
		// when it is gone.
		IGameEntityRepositoryService gameEntityRepositoryService = this.gameEntityRepositoryWk.Target;
		Game.AssertNotNull(gameEntityRepositoryService);
		List<GameEntityGUID> bubbleGuids = null;
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(position, out bubbleGuids))
		{
			return null;
		}
		for (int i = 0; i < bubbleGuids.Count; i++)
		{
			TimeBubble timeBubble = null;
			// GUIDs that no longer resolve to a TimeBubble are skipped but stay in the list.
			if (!gameEntityRepositoryService.TryGetValue<TimeBubble>(bubbleGuids[i], out timeBubble))
			{
				continue;
			}
			// Returns the first bubble at the position owned by the given empire, or null if none
			// is owned by it.
			if (!(timeBubble.Empire != empire))
			{
				return timeBubble;
			}
		}
		return null;
	}

	public IEnumerable<TimeBubble> GetTimeBubbles(NodePosition position)
	{
		// This is a lazy iterator: the service and the dictionary are read when enumeration
		// starts, not when the method is called.
		IGameEntityRepositoryService gameEntityRepo = this.gameEntityRepositoryWk.Target;
		if (gameEntityRepo != null)
		{
			List<GameEntityGUID> timeBubblesGUIDs = null;
			if (this.timeBubblesGuidByNodePosition.TryGetValue(position, out timeBubblesGUIDs))
			{
				int i = 0;
				while (i < timeBubblesGUIDs.Count)
				{
					TimeBubble instance = null;
					if (gameEntityRepo.TryGetValue<TimeBubble>(timeBubblesGUIDs[i], out instance))
					{
						yield return instance;
					}
					i++;
				}
			}
		}
		yield break;
	}

	public void Register(TimeBubble instance)
	{
		List<GameEntityGUID> bubbleGuids = null;
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(instance.NodePosition, out bubbleGuids))
		{
			bubbleGuids = new List<GameEntityGUID>();
			this.timeBubblesGuidByNodePosition.Add(instance.NodePosition, bubbleGuids);
		}
		// A duplicate GUID is logged as a warning and not added again, but the Add event below is
		// still raised.
		if (!bubbleGuids.Contains(instance.GUID))
		{
			bubbleGuids.Add(instance.GUID);
		}
		else
		{
			Game.LogWarning("Trying to register the same TimeBubble {0} multiple times", new object[]
			{
				instance.GUID
			});
		}
		if (this.TimeBubblesCollectionChange != null)
		{
			this.TimeBubblesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, instance));
		}
	}

	public void Unregister(TimeBubble instance)
	{
		List<GameEntityGUID> bubbleGuids = null;
		// Logs a warning when the position is unknown or the GUID is not listed; the Remove event
		// is raised in either case.
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(instance.NodePosition, out bubbleGuids) || !bubbleGuids.Remove(instance.GUID))
		{
			Game.LogWarning("Cannot unregister TimeBubble {0}", new object[]
			{
				instance.GUID
			});
		}
		// bubbleGuids stays null when the position is unknown, which skips the key removal.
		if (bubbleGuids != null && bubbleGuids.Count == 0)
		{
			this.timeBubblesGuidByNodePosition.Remove(instance.NodePosition);
		}
		if (this.TimeBubblesCollectionChange != null)
		{
			this.TimeBubblesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, instance));
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Version 0 data holds bubble objects per position; only their GUIDs are kept, and null
		// lists are dropped.
		if (versionProvider.GetVersionNumber() < 1u)
		{
			Dictionary<NodePosition, List<TimeBubble>> dictionary = new Dictionary<NodePosition, List<TimeBubble>>();
			dictionary = serializer.SerializeElement<NodePosition, List<TimeBubble>>("TimeBubblesByNodePosition", dictionary);
			foreach (KeyValuePair<NodePosition, List<TimeBubble>> nodeBubbles in dictionary)
			{
				if (nodeBubbles.Value != null)
				{
					List<GameEntityGUID> bubbleGuids = new List<GameEntityGUID>();
					for (int i = 0; i < nodeBubbles.Value.Count; i++)
					{
						bubbleGuids.Add(nodeBubbles.Value[i].GUID);
					}
					this.timeBubblesGuidByNodePosition.Add(nodeBubbles.Key, bubbleGuids);
				}
			}
		}
		else
		{
			// From version 1 on, the GUID dictionary is read or written directly, and the field
			// takes whatever the serializer returns.
			this.timeBubblesGuidByNodePosition = serializer.SerializeElement<NodePosition, List<GameEntityGUID>>("TimeBubblesByNodePosition", this.timeBubblesGuidByNodePosition);
		}
	}
}
