/*
 * Shows a debug tooltip listing the names and sizes of textures under whatever transform the
 * pointer is over. It runs only if the image-debug preference was on when Load ran. Update does
 * its work only when the hovered transform changes. It collects at most five textures, formats one
 * line per texture, and sizes the window to the widest line plus 12 units of padding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ImageInformationWindow : GuiWindow
{
	public AgePrimitiveLabel Label;
	
	private bool isVisible = false;
	/// <summary>
	/// Caching the hovered transform means no work is done while it is unchanged, even if its
	/// images change in the meantime.
	/// </summary>
	private AgeTransform lastOverrolledTransform;
	private StringBuilder stringBuilder = new StringBuilder();
	/// <summary>
	/// Reused on each change and holding at most five textures, because entries are appended only
	/// when an index from 4 downward is at least the count.
	/// </summary>
	private List<Texture2D> textureCache = new List<Texture2D>();

	public ImageInformationWindow()
	{
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.isVisible = Cyrotor.Unity.Framework.Application.Preferences.EnableImageDebug;
		base.Visible = false;
	}

	private void Update()
	{
		if (!this.isVisible)
		{
			return;
		}
		AgeTransform overrolledTransform = AgeManager.Instance.OverrolledTransform;
		if (overrolledTransform == this.lastOverrolledTransform)
		{
			return;
		}
		this.lastOverrolledTransform = overrolledTransform;
		if (overrolledTransform == null)
		{
			base.Visible = false;
			return;
		}
		AgePrimitiveImage[] componentsInChildren = overrolledTransform.GetComponentsInChildren<AgePrimitiveImage>();
		if (componentsInChildren == null || componentsInChildren.Length == 0)
		{
			base.Visible = false;
			return;
		}
		this.textureCache.Clear();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i].Visible)
			{
				Texture2D image = componentsInChildren[i].Image;
				if (!(image == null))
				{
					// Holds pixel area despite its name. Textures under 100 pixels are skipped:
					// 10x10 is kept, 9x11 (area 99) is not.
					int width = image.width * image.height;
					if (width >= 100 && !this.textureCache.Contains(image))
					{
						// Later children get a 10 percent boost per index, so a 20x20 texture at
						// index 5 weighs 400 × 1.5 = 600.
						width = (int)(width * (1f + 0.1f * i));
						// Once five entries exist, the scan from index 4 downward replaces the
						// first entry whose raw area is below the candidate's weighted area. If no
						// entry is smaller, the candidate is dropped.
						for (int j = 4; j >= 0; j--)
						{
							if (j >= this.textureCache.Count)
							{
								this.textureCache.Add(image);
								break;
							}
							if (width > this.textureCache[j].width * this.textureCache[j].height)
							{
								this.textureCache[j] = image;
								break;
							}
						}
					}
				}
			}
		}
		if (this.textureCache.Count == 0)
		{
			base.Visible = false;
			return;
		}
		this.stringBuilder.Length = 0;
		float maxTextWidth = 0f;
		for (int k = 0; k < this.textureCache.Count; k++)
		{
			Texture2D item = this.textureCache[k];
			string str = string.Format("{0} ({1}x{2})", item.name, item.width, item.height);
			float textWidth = this.Label.Font.ComputeTextWidth(str, this.Label.UsedSize, this.Label.ForceCaps, true);
			if (textWidth > maxTextWidth)
			{
				maxTextWidth = textWidth;
			}
			this.stringBuilder.AppendLine(str);
		}
		base.Visible = true;
		this.Label.Text = this.stringBuilder.ToString();
		// The 12-unit padding is added to both the measured text width and the label height.
		base.AgeTransform.Width = maxTextWidth + 12f;
		base.AgeTransform.Height = this.Label.AgeTransform.Height + 12f;
	}
}
