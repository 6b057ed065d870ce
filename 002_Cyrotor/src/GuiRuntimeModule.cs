using System;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;

#if ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Gui;
#endif

public class GuiRuntimeModule : IComparable<GuiRuntimeModule>, IComparable
{
	public static readonly string FirstSortString = "AAAAAA";

	private Texture2D portraitTexture;

	public GuiRuntimeModule(RuntimeModuleEx module)
	{
		this.RuntimeModule = module;
		this.IsDownloading = false;
		this.IsEnabled = true;
		this.IsInvalid = false;
		this.DownloadingModuleID = 0;
	}

	public GuiRuntimeModule(ulong downloadingModuleID)
	{
		this.IsDownloading = true;
		this.IsEnabled = false;
		this.IsInvalid = false;
		this.DownloadingModuleID = downloadingModuleID;
	}

	public GuiRuntimeModule(string invalidModuleName)
	{
		this.IsDownloading = false;
		this.IsEnabled = false;
		this.IsInvalid = true;
		this.InvalidModuleName = invalidModuleName;
	}

	public RuntimeModuleEx RuntimeModule { get; private set; }

	public string Type
	{
		get { return this.RuntimeModule != null ? this.RuntimeModule.Type.ToString() : FirstSortString; }
	}

	public string Title
	{
		get { return this.RuntimeModule != null ? this.RuntimeModule.Title : FirstSortString; }
	}

	public string Name
	{
		get { return this.RuntimeModule != null ? (string)this.RuntimeModule.Name : FirstSortString; }
	}

	public string Description
	{
		get
		{
			if (this.RuntimeModule != null)
			{
				var description = this.RuntimeModule.Description;
				if (description == string.Empty || description == null) description = AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				return Regex.Replace(description, @"\s+", " ");
			}
			return FirstSortString;
		}
	}

	public string Author
	{
		get
		{
			if (this.RuntimeModule != null)
			{
				var author = string.Join(", ", this.RuntimeModule.Authors);
				if (author == string.Empty || author == null) author = AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				return author;
			}
			return FirstSortString;
		}
	}

	public string Homepage
	{
		get
		{
			if (this.RuntimeModule != null)
			{
				var homepage = this.RuntimeModule.Homepage;
				if (homepage == string.Empty || homepage == null) return AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				return homepage;
			}
			return FirstSortString;
		}
	}

	public string ReleaseNotes
	{
		get
		{
			if (this.RuntimeModule != null)
			{
				var releaseNotes = this.RuntimeModule.ReleaseNotes;
				if (releaseNotes == string.Empty || releaseNotes == null) return AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				return releaseNotes;
			}
			return FirstSortString;
		}
	}

	public string Version
	{
		get
		{
			if (this.RuntimeModule != null)
			{
				var version = this.RuntimeModule.Version.ToString();
				if (version == string.Empty || version == null) version = AgeLocalizer.Instance.LocalizeString("%NoInfoAvailableTitle");
				return version;
			}
			return FirstSortString;
		}
	}

	public Texture2D Portrait
	{
		get
		{
			if (this.RuntimeModule != null && this.RuntimeModule.DirectoryName != null && this.RuntimeModule.PreviewImageFile != null)
			{
				if (this.portraitTexture == null)
				{
					var imagePath = Path.Combine(this.RuntimeModule.DirectoryName, this.RuntimeModule.PreviewImageFile);
					if (File.Exists(imagePath))
					{
						var imageData = File.ReadAllBytes(imagePath);
						this.portraitTexture = new Texture2D(2, 2);
						this.portraitTexture.LoadImage(imageData);
					}
				}
			}

			return this.portraitTexture;
		}
	}

	public bool IsEnabled { get; set; }
	public bool IsDownloading { get; set; }
	public bool IsUploading { get; set; }
	public bool IsInvalid { get; set; }
	public ulong DownloadingModuleID { get; set; }
	public string InvalidModuleName { get; set; }

	public int CompareTo(GuiRuntimeModule other)
	{
		if (this.Type != other.Type) return this.Type.CompareTo(other.Type);
		return this.Title.CompareTo(other.Title);
	}

	public int CompareTo(object obj)
	{
		return this.CompareTo((GuiRuntimeModule)obj);
	}

	public override string ToString()
	{
		return this.Name;
	}
}
