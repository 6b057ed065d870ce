/*
 * Empty MonoBehaviour with no members; it only marks a GameObject.
 */
using UnityEngine;

public class DummyDockLabelReference : MonoBehaviour
{
}
