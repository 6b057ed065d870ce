/*
 * Chooses one of four textures from the interaction state, using the same precedence as the color
 * switch, and sends it as an OnApplyImage message. The chosen texture is null when that slot is
 * empty.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeModifierImageSwitch : AgeModifierColor
{
	public Texture2D NormalImage;

	public Texture2D HoverImage;

	public Texture2D OnImage;

	public Texture2D HoverOnImage;

	public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		base.OnUpdateInteraction(state);
		Texture2D value = this.NormalImage;
		if (state.Hover && state.On)
		{
			value = this.HoverOnImage;
		}
		else if (state.Hover)
		{
			value = this.HoverImage;
		}
		else if (state.On)
		{
			value = this.OnImage;
		}
		base.SendMessage("OnApplyImage", value, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Adds each texture that is set to the atlas. All four are registered under this GameObject's
	/// name.
	/// </summary>
	private void OnBuildAtlasImages(AgeAtlas atlas)
	{
		if (this.NormalImage != null)
		{
			atlas.AddTexture(this.NormalImage, base.name);
		}
		if (this.HoverImage != null)
		{
			atlas.AddTexture(this.HoverImage, base.name);
		}
		if (this.OnImage != null)
		{
			atlas.AddTexture(this.OnImage, base.name);
		}
		if (this.HoverOnImage != null)
		{
			atlas.AddTexture(this.HoverOnImage, base.name);
		}
	}
}
