using UnityEngine;

public class AgePrimitiveLine : AgePrimitive
{
}
