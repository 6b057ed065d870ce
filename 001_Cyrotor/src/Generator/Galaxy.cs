/*
 * Marks the root composite shape of a generated galaxy; only one is allowed per GameObject.
 */
using UnityEngine;

namespace Generator
{
    [DisallowMultipleComponent]
    public class Galaxy : Generator.Shapes.CompositeShape
    {
    }
}
