/*
 * Contract for the repository of colonized star systems, indexed by node position and by owning
 * empire. It enumerates systems and answers lookups by GUID, by empire or empire index plus
 * position, or by position alone. It also provides neighbour and close-system queries, per-node
 * counts, outpost settlement checks, property and resource stock reads for a reference empire, and
 * portal use between nodes. It raises events on collection, visibility and system state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Collections;
public interface IColonizedStarSystemRepositoryService : IService, IRepositoryService<ColonizedStarSystem>, IEnumerable<ColonizedStarSystem>, IEnumerable
{
	event CollectionChangeEventHandler OnColonizedStarSystemCollectionChanged;

	event EventHandler<EntityVisibilityLayerChangedEventArgs> OnColonizedStarSystemVisibilityChanged;

	event EventHandler<StarSystemStateChangedEventArgs> OnColonizedStarSystemStateChanged;

	/// <summary>
	/// A position can map to several systems, which is why this returns a sequence and the per-node
	/// count methods exist.
	/// </summary>
	IEnumerable<ColonizedStarSystem> GetValues(NodePosition position);

	IEnumerable<ColonizedStarSystem> GetValues();

	IEnumerable<ColonizedStarSystem> GetNeighbours(GameNode gameNode);

	IEnumerable<ColonizedStarSystem> GetNeighboursAndCloseSystems(GameNode gameNode);

	/// <summary>
	/// The result comes back in the caller's neighbours list; the two int parameters give the lower
	/// and upper iteration bounds from start.
	/// </summary>
	void FillMajorNeighbours(GameNode start, int minIterations, int maxIterations, List<Empire> neighbours);

	/// <summary>
	/// Exposes the underlying MultiMap keyed by NodePosition directly, outside the query methods.
	/// </summary>
	MultiMap<NodePosition, ColonizedStarSystem> Unsafe_ColonizedStarSystems { get; }

	/// <summary>
	/// Lookup by empire and position has Empire and int-index overloads, in both Get and TryGet
	/// forms.
	/// </summary>
	ColonizedStarSystem GetValue(Empire empire, NodePosition position);

	ColonizedStarSystem GetValue(int empireIndex, NodePosition position);

	ColonizedStarSystem GetValue(GameEntityGUID guid);

	bool TryGetValue(Empire empire, NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	bool TryGetValue(int empireIndex, NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	/// <summary>
	/// Looks up by position alone, without an empire.
	/// </summary>
	bool TryGetColony(NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	int GetNumberOfColonizedStarSystemsOnNode(NodePosition nodePosition);

	/// <summary>
	/// The optional failureInfos list defaults to null in both overloads, by node position or by
	/// Planet.
	/// </summary>
	bool CanSettleOutpost(Empire empire, NodePosition position, List<FailureInfo> failureInfos = null);

	bool CanSettleOutpost(Empire empire, Planet planet, List<FailureInfo> failureInfos = null);

	int GetNumberOfOutpostOnNode(NodePosition position);

	/// <summary>
	/// The read method defaults to ReferenceValue, from a nested enum of
	/// ColonizedStarSystemRepository.
	/// </summary>
	float GetPropertyValue(Empire referenceEmpire, NodePosition position, StaticString propertyName, ColonizedStarSystemRepository.GetPropertyMethod method = ColonizedStarSystemRepository.GetPropertyMethod.ReferenceValue);

	/// <summary>
	/// Try pattern for a resource stock at a node as seen by a reference empire; silent defaults to
	/// false.
	/// </summary>
	bool TryGetResourceStockValue(Empire referenceEmpire, NodePosition position, StaticString resourceName, out float stockValue, bool silent = false);

	bool CanUseSystemPortals(Empire empire, NodePosition start, NodePosition goal);
}
