/// <summary>
/// Supplies category, title and subcategory strings, plus two flags for how the subcategory is
/// shown.
/// </summary>
public interface IGuiCategoryProvider
{
    string Category { get; }

    string CategoryTitle { get; }

    string SubCategory { get; }

    bool DisplaySubCategoryString { get; }

    bool UseSubCategoryGuiElement { get; }
}
