/*
 * Exposes one label field to hold a credits header's title.
 */
using UnityEngine;

public class CreditHeaderItem : GuiBehaviour
{
    public AgePrimitiveLabel HeaderTitle;
}
