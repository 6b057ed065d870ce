/*
 * Adds handlers that set the image or tint colour; the hierarchical variants forward to these same
 * handlers unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgePrimitiveImageSpecial : AgePrimitiveImage
{
	private void OnApplyImageSpecial(Texture2D newImage)
	{
		Image = newImage;
	}

	private void OnApplyColorSpecial(Color newColor)
	{
		TintColor = newColor;
	}

	private void OnApplyImageSpecialHierarchical(Texture2D newImage)
	{
		OnApplyImageSpecial(newImage);
	}

	private void OnApplyColorSpecialHierarchical(Color newColor)
	{
		OnApplyColorSpecial(newColor);
	}
}
