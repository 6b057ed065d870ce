using UnityEngine;

public class AgePrimitiveLineIndented : AgePrimitiveLine
{
}
