/*
 * Marks properties to be filled from the component hierarchy. BindAllProperties finds each marked
 * property and searches the root's descendants for a transform with the property's name. It then
 * assigns that object's component of the property's type.
 */
using System;
using System.Reflection;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class GuiBoundAttribute : Attribute
{
	public static void BindAllProperties(Component rootComponent)
	{
		Transform transform = rootComponent.transform;
		// No Public flag is passed, so only non-public instance properties are found; the trailing
		// '*' matches every name.
		MemberInfo[] member = rootComponent.GetType().GetMember("*", MemberTypes.Property, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (member.Length > 0)
		{
			for (int i = 0; i < member.Length; i++)
			{
				PropertyInfo propertyInfo = member[i] as PropertyInfo;
				object[] customAttributes = member[i].GetCustomAttributes(typeof(GuiBoundAttribute), true);
				if (customAttributes.Length > 0)
				{
					Transform boundTransform = GuiBoundAttribute.FindInChildren(transform, member[i].Name);
					if (boundTransform != null)
					{
						Type propertyType = propertyInfo.PropertyType;
						Component component = boundTransform.gameObject.GetComponent(propertyType);
						if (component != null)
						{
							// A property whose transform or component is not found keeps its
							// current value.
							propertyInfo.SetValue(rootComponent, component, null);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Depth-first search: it checks each child, then that child's subtree, before the next
	/// sibling, and never matches the root itself.
	/// </summary>
	public static Transform FindInChildren(Transform transform, string name)
	{
		if (transform == null)
		{
			return null;
		}
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = GuiBoundAttribute.FindInChildren(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
