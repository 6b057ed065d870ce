/*
 * Attribute without members that can be applied at most once to a property.
 */
namespace Cyrotor.Unity.Framework
{
	[System.AttributeUsageAttribute(System.AttributeTargets.Property, AllowMultiple = false)]
	public class DatabaseAttribute : System.Attribute
	{

	}
}
