/*
 * Circle renderer hook stored as an in-place linked list node and called with the camera before it
 * renders.
 */
using Cyrotor.Collections;
using UnityEngine;
public interface ICircleRenderer : IInplaceLinkedListContent<ICircleRenderer>
{
	void OnPreRender(Camera camera);
}
