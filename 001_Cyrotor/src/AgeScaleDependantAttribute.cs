/*
 * Multiplies, in place, the value of each public instance property on a component that carries the
 * marker attribute by a scale factor. The static method lists the component's members by
 * reflection, keeps only tagged properties, then reads each value through its getter, scales it
 * and writes it back through its setter. int, float, Vector2, Vector3 and Vector4 are handled; a
 * tagged property of any other type is logged as an error and left unchanged. Each call scales the
 * current value, so calling twice with 2 gives four times the original.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The attribute holds no data and acts only as a marker; AllowMultiple false keeps it to one per
/// property.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class AgeScaleDependantAttribute : Attribute
{
    public AgeScaleDependantAttribute()
    {
        return;
    }

    public static void ApplyScaleOnRelevantAttributes(Component component, float scale)
    {
        // The "*" name matches every member, so fields, methods and events are returned too and
        // filtered out below.
        MemberInfo[] memberInfo = component.GetType().GetMember("*", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

        if (memberInfo.Length > 0)
        {
            for (int i = 0; i < memberInfo.Length; i++)
            {
                if (memberInfo[i] is PropertyInfo)
                {
                    PropertyInfo propertyInfo = memberInfo[i] as PropertyInfo;

                    object[] attributes = memberInfo[i].GetCustomAttributes(typeof(AgeScaleDependantAttribute), true);

                    if (attributes.Length > 0)
                    {
                        // A tagged property needs both a getter and a setter, since each branch
                        // reads and then writes it.
                        if (propertyInfo.PropertyType == typeof(int))
                        {
                            int value = (int)propertyInfo.GetValue(component, null);
                            // Rounding keeps the value an int, for example scale 0.6 on 7 gives
                            // 4.2, stored as 4; repeated calls accumulate this rounding loss.
                            int newValue = Mathf.RoundToInt(scale * value);

                            propertyInfo.SetValue(component, newValue, null);
                        }
                        else if (propertyInfo.PropertyType == typeof(float))
                        {
                            float value = (float)propertyInfo.GetValue(component, null);
                            float newValue = scale * value;

                            propertyInfo.SetValue(component, newValue, null);
                        }
                        else if (propertyInfo.PropertyType == typeof(Vector2))
                        {
                            Vector2 value = (Vector2)propertyInfo.GetValue(component, null);
                            Vector2 newValue = scale * value;

                            propertyInfo.SetValue(component, newValue, null);
                        }
                        else if (propertyInfo.PropertyType == typeof(Vector3))
                        {
                            Vector3 value = (Vector3)propertyInfo.GetValue(component, null);
                            Vector3 newValue = scale * value;

                            propertyInfo.SetValue(component, newValue, null);
                        }
                        else if (propertyInfo.PropertyType == typeof(Vector4))
                        {
                            Vector4 value = (Vector4)propertyInfo.GetValue(component, null);
                            Vector4 newValue = scale * value;

                            propertyInfo.SetValue(component, newValue, null);
                        }
                        else
                        {
                            Age.LogError("AgeScaleDependantAttribute doesn't support type {0} {1}.{2}", propertyInfo.PropertyType.FullName, propertyInfo.DeclaringType.FullName, propertyInfo.Name);
                        }
                    }
                }
            }
        }
    }
}
