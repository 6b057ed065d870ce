/*
 * Describes, for one asset name, which named materials receive which texture files, plus an
 * optional RetargetPath. GalaxyEntityMapping's pre hook looks definitions up by upper-cased names
 * and redirects to RetargetPath, and TryRemapObject applies the loaded textures.
 * PostDeserialization logs missing data and upper-cases Name; LoadTexturesAsync loads each texture
 * file from the runtime modules, later modules taking precedence.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

using UnityObject = UnityEngine.Object;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class RemappingDefinition : DatatableElement
{
	public RemappingDefinition()
	{
	}

	[XmlElement("MaterialData")]
	public MaterialDataDefinition[] MaterialData
	{
		get;
		set;
	}

	[XmlAttribute]
	public string RetargetPath
	{
		get;
		set;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.MaterialData == null)
		{
			Data.LogError("{0} {1} has no MaterialData", base.GetType(), this.Name);
		}
		else
		{
			for (int materialIndex = 0; materialIndex < this.MaterialData.Length; materialIndex++)
			{
				if (MaterialData[materialIndex].MaterialProperties == null)
				{
					Data.LogError("{0} {1} has some invalid MaterialData", base.GetType(), this.Name);
				}
				else
				{
					for (int materialPropertyIndex = 0; materialPropertyIndex < this.MaterialData[materialIndex].MaterialProperties.Length; materialPropertyIndex++)
					{
						if (MaterialData[materialIndex].MaterialProperties[materialPropertyIndex].TextureFileName == null)
						{
							Data.LogError("{0} {1} has some invalid TextureFileName", base.GetType(), this.Name);
						}
					}
				}
			}
		}
		// Upper-cased into the same form as the names GalaxyEntityMapping builds for its lookups.
		this.Name = ((string)this.Name).ToUpper();
	}

	/// <summary>
	/// Loads each property's file not yet loaded, searching module resource folders from last to
	/// first, then the framework's full-path lookup; files found nowhere are logged and skipped.
	/// </summary>
	public IEnumerator LoadTexturesAsync()
	{
		IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
		View.AssertNotNull(runtimeService);
		for (int textureIndex = 0; textureIndex < this.MaterialData.Length; textureIndex++)
		{
			RemappingDefinition.MaterialDataDefinition materialProperty = this.MaterialData[textureIndex];
			for (int replacementIndex = 0; replacementIndex < materialProperty.MaterialProperties.Length; replacementIndex++)
			{
				RemappingDefinition.MaterialPropertyDefinition replacement = materialProperty.MaterialProperties[replacementIndex];
				if (replacement.Texture != null)
				{
					continue;
				}
				string fullPath = null;
				for (int moduleIndex = runtimeService.Runtime.RuntimeModules.Count - 1; moduleIndex >= 0; moduleIndex--)
				{
					if (runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder == null)
					{
						continue;
					}
					fullPath = System.IO.Path.Combine(runtimeService.Runtime.RuntimeModules[moduleIndex].ResourcesFolder.FullName, replacement.TextureFileName);
					if (!File.Exists(fullPath))
					{
						fullPath = null;
					}
					else
					{
						break;
					}
				}
				if (string.IsNullOrEmpty(fullPath))
				{
					fullPath = Cyrotor.Unity.Framework.Path.GetFullPath(replacement.TextureFileName);
					if (!File.Exists(fullPath))
					{
						Data.LogError("Could not retrieve texture '{0}'. Check in mods folders if the file is correctly located.", replacement.TextureFileName);
						continue;
					}
				}

				Uri uri = new Uri(fullPath);
				WWW www = new WWW(uri.AbsoluteUri);
				yield return www;

				Texture2D texture = www.texture;
				Data.AssertNotNull(texture);
				// For the _BumpMap property, each pixel's red is copied to alpha, red and blue are
				// zeroed and green is kept, so (200, 128, 255, 255) becomes (0, 128, 0, 200);
				// Apply uploads the changed pixels.
				if (replacement.PropertyName == "_BumpMap")
				{
					Color32[] pixels = texture.GetPixels32();
					for (int i = 0; i < pixels.Length; i++)
					{
						Color32 color32 = pixels[i];
						color32.a = color32.r;
						color32.b = (color32.r = 0);
						pixels[i] = color32;
					}
					texture.SetPixels32(pixels);
					texture.Apply();
				}
				replacement.Texture = texture;
			}
		}
		yield break;
	}

	/// <summary>
	/// One MaterialData element: the material name, matched exactly against renderer materials, and
	/// the properties to set on it.
	/// </summary>
	public class MaterialDataDefinition
	{
		public MaterialDataDefinition()
		{
		}

		[XmlAttribute("Name")]
		public string MaterialName
		{
			get;
			set;
		}

		[XmlElement("MaterialProperty")]
		public RemappingDefinition.MaterialPropertyDefinition[] MaterialProperties
		{
			get;
			set;
		}
	}

	public class MaterialPropertyDefinition
	{
		public MaterialPropertyDefinition()
		{
		}

		[XmlAttribute("Name")]
		public string PropertyName
		{
			get;
			set;
		}

		/// <summary>
		/// The file path is the element's text, e.g. &lt;MaterialProperty
		/// Name="_MainTex"&gt;Textures/hull.png&lt;/MaterialProperty&gt;.
		/// </summary>
		[XmlText]
		public string TextureFileName
		{
			get;
			set;
		}

		/// <summary>
		/// Filled by LoadTexturesAsync; TryRemapObject skips entries where it is still null.
		/// </summary>
		[XmlIgnore]
		public Texture2D Texture
		{
			get;
			set;
		}
	}
}
