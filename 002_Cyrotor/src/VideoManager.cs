/*
 * Adjusts video option handling: the resolution check warns when the DisplayMode option is set to
 * fullscreenwindow, first launch picks the quality level named by DefaultQualitySettingName, and
 * the shader value is reset to 0 when the manager is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.Rendering;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Registered as IVideoOptionsService by its base; pushes the inverted quality level to shaders
/// every frame.
/// </summary>
public class VideoManager : global::Cyrotor.Unity.Video.VideoManager, IVideoOptionsService
{
	static public readonly string DefaultQualitySettingName = "Beautiful";
	static public readonly string InvertedQualityLevelShaderPropertyName = "_InvertedQualityLevel";
	/// <summary>
	/// Number of quality levels assumed when inverting the level index.
	/// </summary>
	static readonly int QualityLevelCount = 6;

	/// <summary>
	/// Cached shader property id; -1 means it has not been looked up yet.
	/// </summary>
	static int invertedQualityLevelShaderPropertyId = -1;

	protected override IEnumerator BindVideoOptionsService()
	{
		// The base registers IVideoOptionsService.
		yield return base.BindVideoOptionsService();
		// After the base finishes, waits one more frame before the coroutine ends.
		yield return null;
	}

	protected override OptionTypeConstrainedResult CheckResolution()
	{
		var guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		if (guiService != null)
		{
			var optionsModalWindow = guiService.GetWindow<OptionsModalWindow>();
			if (optionsModalWindow != null && optionsModalWindow.TabPanelsContainer != null)
			{
				// Picks the options tab panel whose service provider is this manager.
				var optionsTabPanel = optionsModalWindow.TabPanelsContainer.GetChildren<OptionsTabPanel>().FirstOrDefault(panel => panel.ServiceProvider == this);
				if (optionsTabPanel != null)
				{
					var displayModeOption = optionsTabPanel.Options.FirstOrDefault(option => option.PropertyName == "DisplayMode");
					if (displayModeOption != null)
					{
						// Compares LatentValue with fullscreenwindow ignoring case; a non-string
						// value falls through to Nothing.
						if (displayModeOption.LatentValue != null && displayModeOption.LatentValue is string && ((string)displayModeOption.LatentValue).Equals("fullscreenwindow", StringComparison.InvariantCultureIgnoreCase))
						{
							return OptionTypeConstrainedResult.WarningOwnOption | OptionTypeConstrainedResult.WarningOtherOption;
						}

						// Once the DisplayMode option is found, the base check is skipped even
						// when no warning applies.
						return OptionTypeConstrainedResult.Nothing;
					}
				}
			}

		}
		// Reached when the window, panel or option cannot be found.
		return base.CheckResolution();
	}

	protected override void Awake()
	{
		SetGlobalQualityShaderState();
	}
	protected void Update()
	{
		SetGlobalQualityShaderState();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Passes 0 directly, the same value that the highest level, 5, yields.
		SetGlobalQualityShaderState(0);
	}

	protected override int GetQualitySettingsIndexForFirstLaunch()
	{
		// The current level is the fallback if no setting has the default name.
		int defaultQualityIndex = QualitySettings.GetQualityLevel();
		string[] qualitySettingsNames = QualitySettings.names;
		for(int i = 0; i < qualitySettingsNames.Length; i++)
		{
			if(qualitySettingsNames[i] == DefaultQualitySettingName)
			{
				return i;
			}
		}
		Diagnostics.LogError("Unable to find qualitySettings name [{0}]", DefaultQualitySettingName);
		return defaultQualityIndex;
	}

	void SetGlobalQualityShaderState()
	{
		int qualityLevel = QualitySettings.GetQualityLevel();
		// For example, level 0 gives 5 and level 5 gives 0.
		int invertedQualityLevel = QualityLevelCount - 1 - qualityLevel;

		SetGlobalQualityShaderState(invertedQualityLevel);
	}

	void SetGlobalQualityShaderState(int invertedQualityLevel)
	{
		if(invertedQualityLevelShaderPropertyId == -1)
		{
			invertedQualityLevelShaderPropertyId = HxGlobalShaderState.PropertyToId(InvertedQualityLevelShaderPropertyName);
		}
		
		HxGlobalShaderState.SetGlobalInt(invertedQualityLevelShaderPropertyId, invertedQualityLevel);
	}
}
