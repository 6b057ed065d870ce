/*
 * Marker PropertyAttribute with no data; its effect depends on code that looks for it.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
}
