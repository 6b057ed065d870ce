/*
 * Receives a construction acknowledgement with its source transform and an image.
 */
using UnityEngine;
public interface IConstructionObserver
{
	void AcknowledgeConstruction(AgeTransform source, Texture2D image);
}
