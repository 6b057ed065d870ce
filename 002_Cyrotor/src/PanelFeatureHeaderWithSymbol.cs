/*
 * Extends the header with a symbol icon: after the base bind, an image-provider target shows its
 * small image, tinted with its color when it has one and white otherwise. Other targets hide the
 * symbol.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeaderWithSymbol : PanelFeatureHeader
{
  public AgeTransform SymbolGroup;
  public AgePrimitiveImage SymbolIcon;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IImageProvider imageProvider = target as IImageProvider;
    if (imageProvider != null)
    {
      this.SymbolGroup.Visible = true;
      this.SymbolIcon.Image = imageProvider.GetImage(Gui.ImageSize.Small);
      // The tint applies whatever TintMainImage says, unlike the main header image.
      IColorProvider colorProvider = target as IColorProvider;
      if (colorProvider != null)
        this.SymbolIcon.TintColor = colorProvider.Color;
      else
        this.SymbolIcon.TintColor = Color.white;
    }
    else
      this.SymbolGroup.Visible = false;
  }
}
