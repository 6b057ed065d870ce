using UnityEngine;

public class AgePrimitiveLineRadial : AgePrimitiveLine
{
}
