/*
 * Exposes one label field to hold a credits paragraph's text.
 */
using UnityEngine;

public class CreditParagraphItem : GuiBehaviour
{
    public AgePrimitiveLabel ParagraphContent;
}
