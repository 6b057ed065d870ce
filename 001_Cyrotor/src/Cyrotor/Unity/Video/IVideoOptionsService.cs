namespace Cyrotor.Unity.Video
{
	using System;

	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Options;

	/// <summary>
	/// The video options. The options screen lists the properties that carry an option type; the
	/// display mode and the resolution are latent: they apply when ChangeDisplaySettings runs.
	/// </summary>
	public interface IVideoOptionsService : IService
	{
		event EventHandler<VideoResolutionChangeEventArgs> ResolutionChange;

		event EventHandler<VideoQualityLevelChangeEventArgs> BeforeQualityChange;

		event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;

		event EventHandler<VideoBattleFilmGrainChangeEventArgs> BattleFilmGrainChange;

		[OptionTypeDropList("DisplayMode", "Fullscreen,FullscreenWindow,Window", Priority = 10, Latent = true)]
		[OptionTypeConstrained]
		string DisplayMode { get; set; }

		[OptionTypeResolutionsDroplist("Resolution", Priority = 20, Latent = true)]
		[OptionTypeConstrained]
		string Resolution { get; set; }

		[OptionTypeDropList("QualityLevel", "Fastest,Fast,Simple,Good,Beautiful,Fantastic", Priority = 30)]
		string QualityLevel { get; set; }

		[OptionTypeToggle("LockCursor", Priority = 40)]
		[OptionTypeConstrained]
		bool LockCursor { get; set; }

		[OptionTypeToggle("BattleFilmGrain", Priority = 50)]
		[OptionTypeConstrained]
		bool BattleFilmGrain { get; set; }

		void ChangeDisplaySettings();
	}
}
