/*
 * Service for asynchronous Unity resource loading: a single path returns a ResourceRequest, or
 * every asset under a path is loaded from bundles into the caller's request list.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;
public interface IAsyncResourceManagementService : IService
{
	ResourceRequest LoadAsync(string path);

	void LoadAllAsyncFromBundlesOnly(string path, List<ResourceRequest> requests);
}
