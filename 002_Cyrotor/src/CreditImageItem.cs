/*
 * Exposes one image primitive field for a credits image entry.
 */
using UnityEngine;

public class CreditImageItem : GuiBehaviour
{
    public AgePrimitiveImage ImagePrimitive;
}
