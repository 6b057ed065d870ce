/*
 * Returns keys unchanged, or returns the given defaults, with no lookup, and marks plural forms by
 * adding a suffix to the key.
 */
using System;
public class AgeLocalizer
{
	public const char LocalizationChar = '%';
	public static AgeLocalizer Instance;
	public virtual void LocalizeString(string key, out string text, object reportingContext = null)
	{
		text = key;
	}
	public virtual string LocalizeString(string key, object reportingContext = null)
	{
		return key;
	}
	public virtual string LocalizeStringPluralizable(string key, int amount, object reportingContext = null)
	{
		// Amounts of 1, 0 and negatives give "keySingle"; an amount of 3 with key "Apple" gives
		// "ApplePlural".
		if (amount <= 1)
		{
			return key + "Single";
		}
		return key + "Plural";
	}
	public virtual string LocalizeStringDefaults(string key, string defaults, object reportingContext = null)
	{
		// The key is ignored here.
		return defaults;
	}
}
