/*
 * Abstract AgePrimitive subclass that adds no members of its own.
 */
using UnityEngine;
using Cyrotor;

public abstract class AgePrimitiveEffect : AgePrimitive
{
}
