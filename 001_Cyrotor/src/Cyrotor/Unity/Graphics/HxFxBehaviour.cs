/*
 * Unity MonoBehaviour base exposing a read-only Loaded flag that subclasses set.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public class HxFxBehaviour : MonoBehaviour
	{
		[NonSerialized]
		protected bool loaded;

		public bool Loaded
		{
			get
			{
				return this.loaded;
			}
		}
	}
}
