/*
 * Draws text in world space one glyph at a time. Each visible character gets its own
 * Graphics.DrawMesh call on the object's shared mesh, with the glyph's rectangle, UVs and colour
 * written into one reused MaterialPropertyBlock for the label material. Start requires a
 * MeshFilter and sets loaded, and Update will not draw in play mode until then. Each Update
 * localizes texts lazily, picks which text to show when extra texts are configured, and calls
 * DrawText. DrawText walks the string, applying kerning, the backslash-n line break and the
 * backslash-caret exponent toggle.
 */
using System;
using System.Collections;
using UnityEngine;
using Application = UnityEngine.Application;
using Cyrotor;
using Cyrotor.Unity.Framework;

[ExecuteInEditMode()]
public class MainMenuLabel : Cyrotor.Unity.Framework.Behaviour
{
	public string Text
	{
		set
		{
			this.text = value;
			// Clearing the cached translation makes the next play-mode Update localize the new
			// text.
			this.translatedText = null;
		}
		get
		{
			return this.text;
		}
	}

	public string[] Texts
	{
		set
		{
			this.texts = value;
			// The new cache array starts as all nulls, so every entry is localized again on first
			// use.
			this.translatedTexts = new string[this.texts.Length];
		}
		get
		{
			return this.texts;
		}
	}

	public AgeFont AgeFont
	{
		get
		{
			return this.ageFont;
		}
		set
		{
			this.ageFont = value;
		}
	}

	public void Update()
	{
		// In the editor the MeshFilter is fetched again every frame, but drawing itself happens
		// only in play mode.
		if (!Application.isPlaying)
		{
			this.meshFilter = base.transform.GetComponent<MeshFilter>();
		}
		else if (!this.loaded)
		{
			return;
		}
		// If any required reference is missing, the frame is skipped without a message.
		if (this.mainCamera == null || this.meshFilter == null || this.meshFilter.sharedMesh == null || this.ageFont == null || this.material == null)
		{
			return;
		}
		MainMenuLabel.InitMaterialPropertyId();
		if (Application.isPlaying)
		{
			this.LocalizeTextsIfNecessary();
			if (this.texts != null && this.texts.Length > 0)
			{
				// Slot 0 is the main text and slots 1..n are the texts entries. With two entries
				// there are three slots, and sequential mode shows 0, 1, 2, 0 …
				int slotCount = 1 + this.texts.Length;
				if (Time.time - this.timeOfTheLastTextChange > this.timeBetweenTextSwitch)
				{
					// 0 and 1 match the Sequential and Random order of MultiTextModeEnum. Any
					// other value leaves the index fixed.
					if (this.multiTextMode == 0)
					{
						this.currentTextIndexDrawed++;
					}
					else if (this.multiTextMode == 1)
					{
						// The integer form of Random.Range excludes its upper bound, so this picks
						// any slot from 0 to slotCount-1.
						this.currentTextIndexDrawed = UnityEngine.Random.Range(0, slotCount);
					}
					this.timeOfTheLastTextChange = Time.time;
				}
				// The modulo wraps the sequential index and pulls it back into range if the texts
				// array has shrunk.
				this.currentTextIndexDrawed %= slotCount;
				if (this.currentTextIndexDrawed == 0)
				{
					this.DrawText(this.translatedText);
				}
				else
				{
					this.DrawText(this.translatedTexts[this.currentTextIndexDrawed - 1]);
				}
			}
			else
			{
				this.DrawText(this.translatedText);
			}
		}
	}

	protected override IEnumerator Start()
	{
		// When texts is empty, translatedTexts stays null and LocalizeTextsIfNecessary skips its
		// loop.
		if (this.texts.Length != 0)
		{
			this.translatedTexts = new string[this.texts.Length];
		}
		this.meshFilter = base.transform.GetComponent<MeshFilter>();
		if (this.meshFilter != null)
		{
			this.loaded = true;
		}
		else
		{
			Diagnostics.LogError("In {0} component {1} should be present.", new object[]
			{
				base.name,
				typeof(MeshFilter).ToString()
			});
		}
		yield break;
	}

