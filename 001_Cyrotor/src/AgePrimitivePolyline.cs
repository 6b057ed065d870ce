using UnityEngine;

public class AgePrimitivePolyline : AgePrimitive
{
}
