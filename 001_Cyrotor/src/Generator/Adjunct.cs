/*
 * Base component whose Initialize runs the DoInitialize hook on the first call and then ignores
 * later calls once isInitialized is set.
 */
using UnityEngine;
using UnityEngine.Assertions;
using CoreUtils;

using Cyrotor;

namespace Generator
{
	public abstract class Adjunct : MonoBehaviour
	{
		#region Fields

		protected bool isInitialized;

		#endregion

		#region Methods

		public void Initialize()
		{
			if (isInitialized)
				return;

			DoInitialize();
			isInitialized = true;
		}

		protected virtual void DoInitialize()
		{
		}

		#endregion
	}
}
