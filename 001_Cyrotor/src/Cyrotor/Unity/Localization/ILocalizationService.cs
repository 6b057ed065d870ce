namespace Cyrotor.Unity.Localization
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Answers the text of a localization key ("%Key") in the current language.
	/// </summary>
	public interface ILocalizationService : IService
	{
		string CurrentLanguage { get; }

		string Localize(string key, string defaultValue = null, object reportingContext = null);
	}
}
