/*
 * Builds a header from top to bottom: an optional large or small image, the title, and a category
 * line. The target must provide a title and an image; category, unlock-aesthetics and color
 * providers are optional. Texture2D.whiteTexture marks "no image" throughout, so texture checks
 * compare against it. After each group is sized, the visible groups are stacked by Y and the panel
 * height becomes their sum. The FailAndHide override shows the error text in the title group.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeader : GuiPanelFeature
{
  private const float MinTitleGroupHeight = 26f;
  private const float MinCategoryGroupHeight = 32f;
  private const float CategoryLabelOffsetNoImage = 4f;
  private const float CategoryLabelOffsetWithImage = 32f;
  public AgeTransform TitleGroup;
  public AgePrimitiveLabel TitleLabel;
  public AgeTransform LargeImageGroup;
  public AgePrimitiveImage LargeImage;
  public AgeTransform SmallImageGroup;
  public AgePrimitiveImage SmallImage;
  public AgeTransform CategoryGroup;
  public AgePrimitiveArc SubcategoryArc;
  public AgePrimitiveImage CategoryIcon;
  public AgePrimitiveLabel CategoryLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      string title = string.Empty;
      // All three textures start as the white-texture "no image" marker; the branches below
      // replace them only when an image is found.
      Texture2D largeTexture = Texture2D.whiteTexture;
      Texture2D smallTexture = Texture2D.whiteTexture;
      Texture2D categoryTexture = Texture2D.whiteTexture;
      string categoryTitle = string.Empty;
      // The arc stays invisible unless a known subcategory or an aesthetics provider gives it a
      // color.
      this.SubcategoryArc.TintColor = Color.clear;
      // Scales small images relative to an upscale of 1.5: a factor of 1.5 gives 1.0, and 3.0
      // gives 2.0.
      float smallImageScale = AgeUtils.CurrentUpscaleFactor() / 1.5f;
      ITitleProvider titleProvider = this.target as ITitleProvider;
      if (titleProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a ITitleProvider.", this.target);
      }
      else
      {
        // The full title is preferred; an empty or null one falls back to the plain Title.
        string fullTitle = titleProvider.GetFullTitle(this.TitleLabel, true);
        if (!string.IsNullOrEmpty(fullTitle))
          title = fullTitle;
        else
        {
          title = titleProvider.Title;
        }
        IImageProvider image = this.target as IImageProvider;
        if (image != null)
        {
          // In compact mode no target image is fetched, unless compact handling is off. The
          // category fallback below can still supply a large image.
          if (!this.IsInCompactMode || this.DoNotHandleCompactMode)
          {
            largeTexture = image.GetImage(Gui.ImageSize.Large);
            // The small image is fetched only when there is no large one, so at most one of the
            // two ends up set.
            if (largeTexture == Texture2D.whiteTexture)
              smallTexture = image.GetImage(Gui.ImageSize.Small);
          }
        }
        else
        {
          // A target without an image provider fails here; the overridden FailAndHide writes the
          // message into the title.
          FailAndHide("Target '{0}' is not a IImageProvider.", this.target);
          return;
        }
        IGuiCategoryProvider categoryProvider = this.target as IGuiCategoryProvider;
        if (categoryProvider != null && !string.IsNullOrEmpty(categoryProvider.Category))
        {
          // The category's large texture stands in only when the target gave neither image.
          if (largeTexture == Texture2D.whiteTexture && smallTexture == Texture2D.whiteTexture)
            largeTexture = Gui.GetTexture((StaticString) categoryProvider.Category, Gui.ImageSize.Large, null);
          categoryTexture = Gui.GetTexture((StaticString) categoryProvider.Category, Gui.ImageSize.Small, null);
          categoryTitle = categoryProvider.CategoryTitle;
          this.CategoryIcon.TintColor = Color.white;
          string subCategory = categoryProvider.SubCategory;
          if (!string.IsNullOrEmpty(subCategory))
          {
            // There are three subcategory cases, and each appends text only if
            // DisplaySubCategoryString is set. A known extended element adds its localized title
            // in its own color and tints the arc. An unknown one with UseSubCategoryGuiElement off
            // adds the raw string. An unknown one with it on adds the localized string in #FF0000#
            // markup.
            Cyrotor.Unity.Gui.ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement((StaticString) subCategory);
            if (extendedGuiElement != null)
            {
              Color color = extendedGuiElement.Color;
              if (categoryProvider.DisplaySubCategoryString)
                categoryTitle = categoryTitle + string.Format(" ({0}{1}#REVERT#)", AgeUtils.ColorToHexaKey(color), Gui.Localize(extendedGuiElement.Title));
              this.SubcategoryArc.TintColor = color;
            }
            else if (!categoryProvider.UseSubCategoryGuiElement)
            {
              if (categoryProvider.DisplaySubCategoryString)
                categoryTitle = categoryTitle + string.Format(" ({0})", subCategory);
            }
            else if (categoryProvider.DisplaySubCategoryString)
              categoryTitle = categoryTitle + string.Format(" (#FF0000#{0}#REVERT#)", Gui.Localize(subCategory));
            // Runs after the subcategory step, so the arc tint, category icon and icon tint from
            // this provider win. It is reached only when a subcategory exists.
            IUnlockAestheticsProvider unlockAestheticsProvider = this.target as IUnlockAestheticsProvider;
            if (unlockAestheticsProvider != null)
            {
              this.SubcategoryArc.TintColor = unlockAestheticsProvider.SubCategoryColor;
              categoryTexture = unlockAestheticsProvider.CategoryIcon;
              this.CategoryIcon.TintColor = unlockAestheticsProvider.CategoryColor;
            }
          }
        }
        // The large image wins over the small one. Only this branch checks for null.
        if (largeTexture != null && largeTexture != Texture2D.whiteTexture && this.ShowImage)
        {
          this.LargeImageGroup.Visible = true;
          this.SmallImageGroup.Visible = false;
          this.LargeImage.Image = largeTexture;
          // The height keeps the texture's aspect at the panel width. For example, 256x128 gives a
          // ratio of 2, so a width of 300 gives a height of 150.
          float ratio = largeTexture.width / (float) largeTexture.height;
          this.LargeImageGroup.Height = this.AgeTransform.Width / ratio;
          IColorProvider colorProvider = this.target as IColorProvider;
          if (colorProvider != null && colorProvider.TintMainImage)
            this.LargeImage.TintColor = colorProvider.Color;
          else
            this.LargeImage.TintColor = Color.white;
        }
        else if (smallTexture != Texture2D.whiteTexture && this.ShowImage)
        {
          this.LargeImageGroup.Visible = false;
          this.SmallImageGroup.Visible = true;
          this.SmallImage.Image = smallTexture;
          AgeTransform ageTransform = this.SmallImage.AgeTransform;
          ageTransform.Width = smallTexture.width * smallImageScale;
          ageTransform.Height = smallTexture.height * smallImageScale;
          // Negative half-size offsets center the image on its anchor. For example, a width of 64
          // gives an offset of -32.
          ageTransform.PixelOffsetLeft = -0.5f * ageTransform.Width;
          ageTransform.PixelOffsetTop = -0.5f * ageTransform.Height;
          IColorProvider colorProvider = this.target as IColorProvider;
          if (colorProvider != null && colorProvider.TintMainImage)
            this.SmallImage.TintColor = colorProvider.Color;
          else
            this.SmallImage.TintColor = Color.white;
        }
        else
        {
          this.LargeImageGroup.Visible = false;
          this.SmallImageGroup.Visible = false;
        }
        if (!string.IsNullOrEmpty(title))
        {
          this.TitleGroup.Visible = true;
          // The right margin keeps the title clear of a visible small image.
          this.TitleGroup.PixelMarginRight = this.SmallImageGroup.Visible ? this.SmallImageGroup.Width : 0f;
          this.TitleGroup.ComputeExtents();
          this.TitleLabel.AgeTransform.ComputeExtents();
          // The label is detached from the bottom and sized to its text, then clamped to at least
          // 26 times the upscale factor, and the group takes that height. For example, at upscale
          // 2, a 40-pixel text becomes 52. The label is then fixed in size and reattached.
          this.TitleLabel.AgeTransform.AttachBottom = false;
          this.TitleLabel.AdjustHeightToContent = true;
          this.TitleLabel.Text = title;
          if ((double) this.TitleLabel.AgeTransform.Height < 26.0 * (double) AgeUtils.CurrentUpscaleFactor())
            this.TitleLabel.AgeTransform.Height = 26f * AgeUtils.CurrentUpscaleFactor();
          this.TitleGroup.Height = this.TitleLabel.AgeTransform.Height;
          this.TitleLabel.AdjustHeightToContent = false;
          this.TitleLabel.AgeTransform.AttachBottom = true;
        }
        else
          this.TitleGroup.Visible = false;
        if (!string.IsNullOrEmpty(categoryTitle))
        {
          this.CategoryGroup.Visible = true;
          this.CategoryGroup.PixelMarginRight = this.SmallImageGroup.Visible ? this.SmallImageGroup.Width : 0f;
          this.CategoryGroup.ComputeExtents();
          this.CategoryLabel.AgeTransform.ComputeExtents();
          // The label's left margin is 32 times the upscale factor when an icon is shown and 4
          // times it when not.
          if (categoryTexture != Texture2D.whiteTexture)
          {
            this.CategoryIcon.Visible = true;
            this.CategoryIcon.Image = categoryTexture;
            this.CategoryLabel.AgeTransform.PixelMarginLeft = 32f * AgeUtils.CurrentUpscaleFactor();
          }
          else
          {
            this.CategoryIcon.Visible = false;
            this.CategoryLabel.AgeTransform.PixelMarginLeft = 4f * AgeUtils.CurrentUpscaleFactor();
          }
          this.CategoryLabel.AgeTransform.AttachBottom = false;
          this.CategoryLabel.AgeTransform.ComputeExtents();
          this.CategoryLabel.AdjustHeightToContent = true;
          this.CategoryLabel.Text = categoryTitle;
          // Same clamp as the title, with a minimum of 32 times the upscale factor.
          if ((double) this.CategoryLabel.AgeTransform.Height < 32.0 * (double) AgeUtils.CurrentUpscaleFactor())
            this.CategoryLabel.AgeTransform.Height = 32f * AgeUtils.CurrentUpscaleFactor();
          this.CategoryGroup.Height = this.CategoryLabel.AgeTransform.Height;
          this.CategoryLabel.AdjustHeightToContent = false;
          this.CategoryLabel.AgeTransform.AttachBottom = false;
        }
        else
          this.CategoryGroup.Visible = false;

        // Visible groups stack downward. For example, a large image of 150, a title of 26 and a
        // category of 32 give Y values of 0, 150 and 176 and a height of 208. The small image is
        // not part of the stack.
        float height = 0.0f;
        if (this.LargeImageGroup.Visible)
        {
          this.LargeImageGroup.Y = height;
          height += this.LargeImageGroup.Height;
        }
        if (this.TitleGroup.Visible)
        {
          this.TitleGroup.Y = height;
          height += this.TitleGroup.Height;
        }
        if (this.CategoryGroup.Visible)
        {
          this.CategoryGroup.Y = height;
          height += this.CategoryGroup.Height;
        }

        AgeTransform.Height = height;
      }
    }
  }

  /// <summary>
  /// Drops the texture references so the header no longer holds them after unbinding.
  /// </summary>
  public override void Unbind()
  {
    base.Unbind();
    this.LargeImage.Image = null;
    this.SmallImage.Image = null;
  }

  /// <summary>
  /// Shows only the title group with the error text before the base handling; only the first
  /// argument is formatted into it.
  /// </summary>
  protected override void FailAndHide(string format, params object[] args)
  {
    this.TitleGroup.Visible = true;
    this.LargeImageGroup.Visible = false;
    this.SmallImageGroup.Visible = false;
    this.CategoryGroup.Visible = false;
    if (args != null && args.Length > 0)
      this.TitleLabel.Text = string.Format(format, args[0]);
    else
      this.TitleLabel.Text = format;
    base.FailAndHide(format, args);
  }
}