	private static void InitMaterialPropertyId()
	{
		// Turns the shader property names into the integer IDs used by the MaterialPropertyBlock
		// setters in DrawText.
		if (MainMenuLabel.propertyIdDefined00 == -1)
		{
			MainMenuLabel.minMaxUVMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.MinMaxUVMaterialPropertyName);
			MainMenuLabel.minMaxPosMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.MinMaxPosMaterialPropertyName);
			MainMenuLabel.colorMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.ColorMaterialPropertyName);
			MainMenuLabel.characterInfoMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.CharacterInfoMaterialPropertyName);
			MainMenuLabel.textureMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.TextureMaterialPropertyName);
			MainMenuLabel.textureTexelSizeMaterialPropertyId = Shader.PropertyToID(MainMenuLabel.TextureTexelSizeMaterialPropertyName);
		}
	}

	private static void InitUnityMesh(Mesh quadMesh)
	{
		int vertexCount = 4;
		int indexCount = 6;
		Vector3[] vertices = new Vector3[vertexCount];
		Vector2[] uvs = new Vector2[vertexCount];
		int[] indices = new int[indexCount];
		for (int i = 0; i <= 1; i++)
		{
			for (int j = 0; j <= 1; j++)
			{
				vertices[j + 2 * i] = new Vector3(j, i, 0f);
				uvs[j + 2 * i] = new Vector2(j, i);
			}
		}
		quadMesh.vertices = vertices;
		quadMesh.uv = uvs;
		quadMesh.SetIndices(indices, MeshTopology.Triangles, 0);
		quadMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
	}

	private string GetLocalizedText(string text)
	{
		bool isLocalizationKey = false;
		// Only non-empty strings starting with '%' go through AgeLocalizer. Any other string,
		// including null, empty or "Play", is returned unchanged.
		if (!string.IsNullOrEmpty(text) && text[0] == '%' && AgeLocalizer.Instance != null)
		{
			isLocalizationKey = true;
		}
		string localizedText;
		if (isLocalizationKey && AgeLocalizer.Instance != null)
		{
			AgeLocalizer.Instance.LocalizeString(text, out localizedText, base.gameObject);
		}
		else
		{
			localizedText = text;
		}
		return localizedText;
	}

	private void LocalizeTextsIfNecessary()
	{
		// A null cache entry means not localized yet. Results stay cached until the Text or Texts
		// setter resets them.
		if (this.translatedText == null)
		{
			this.translatedText = this.GetLocalizedText(this.text);
		}
		for (int i = 0; i < this.texts.Length; i++)
		{
			if (this.translatedTexts != null && this.translatedTexts[i] == null)
			{
				this.translatedTexts[i] = this.GetLocalizedText(this.texts[i]);
			}
		}
	}

	private void GetCharInfo(char charcode, char nextCharCode, out Vector2 dimension, out Vector2 offset, out Rect textureCoordinates, out float advance)
	{
		// Glyph metrics are always requested at the fixed baseAgeFontSize, so the sizes come out
		// in units of that size and any further scaling comes from the transform.
		this.ageFont.GetCharInfo(charcode, nextCharCode, this.baseAgeFontSize, out dimension, out offset, out textureCoordinates, out advance);
	}

	private void DrawText(string stringToWrite)
	{
		// The block is created once and refilled before each glyph's DrawMesh call.
		if (this.materialPropertyBlock == null)
		{
			this.materialPropertyBlock = new MaterialPropertyBlock();
		}
		Texture texture = AgeManager.Instance.GlyphManager.Texture(this.ageFont);
		// Holds the reciprocal texel size and the texture size. A 512×256 texture gives (0.00195,
		// 0.0039, 512, 256), and the first two values turn pixel UV rectangles into 0–1
		// coordinates below.
		Vector4 texelInfo = new Vector4(1f / texture.width, 1f / texture.height, texture.width, texture.height);
		Matrix4x4 localToWorldMatrix = base.transform.localToWorldMatrix;
		Mesh sharedMesh = this.meshFilter.sharedMesh;
		this.materialPropertyBlock.SetTexture(MainMenuLabel.textureMaterialPropertyId, texture);
		this.materialPropertyBlock.SetVector(MainMenuLabel.textureTexelSizeMaterialPropertyId, texelInfo);
		// An empty string still sets the texture properties but issues no draw call.
		if (stringToWrite.Length > 0)
		{
			float lineHeight = this.ageFont.LineHeight(this.baseAgeFontSize);
			float penX = 0f;
			float penY = 0f;
			char charcode = stringToWrite[0];
			char nextCharCode = (!this.disableKerning && 1 < stringToWrite.Length) ? stringToWrite[1] : '\0';
			Vector2 firstDimension;
			Vector2 firstOffset;
			Rect firstTextureCoordinates;
			float firstAdvance;
			this.GetCharInfo(charcode, nextCharCode, out firstDimension, out firstOffset, out firstTextureCoordinates, out firstAdvance);
			// Starting the pen at minus the first glyph's x offset puts that glyph's left edge at
			// x = 0. An offset of 3 gives penX -3, so glyphMin.x = -3 + 3 = 0.
			penX += -firstOffset.x;
			int propertyNameCount = (this.materialPropertyNames != null) ? this.materialPropertyNames.Length : 0;
			int propertyValueCount = (this.materialPropertyValues != null) ? this.materialPropertyValues.Length : 0;
			// Extra name/value pairs are matched by index. Entries past the end of the shorter
			// array are ignored, and the pairs are set once per string rather than per glyph.
			int extraPropertyCount = global::System.Math.Min(propertyNameCount, propertyValueCount);
			for (int i = 0; i < extraPropertyCount; i++)
			{
				this.materialPropertyBlock.SetVector(this.materialPropertyNames[i], this.materialPropertyValues[i]);
			}
			bool isExponent = false;
			for (int j = 0; j < stringToWrite.Length; j++)
			{
				char c = stringToWrite[j];
				// A backslash consumes itself and the next character as an escape. A trailing
				// backslash with nothing after it is dropped.
				if (c == '\\')
				{
					j++;
					if (j < stringToWrite.Length)
					{
						char escapedChar = stringToWrite[j];
						switch (escapedChar)
						{
						case 'n':
							// A line break resets x and pre-offsets it by the next character's x
							// offset, as at the start. Then y moves by one line height times
							// interLineMultiplier.
							penX = 0f;
							if (j + 1 < stringToWrite.Length)
							{
								Vector2 nextDimension;
								Vector2 nextOffset;
								Rect nextTextureCoordinates;
								float nextAdvance;
								this.GetCharInfo(stringToWrite[j + 1], (!this.disableKerning && j + 2 < stringToWrite.Length) ? stringToWrite[j + 2] : '\0', out nextDimension, out nextOffset, out nextTextureCoordinates, out nextAdvance);
								penX += -nextOffset.x;
							}
							penY += lineHeight * this.interLineMultiplier;
							break;
						case '^':
							// Glyphs between two caret escapes are drawn as exponents.
							isExponent = !isExponent;
							break;
						default:
							Diagnostics.LogWarning("Unknown escaped character '{0}' in the text {1} in object {2}.", new object[]
							{
								escapedChar,
								stringToWrite,
								base.gameObject.name
							});
							break;
						}
					}
				}
				else
				{
					Vector2 dimension;
					Vector2 offset;
					Rect uvCoords;
					float advance;
					this.GetCharInfo(c, (!this.disableKerning && j + 1 < stringToWrite.Length) ? stringToWrite[j + 1] : '\0', out dimension, out offset, out uvCoords, out advance);
					if (isExponent)
					{
						// With exponentSize 0.5, exponentOffset 0.5 and a line height of 60, a
						// glyph is drawn at half size, and offset.y drops by 30, which adds 30 to
						// its y minimum below.
						dimension *= this.exponentSize;
						offset *= this.exponentSize;
						advance *= this.exponentSize;
						offset.y -= lineHeight * this.exponentOffset;
					}
					// Zero-size glyphs such as spaces issue no draw call, but still advance the
					// pen.
					if (dimension.x > 0f && dimension.y > 0f)
					{
						// Here min.x = penX + offset.x and min.y = penY - offset.y - height.
						// Example: pen (0,0), offset (2,40) and size (20,30) give min (2,-70) and
						// max (22,-40).
						Vector2 glyphMin = new Vector2(penX, penY) + new Vector2(offset.x, -offset.y) - new Vector2(0f, dimension.y);
						Vector2 glyphMax = glyphMin + dimension;
						uvCoords.x *= texelInfo.x;
						uvCoords.y *= texelInfo.y;
						uvCoords.width *= texelInfo.x;
						uvCoords.height *= texelInfo.y;
						this.materialPropertyBlock.SetVector(MainMenuLabel.minMaxUVMaterialPropertyId, new Vector4(uvCoords.xMin, uvCoords.yMin, uvCoords.xMax, uvCoords.yMax));
						this.materialPropertyBlock.SetVector(MainMenuLabel.minMaxPosMaterialPropertyId, new Vector4(glyphMin.x, glyphMin.y, glyphMax.x, glyphMax.y));
						this.materialPropertyBlock.SetColor(MainMenuLabel.colorMaterialPropertyId, this.color);
						// The index j counts raw string positions, so escape characters are
						// included in it.
						this.materialPropertyBlock.SetVector(MainMenuLabel.characterInfoMaterialPropertyId, new Vector4(j, stringToWrite.Length, this.boldModifier, 0f));
						Graphics.DrawMesh(sharedMesh, localToWorldMatrix, this.material, base.gameObject.layer, this.mainCamera, 0, this.materialPropertyBlock);
					}
					// Kerning comes from the advance, because the next character is passed to
					// GetCharInfo unless disableKerning is set.
					penX += advance + this.interCharacterAdder;
				}
			}
		}
	}

	[SerializeField]
	private Camera mainCamera;

	[SerializeField]
	private AgeFont ageFont;

	[SerializeField]
	private float interCharacterAdder;

	[SerializeField]
	private float boldModifier;

	[NonSerialized]
	[HideInInspector]
	private string translatedText;

	[NonSerialized]
	[HideInInspector]
	private string[] translatedTexts;

	[SerializeField]
	private bool disableKerning;

	[SerializeField]
	private Material material;

	[SerializeField]
	[HideInInspector]
	private int multiTextMode;

	[SerializeField]
	private string[] materialPropertyNames;

	[SerializeField]
	private Vector4[] materialPropertyValues;

	private MeshFilter meshFilter;

	private MaterialPropertyBlock materialPropertyBlock;

	private static readonly string MinMaxUVMaterialPropertyName = "_MinMaxUV";

	private static readonly string MinMaxPosMaterialPropertyName = "_MinMaxPos";

	private static readonly string ColorMaterialPropertyName = "_Color";

	private static readonly string CharacterInfoMaterialPropertyName = "_CharacterInfo";

	private static readonly string TextureMaterialPropertyName = "_MainTex";

	private static readonly string TextureTexelSizeMaterialPropertyName = "_MainTex_TexelInfo";

	/// <summary>
	/// -1 marks a property ID that has not been resolved.
	/// </summary>
	private static int propertyIdDefined00 = -1;

	private static int minMaxUVMaterialPropertyId = -1;

	private static int minMaxPosMaterialPropertyId = -1;

	private static int colorMaterialPropertyId = -1;

	private static int characterInfoMaterialPropertyId = -1;

	private static int textureMaterialPropertyId = -1;

	private static int textureTexelSizeMaterialPropertyId = -1;

	public enum MultiTextModeEnum
	{
		Sequential,
		Random
	}

	[SerializeField]
	private float interLineMultiplier = 1f;

	[SerializeField]
	[HideInInspector]
	private string text = "lorem ipsum";

	private float timeOfTheLastTextChange;

	[SerializeField]
	[HideInInspector]
	private string[] texts = new string[0];

	[SerializeField]
	private Color color = Color.white;

	[SerializeField]
	[HideInInspector]
	private float timeBetweenTextSwitch = 1f;

	[SerializeField]
	[HideInInspector]
	private float exponentSize = 0.5f;

	[SerializeField]
	[HideInInspector]
	private float exponentOffset = 0.5f;

	[NonSerialized]
	public int CurrentlyEditedText;

	private int currentTextIndexDrawed;

	/// <summary>
	/// The fixed size at which every glyph's metrics are requested.
	/// </summary>
	private uint baseAgeFontSize = 50u;

	private bool loaded;
}
