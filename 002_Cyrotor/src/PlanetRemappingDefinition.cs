/*
 * Holds one XML-defined set of planet material edits: texture swaps keyed by shader property and
 * original texture name, and colour overrides keyed by property name. After deserialization, null
 * arrays become empty and entries without names are logged. LoadTexturesAsync then loads each
 * replacement file from the runtime modules, and RemapPlanetoidMaterial returns an edited copy of
 * a material. A texture swap applies only to replacements whose textures have been loaded, so the
 * coroutine must finish before remapping.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

using UnityObject = UnityEngine.Object;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class PlanetRemappingDefinition : DatatableElement
{
	[XmlElement("ColorReplacement")]
	public ColorReplacement[] ColorReplacements;

	[XmlElement("MaterialTextureProperty")]
	public MaterialTextureProperty[] MaterialTextureProperties
	{
		get;
		set;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Null arrays become empty so the loops in LoadTexturesAsync and RemapPlanetoidMaterial
		// can read their lengths; missing names are only logged, not repaired.
		if (this.MaterialTextureProperties == null)
		{
			this.MaterialTextureProperties = new MaterialTextureProperty[0];
		}

		if (this.MaterialTextureProperties != null)
		{
			for (int i = 0; i < this.MaterialTextureProperties.Length; i++)
			{
				if (MaterialTextureProperties[i].PropertyName == null)
				{
					Data.LogError("{0} {1} has some invalid MaterialTextureProperty Name", base.GetType(), this.Name);
				}
				if (MaterialTextureProperties[i].TextureReplacements == null)
				{
					Data.LogError("{0} {1} has some invalid TextureReplacement", base.GetType(), this.Name);
					MaterialTextureProperties[i].TextureReplacements = new TextureReplacement[0];
				}
				else
				{
					for (int j = 0; j < this.MaterialTextureProperties[i].TextureReplacements.Length; j++)
					{
						if (MaterialTextureProperties[i].TextureReplacements[j].TextureName == null)
						{
							Data.LogError("{0} {1} has some invalid OriginalTextureName", base.GetType(), this.Name);
						}
						if (MaterialTextureProperties[i].TextureReplacements[j].ReplacementTextureFilePath == null)
						{
							Data.LogError("{0} {1} has some invalid ReplacementTextureName", base.GetType(), this.Name);
						}
					}
				}
			}
		}
		if (this.ColorReplacements == null)
		{
			this.ColorReplacements = new ColorReplacement[0];
		}
		if (this.ColorReplacements != null)
		{
			for (int i = 0; i < this.ColorReplacements.Length; i++)
			{
				if (this.ColorReplacements[i].ColorName == null)
				{
					Data.LogError("{0} {1} has some invalid ColorReplacement Name", base.GetType(), this.Name);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that loads every replacement texture not yet loaded, so calling it again only
	/// fetches the ones still missing.
	/// </summary>
	public IEnumerator LoadTexturesAsync()
	{
		if (this.MaterialTextureProperties == null)
		{
			yield break;
		}
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		View.AssertNotNull(runtimeService);
		for (int textureIndex = 0; textureIndex < this.MaterialTextureProperties.Length; textureIndex++)
		{
			MaterialTextureProperty materialProperty = this.MaterialTextureProperties[textureIndex];
			for (int replacementIndex = 0; replacementIndex < materialProperty.TextureReplacements.Length; replacementIndex++)
			{
				PlanetRemappingDefinition.TextureReplacement replacement = materialProperty.TextureReplacements[replacementIndex];
				if (replacement.Texture != null)
				{
					continue;
				}
				string fullPath = null;
				// Modules are searched from last to first and the first that contains the file
				// wins, so a later module's file takes precedence over an earlier one's.
				for (int moduleIndex = runtimeService.Runtime.RuntimeModules.Count - 1; moduleIndex >= 0; moduleIndex--)
				{
					if (runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder == null)
					{
						continue;
					}
					fullPath = System.IO.Path.Combine(runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder.FullName, replacement.ReplacementTextureFilePath);
					if (!File.Exists(fullPath))
					{
						fullPath = null;
					}
					else
					{
						break;
					}
				}
				// If no module folder has the file, the path goes through the framework's
				// full-path lookup; if that fails too, the error is logged and this replacement
				// stays without a texture.
				if (string.IsNullOrEmpty(fullPath))
				{
					fullPath = Cyrotor.Unity.Framework.Path.GetFullPath(replacement.ReplacementTextureFilePath);
					if (!File.Exists(fullPath))
					{
						Data.LogError("Could not retrieve texture '{0}'. Check in mods folders if the file is correctly located.", replacement.ReplacementTextureFilePath);
						continue;
					}
				}

				Uri uri = new Uri(fullPath);
				WWW www = new WWW(uri.AbsoluteUri);
				// Yields the request so the coroutine's runner can wait on it before the texture
				// is read.
				yield return www;

				Texture2D texture = www.texture;
				Data.AssertNotNull(texture);
				// Renaming the loaded texture to TextureName means a material remapped once still
				// matches the same replacement entry if it is remapped again.
				texture.name = replacement.TextureName;
				replacement.Texture = texture;
			}
		}
		yield break;
	}

	/// <summary>
	/// Returns a new Material copied from material, leaving the original untouched. For each
	/// texture property present on the copy, it assigns the first loaded replacement whose
	/// TextureName equals the current texture's name. With _MainTex holding "RockA" and
	/// replacements for "RockB" then "RockA", only the second applies. Colour overrides are then
	/// set on every property that exists; missing properties or textures are logged and skipped.
	/// </summary>
	public Material RemapPlanetoidMaterial(Material material)
	{
		Material remappedMaterial = new Material(material);
		for (int j = 0; j < this.MaterialTextureProperties.Length; j++)
		{
			PlanetRemappingDefinition.MaterialTextureProperty materialProperty = this.MaterialTextureProperties[j];
			if (!remappedMaterial.HasProperty(materialProperty.PropertyName))
			{
				Data.LogError("Material (name: '{0}') has no property (name: '{1}').", remappedMaterial.name, materialProperty.PropertyName);
			}
			else
			{
				Texture texture = remappedMaterial.GetTexture(materialProperty.PropertyName);
				if (texture == null)
				{
					Data.LogError("Material (name: '{0}') has no texture '{1}'.", remappedMaterial.name, materialProperty.PropertyName);
				}
				else
				{
					for (int k = 0; k < materialProperty.TextureReplacements.Length; k++)
					{
						PlanetRemappingDefinition.TextureReplacement textureReplacement = materialProperty.TextureReplacements[k];
						if (!(textureReplacement.Texture == null))
						{
							if (texture.name == textureReplacement.TextureName)
							{
								remappedMaterial.SetTexture(materialProperty.PropertyName, textureReplacement.Texture);
								break;
							}
						}
					}
				}
			}
		}
		for (int l = 0; l < this.ColorReplacements.Length; l++)
		{
			PlanetRemappingDefinition.ColorReplacement colorReplacement = this.ColorReplacements[l];
			if (!remappedMaterial.HasProperty(colorReplacement.ColorName))
			{
				Data.LogError("Material (name: '{0}') has no property (name: '{1}').", remappedMaterial.name, colorReplacement.ColorName);
			}
			else
			{
				remappedMaterial.SetColor(colorReplacement.ColorName, colorReplacement.Color);
			}
		}
		return remappedMaterial;
	}

	/// <summary>
	/// Finds fileName in the runtime modules from last to first, using the framework's full-path
	/// lookup for modules without a ResourcesFolder. It busy-waits on each WWW load and returns the
	/// first texture loaded, or null.
	/// </summary>
	private static Texture2D GetTextureFromFileName(string fileName)
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		View.AssertNotNull(runtimeService);
		for (int i = runtimeService.Runtime.RuntimeModules.Count - 1; i >= 0; i--)
		{
			string fullPath = fileName;
			if (runtimeService.Runtime.RuntimeModules[i].ResourcesFolder == null)
			{
				fullPath = Cyrotor.Unity.Framework.Path.GetFullPath(fileName);
			}
			else
			{
				fullPath = System.IO.Path.Combine(runtimeService.Runtime.RuntimeModules[i].ResourcesFolder.FullName, fileName);
			}
			if (File.Exists(fullPath))
			{
				Uri uri = new Uri(fullPath);
				WWW www = new WWW(uri.AbsoluteUri);
				while (!www.isDone)
				{
					Thread.Sleep(0);
				}
				if (!string.IsNullOrEmpty(www.error))
				{
					Cyrotor.Diagnostics.LogWarning("Failed to load texture asset from file '{0}'.", uri);
					Cyrotor.Diagnostics.LogWarning(www.error);
				}
				else
				{
					Texture2D texture2D = www.texture;
					if (texture2D != null)
					{
						return texture2D;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Maps to a MaterialTextureProperty element whose Name attribute names the shader property to
	/// edit.
	/// </summary>
	public class MaterialTextureProperty
	{
		[XmlAttribute("Name")]
		public string PropertyName
		{
			get;
			set;
		}

		[XmlElement("TextureReplacement")]
		public PlanetRemappingDefinition.TextureReplacement[] TextureReplacements
		{
			get;
			set;
		}
	}

	public class TextureReplacement
	{
		[XmlAttribute]
		public string TextureName
		{
			get;
			set;
		}

		[XmlAttribute]
		public string ReplacementTextureFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// Not serialized; LoadTexturesAsync fills it, and RemapPlanetoidMaterial skips
		/// replacements where it is still null.
		/// </summary>
		[XmlIgnore]
		public Texture2D Texture
		{
			get;
			set;
		}

	}

	public class ColorReplacement
	{
		[XmlAttribute("Name")]
		public string ColorName
		{
			get;
			set;
		}

		[XmlIgnore]
		public Color Color
		{
			get;
			private set;
		}

		/// <summary>
		/// Color has no XML form of its own, so the serializer goes through this property, which
		/// converts to and from XmlColor; Color's private setter leaves this as its only writer.
		/// </summary>
		[XmlElement("Color")]
		public XmlColor XmlSerializableColor
		{
			get
			{
				return this.Color;
			}
			set
			{
				this.Color = value;
			}
		}
	}
}
