/*
 * A Layer subtype with no members of its own, which GetLayer<T> can tell apart by type.
 */
using UnityEngine;

public class WormholeLayer : Layer
{
}
