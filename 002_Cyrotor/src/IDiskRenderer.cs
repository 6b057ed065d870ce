/*
 * Linked-list node type for disk renderers, with a per-camera pre-render hook.
 */
using Cyrotor.Collections;
using UnityEngine;

public interface IDiskRenderer : IInplaceLinkedListContent<IDiskRenderer>
{
	void OnPreRender(Camera camera);
}
