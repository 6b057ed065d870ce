/*
 * A marker attribute with no data, allowed at most once on a field or property.
 */
namespace Cyrotor.Unity.Framework
{
	using System;

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class AncillaryAttribute : Attribute
	{
		public AncillaryAttribute()
		{
		}
	}
}
