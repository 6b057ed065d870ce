/*
 * Enumerable repository of node effects that looks an effect up by GUID with TryGetValue and fills
 * a caller's list with the effects on one node.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface INodeEffectRepositoryService : IService, IRepositoryService<NodeEffect>, IEnumerable<NodeEffect>, System.Collections.IEnumerable
{
	bool TryGetValue(GameEntityGUID guid, out NodeEffect nodeEffect);

	void GetEffectsOnNode(GameEntityGUID nodeGUID, List<NodeEffect> effects);
}
