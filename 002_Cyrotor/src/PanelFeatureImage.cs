/*
 * Shows the target's large image. Unbind clears it, and a failed bind shows a transparent texture
 * before the base failure handling.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureImage : GuiPanelFeature
{
  public AgePrimitiveImage Image;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    if (target == null)
    {
      this.FailAndHide("Target is null.");
    }
    else
    {
      IImageProvider imageProvider = this.target as IImageProvider;
      if (imageProvider == null)
      {
        this.FailAndHide("Target '{0}' is not a IImageProvider.", this.target);
      }
      else
      {
        this.Image.Image = imageProvider.GetImage(Gui.ImageSize.Large);
      }
    }
  }

  public override void Unbind()
  {
    base.Unbind();
    this.Image.Image = null;
  }

  protected override void FailAndHide(string format, params object[] args)
  {
    this.Image.Image = Gui.GetTransparentTexture();
    base.FailAndHide(format, args);
  }
}
