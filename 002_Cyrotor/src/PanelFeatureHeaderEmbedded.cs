/*
 * Builds a compact header: a title label and an optional category row. A target without a title
 * provider does not fail; it logs a warning and shows its ToString followed by " Title". With a
 * category, the title is raised to leave room, and the icon and category line are filled in.
 * Without one, the row is hidden and the title takes the full height.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeaderEmbedded : GuiPanelFeature
{
  public AgePrimitiveLabel TitleLabel;
  public AgeTransform CategoryGroup;
  public AgePrimitiveImage CategoryIcon;
  public AgePrimitiveLabel CategoryTitle;
  public AgePrimitiveArc SubcategoryArc;
  public bool DisplaySubcategoryTitle;
  /// <summary>
  /// Rebuilt on every bind from the category title and optional subcategory text before it is
  /// written to CategoryTitle.
  /// </summary>
  private string categoryLine = string.Empty;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      ITitleProvider titleProvider = this.target as ITitleProvider;
      if (titleProvider == null)
      {
        Gui.LogWarning(this.GetType().ToString() + ": Target '{0}' is not a ITitleProvider.", this.target);
        this.TitleLabel.Text = this.target.ToString() + " Title";
      }
      else
      {
        IGuiCategoryProvider categoryProvider = this.target as IGuiCategoryProvider;
        if (categoryProvider != null && !string.IsNullOrEmpty(categoryProvider.Category))
        {
          // A PercentBottom of 35 leaves the lower part for the category row; the other branch
          // sets it to 100.
          this.TitleLabel.AgeTransform.PercentBottom = 35f;
          this.TitleLabel.Text = titleProvider.Title;
          this.CategoryGroup.Visible = true;
          this.CategoryIcon.Image = Gui.GetTexture((StaticString) categoryProvider.Category, Gui.ImageSize.Small, null);
          this.CategoryIcon.TintColor = Color.white;
          this.categoryLine = Gui.Localize(Gui.GetTitle((StaticString) categoryProvider.Category));
          // Subcategory text is appended only for a known extended element when
          // DisplaySubcategoryTitle is set. SubcategoryArc may be unassigned, hence the null
          // checks.
          if (!string.IsNullOrEmpty(categoryProvider.SubCategory))
          {
            Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement((StaticString) categoryProvider.SubCategory);
            if (extendedGuiElement != null)
            {
              Color color = extendedGuiElement.Color;
              if (this.DisplaySubcategoryTitle)
                this.categoryLine = this.categoryLine + string.Format(" ({0}{1}#REVERT#)", AgeUtils.ColorToHexaKey(color), Gui.Localize(extendedGuiElement.Title));
              if (this.SubcategoryArc != null)
                this.SubcategoryArc.TintColor = color;
            }
          }
          // Applied last, so its colors and icon override the category and subcategory values.
          // Unlike the full header, it applies even without a subcategory.
          IUnlockAestheticsProvider unlockAestheticsProvider = this.target as IUnlockAestheticsProvider;
          if (unlockAestheticsProvider != null)
          {
            if (this.SubcategoryArc != null)
              this.SubcategoryArc.TintColor = unlockAestheticsProvider.SubCategoryColor;
            this.CategoryIcon.Texture = unlockAestheticsProvider.CategoryIcon;
            this.CategoryIcon.TintColor = unlockAestheticsProvider.CategoryColor;
          }
          this.CategoryTitle.Text = this.categoryLine;
        }
        else
        {
          this.CategoryGroup.Visible = false;
          this.TitleLabel.AgeTransform.PercentBottom = 100f;
          this.TitleLabel.Text = titleProvider.Title;
        }
      }
    }
  }

  /// <summary>
  /// Clears the title so no text from an earlier target stays visible.
  /// </summary>
  protected override void FailAndHide(string format, params object[] args)
  {
    this.TitleLabel.Text = string.Empty;
    base.FailAndHide(format, args);
  }
}
