using Cyrotor;
using Cyrotor.Unity.Framework;

using UnityEngine;


/// <summary>
/// Model script used to control the look of the Fleet FTL action modules
/// Its parameters can be altered in unity
/// </summary>
public class GalaxyFleetActionModule : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// Both groups are only exposed here; what goes in them is set in the prefab.
	/// </summary>
	public Transform MeshGroup;
	public Transform FeedbackGroup;
}
