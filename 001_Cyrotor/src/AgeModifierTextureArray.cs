/*
 * While started, this advances the timing, truncates the evaluated index from 0 to the last slot,
 * and sends that texture by message.
 */
using UnityEngine;

public class AgeModifierTextureArray : AgeModifier
{
	public Texture2D[] TextureArray;

	protected override void SpecificUpdate()
	{
		if (started) {
			UpdateTiming();
			Texture2D texture = TextureArray[(int)EvaluateValue(0, TextureArray.Length - 1)];
			SendMessage("OnApplyImage", texture, SendMessageOptions.DontRequireReceiver);	// When present, this will call AgePrimitiveTexture.Image = (Texture2D)obj
		}
	}
}
