/*
 * Exposes two label fields, a title and a name, for one credits line.
 */
using UnityEngine;

public class CreditLineItem : GuiBehaviour
{
    public AgePrimitiveLabel Title;
    public AgePrimitiveLabel Name;
}
