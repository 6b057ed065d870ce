/*
 * Holds inspector settings for debug drawing: whether to use Unity gizmos or generated geometry,
 * the wire and filled materials, and a TestUnitaire flag; the class defines no methods.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.Debug
{
	public class DebugManager : global::Cyrotor.Unity.Framework.Manager, IService
	{
		public enum DebugDisplayMethod
		{
			UnityEngineGizmos,
			UnityEngineGeometry
		}

		[SerializeField]
		private DebugManager.DebugDisplayMethod debugDisplayMethod;
		private UnityEngineGeometryDebugManager unityEngineGeometryDebugManager = null;

		public UnityEngineGizmoDebugManager UnityEngineGizmoDebugManager { get; private set; }

		public Material WireMaterial;
		public Material FilledMaterial;

		public bool TestUnitaire;
	}
}
