/*
 * Draws a texture on a quad, with horizontal and vertical flips, a stretch mode and a border that
 * feed the quad's UV setup in UpdateQuadInfo. Each setter marks render data or the texture dirty
 * only when the value actually changes. The image is checked against the manager's atlas once,
 * guarded by registerChecked, and registered as a dynamic texture if the atlas lacks it.
 */
using UnityEngine;
using Cyrotor;

[ExecuteInEditMode]
public class AgePrimitiveImage : AgePrimitiveQuad
{
	[UnityEngine.Serialization.FormerlySerializedAs("StretchMode")]
	[SerializeField] private AgeImageStretchMode stretchMode;

	[SerializeField] private bool flipHorizontal;
	[SerializeField] private bool flipVertical;
	[SerializeField] private Texture image;

	[UnityEngine.Serialization.FormerlySerializedAs("Border")]
	[SerializeField] private RectOffset border = new RectOffset();

	/// <summary>
	/// Set once the atlas check has run; after that, Awake and OnRegisterUnatlasedTextures both
	/// skip it, so a later image is not registered by them.
	/// </summary>
	private bool registerChecked;

	public bool Visible
	{
		get { return AgeTransform.Visible; }
		set { AgeTransform.Visible = value; }
	}

	[AgeModifierTarget]
	public AgeImageStretchMode StretchMode
	{
		get { return stretchMode; }
		set
		{
			if (stretchMode != value)
			{
				stretchMode = value;
				DirtyRenderData = true;
			}
		}
	}

	[AgeModifierTarget]
	public RectOffset Border
	{
		get { return border; }
		set
		{
			if (border != value)
			{
				border = value;
				DirtyRenderData = true;
			}
		}
	}

	[AgeModifierTarget]
	public bool FlipHorizontal
	{
		get { return flipHorizontal; }
		set
		{
			if (flipHorizontal != value)
			{
				flipHorizontal = value;
				DirtyRenderData = true;
			}
		}
	}

	[AgeModifierTarget]
	public bool FlipVertical
	{
		get { return flipVertical; }
		set
		{
			if (flipVertical != value)
			{
				flipVertical = value;
				DirtyRenderData = true;
			}
		}
	}

	[AgeModifierTarget]
	public virtual Texture2D Image
	{
		// Yields null when the stored texture is not a Texture2D, while MainTexture and Texture
		// return it unchanged.
		get { return image as Texture2D; }
		set
		{
			if (image != value)
			{
				// Only in play mode is the previous image (as Texture2D, or null) passed to
				// CheckImageChange with the new value; the Texture setter skips this step.
				if (Application.isPlaying)
					CheckImageChange(image != null && image is Texture2D ? image as Texture2D : null, value);

				image = value;
				DirtyTexture = true;
			}
		}
	}

	public override Texture MainTexture
	{
		get { return image; }
	}

	public Texture Texture
	{
		get { return image; }
		set
		{
			if (image != value)
			{
				image = value;
				DirtyTexture = true;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (!registerChecked && Image != null && AgeManager.Instance != null)
		{
			var atlas = AgeManager.Instance.Atlas;
			// While the atlas is missing or not initialized, registerChecked stays false, leaving
			// the check to OnRegisterUnatlasedTextures.
			if (atlas != null && atlas.Initialized)
			{
				if (!atlas.RectByTexture.ContainsKey(Image))
					AgeManager.Instance.RegisterDynamicTexture(Image);

				registerChecked = true;
			}
		}
	}

	protected override void UpdateQuadInfo()
	{
		base.UpdateQuadInfo();

		// The two flags combine bitwise: both true gives FlipUVHorizontal | FlipUVVertical, and
		// both false gives None.
		quadInfo.FlipMode = (FlipHorizontal ? AgeQuadInfo.QuadFlipMode.FlipUVHorizontal : AgeQuadInfo.QuadFlipMode.None) |
			(FlipVertical ? AgeQuadInfo.QuadFlipMode.FlipUVVertical : AgeQuadInfo.QuadFlipMode.None);

		quadInfo.SetUVModeFromStretchMode(StretchMode, Border);
	}

	private void OnApplyImage(Texture2D newImage)
	{
		Image = newImage;
	}

	private void OnBuildAtlasImages(AgeAtlas atlas)
	{
		// The image is only added to the atlas when no custom material is set
		if (Image != null)
		{
			if (MainMaterial == null)
				atlas.AddTexture(Image, name);
		}
	}

	void OnRegisterUnatlasedTextures(AgeAtlas atlas)
	{
		if (!registerChecked)
		{
			if (Image != null && !atlas.RectByTexture.ContainsKey(Image))
				AgeManager.Instance.RegisterDynamicTexture(Image);

			// Marked checked even when Image is null, so an image assigned afterwards is not
			// registered here.
			registerChecked = true;
		}
	}
}
