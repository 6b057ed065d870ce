#region Using directives

using System;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Interop.Steamworks;

#endregion

/// <summary>
/// A slot in the mod list. It holds either a known mod, possibly uploading, or a workshop download
/// known only by its id.
/// </summary>
public class GuiModSlot : GuiWrapper
{
	#region Constructors

	public GuiModSlot(GuiMod guiMod, IRuntimeModulePublicationTask publicationTask)
		: base(guiMod.Name)
	{
		this.GuiMod = guiMod;
		this.IsDownloading = false;
		this.DownloadingModID = 0;
		// Without a publication task the mod counts as finished: not uploading, with progress 1.
		if (publicationTask != null)
		{
			RefreshPublicationProgress(publicationTask);
		}
		else
		{
			this.IsUploading = false;
			this.Progress = 1;
		}
	}

	/// <summary>
	/// Called when this mod is downloading
	/// </summary>
	/// <param name="downloadingModID">Mod id.</param>
	public GuiModSlot(ulong downloadingModID)
		: base(downloadingModID.ToString())
	{
		// A downloading slot has no mod yet, so title and description fall back to the downloading
		// texts and there is no image.
		this.GuiMod = null;
		this.IsDownloading = true;
		this.DownloadingModID = downloadingModID;
	}
	#endregion

	#region Properties

	public GuiMod GuiMod { get; private set; }	
	
	/// <summary>
	/// Gets an value indicating if this mod is currently uploading
	/// </summary>
	public bool IsUploading { get; set; }
	
	/// <summary>
	/// Gets an value indicating if this mod is currently downloading
	/// </summary>
	public bool IsDownloading { get; set; }

	/// <summary>
	/// Gets a value indicating the upload progress
	/// </summary>
	public float Progress { get; set; }

	/// <summary>
	/// Gets the item update status: useful to know the reason for modifications failures
	/// </summary>
	public SteamUGC.EItemUpdateStatus ItemUpdateStatus { get; private set; }

	/// <summary>
	/// Gets the workshop mod id if this mod is downloading
	/// </summary>
	public ulong DownloadingModID { get; private set; }

	/// <summary>
	/// Gets the title of this mod
	/// </summary>
	public override string Title
	{
		get
		{
			if (this.GuiMod != null)
			{
				return this.GuiMod.Title;
			}
			if (this.IsDownloading)
			{
				return Gui.Localize("%ModDownloadingTitle");
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Gets the description of this mod
	/// </summary>
	public override string Description
	{
		get
		{
			if (this.GuiMod != null)
			{
				return this.GuiMod.Description;
			}
			if (this.IsDownloading)
			{
				return Gui.Localize("%ModDownloadingDescription");
			}
			return string.Empty;
		}
	}

	#endregion
	#region Method(s)

	/// <summary>
	/// Gets the image.
	/// </summary>
	/// <param name="size">The size of the image.</param>
	/// <returns></returns>
	public override Texture2D GetImage(StaticString size)
	{
		if (this.GuiMod != null)
		{
			return this.GuiMod.GetImage(size);
		}
		
		return null;
	}

	/// <summary>
	/// Refreshes the showed data
	/// </summary>
	/// <param name="task">The RuntimeModulePublicationTask. Must be the one corresponding to this GuiModSlot object</param>
	public void RefreshPublicationProgress(IRuntimeModulePublicationTask task)
	{
		// A task for another mod is logged and ignored, so it cannot overwrite this slot's
		// progress.
		if (task.RuntimeModule.Name != this.GuiMod.Name)
		{
			Gui.LogError("Trying to refresh the Publication Progress of the wrong mod.");
			return;
		}

		this.IsUploading = true;
		// With a zero byte total the previous progress is kept, which avoids dividing by zero. For
		// example, 250 of 1000 bytes gives 0.25.
		if (task.BytesTotal != 0uL)
		{
			this.Progress = Mathf.Clamp01(task.BytesProcessed / (float)task.BytesTotal);
		}
		this.ItemUpdateStatus = task.ItemUpdateStatus;
	}

	#endregion
}
