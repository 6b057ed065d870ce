namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// Stand-in for the native HxFx rendering plug-in, which this machine does not have: the
	/// buffers keep their content in managed memory, and the effects that need the plug-in run in
	/// safe mode.
	/// </summary>
	public static class HxFxPlugin
	{
		public static bool DefaultSupportHxFxPlugin
		{
			get
			{
				return false;
			}
		}

		public static bool UseSafeMode
		{
			get
			{
				return !HxFxPlugin.DefaultSupportHxFxPlugin;
			}
		}

		/// <summary>
		/// The warning is for a driver that the plug-in detects; without it there is nothing to warn
		/// about.
		/// </summary>
		public static bool ShouldWarnUserAboutGPUSkinningIssue
		{
			get
			{
				return false;
			}
		}
	}
}
