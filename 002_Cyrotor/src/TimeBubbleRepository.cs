using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Version 1 saves GUID lists per node. Version 0 saves held whole TimeBubble objects and are
/// converted when read.
/// </summary>
[SerializationVersion(1u)]
public class TimeBubbleRepository : GameAncillary, ITimeBubbleRepositoryService, IService
{
	/// <summary>
	/// Only GUIDs are kept here. Bubbles are resolved through the game entity repository on each
	/// lookup, and GUIDs it no longer knows are skipped.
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
		// Polls once per frame until the game entity repository service exists.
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
		IGameEntityRepositoryService gameEntityRepositoryService = this.gameEntityRepositoryWk.Target;
		Game.AssertNotNull(gameEntityRepositoryService);
		List<GameEntityGUID> list = null;
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(position, out list))
		{
			return null;
		}
		for (int i = 0; i < list.Count; i++)
		{
			TimeBubble timeBubble = null;
			if (!gameEntityRepositoryService.TryGetValue<TimeBubble>(list[i], out timeBubble))
			{
				continue;
			}
			// Returns the first bubble at this node owned by the given empire, or null if there is
			// none.
			if (!(timeBubble.Empire != empire))
			{
				return timeBubble;
			}
		}
		return null;
	}

	public IEnumerable<TimeBubble> GetTimeBubbles(NodePosition position)
	{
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
		List<GameEntityGUID> list = null;
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(instance.NodePosition, out list))
		{
			list = new List<GameEntityGUID>();
			this.timeBubblesGuidByNodePosition.Add(instance.NodePosition, list);
		}
		// A duplicate GUID is only logged. The Add event is still raised.
		if (!list.Contains(instance.GUID))
		{
			list.Add(instance.GUID);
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
		List<GameEntityGUID> list = null;
		if (!this.timeBubblesGuidByNodePosition.TryGetValue(instance.NodePosition, out list) || !list.Remove(instance.GUID))
		{
			Game.LogWarning("Cannot unregister TimeBubble {0}", new object[]
			{
				instance.GUID
			});
		}
		// Emptied lists are dropped so the node leaves no key behind. The Remove event fires even
		// when the unregister failed.
		if (list != null && list.Count == 0)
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
		if (versionProvider.GetVersionNumber() < 1u)
		{
			Dictionary<NodePosition, List<TimeBubble>> dictionary = new Dictionary<NodePosition, List<TimeBubble>>();
			dictionary = serializer.SerializeElement<NodePosition, List<TimeBubble>>("TimeBubblesByNodePosition", dictionary);
			foreach (KeyValuePair<NodePosition, List<TimeBubble>> keyValuePair in dictionary)
			{
				if (keyValuePair.Value != null)
				{
					List<GameEntityGUID> list = new List<GameEntityGUID>();
					for (int i = 0; i < keyValuePair.Value.Count; i++)
					{
						list.Add(keyValuePair.Value[i].GUID);
					}
					// Add throws if the same position appears twice in the old save data.
					this.timeBubblesGuidByNodePosition.Add(keyValuePair.Key, list);
				}
			}
		}
		else
		{
			this.timeBubblesGuidByNodePosition = serializer.SerializeElement<NodePosition, List<GameEntityGUID>>("TimeBubblesByNodePosition", this.timeBubblesGuidByNodePosition);
		}
	}
}
