using UnityEngine;

public class AgePrimitiveMovie : AgePrimitive
{
}
