using UnityEngine;

public class AgePrimitiveLineRectilinear : AgePrimitiveLine
{
}
