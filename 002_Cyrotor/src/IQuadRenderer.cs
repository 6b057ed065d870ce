/*
 * Quad renderer that can sit in an in-place linked list of its own type and gets a pre-render call
 * for each camera.
 */
using Cyrotor.Collections;
using UnityEngine;

public interface IQuadRenderer : IInplaceLinkedListContent<IQuadRenderer>
{
	void OnPreRender(Camera camera);
}
