/*
 * Exposes an unlock's category icon, category color and subcategory color.
 */
using UnityEngine;
public interface IUnlockAestheticsProvider
{
    Texture2D CategoryIcon { get; }

    Color CategoryColor { get; }

    Color SubCategoryColor { get; }
}
