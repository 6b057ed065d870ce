/*
 * Base for GUI components: on Awake it caches the AgeTransform on the same object, and logs an
 * error with the object's path if none is found.
 */
#define ENABLE_DIAGNOSTICS

using UnityEngine;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
namespace Cyrotor.Unity.Gui
{
	[RequireComponent(typeof(AgeTransform))]
	public class GuiBehaviour : Cyrotor.Unity.Framework.Behaviour
	{
		public AgeTransform AgeTransform
		{
			get;
			private set;
		}
		protected override void Awake()
		{
			// base.Awake runs before the AgeTransform lookup.
			base.Awake();
			this.AgeTransform = base.GetComponent<AgeTransform>();
			if (this.AgeTransform == null)
			{
				Gui.LogError("The GuiBehaviour '{0}' doesn't have any associated AgeTransform.", new object[]
				{
					this.gameObject.GetPath(string.Empty)
				});
			}
		}
	}
}
