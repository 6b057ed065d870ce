/*
 * Returns a float value for a StaticString property name.
 */
using Cyrotor;

public interface IPropertiesProvider
{
	float GetPropertyValue(StaticString propertyName);
}
